/*
 * Looks up the one query rule that matches this executor's rule, working date and context, then
 * runs that rule's SQL through a QueryCommand. The constructor calls init, which records every
 * outcome in ExecuteInfo. Several matches throw a TimeOverlapException. No match, or a context
 * rejected by the runtime info, marks the executor as not needing execution. Execute copies the
 * rule's items, runs the command, logs the row count and always records the elapsed time.
 */
namespace Salary.Rule.Query
{
	using System;
	using System.Data;
	using Salary.Common.Field;
	using Salary.Common.Time;
	using Salary.Rule.Common;
	using Fetch.Common;
	using Salary.DataAccess;

	/// <summary>
	/// 用参数规则计算字段。
	/// </summary>
	class ParamRuleExecutor:RuleExecutorInstance
	{
		/// <summary>
		/// Set once by init in the constructor; when false, Execute returns 0 without touching the
		/// database.
		/// </summary>
		private bool _NeedExecute;
		private QueryRule _QueryRule;

		/// <summary>
		/// 用规则初始化对象
		/// </summary>
		/// <param name="rule">需要执行的规则(必须是QueryRule类型）</param>
		public ParamRuleExecutor(Salary.DataAccess.RuntimeInfo info,TimeScope workingDate,RuleData rule,RuleExecutor executor):base(info,workingDate,rule,executor)
		{
			_NeedExecute =init();
		}

		private bool init()
		{
			// 先获得需要执行的条件
			QueryRule[] qr = QueryRuleDataAccess.SearchByRule(_Rule,_workingDate,_Context);//传入所有已知的量，然后取出正好匹配的规则
			// More than one match means the rules' time periods overlap; the error is logged
			// before throwing, so ExecuteInfo keeps it even though construction fails.
			if (qr.Length > 1)
			{
				TimeOverlapException er =new TimeOverlapException(qr);
				this.ExecuteInfo.Error(er,String.Empty);
				throw er;
			}
			if (qr.Length < 1)
			{
				this.ExecuteInfo.NoInstance(this._workingDate);
				return false;
			}
			if (qr.Length == 1)
			{
				_QueryRule = qr[0];
				this.RuleWhere = _QueryRule.Condition;
			}
			// Even with a matched rule, a context this check rejects is recorded as out of range
			// and skips execution; _QueryRule stays set, so GetInstanceID still reports its ID.
			if (!_RunTimeInfo.IsNotNull(_Context))
			{
				this.ExecuteInfo.OutofRange();
				return false;
			}
			return true;
		}

		public override System.Int64 Execute()
		{
			if (!_NeedExecute) return 0;
			System.Int64 _RuleCount =0;
			// The items are copied into an array because QueryCommand takes QueryRuleItem[].
			QueryRuleItem[] items = new QueryRuleItem[this._QueryRule.Items.Count];
			int i;
			for (i = 0;i<items.Length;i++)
				items[i]=this._QueryRule.Items[i];
			QueryCommand quer =new QueryCommand(this._QueryRule.QuerySQL,items,this._workingDate,this._RunTimeInfo,this,this._Update,"执行查询：" +_QueryRule.Name);
			ExecuteInfo.BeginTime = System.DateTime.Now;
			// TickCount counts milliseconds; the finally block stores SpentTime whether the query
			// succeeds or throws.
			long start = System.Environment.TickCount;
			try
			{
				try
				{
					BackgroundTaskContainer.SetMessage(base.Executor.BackgroundTaskID ,"正在执行：" + _Rule.RuleName);
					_RuleCount =quer.Execute();
					ExecuteInfo.Normal(_RuleCount);
					BackgroundTaskContainer.SetMessage(base.Executor.BackgroundTaskID ,"执行结束：" + _Rule.RuleName);
				}
				catch(System.Exception er)
				{
					ExecuteInfo.Error(er,"");
					// The original exception is logged first, then wrapped with an empty message
					// and rethrown to the caller.
					throw new Exception("",er);
				}
			} 
			finally
			{
				ExecuteInfo.SpentTime = System.Environment.TickCount - start;
			}
			return _RuleCount;
		}
	    
		protected override string GetInstanceID()
		{
			// When no rule matched, the empty Guid string stands in as the instance ID.
			if (_QueryRule != null)
				return _QueryRule.ID;
			return Guid.Empty.ToString();
		}
	}
}
