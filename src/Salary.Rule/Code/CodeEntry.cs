/*
 * Base type for code calculation entries. Init stores the code rule, working time scope, runtime
 * info and executor; CodeRuleManager.LoadEntry calls it right after creating the instance. The
 * protected Update, ExecuteInfo and Context properties all read through the stored executor, so
 * none of them can be used before Init has run.
 */
using System;

using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Rule.Common;

namespace Salary.Rule.Code
{

	/// <summary>
    /// 代码计算方法。
    /// 保存代码计算方法的基础信息。
	/// </summary>
	public class CodeEntry
	{
		protected TimeScope _workingDate;
		protected CodeRule _CodeRule;
		protected RuntimeInfo _RuntimeInfo;
		protected RuleExecutor _Executor;
        public Guid BackgroundTaskID = Guid.Empty;

		public CodeEntry()
		{
		}

		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="code"></param>
		/// <param name="time"></param>
		/// <param name="info"></param>
		public virtual  void Init(CodeRule code, TimeScope time, RuntimeInfo info,RuleExecutor executor)
		{
			_workingDate = time;
			_CodeRule = code;
			_RuntimeInfo = info;
			_Executor = executor;
		}

	    protected Update _Update
		{
			get
			{
				return _Executor.Update;
			}
		}

		protected RuleExeInfo ExecuteInfo
		{
			get
			{
				return _Executor.ExecuteInfo;
			}
		}
		/// <summary>
		/// 执行方法
		/// </summary>
		/// <returns></returns>
		public virtual long  Execute()
		{
			// The base version does no work and returns 0; CodeRuleExecutor passes whatever
			// Execute returns to ExecuteInfo.Normal as the processed count.
			return 0;
		}

		protected Context Context
		{
			get
			{
				return _Update.Context;
			}
		}
		public ICommandCaller CommandCaller
		{
			get
			{
				return _Executor.RuleExecutorInstance;
			}
		}
	}
}
