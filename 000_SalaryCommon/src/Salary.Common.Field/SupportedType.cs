/*
 * Maps a column's data kind to one of three one-letter codes, and from that code to a .NET type
 * and a CREATE TABLE column type. Instances compare and hash by their code alone, so a type built
 * from a string and one built from a System.Type are equal when they yield the same code.
 */
using System;

namespace Salary.Common.Field
{
	/// <summary>
	/// 支持的数据类型，以一个字母的简称保存
	/// </summary>
	[Serializable]
	public class SupportedType
	{
		public static readonly SupportedType Int = new SupportedType("I");
		public static readonly SupportedType Decimal = new SupportedType("D");
		public static readonly SupportedType String = new SupportedType("S");

		private string _ShortName;

		public SupportedType(string shortName)
		{
			// The code is trimmed and upper-cased, so " i " becomes "I" and equals Int; a null
			// shortName throws here.
			_ShortName = shortName.Trim().ToUpper();
		}

		/// <summary>
		/// 列的 .NET 类型对应的类型：整数为 Int，小数为 Decimal，其余为 String
		/// </summary>
		public SupportedType(System.Type type)
		{
			if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
				_ShortName = "I";
			else if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
				_ShortName = "D";
			else
				_ShortName = "S";
		}

		/// <summary>
		/// 建表语句中的列类型；length 为字符串的长度，空时为 50
		/// </summary>
		public string CreateTableString(string length, bool nullable, Salary.Common.Context.Context context)
		{
			string type = _ShortName == "I" ? "int" : _ShortName == "D" ? "decimal(18,2)" : "varchar(" + (length == null || length.Trim() == "" ? "50" : length.Trim()) + ")";
			return type + (nullable ? " null" : " not null");
		}

		/// <summary>
		/// 对应的 .NET 类型
		/// </summary>
		public System.Type Type
		{
			get { return _ShortName == "I" ? typeof(int) : _ShortName == "D" ? typeof(decimal) : typeof(string); }
		}

		/// <summary>
		/// 简称
		/// </summary>
		public string ShortName
		{
			get { return _ShortName; }
		}

		public static bool operator ==(SupportedType a, SupportedType b)
		{
			// The casts to object stop this operator from calling itself; two nulls are equal, and
			// one null is not.
			if ((object)a == null || (object)b == null)
				return (object)a == (object)b;
			return a._ShortName == b._ShortName;
		}

		public static bool operator !=(SupportedType a, SupportedType b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is SupportedType && this == (SupportedType)obj;
		}

		public override int GetHashCode()
		{
			// Hashes only the code, which keeps it consistent with ==.
			return _ShortName.GetHashCode();
		}
	}
}
