/*
 * Keeps FormulaRule items unique by ID: Add returns -1 and Insert and the indexer setter do
 * nothing when another item already has that ID. Remove drops the first item with a matching ID.
 */
using System.Collections;
namespace Salary.Rule.Formula
{
	public class FormulaCollection:CollectionBase
	{
		public FormulaRule this[int index]
		{
			get{return (FormulaRule)List[index];}
			set
			{
				// The setter skips the assignment when another item already has the same ID.
				for (int i=0;i<List.Count;i++)
					if (i!=index && this[i].ID==value.ID) return;
				List[index]=value;
			}
		}

		/// <summary>
		/// Returns -1 both for a non-FormulaRule value and for a duplicate ID.
		/// </summary>
		public int Add(object value)
		{
			if (value is FormulaRule)
			{
				for (int i=0;i<List.Count;i++)
					if (this[i].ID==((FormulaRule)value).ID) return -1;
				return List.Add(value);
			}
			else return -1;
		}

		public void Insert(int index, object value)
		{
			if (value is FormulaRule)
			{
				for (int i=0;i<List.Count;i++)
					if (this[i].ID==((FormulaRule)value).ID) return;
				List.Insert(index,value);
			}
		}

		public void Remove(object obj)
		{
			if(!(obj is FormulaRule)) return;
			for (int i=0;i<List.Count;i++)
				if (this[i].ID==((FormulaRule)obj).ID)
				{
					List.RemoveAt(i);
					break;
				}

		}

	}
}
