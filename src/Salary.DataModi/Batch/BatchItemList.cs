/*
 * An ordered list of BatchItems keyed by ItemField.FieldName. Add and Insert silently drop an item
 * whose field name is already present, and Remove and Contains match by field name rather than by
 * reference. The indexer setter bypasses this check.
 */
namespace Salary.DataModi.Batch
{
	using System;
	using Salary.Common.Expression;
	using System.Collections;

	/// <summary>
	/// BatchItemList 的摘要说明。
	/// </summary>
	/// 
	[Serializable()]
	public class BatchItemList:CollectionBase
	{
		public BatchItemList()
		{
		}
		public BatchItem this[int i]
		{
			get{return (BatchItem)List[i];}
			set{List[i] = value;}
		}
			
		public void Add(BatchItem batchItem)
		{
			for(int i = 0; i < Count; i++)
			{
				if(this[i].ItemField.FieldName == batchItem.ItemField.FieldName) return;
			}
			List.Add( batchItem );
			return;
		}
		/// <summary>
		/// Removes the first item with the same field name, which may be a different object from
		/// the argument.
		/// </summary>
		public void Remove ( BatchItem batchItem )
		{
			for(int i = 0; i < List.Count; i++)
			{
				if(this[i].ItemField.FieldName == batchItem.ItemField.FieldName) 
				{
					List.RemoveAt(i);
					return;
				}
			}
		}
		/// <summary>
		/// The index is clamped to the range [0, Count]; with 3 items, -2 inserts at 0 and 7
		/// inserts at 3. A duplicate field name returns without inserting.
		/// </summary>
		public void Insert ( int index , BatchItem batchItem)
		{
			int nIndex = 0;
			//当试图插入小于零的时候，变为插入到0的位置。
			if (index < 0)
				nIndex = 0;
			else
				nIndex = index;

			//当试图插入大于等于尺寸的时候，变为插入到尺寸的位置。
			if (index >= Count)
				nIndex = Count;
			for(int i = 0; i < Count; ++i)
			{
				if ( this[i].ItemField.FieldName == batchItem.ItemField.FieldName ) return;
			}
			List.Insert( nIndex , batchItem );
			return;
		}

		public bool Contains(BatchItem batchItem)
		{
			for(int i = 0; i < Count; ++i)
			{
				if(this[i].ItemField.FieldName == batchItem.ItemField.FieldName) return true;
			}
			return false;
		}
	}
}
