/*
 * Base for per-rule execution instances that also act as the ICommandCaller description of the
 * running rule. The constructor checks the working scope, clones the runtime info and restricts
 * its employee-type condition to the rule's selection. Update, ExecuteInfo and the context all
 * resolve through the owning RuleExecutor. Subclasses supply Execute and GetInstanceID, and
 * CallerID returns whatever GetInstanceID gives.
 */
using System;
using System.Xml;

using Salary.DataAccess;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Etype;

namespace Salary.Rule
{
	/// <summary>
	/// 计算方法执行实例的基类。
	/// </summary>
	internal abstract class RuleExecutorInstance : ICommandCaller
	{
		private RuleExecutor _Executor;
		internal RuntimeInfo _RunTimeInfo;
		internal TimeScope _workingDate;
		internal RuleData _Rule;

		protected RuleExecutorInstance(RuntimeInfo info, TimeScope workingDate, RuleData rule, RuleExecutor executor)
		{
			// This must be assigned first, because _Context, used in the checks below, reads
			// through the executor.
			_Executor = executor;
			// The scope must be the current version and cover a single month; otherwise
			// construction throws.
			if (!workingDate.IsCurrentVersion(_Context))
				throw new Exception("计算方法运行需要提供当前版本的TimeScope");
			if (!workingDate.IsSingleMonth)
				throw new Exception("计算方法运行只可以修改单月数据");
			_workingDate = workingDate;
			_Rule = rule;
			// Working on a clone keeps the EC and AdditionalCondition narrowing to this instance,
			// without changing the info the caller passed in.
			_RunTimeInfo = info.Clone();
			EtypeSelection selection = new EtypeSelection(_Rule, _Context);
			_RunTimeInfo.EC = _RunTimeInfo.EC.And(selection.AllEtypes);
		}

		protected abstract string GetInstanceID();

		public abstract long Execute();

		public RuleExecutor Executor
		{
			get
			{
				return _Executor;
			}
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

		protected Context _Context
		{
			get
			{
				return _Update.Context;
			}
		}

		public virtual void AttachParameter(string paramName, string paramValue)
		{
		}

		/// <summary>
		/// 人员类别条件
		/// </summary>
		/// <returns></returns>
		protected string EtypeSQL()
		{
			EtypeSelection selection = new EtypeSelection(_Rule, _Context);
			return "etype_id in (" + selection.AllEtypes.ToString() + ")";
		}

		/// <summary>
		/// 设置计算方法的附加条件
		/// </summary>
		protected Expression RuleWhere
		{
			set
			{
				// An empty or "1=1" value leaves the existing condition unchanged, and an empty or
				// "1=1" existing condition is replaced by the value; otherwise "a>1" and "b<2"
				// give "(a>1) and (b<2)".
				string where = _RunTimeInfo.AdditionalCondition.Exp.Trim();
				if (value.Exp != "" && value.Exp.Replace(" ", "") != "1=1")
				{
					if (where != "" && where.Replace(" ", "") != "1=1")
						where = string.Format("({0}) and ({1})", where, value.Exp);
					else
						where = value.Exp;
				}
				_RunTimeInfo.AdditionalCondition = new Expression(where);
			}
		}

		public string CallerDescription
		{
			get
			{
				return _Rule.RuleDesc;
			}
		}

		public ICommandCallerStyle CallerStyle
		{
			get
			{
				// Only the Code, Formula, Parameter and Query rule types map to a caller style;
				// any other type gives the default value.
				if (_Rule.RuleType == (int)RuleTypeEnum.Code || _Rule.RuleType == (int)RuleTypeEnum.Formula || _Rule.RuleType == (int)RuleTypeEnum.Parameter || _Rule.RuleType == (int)RuleTypeEnum.Query)
					return (ICommandCallerStyle)_Rule.RuleType;
				else
					return default(ICommandCallerStyle);
			}
		}

		public string CallerID
		{
			get
			{
				return GetInstanceID();
			}
		}

		public XmlElement ExeInfoContainer
		{
			get
			{
				return ExecuteInfo.XmlElement;
			}
		}
	}
}
