/*
 * Keeps Batch objects without repeats, compared by reference: Batch does not overload ==, so two
 * Batch objects loaded from the same row count as different entries.
 */
namespace Salary.DataModi.Batch
{
	using System;
	using Salary.Common.Expression;
	using System.Collections;

	/// <summary>
	/// BatchCollection 的摘要说明。
	/// </summary>
	/// 
	[Serializable()]
	public class BatchCollection:CollectionBase
	{
		public BatchCollection()
		{
		}
		public Batch this[int index]
		{
			get{return (Batch)List[index];}
			set{List[index] = value;}
		}
		
		/// <summary>
		/// Returns -1 for a value that is not a Batch or for one already held; otherwise it returns
		/// the index from List.Add.
		/// </summary>
		public int Add ( object value )
		{
			if ( value is Batch )
			{
				for(int i = 0; i < Count; i ++)
				{
					if (this[i] == (Batch)value) return -1;
				}
				return List.Add (value);
			}
			else
				return -1;
		}

		/// <summary>
		/// Removes only the first matching reference and ignores values that are not a Batch.
		/// </summary>
		public void Remove ( object obj )
		{
			if ( !(obj is Batch)) return;
			for(int i = 0; i < List.Count; i ++)
			{
				if (this[i] == (Batch)obj) 
				{
					List.RemoveAt(i);
					return;
				}
			}
		}

		public bool Contains(object value)
		{
			if(value is Batch)
			{
				for(int i = 0; i < Count;i++)
				{
					if(this[i] == (Batch)value) return true;
				}
			}
			return false;
		}
	}
}
