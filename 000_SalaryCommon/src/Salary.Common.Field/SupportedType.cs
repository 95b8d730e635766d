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
			_ShortName = shortName.Trim().ToUpper();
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
			return _ShortName.GetHashCode();
		}
	}
}
