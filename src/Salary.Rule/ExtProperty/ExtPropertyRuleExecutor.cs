/*
 * Runs one extended-property rule over a working period. The constructor finds the single
 * ExtPropertyRule valid in that period. Execute then builds SQL from its external table, filter
 * and set items and runs up to two UpdateCommands: one resets the target fields for employees with
 * no current external row, and one copies values from a derived table joined on emp_id. AccessMode
 * 1 groups rows per employee, 2 and 3 take the row with the largest or smallest KeyField, and any
 * mode above 0 enables the reset. Progress goes to BackgroundTaskContainer in two halves, results
 * to ExecuteInfo.
 */
using System;
using Fetch.Common;
using Salary.DataAccess;
using Salary.Common;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Common.DataSqlHelper;
using Salary.Common.Context;

namespace Salary.Rule.ExtProperty
{
	class ExtPropertyRuleExecutor:RuleExecutorInstance
	{
		/// <summary>
		/// False when init found no instance or the runtime check failed; Execute then returns 0
		/// without touching the database.
		/// </summary>
		bool _NeedExecute;
		ExtPropertyRule _EP;
		public ExtPropertyRuleExecutor(RuntimeInfo info, TimeScope workingDate, RuleData rule,RuleExecutor executor):
			base(info,workingDate,rule,executor)
		{
			_NeedExecute = init();
		}
		/// <summary>
		/// More than one rule in the period is an overlap, which is logged and thrown; none means
		/// no instance. The set items are reloaded only after the runtime check passes.
		/// </summary>
		private bool init()
		{
			ExtPropertyRule[] rules = ExtPropertyDataAccess.SearchByRule(_Rule,_workingDate,_Context);
			if(rules.Length>1)
			{
				Salary.Common.Time.TimeOverlapException e = new Salary.Common.Time.TimeOverlapException(rules);
				ExecuteInfo.Error(e,"");
				throw e;
			}
			if(rules.Length<1)
			{
				ExecuteInfo.NoInstance(_workingDate);
				return false;
			}

			if(rules.Length==1)
			{
				_EP = rules[0];
				RuleWhere = _EP.Condition;
			}

			if(!_RunTimeInfo.IsNotNull(_Context))
			{
				ExecuteInfo.OutofRange();
				return false;
			}

			ExtPropertyDataAccess.LoadDetail(_EP,_Context);
			return true;
		}
		/// <summary>
		/// AddFilter ANDs the given text onto the current filter through WhereBuilder and replaces
		/// Filter with the result. Any other parameter goes to the base class.
		/// </summary>
		public override void AttachParameter(string paramName, string paramValue)
		{
			if(paramName=="AddFilter")
			{
				Fetch.Common.WhereBuilder wb = new Fetch.Common.WhereBuilder();
				wb.AddAnd(_EP.Filter.Exp);
				wb.AddAnd(paramValue);
				_EP.Filter= new Expression(wb.ToString());
			}
			else
				base.AttachParameter(paramName,paramValue);
		}
		public override long Execute()
		{
			if(!_NeedExecute) return 0;
			long rows=0;

			ExecuteInfo.BeginTime = System.DateTime.Now;
			int startTickCount = Environment.TickCount;
			try
			{
				// Employee restriction from the runtime info, used inside each subquery and again
				// in the reset condition.
				string whereCondition = _RunTimeInfo.Clause(_Update.Context);
				string fromClause = "";
				string clearWhere = null;
				
				// AccessMode 0 leaves clearWhere null and fromClause empty, so nothing is updated
				// and 0 is returned. A mode above 3 runs only the reset.
				if(_EP.AccessMode>0)
				{
					TableClause tc = new TableClause();
					string selectClear = "select "+ _EP.ExtProperty.PhyTableName +".emp_id" ;

					// Subquery of employees with an external row valid on the current date
					// (implement_date on or before it, disable_date on or after it) that passes
					// the filter. A TableClause fed this text supplies relation, time and version
					// conditions and the extra FROM tables.
					string whereClear = whereCondition;
					if(whereClear!="") whereClear+= " and ";
					whereClear = whereClear + " emp_id="+_EP.ExtProperty.PhyTableName+".emp_id " +
						" and "+_EP.ExtProperty.PhyTableName+".implement_date <="+_Context.db.DBString(TimeController.CurrentDate(_Context))+ 
						" and "+_EP.ExtProperty.PhyTableName+".disable_date >="+_Context.db.DBString(TimeController.CurrentDate(_Context));

					if(_EP.Filter!=null && _EP.Filter.Exp!=null && _EP.Filter.Exp.Trim()!="")
						whereClear = whereClear + " and ("+_EP.Filter.ToSql(_Update.Context)+")";
					tc.AddTable(whereClear);
				
					string allwhereClear = tc.BuildRelationSql();
					if(allwhereClear!="")
						whereClear = whereClear + " and "+allwhereClear;
					
					allwhereClear = tc.BuildTimeSql(_workingDate,_Update.Context);
					if(allwhereClear!="")
						whereClear = whereClear + " and "+allwhereClear;
					allwhereClear = tc.BuildVersionSql(_workingDate,_Update.Context);
					if(allwhereClear!="")
						whereClear = whereClear + " and "+allwhereClear;
				
					clearWhere = selectClear +
						" from " +
						_EP.ExtProperty.PhyTableName + ","+ tc.FromTableString() +
						" where " + whereClear;

					// Reset targets are employees missing from that subquery, still limited by
					// whereCondition.
					clearWhere = "emp_id not in ("+ clearWhere +")";
					clearWhere = tc.AttachFieldPrefix(clearWhere);
					
					if(whereCondition!="")
						clearWhere = clearWhere + " and ( " +whereCondition+" )";
				}

				// One row per employee. Each item's expression is selected as ext_f_ plus its
				// position, so two items give ext_f_0 and ext_f_1, and the expressions must be
				// valid under group by emp_id.
				if(_EP.AccessMode==1)
				{
					//begin accessmode==sum
					TableClause tc2 = new TableClause();
					string selectStr2 = "select "+ _EP.ExtProperty.PhyTableName +".emp_id";
					foreach(Salary.Rule.Common.SetItem r  in _EP.ValueSettings)
					{
						selectStr2 = selectStr2 + "," +r.Exp.ToSql(_Update.Context)+" as ext_f_"+_EP.ValueSettings.IndexOf(r);
						tc2.AddTable(r.Field);
					}
					string whereStr2 = whereCondition;
						if(whereStr2!="") whereStr2+= " and ";
						whereStr2 = whereStr2 + " emp_id="+_EP.ExtProperty.PhyTableName+".emp_id " +
						" and "+_EP.ExtProperty.PhyTableName+".implement_date <="+_Context.db.DBString(TimeController.CurrentDate(_Context))+ 
						" and "+_EP.ExtProperty.PhyTableName+".disable_date >="+_Context.db.DBString(TimeController.CurrentDate(_Context));


					if(_EP.Filter!=null && _EP.Filter.Exp!=null && _EP.Filter.Exp.Trim()!="")
						whereStr2 = whereStr2 + " and ("+_EP.Filter.ToSql(_Update.Context)+")";
					tc2.AddTable(whereStr2);
					tc2.AddTable(selectStr2);

					string allwhere2 = tc2.BuildRelationSql();
					if(allwhere2!="")
						whereStr2 = whereStr2 + " and "+allwhere2;
					
					allwhere2 = tc2.BuildTimeSql(_workingDate,_Update.Context);
					if(allwhere2!="")
						whereStr2 = whereStr2 + " and "+allwhere2;
					allwhere2 = tc2.BuildVersionSql(_workingDate,_Update.Context);
					if(allwhere2!="")
						whereStr2 = whereStr2 + " and "+allwhere2;

					fromClause = selectStr2 +
						" from " +
						_EP.ExtProperty.PhyTableName + ","+ tc2.FromTableString() +
						" where " + whereStr2+
						" group by " + _EP.ExtProperty.PhyTableName+".emp_id";
					fromClause = tc2.AttachFieldPrefix(fromClause);
				}

				// The inner query finds each employee's largest (mode 2) or smallest (mode 3)
				// KeyField. The outer query joins the external table back on emp_id and that key
				// to select the item expressions from the chosen row.
				if(_EP.AccessMode==2 || _EP.AccessMode==3)
				{
					//begin accessmode==max or min
					TableClause tc3 = new TableClause();
					string selectStr3 = "select "+ _EP.ExtProperty.PhyTableName +".emp_id";
					string whereStr3 = whereCondition;
					if(whereStr3!="") whereStr3+= " and ";
					whereStr3 = whereStr3 + " emp_id="+_EP.ExtProperty.PhyTableName+".emp_id " +
						" and "+_EP.ExtProperty.PhyTableName+".implement_date <="+_Context.db.DBString(TimeController.CurrentDate(_Context))+ 
						" and "+_EP.ExtProperty.PhyTableName+".disable_date >="+_Context.db.DBString(TimeController.CurrentDate(_Context));

					if(_EP.Filter!=null && _EP.Filter.Exp!=null && _EP.Filter.Exp.Trim()!="")
						whereStr3 = whereStr3 + " and ("+_EP.Filter.ToSql(_Update.Context)+")";
					foreach(Salary.Rule.Common.SetItem r  in _EP.ValueSettings)
						selectStr3 = selectStr3 + "," +r.Exp.ToSql(_Context)+" as ext_f_"+_EP.ValueSettings.IndexOf(r);
					tc3.AddTable(whereStr3);
					tc3.AddTable(selectStr3);

					string selectStr3_1 = "select "+ _EP.ExtProperty.PhyTableName +".emp_id,";
					if(_EP.AccessMode==2)
						selectStr3_1 = selectStr3_1 + "max(" +_EP.ExtProperty.KeyField+") as keyvalue";
					if(_EP.AccessMode==3)
						selectStr3_1 = selectStr3_1 + "min(" +_EP.ExtProperty.KeyField+") as keyvalue";
					// Built from the rule ID with hyphens removed, e.g. ID ab-12 gives ext_2_ab12.
					string AliasName = "ext_2_" + _EP.ID.Replace("-","");

					fromClause = selectStr3_1 +
						" from " +
						_EP.ExtProperty.PhyTableName + ","+ tc3.FromTableString() +
						" where " + whereStr3+
						" group by " + _EP.ExtProperty.PhyTableName+".emp_id";
					
					fromClause = selectStr3 +
						" from " +
						_EP.ExtProperty.PhyTableName + ",("+fromClause +") as " + AliasName +
						" where " + _EP.ExtProperty.PhyTableName+".emp_id="+AliasName+".emp_id and " +
						_EP.ExtProperty.PhyTableName + "." + _EP.ExtProperty.KeyField + "="+AliasName+".keyvalue";
					
					fromClause = tc3.AttachFieldPrefix(fromClause);
				}


				BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID,"正在执行："+this._Rule.RuleName);
				BackgroundTaskContainer.EnterSubTask(Executor.BackgroundTaskID,1,50);
				// Reset step: Int and Decimal fields are set to 0, all other types to null.
				if(clearWhere!=null)
				{
					UpdateCommand update = new UpdateCommand(this,"清零",_workingDate,_Update);
					for(int i=0;i<_EP.ValueSettings.Count;i++)
						if(_EP.ValueSettings[i].Field.DataType==Salary.Common.Field.SupportedType.Int ||
							_EP.ValueSettings[i].Field.DataType == Salary.Common.Field.SupportedType.Decimal)
							update.Set(_EP.ValueSettings[i].Field, new Expression("0"));
						else
							update.Set(_EP.ValueSettings[i].Field, new Expression("null"));
					update.Where = new Expression(clearWhere);
					rows = update.Execute();
				}
				BackgroundTaskContainer.ExitSubTask(Executor.BackgroundTaskID);

				BackgroundTaskContainer.EnterSubTask(Executor.BackgroundTaskID,51,100);
				// Compute step: item i takes column ext_f_i of the derived table, which is aliased
				// ext_ plus the hyphen-free ID and matched on emp_id. When both steps run, rows
				// keeps only this update's count.
				if(fromClause!="")
				{
					UpdateCommand updateC = new UpdateCommand(this,"计算",_workingDate,_Update);
					for(int i=0;i<_EP.ValueSettings.Count;i++)
						updateC.Set(_EP.ValueSettings[i].Field, new Expression("ext_" + _EP.ID.Replace("-","")+".ext_f_"+i));
					
					updateC.AddExtTable("("+fromClause+")","ext_" + _EP.ID.Replace("-",""));

					updateC.Where = new Expression("emp_id = ext_" + _EP.ID.Replace("-","")+".emp_id");
					rows = updateC.Execute();
				}
				BackgroundTaskContainer.ExitSubTask(Executor.BackgroundTaskID);
				BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID,"执行结束："+this._Rule.RuleName);
				ExecuteInfo.Normal(rows);
			}
			catch(Exception e)
			{
				ExecuteInfo.Error(e,"");
				throw new Exception("",e);
			}
			finally
			{
				// Elapsed milliseconds, recorded on both success and failure.
				ExecuteInfo.SpentTime = System.Environment.TickCount - startTickCount;
			}
			return rows;
		}

		/// <summary>
		/// Guid.Empty string when no instance was found.
		/// </summary>
		protected override string GetInstanceID()
		{
			return  _EP==null ? Guid.Empty.ToString() : _EP.ID;
		}
	}
}
