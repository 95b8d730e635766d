namespace Salary.Rule.Parameter
{
	using System.Data;
	using Salary.Common.Field;
	using Salary.Common.Time;
	using Salary.DataAccess;
	using Salary.DataConfig;
	using Salary.Purview;
	using Fetch.Common;
	using Salary.Common;
	using Salary.Rule;
	using Salary.Rule.Common;

	/// <summary>
	/// 调用方式
	/// </summary>
	public enum ParamCallType
	{
		/// <summary>查询方式</summary>
		Query = 1,
		/// <summary>分组方式</summary>
		Group,
	}
}
