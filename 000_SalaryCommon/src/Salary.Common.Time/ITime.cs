/*
 * Contract for one dated version of a record: a validity period (Bgn_Date to End_Date) and a
 * period in which the version is current (Implement_Date to Disable_Date), plus listing, saving,
 * cloning, comparing, reloading and deleting versions through a context.
 */
using System;
using Salary.Common.Context;

namespace Salary.Common.Time
{
	/// <summary>
	/// 按时间分版本的对象：每个版本有开始、结束、执行和停用日期。
	/// </summary>
	public interface ITime
	{
		object TimeKeyValue { get; }
		DateTime Bgn_Date { get; set; }
		DateTime End_Date { get; set; }
		DateTime Implement_Date { get; set; }
		DateTime Disable_Date { get; set; }
		string Display { get; }
		ITime[] GetSerial(Context.Context context);
		bool SaveAsOld(Context.Context context);
		bool SaveAsNew(Context.Context context);
		ITime CloneAsNew(Context.Context context);
		bool SameWith(ITime obj);
		/// <summary>
		/// TimeController.Save treats a null result as not yet stored, and then inserts instead of
		/// updating.
		/// </summary>
		ITime Raw(Context.Context context);
		bool Delete(Context.Context context);
	}
}
