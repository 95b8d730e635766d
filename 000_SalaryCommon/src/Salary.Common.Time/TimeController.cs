/*
 * Static helpers shared by versioned objects: the open end date, today's date, the display text of
 * a period, and the choice between inserting and updating a version.
 */
using System;

namespace Salary.Common.Time
{
	/// <summary>
	/// 按时间分版本对象的公共操作
	/// </summary>
	public class TimeController
	{
		/// <summary>
		/// 未结束的版本的结束日期
		/// </summary>
		public static DateTime MaxDate()
		{
			// DataObject.Insert writes this as end_date and disable_date for a version that is
			// still open.
			return new DateTime(9999, 12, 31);
		}

		/// <summary>
		/// 当前日期
		/// </summary>
		public static DateTime CurrentDate(Context.Context context)
		{
			// The context is not consulted; the result is the local machine's date with the time
			// set to midnight.
			return DateTime.Today;
		}

		/// <summary>
		/// 版本的有效期，如 2026-01-01~9999-12-31
		/// </summary>
		public static string Display(ITime obj)
		{
			return obj.Bgn_Date.ToString("yyyy-MM-dd") + "~" + obj.End_Date.ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// 保存版本：数据库中还没有的作为新版本插入，已有的就地修改
		/// </summary>
		public static bool Save(ITime obj, Context.Context context)
		{
			// Raw runs first; a null result means insert with SaveAsNew, otherwise the version is
			// updated with SaveAsOld.
			return obj.Raw(context) == null ? obj.SaveAsNew(context) : obj.SaveAsOld(context);
		}
	}
}
