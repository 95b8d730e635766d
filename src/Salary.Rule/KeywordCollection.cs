/*
 * Holds Keyword objects in a CollectionBase list and treats keywords with the same ID as
 * duplicates.
 */
using System.Collections;

namespace Salary.Rule
{
	/// <summary>
	/// 关键字集合
	/// </summary>
	public class KeywordCollection : CollectionBase
	{
		public KeywordCollection()
		{
		}

		/// <summary>
		/// 添加关键字，编号已存在时返回 -1
		/// </summary>
		public int Add(Keyword value)
		{
			// Duplicates are found by ID, not by reference, so a second Keyword with an existing
			// ID is rejected and -1 is returned instead of a list index.
			if (IndexOf(value) >= 0)
				return -1;
			else
				return List.Add(value);
		}

		public Keyword this[int index]
		{
			get { return (Keyword)List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// 按编号查找关键字的位置
		/// </summary>
		public int IndexOf(Keyword value)
		{
			// This is a linear scan returning the first position whose ID equals value.ID, or -1
			// if there is none.
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ID == value.ID)
					return i;
			}
			return -1;
		}
	}
}
