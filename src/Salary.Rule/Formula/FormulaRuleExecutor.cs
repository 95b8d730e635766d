/*
 * Runs a formula rule for one working time scope. At construction it finds the single version of
 * the formula valid in that scope, fails on overlapping versions and loads its steps. Execute then
 * issues one UpdateCommand per step, setting the formula's target field to the step's expression
 * wherever the step's condition holds. When the runtime supplies a quick-id filter, each update is
 * joined to that subquery as alias q. Progress and results are reported to the background task
 * container and ExecuteInfo.
 */
using System;
using Salary.Common;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.DataAccess;

namespace Salary.Rule.Formula
{
	/// <summary>
	/// FormulaRuleExecutor 的摘要说明。
	/// </summary>
	class FormulaRuleExecutor :RuleExecutorInstance
	{
		private bool _NeedExecute;
		private FormulaRule _Formula;
		
		public FormulaRuleExecutor(RuntimeInfo info, TimeScope workingDate,RuleData rule,RuleExecutor executor):
			base(info,workingDate,rule,executor)
		{
			// Decided once here, so Execute does nothing when no version applies or the runtime
			// check fails.
			_NeedExecute = init();
		}

		/// <summary>
		/// 第一次初始化。如果有错误，则会抛出Exception
		/// </summary>
		/// <returns>表示是否真正需要装入公式</returns>
		private bool init()
		{
			// More than one version in scope is logged and thrown as TimeOverlapException. None is
			// logged as NoInstance and gives false. The rule's condition becomes RuleWhere only
			// when exactly one version is found.
			FormulaRule[] rules = FormulaDataAccess.SearchByRule(_Rule,_workingDate,_Context);
			//检测出大于1的情况，则认为是错误的
			if(rules.Length > 1)
			{
				Salary.Common.Time.TimeOverlapException e = new TimeOverlapException(rules);
				ExecuteInfo.Error(e,""); 
				throw e;
			}
			if(rules.Length < 1)
			{
				ExecuteInfo.NoInstance(this._workingDate);
				return false;
			}
			if(rules.Length == 1)
			{
				this._Formula = rules[0];	

					RuleWhere = _Formula.Condition;
			}
			//运行时检测
			if(! this._RunTimeInfo.IsNotNull(_Context))
			{
				ExecuteInfo.OutofRange();
				return false;
			}
			FormulaDataAccess.LoadDetail(this._Formula,this._Context);
			return true;
		}

		public override long Execute()
		{
			if(! _NeedExecute)
				return 0;

			Guid taskID = Executor.BackgroundTaskID;

			Fetch.Common.BackgroundTaskContainer.SetMessage(taskID,"正在执行："+this._Rule.RuleName+"，共"+ this._Formula.Items.Count+"步");
			
			long count=0;

			ExecuteInfo.BeginTime = System.DateTime.Now;
			long tickCount = System.Environment.TickCount;

			try
			{
				string quick =this._RunTimeInfo.Clause(this._Update.Context);
							
				string quickWhere="";
				//生成带Where关联的子查询
				Fetch.Common.WhereBuilder where=new Fetch.Common.WhereBuilder();
				// Joins the target table to q on every key field. For example, with keys A and B
				// on table T the join is "T.A=q.A and T.B=q.B".
				if(quick!="")//存在快速id过滤的表
				{
					System.Text.StringBuilder joinBuilder=new System.Text.StringBuilder();
					quickWhere=string.Format("({0})",this._RunTimeInfo.QuickIDsSQL(this._Formula.Field.Table,this._Context,false));
					for(int i=0;i<this._Formula.Field.Table.KeyFields.Length;i++)
					{
						if(i>0)
							joinBuilder.Append(" and ");
						joinBuilder.Append(this._Formula.Field.Table.TableName);
						joinBuilder.Append(".");
						joinBuilder.Append(this._Formula.Field.Table.KeyFields[i].FieldName);
						joinBuilder.Append("=q.");
						joinBuilder.Append(this._Formula.Field.Table.KeyFields[i].FieldName);
					}
					where.AddAnd(joinBuilder.ToString());
				}
				
				Fetch.Common.BackgroundTaskContainer.SetPercent(Executor.BackgroundTaskID,0);
				for(int i=0;i<this._Formula.Items.Count;i++)
				{
					// A fresh builder is made for each step and seeded with the shared join, so
					// one step's condition does not carry into the next.
					Fetch.Common.WhereBuilder de=new Fetch.Common.WhereBuilder();
					de.AddAnd(where);//每次重新设置,根据优化的where

					UpdateCommand uc=new UpdateCommand(this,_Formula.Items[i].Description, this._workingDate, this._Update);
							
					string deWhere = this._Formula.Items[i].Condition.Exp;
					if(quick!="")
						uc.AddExtTable(quickWhere,"q");
					de.AddAnd(deWhere);
							
					uc.Where = new Expression(de.ToString());

					uc.Set(this._Formula.Field,this._Formula.Items[i].Exp);
					// Each step gets an equal slice of the percentage, using integer division. For
					// example, with 4 steps, step i=1 covers 25 to 50.
					Fetch.Common.BackgroundTaskContainer.EnterSubTask(Executor.BackgroundTaskID,100*i/this._Formula.Items.Count,100*(i+1)/this._Formula.Items.Count);
					Fetch.Common.BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID,"正在执行："+_Rule.RuleName+"的第"+(i+1)+"步骤 "+ _Formula.Items[i].Description);
					// Sums the values that each step's update returns.
					count +=  uc.Execute() ;
					Fetch.Common.BackgroundTaskContainer.ExitSubTask(Executor.BackgroundTaskID);
							
				} 
				this.ExecuteInfo.Normal(count);
				Fetch.Common.BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID,"执行完毕："+this._Rule.RuleName);
			}
			catch(Exception ex)
			{
				// Logs the error, then rethrows it wrapped with an empty message.
				this.ExecuteInfo.Error(ex,"");
				throw new Exception("",ex);				
			}
			finally
			{
				// Records the elapsed ticks even when a step fails.
				ExecuteInfo.SpentTime = System.Environment.TickCount - tickCount;
			}
			return count;
		}


		/// <summary>
		/// Returns the empty-Guid string when no version was found during init.
		/// </summary>
		protected override string GetInstanceID()
		{
			if(this._Formula != null)
				return this._Formula.ID;
			else
				return Guid.Empty.ToString();
		}
	}
}
