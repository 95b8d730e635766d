using System;
using System.Collections;

namespace Fetch.Common
{
	/// <summary>
	/// 用 and 连接条件，空条件不计入。
	/// </summary>
	public class WhereBuilder
	{
		private ArrayList _Conditions = new ArrayList();

		public void AddAnd(string condition)
		{
			if (condition != null && condition.Trim() != "")
				_Conditions.Add("(" + condition.Trim() + ")");
		}

		public void AddAnd(WhereBuilder where)
		{
			_Conditions.AddRange(where._Conditions);
		}

		public void Clear()
		{
			_Conditions.Clear();
		}

		/// <summary>
		/// 条件文本，没有条件时为空
		/// </summary>
		public override string ToString()
		{
			return string.Join(" and ", (string[])_Conditions.ToArray(typeof(string)));
		}

		/// <summary>
		/// 接在 from 子句之后的 where 子句，没有条件时为 where 1=1
		/// </summary>
		public string EndString()
		{
			return " where " + (_Conditions.Count == 0 ? "1=1" : ToString());
		}
	}
}
