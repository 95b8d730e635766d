namespace Salary.DataModi.Form
{
	using System;
	using System.Collections;
	/// <summary>
	/// 表示数据查询界面定义的集合。
	/// </summary>
	[Serializable()]
	public class FormCollection : CollectionBase
	{
		/// <summary>
		/// 创建一个实例
		/// </summary>
		public FormCollection()
		{
		}

		/// <summary>
		/// 取得相应的索引的项
		/// </summary>
		public Form this[int index]
		{
			get{return (Form) List[index];}
			set{List[index]=value;}
		}

		/// <summary>
		/// 增加项
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int Add(Object value)
		{
			// Membership is by reference. Non-Form values and duplicates are refused with -1
			// instead of throwing.
			if (value is Form)
			{
				for (int i=0;i<Count;i++)
				{
					if (this[i] == (Form) value)
						return -1;
				}
				return List.Add(value);
			}
			else
				return -1;
		}

		/// <summary>
		/// 删除给定对象
		/// </summary>
		/// <param name="obj"></param>
		public void Remove(Object obj)
		{
			// Removes only the first entry that is the same instance, and does nothing for
			// non-Form values.
			if (obj is Form)
			{
				for (int i=0;i<List.Count;i++)
				{
					if (this[i] == (Form) obj)
					{
						List.RemoveAt(i);
						break;
					}
				}
			}
		}
	
		/// <summary>
		/// 判断是否包含相关项
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(Object value)
		{
			if (value is Form)
			{
				for (int i=0;i<Count;i++)
				{
					if (this[i] == (Form) value)
						return true;
				}
			}
			return false;
		}
	}
}
