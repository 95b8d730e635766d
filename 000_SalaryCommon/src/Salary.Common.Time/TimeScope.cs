/*
 * Holds a one-month range and the day from which version rows are viewed, and turns both into SQL
 * conditions on a given table. The month is fixed by the constructor's date; the view day is the
 * current date at construction.
 */
using System;

namespace Salary.Common.Time
{
	/// <summary>
	/// 时间范围：包含给定日期的整月。
	/// </summary>
	[Serializable]
	public class TimeScope
	{
		private DateTime _FromDate;
		private DateTime _VersionDate;

		public TimeScope(DateTime date, Salary.Common.Context.Context context)
		{
			// Any day collapses to the first of its month, so 2026-03-17 gives FromDate
			// 2026-03-01.
			_FromDate = new DateTime(date.Year, date.Month, 1);
			_VersionDate = TimeController.CurrentDate(context);
		}

		/// <summary>
		/// 当前日期所在的月
		/// </summary>
		public TimeScope(Salary.Common.Context.Context context) : this(TimeController.CurrentDate(context), context)
		{
		}

		public DateTime FromDate
		{
			get { return _FromDate; }
		}

		public DateTime ToDate
		{
			// Last day of the month: 2026-02-01 plus one month minus one day is 2026-02-28.
			get { return _FromDate.AddMonths(1).AddDays(-1); }
		}

		/// <summary>
		/// 取版本的日期
		/// </summary>
		public DateTime ViewPoint
		{
			get { return _VersionDate; }
		}

		/// <summary>
		/// 取当前日期的版本
		/// </summary>
		public bool IsCurrentVersion(Salary.Common.Context.Context context)
		{
			// Turns false once the date has moved past the day the scope was built.
			return _VersionDate == TimeController.CurrentDate(context);
		}

		/// <summary>
		/// 时间范围是一个月
		/// </summary>
		public bool IsSingleMonth
		{
			// ToDate is derived from FromDate, so this comparison holds for every instance built
			// here.
			get { return _FromDate.AddMonths(1) == ToDate.AddDays(1); }
		}

		/// <summary>
		/// 表中在本时间范围内有效的记录的条件
		/// </summary>
		public string TableTimeString(string table, Salary.Common.Context.Context context)
		{
			// Overlap test: a row matches if it starts no later than the month's last day and ends
			// no earlier than its first day.
			return string.Format("{0}.bgn_date<={1} and {0}.end_date>={2}", table, context.db.DBString(ToDate), context.db.DBString(FromDate));
		}

		/// <summary>
		/// 表中当前版本的记录的条件
		/// </summary>
		public string TableVersionString(string table, Salary.Common.Context.Context context)
		{
			// implement_date is inclusive and disable_date exclusive, so a version disabled on the
			// view date itself is excluded.
			return string.Format("{0}.implement_date<={1} and {0}.disable_date>{1}", table, context.db.DBString(_VersionDate));
		}
	}
}
