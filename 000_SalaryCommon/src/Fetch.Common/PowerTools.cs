/*
 * String checks and date conversions that use the invariant culture, so results do not depend on
 * the machine's regional settings.
 */
using System;
using System.Globalization;

namespace Fetch.Common
{
	/// <summary>
	/// 字符串检查
	/// </summary>
	public class PowerTools
	{
		public static bool IsInteger(string value)
		{
			int i;
			// Surrounding spaces and a sign are accepted; values outside the int range, such as
			// "3000000000", give false.
			return value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
		}

		public static bool IsGuidString(string value)
		{
			Guid g;
			return Guid.TryParse(value, out g);
		}
	}

	/// <summary>
	/// 日期和字符串按格式互换
	/// </summary>
	public class DateFormat
	{
		public static string Format(DateTime date, string format)
		{
			return date.ToString(format, CultureInfo.InvariantCulture);
		}

		public static DateTime Format(string date, string format)
		{
			// Throws FormatException when the text does not match the format exactly.
			return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
		}
	}
}
