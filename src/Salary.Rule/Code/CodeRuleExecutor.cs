/*
 * Runs one code calculation method for a rule during a calculation. The constructor runs the base
 * checks and then init, which finds the single CodeRule version valid in the working scope,
 * narrows the run condition by its Condition, checks the range, loads its details and gets a
 * CodeEntry from CodeRuleManager. Execute runs that entry, posts start and end messages for the
 * background task, and records the count and elapsed time. When init returns false, Execute and
 * AttachParameter do nothing.
 */
using System;

using Salary.DataAccess;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Rule.Common;
using Salary.Common.Field;
namespace Salary.Rule.Code
{
	internal class CodeRuleExecutor:RuleExecutorInstance
	{
		bool _NeedExecute;
		CodeRule _Code;
		CodeEntry _Entry;

		public CodeRuleExecutor(RuntimeInfo info,TimeScope workingDate,RuleData rule,RuleExecutor executor):base(info,workingDate,rule,executor)
		{
			_NeedExecute = init();
		}


		/// <summary>
		/// More than one version in the scope is logged and thrown as TimeOverlapException; none is
		/// logged as NoInstance; a failed range check after RuleWhere is logged as OutofRange; in
		/// those last two cases the result is false.
		/// </summary>
		private bool init()
		{
			///找编号
			CodeRule[] codes = CodeRuleDataAccess.SearchByRule(_Rule, _workingDate, _Context);
			//找结果错误

			if (codes.Length > 1)
			{
				TimeOverlapException e = new TimeOverlapException(codes);
				ExecuteInfo.Error(e,"");
				throw e;
			}
			//无编号
			if (codes.Length < 1)
			{
				ExecuteInfo.NoInstance(_workingDate);
				return false;
			}

			_Code=codes[0];
			///设置范围
			this.RuleWhere = _Code.Condition;

			///检查范围
			if (!_RunTimeInfo.IsNotNull(_Context))
			{
				ExecuteInfo.OutofRange();
				return false;
			}
			///获得编号扩展内容
			CodeRuleDataAccess.LoadDetail(_Code, _Context);

			///获得entry
			_Entry=CodeRuleManager.LoadEntry(_Code,_workingDate,_RunTimeInfo,Executor);
			
			return true;
		}

		public override void AttachParameter(string paramName, string paramValue)
		{
			if (!_NeedExecute) return;
			// The parameter goes onto the loaded CodeRule, which the entry also holds after Init,
			// so it must be attached before Execute runs.
			_Code.Parameters[paramName] = paramValue;
		}
		public override long Execute()
		{
			///判断是否执行
			if (!_NeedExecute) return 0;
			///初始化时框
			this.ExecuteInfo.BeginTime = DateTime.Now;
			// Elapsed milliseconds come from Environment.TickCount and are stored in finally, so
			// SpentTime is set even when the entry throws; a thrown exception is logged and
			// rethrown as the inner exception of a new one.
			long a0 = Environment.TickCount;
			long count = 0;
			try
			{
				Fetch.Common.BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "正在执行：" + _Rule.RuleName);

				count =_Entry.Execute();

                Fetch.Common.BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "执行结束：" + _Rule.RuleName);

				this.ExecuteInfo.Normal(count);
			}
			catch(System.Exception ex)
			{
				ExecuteInfo.Error(ex,"");
				throw new Exception("",ex);
			}
			finally
			{
				this.ExecuteInfo.SpentTime=Environment.TickCount-a0;
			}
			return count;
		}

		protected override string GetInstanceID()
		{
			if (this._Code != null)
				return this._Code.ID;
			else
				return Guid.Empty.ToString();
		}
	}
}
