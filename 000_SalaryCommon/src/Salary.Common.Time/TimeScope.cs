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

		public TimeScope(DateTime date, Salary.Common.Context.Context context)
		{
			_FromDate = new DateTime(date.Year, date.Month, 1);
		}

		public DateTime FromDate
		{
			get { return _FromDate; }
		}

		public DateTime ToDate
		{
			get { return _FromDate.AddMonths(1).AddDays(-1); }
		}
	}
}
