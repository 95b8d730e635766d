using System;

namespace Salary.Common.Expression
{
	/// <summary>
	/// 表达式：由字段名、常量和SQL运算符组成的文本。ID不为0时为命名表达式。
	/// </summary>
	[Serializable]
	public class Expression
	{
		private string _Exp;
		private int _ID;

		public Expression():this("")
		{
		}

		public Expression(string exp)
		{
			_Exp = exp;
		}

		/// <summary>
		/// 命名表达式
		/// </summary>
		public Expression(int id):this("")
		{
			_ID = id;
		}

		/// <summary>
		/// 表达式文本
		/// </summary>
		public string Exp
		{
			get { return _Exp; }
			set { _Exp = value; }
		}

		/// <summary>
		/// 写入 SQL 语句的文本
		/// </summary>
		public string ToSql(Salary.Common.Context.Context context)
		{
			return _Exp;
		}

		/// <summary>
		/// 命名表达式的编号，0为普通表达式
		/// </summary>
		public int ID
		{
			get { return _ID; }
		}
	}
}
