/*
 * Typed list of import definitions in which identity is the ID Guid: Add skips a definition whose
 * ID is already present and returns -1 instead of an index, Contains compares IDs rather than
 * references, and Remove deletes the first entry with a matching ID and does nothing when none
 * matches.
 */
using Salary.Common;
namespace Salary.DataModi.Import
{
    using System;
    using System.Collections;
    using Salary.Common.Etype;

	/// <summary>
	/// 说明对象
	/// </summary>
	[Serializable]
	public class ImportCollection : CollectionBase
	{	
		/// <summary>
		/// 构造方法
		/// </summary>
		public ImportCollection()
		{
		}
		
		/// <summary>
		/// 说明对象数组
		/// </summary>
		public Import this[int index]
		{
			get
			{
				return ((Import) (List[index]));
			}
			set
			{
				List[index] = value;
			}
		}
		/// <summary>
		/// 添加方法
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int Add(Import value)
		{
			if (Contains(value))
			{
				return -1;
			}
			else
			{			
				return (List.Add(value));
			}
		}
		public void Remove(Import obj)
		{
			for(int i=0;i<List.Count;i++)
			{
				if(this[i].ID == obj.ID)
				{
					List.RemoveAt(i);
					return;
				}
			}
		}
		/// <summary>
		/// 判断是否包含ID的方法
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(Import value)
		{
			for(int i=0;i<Count;i++)
			{
				if(this[i].ID == value.ID)
					return true;
			}
			return false;
		}
	}
}
