using Salary.Common.Field;

namespace Salary.Rule.Common
{
	/// <summary>
	/// 规则数据接口
	/// </summary>
	/// <remarks>
	/// 为什么不在DAL或者Rule的情况下设计
	/// </remarks>
	public interface IRuleInstance
	{
		/// <summary>
		/// 规则定义
		/// </summary>
		RuleData RuleInfo { get;}

		/// <summary>
		/// 规则执行过程所依据的字段集合
		/// </summary>
		DataFieldCollection DependOnFields { get;}

		/// <summary>
		/// 规则执行过程会改变的字段集合
		/// </summary>
		DataFieldCollection ModifiedFields { get;}

	}
}
