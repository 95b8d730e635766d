/*
 * Pairs a data field with the expression assigned to it, and keeps these pairs in a list where a
 * field appears at most once. Add, Insert and the indexer setter compare Field with == against the
 * other entries and silently drop a duplicate. Remove deletes the first entry with the same Field,
 * which need not be the same object.
 */
using System;
using Salary.Common;
using Salary.Common.Field;


namespace Salary.Rule.Common
{
	[Serializable()]
	public class SetItem
	{		
		public Salary.Common.Field.DataField Field;
		public Salary.Common.Expression.Expression Exp;

		public SetItem()
		{
		}
	}

	[Serializable]
	public class SetItemCollection:System.Collections.CollectionBase
	{
		public SetItemCollection()
		{
		}
	
		public SetItem this[int index]
		{
			get
			{
				return (SetItem)(base.List[index]);
			}
			set
			{
				for(int i=0;i<base.List.Count;i++)
				{
					if(i!=index && this[i].Field==value.Field)
						return;
				}				
				base.List[index]=value;
			}
		}
		/// <summary>
		/// Returns the new position, or -1 when value is not a SetItem or its field is already
		/// present.
		/// </summary>
		public int Add(Object value)
		{
			if(value is SetItem)
			{
				for(int i=0;i<base.List.Count;i++)
				{
					if(this[i].Field==((SetItem)value).Field)
						return -1;
				}
				return List.Add(value);
			}
			else
				return -1;
		}
		public void Insert(int index,Object value)
		{			
			if(value is SetItem)
			{
				for(int i=0;i<base.List.Count;i++)
				{
					if(this[i].Field==((SetItem)value).Field)
						return;
				}				
				List.Insert(index,value);
			}
		}
		public int IndexOf(Object value)
		{
			return List.IndexOf(value);
		}
		public void Remove(Object obj)
		{
			if(!(obj is SetItem))
				return;
			for(int i=0;i<base.List.Count;i++)
			{
				if(this[i].Field==((SetItem)obj).Field)
				{
					List.RemoveAt(i);
					break;
				}
			}
		}
	}
}
