/*
 * Runs a proxy rule by executing each of its member rules in turn and summing their row counts.
 * Each member gets a new RuleExecutor at the working period's start date, and all members share
 * the runtime info and the parent executor. init, called from the constructor, loads the members
 * unless the runtime context is empty, in which case Execute returns 0. Progress is reported per
 * member as a sub-task of the parent background task.
 */
using System;
using Fetch.Common;
using Salary.Common;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.DataSqlHelper;

namespace Salary.Rule
{
    class ProxyRuleExecutor : RuleExecutorInstance
    {
        private bool _NeedExecute;
		private ProxyRule _Proxy;

        public ProxyRuleExecutor(
            DataAccess.RuntimeInfo info
            ,TimeScope workingDate
            ,RuleData rule
            ,RuleExecutor executor
            )
            : base(info, workingDate, rule, executor)
        {
            _NeedExecute = this.init();
        }

        private bool init()
        {
			this._Proxy = new ProxyRule(this._Rule.ID);

            if (!_RunTimeInfo.IsNotNull(_Context))
            {
                this.ExecuteInfo.OutofRange();
                return false;
            }

			this._Proxy.LoadDetail(this._Context);


            return true;
        }

        public override Int64 Execute()
        {
            if (!_NeedExecute)
                return 0;

            this.ExecuteInfo.BeginTime = DateTime.Now;
            Int64 startTicks = Environment.TickCount;
            
            Int64 n = 0;
            BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "正在执行：" + this._Rule.RuleName);
            for (int i = 0; i < this._Proxy.Items.Count; i++)
            {
                // Each member gets an equal slice of 0–100 by integer division. With 3 members, i
                // = 1 covers 33 to 66.
                BackgroundTaskContainer.EnterSubTask(this.Executor.BackgroundTaskID, 100 * i / this._Proxy.Items.Count, 100 * (i + 1) / this._Proxy.Items.Count);
                BackgroundTaskContainer.SetMessage(this.Executor.BackgroundTaskID, "        " + this._Rule.RuleName + "第" + (i + 1) + "步：" + this._Proxy[i].RuleName);
                RuleExecutor re = new RuleExecutor(
                                                            this._Proxy[i]
                                                            ,this._workingDate.FromDate
                                                            ,this._RunTimeInfo
                                                            ,this.Executor);
                // There is no try/finally here, so if a member throws, ExitSubTask, Normal and
                // SpentTime are not reached.
                n = n + re.Execute();
                BackgroundTaskContainer.ExitSubTask(this.Executor.BackgroundTaskID);
            }
            BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "执行结束：" + this._Rule.RuleName);

            this.ExecuteInfo.Normal(n);

            this.ExecuteInfo.SpentTime = Environment.TickCount - startTicks;
            return n;
        }
        protected override string GetInstanceID()
        {
            // Every proxy instance reports the empty-GUID text.
            Guid g = Guid.Empty;
            return g.ToString();
        }
    }
}
