/*
 * Keeps a form's items in a typed list that holds each FormItem object at most once, compared by
 * reference. Values of any other type are ignored.
 */
using System;
using System.Collections;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// FormItemList 的摘要说明。
	/// </summary>
	[Serializable]
	public class FormItemList : CollectionBase
	{
		public FormItemList()
		{

		}
		public FormItem this[int index]
		{
			get
			{
				return (FormItem)List[index];
			}
			// Assigning by index does not check for duplicates.
			set
			{
				List[index] = value;
			}
		}

		// 添加一个对象.不重复添加.
		public int Add(object value)
		{
			// Returns the new index, or -1 when the value is not a FormItem or is already in the
			// list.
			if(value is FormItem)
			{
				for(int i=0;i<Count;i++)
					if(this[i]==(FormItem)value)
						return -1;
				return List.Add(value);
			}
			else
				return -1;
		}

		// 删除一个对象.不在列表中时,不做任何操作.
		public void Remove(object obj) 
		{
			// Only the first matching entry is removed. A missing item or a value of another type
			// is ignored.
			if(obj is FormItem)
			{
				for(int i=0;i<List.Count;i++)
				{
					if(this[i] == obj)
					{
						List.RemoveAt(i);
						return;
					}
				}
			}
		}
		//添加一个对象在指定位置
		public void Insert(int index,object value)
		{
			// Duplicates and non-FormItem values are ignored without notice, so the list may not
			// grow.
			if(value is FormItem)
			{
				if(!List.Contains(value))
					List.Insert(index,value);
			}
		}

		// 判断一个对象是否已经在列表中
		public bool Contains(object value)
		{
			if(value is FormItem)
			{
				for(int i=0;i<Count;i++)
					if(this[i]== (FormItem)value)
						return true;
			}
			return false;
		}

		// 导出数组
		public FormItem[] ToArray()
		{
			FormItem[] mn=new FormItem[Count];
			for(int i=0;i<mn.Length;i++)
				mn[i]=this[i];

			return mn;
		}

	}
}
