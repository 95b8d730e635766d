/*
 * Runs one complex rule for a working period as a single set-based update. The constructor's init
 * picks the one ComplexRule valid for the period, and the one instance of each parameter table
 * valid at run time. When either is missing, Execute returns 0; when there is an overlap, init
 * throws. Execute builds a SELECT that yields the target table's key fields plus one ext_field
 * column per value setting. UpdateCommand joins that SELECT back on those keys and copies each
 * ext_field into its field.
 */
using System;

using Fetch.Common;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.DataSqlHelper;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Common.Time;

using Salary.DataAccess;
using Salary.Rule.Common;
using Salary.Rule.Parameter;

using Salary.DataConfig.Field;

namespace Salary.Rule.Complex
{
    /// <summary>
    /// 自定义逻辑算法执行器
    /// </summary>
    class ComplexRuleExecutor : RuleExecutorInstance
    {
        /// <summary>
        /// False when init found nothing to run, so Execute returns 0 without touching data.
        /// </summary>
        bool _NeedExecute;
        ComplexRule _CR;
        public ComplexRuleExecutor(RuntimeInfo info, TimeScope workingDate, RuleData rule, RuleExecutor executor)
            : base(info, workingDate, rule, executor)
        {
            // init runs during construction, so a time overlap surfaces as an exception from the
            // constructor.
            _NeedExecute = init();
        }
        bool init()
        {
            ComplexRule[] comps = ComplexDataAccess.SearchByRule(this._Rule, this._workingDate, _Context);
            // Two or more complex rules valid in the same period are an overlap; it is logged and
            // then thrown.
            if (comps.Length > 1)
            {
                Salary.Common.Time.TimeOverlapException exception = new Salary.Common.Time.TimeOverlapException(comps);
                ExecuteInfo.Error(exception, "");
                throw exception;
            }

            if (comps.Length < 1)
            {
                ExecuteInfo.NoInstance(this._workingDate);
                return false;
            }

            if (comps.Length == 1)
            {
                this._CR = comps[0];
                // The rule's Condition becomes the base executor's RuleWhere.
                this.RuleWhere = this._CR.Condition;
            }
            // When the run-time info fails its IsNotNull check, the run is logged as out of range
            // and skipped.
            if (this._RunTimeInfo.IsNotNull(_Context) == false)
            {
                ExecuteInfo.OutofRange();
                return false;
            }
            // Details are reloaded so that every table has its Parameter before the instance
            // lookup below.
            ComplexDataAccess.LoadDetail(_CR, _Context);
            for (int i = 0; i < _CR.Tables.Count; ++i)
            {
                // Each parameter table needs exactly one instance valid at the run time, because
                // its physical table name goes into the FROM list. Several are a time overlap and
                // stop the run.
                ParameterInstance[] enums = Rule.Parameter.ParameterInstanceDataAccess.SearchByParameter(_CR.Tables[i].Table, _RunTimeInfo.Time, _Context);
                if (enums.Length > 1)
                {
                    TimeOverlapException exception = new TimeOverlapException(enums);
                    ExecuteInfo.Error(exception, String.Empty);
                    throw exception;
                }
                if (enums.Length < 1)
                {
                    ExecuteInfo.NoInstance(this._workingDate);
                    return false;
                }
                if (enums.Length == 1)
                    _CR.Tables[i].PhyTableName = enums[0].TblName;
            }
            return true;
        }
        public override void AttachParameter(string paramName, string paramValue)
        {   
            base.AttachParameter(paramName, paramValue);
        }
        /// <summary>
        /// Returns the count from UpdateCommand.Execute, or 0 when init ruled the run out.
        /// </summary>
        public override long Execute()
        {

            if (_NeedExecute == false)
                return 0;
            long rv = 0;
            ExecuteInfo.BeginTime = DateTime.Now;
            
            int Ticks = System.Environment.TickCount;
            try
            {
                // The WHERE joins with AND the run-time clause, the rule's own where clause and
                // each parameter table's relation condition.
                string _AttachedWhere = this._RunTimeInfo.Clause(this._Update.Context);
                string from = "";
                Fetch.Common.WhereBuilder whereExp = new Fetch.Common.WhereBuilder();
                whereExp.AddAnd(_AttachedWhere);
                whereExp.AddAnd(_CR.WhereClause.Exp);
                for (int i = 0; i < _CR.Tables.Count; ++i)
                {
                    // Each parameter table is appended as ", physical as alias"; for example,
                    // physical name T1 with alias p adds ",T1 as p". The leading comma lets the
                    // text follow tableClause's FROM list.
                    from += "," + _CR.Tables[i].PhyTableName + " as " + _CR.Tables[i].Alias;
                    whereExp.AddAnd(_CR.Tables[i].Relation.Exp);
                }

                // tableClause is given the combined condition text and, further down, the key
                // field names. From them it supplies the FROM list, the relation, time and version
                // conditions, and the field prefixes.
                TableClause tableClause = new TableClause();
                tableClause.AddTable(whereExp.ToString());
                whereExp.AddAnd(tableClause.BuildRelationSql());
                whereExp.AddAnd(tableClause.BuildTimeSql(this._workingDate,_Update.Context));
                whereExp.AddAnd(tableClause.BuildVersionSql(this._workingDate,_Update.Context));
                DataTableCategoryEnum target = DataTableCategoryEnum.None;
                // Any item whose category compares above None overwrites target, so target ends as
                // the last such category; EmployeeUnFix ends the scan. For example, Section then
                // DepartmentUnFix gives DepartmentUnFix, while Section, EmployeeUnFix,
                // DepartmentUnFix gives EmployeeUnFix.
                for (int i = 0; i < _CR.ValueSettings.Count; ++i)
                {
                    if (_CR.ValueSettings[i] != null && _CR.ValueSettings[i].Field.Table != null)
                    {
                        if (target == DataTableCategoryEnum.None)
                            target = _CR.ValueSettings[i].Field.Table.Category;
                        if (target > DataTableCategoryEnum.None)
                            target = _CR.ValueSettings[i].Field.Table.Category;
                        if(target==DataTableCategoryEnum.EmployeeUnFix)
                            break;
                    }
                }
                // Only these three categories map to a table, and the key loops below read its
                // KeyFields.
                DataTable targetTable = null;
                if (target == DataTableCategoryEnum.EmployeeUnFix)
                    targetTable = DataTable.EmployeeUnFix;
                if (target == DataTableCategoryEnum.Section)
                    targetTable = DataTable.Section;
                if (target == DataTableCategoryEnum.DepartmentUnFix)
                    targetTable = DataTable.DepartmentUnFix;

                // The select list is the key fields followed by each value expression as
                // ext_field0, ext_field1 and so on, in value-setting order.
                string selectExp = "Select ";
                for (int i = 0; i < targetTable.KeyFields.Length; ++i)
                {
                    if (i > 0)
                        selectExp += ",";
                    selectExp += targetTable.KeyFields[i].FieldName;
                    tableClause.AddTable(targetTable.KeyFields[i].FieldName);
                }
                for (int i = 0; i < _CR.ValueSettings.Count; ++i)
                    selectExp += "," + _CR.ValueSettings[i].Exp.ToSql(this._Context) + " as ext_field" + i;
                selectExp += " from " + tableClause.FromTableString() + from;
                selectExp += whereExp.EndString();
                // Access mode 2 groups by the key fields, so the expressions must be aggregates
                // that yield one row per key.
                if (_CR.AccessMode == 2)
                {
                    selectExp += " group by ";
                    for (int i = 0; i < targetTable.KeyFields.Length; ++i)
                    {
                        if (i > 0)
                            selectExp += ",";
                        selectExp += targetTable.KeyFields[i].FieldName;
                    }
                }
                // Field prefixes are added last, to the whole statement, so every part built above
                // receives them.
                selectExp = tableClause.AttachFieldPrefix(selectExp);

                UpdateCommand uc = new UpdateCommand(this, this._CR.Rule.RuleName, this._workingDate, this._Update);
                // The built SELECT becomes a derived table named ext_table, which the key equality
                // below and the ext_field names refer to.
                uc.AddExtTable("(" + selectExp + ")", "ext_table");
                string whereString = "";
                // For example, keys A and B give "A=ext_table.A and B=ext_table.B".
                for (int i = 0; i < targetTable.KeyFields.Length; ++i)
                {
                    if (i > 0)
                        whereString += " and ";
                    whereString += targetTable.KeyFields[i].FieldName + "=ext_table." + targetTable.KeyFields[i].FieldName;
                }
                uc.Where = new Expression(whereString);
                for (int i = 0; i < _CR.ValueSettings.Count; ++i)
                {
                    // The index i pairs each target field with the ext_field column made from its
                    // own expression.
                    uc.Set(_CR.ValueSettings[i].Field, new Expression("ext_field"+ i));
                }
                uc.BackgroundTaskID = this.Executor.BackgroundTaskID;
                BackgroundTaskContainer.SetMessage(this.Executor.BackgroundTaskID, "正在执行：" + this._Rule.RuleName);
                rv = uc.Execute();
                ExecuteInfo.Normal(rv);
                BackgroundTaskContainer.SetMessage(this.Executor.BackgroundTaskID, "执行结束：" + this._Rule.RuleName);
            }
            catch (Exception e)
            {
                // The failure is logged before it is rethrown wrapped in a new Exception with an
                // empty message.
                ExecuteInfo.Error(e, "");
                throw new Exception("", e);
            }
            finally
            {
                // Elapsed milliseconds from TickCount are recorded even when the run fails.
                ExecuteInfo.SpentTime = System.Environment.TickCount - Ticks;
            }
            return rv;
        }
        /// <summary>
        /// Returns the empty-Guid string when init stopped before a complex rule was chosen.
        /// </summary>
        protected override string GetInstanceID()
        {
            if (_CR != null)
                return _CR.ID;
            else
                return Guid.Empty.ToString();
        }
    }
}
