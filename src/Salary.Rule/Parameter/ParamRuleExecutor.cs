/*
 * Runs a parameter-table rule: each target row takes values looked up in a parameter table
 * instance and writes them into the rule's value fields. The constructor calls init, which loads
 * the one settings row valid for the working date and the one table instance. If either is
 * missing, or the runtime context is empty, Execute returns 0. Execute checks that at least one
 * value column is set and then chooses a path by call type. Query updates target rows joined
 * directly to the table, while Group first sums the matching table rows per emp_id in a subquery.
 * A Query with a blank division also takes the Group path, and both paths share the cached
 * condition built by Where.
 */
using System;
using System.Text;
using Fetch.Common;
using Salary.Common;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.DataSqlHelper;

namespace Salary.Rule.Parameter
{
    class ParamRuleExecutor: RuleExecutorInstance
    {
        /// <summary>
        /// Holds the SQL cached by Where. Null means it is not built yet; an empty string is a
        /// valid cached result meaning there is no division condition.
        /// </summary>
        private string _where = null;
        /// <summary>
        /// When init returns false, Execute returns 0 without touching the database.
        /// </summary>
        private bool _NeedExecute;
		/// <summary>
		/// Set only when init finds exactly one settings row and one table instance. Later code
		/// reads them without null checks and runs only when _NeedExecute is true.
		/// </summary>
		private ParamRule _ParamRule;
		private ParameterInstance _Table;

        public ParamRuleExecutor(
            DataAccess.RuntimeInfo info
            ,TimeScope workingDate
            ,RuleData rule
            ,RuleExecutor executor
            ) : base(info, workingDate, rule, executor)
        {
            // init runs inside the constructor, so a TimeOverlapException thrown there propagates
            // out of construction.
            _NeedExecute = this.init();
        }

        private bool init()
        {
			// These are the settings rows of this rule valid in _workingDate. More than one is an
			// overlap error, and none records NoInstance and disables execution.
			ParamRule[] prs = ParamRuleDataAccess.SearchByRule(_Rule, _workingDate, _Context);
			if(prs.Length>1)
			{
                TimeOverlapException ex = new TimeOverlapException(prs);
                // The exception is recorded on ExecuteInfo and then also thrown.
                ExecuteInfo.Error(ex, string.Empty);

                throw ex;
			}

			if(prs.Length<1)
			{
				this.ExecuteInfo.NoInstance(_workingDate);
				return false;
			}

			if(prs.Length==1)
			{
				_ParamRule = prs[0];
				// RuleWhere is assigned before the context check below, so it is set even when
				// execution is disabled by that check.
				this.RuleWhere = _ParamRule.Condition;
			}

            // An empty runtime context marks the rule out of range and skips it. The settings
            // lookup has already run by then, so an overlap still throws.
            if (!_RunTimeInfo.IsNotNull(_Context))
            {
                this.ExecuteInfo.OutofRange();
                return false;
            }

			ParamRuleDataAccess.LoadDetail(_ParamRule,_Context);

			// The table instance is looked up by the runtime time, not by _workingDate. Several
			// instances are a time overlap and stop the run, as for the settings above.
			ParameterInstance[] tbs = ParameterInstanceDataAccess.SearchByParameter(_ParamRule.Param,_RunTimeInfo.Time, _Context);
			if(tbs.Length>1)
			{
                TimeOverlapException ex = new TimeOverlapException(tbs);
                ExecuteInfo.Error(ex, string.Empty);
                throw ex;
            }

			if(tbs.Length<1)
			{
				// A missing table instance is reported against _workingDate, although the search
				// used the runtime time.
				this.ExecuteInfo.NoInstance(_workingDate);
				return false;
			}

			if(tbs.Length==1)
				_Table = tbs[0];

            return true;
        }

        public override Int64 Execute()
        {
            if (!_NeedExecute)
                return 0;

            #region 有无有效的值列

            // Stops at the first value column that has a non-empty FieldName. i ends equal to
            // Vals.Length only when there is none; e.g. Vals = {null, entry with FieldName ""}
            // leaves i = 2.
            int i = 0;
            for (; i < this._ParamRule.Vals.Length; i++)
                if (_ParamRule.Vals[i] != null)
                    if (_ParamRule.Vals[i].FieldName != null && _ParamRule.Vals[i].FieldName != "")
                        break;

            if (i == _ParamRule.Vals.Length)
            {
                // This throw comes before the try below, so SpentTime is not set for it.
                Exception e = new Exception("参数表计算方法设置错误，至少应设置一个值列。");
                ExecuteInfo.Error(e, "");
                throw e;
            }

            #endregion

            #region 执行
            Int64 n = 0;
            ExecuteInfo.BeginTime = DateTime.Now;
            // SpentTime is the TickCount difference in milliseconds, computed in finally, so it is
            // set on success and on failure.
            Int64 startTicks = Environment.TickCount;
            try
            {
                // Any call type other than Query or Group leaves n at 0 and still reports
                // Normal(0).
                if (this._ParamRule.CallType == ParamCallType.Query)
                    n = ExecuteSearch();
                if (this._ParamRule.CallType == ParamCallType.Group)
                    n = ExecuteSum();

                ExecuteInfo.Normal(n);
            }
            catch (Exception e)
            {
                ExecuteInfo.Error(e, "");
                // The caught exception is logged first and then rethrown as the InnerException of
                // a new exception with an empty message.
                throw new Exception("", e);
            }
            finally
            {
                ExecuteInfo.SpentTime = Environment.TickCount - startTicks;
            }
            return n;
            #endregion
        }

        private Int64 ExecuteSearch()
        {
            #region 判定有无一个缺少刻度列的情况，如果是，则调用合计方式执行，否则执行查询方式执行。
            {
                int i;
                bool noDivValue = false;

                // A null division, or one whose Exp is exactly "", sends the call to ExecuteSum.
                // Where adds no value condition for such a division, so several table rows can
                // match; the sum path aggregates them per emp_id.
                for (i = 0; i < this._ParamRule.Divs.Length; i++)
                    if (_ParamRule.Divs[i] == null || _ParamRule.Divs[i].Exp == "")
                    {
                        noDivValue = true;
                        break;
                    }
                if (noDivValue)
                    return ExecuteSum();
            }
            #endregion

            #region 正常查询执行
            {
                int i = 0;

                UpdateCommand cmd = new UpdateCommand(
                    this
                    , "查表:" + _ParamRule.Param.Name
                    , this._workingDate
                    , this._Update);
                cmd.BackgroundTaskID = this.Executor.BackgroundTaskID;

                #region 按ID查询时，为其关联数据
                // A non-empty context clause on the update restricts target rows by joining to the
                // IDs of the runtime context. The level of that join is the lowest category among
                // the tables of the value columns.
                string update_context_clause = this._RunTimeInfo.Clause(_Update.Context);
                WhereBuilder where_builder = new WhereBuilder();
                if (update_context_clause != "")
                {
                    DataTableCategoryEnum lowest_table_category = DataTableCategoryEnum.Unknown;
                    for (i = 0; i < _ParamRule.Vals.Length; i++)
                        if (_ParamRule.Vals[i]!=null && _ParamRule.Vals[i].Table!=null)
                        {
                            // Takes the lowest category of the value columns that have a table, and
                            // stops early at Employee.
                            if (lowest_table_category == DataTableCategoryEnum.Unknown)
                                lowest_table_category=_ParamRule.Vals[i].Table.Category;

                            if (lowest_table_category > _ParamRule.Vals[i].Table.Category)
                                lowest_table_category = _ParamRule.Vals[i].Table.Category;

                            if (lowest_table_category == DataTableCategoryEnum.Employee)
                            {
                                break;
                            }
                        }

                    StringBuilder relation_to_target_table=new StringBuilder();
                    DataTable dt = null;
                    // Only Employee, Section and Department map to a table. Any other category
                    // leaves dt null, and then no context join is added.
                    if (lowest_table_category == DataTableCategoryEnum.Employee)
                        dt = DataTable.EmployeeUnFix;
                    if (lowest_table_category == DataTableCategoryEnum.Section)
                        dt = DataTable.Section;
                    if (lowest_table_category == DataTableCategoryEnum.Department)
                        dt = DataTable.DepartmentUnFix;

                    if (dt != null)
                    {
                        // QuickIDsSQL supplies a subquery of context IDs, aliased q and matched on
                        // every key field. With key fields A and B the condition is "A=q.A and
                        // B=q.B".
                        string d = string.Format("({0})", this._RunTimeInfo.QuickIDsSQL(dt, _Context, false));
                        for (i = 0; i < dt.KeyFields.Length; i++)
                        {
                            if (i > 0)
                                relation_to_target_table.Append(" and ");
                            relation_to_target_table.Append(dt.KeyFields[i].FieldName);
                            relation_to_target_table.Append("=q.");
                            relation_to_target_table.Append(dt.KeyFields[i].FieldName);
                        }
                        cmd.AddExtTable(d, "q");
                        where_builder.AddAnd(relation_to_target_table.ToString());
                    }
                }

                // The cached division conditions are ANDed after the context join, so both
                // restrictions apply.
                where_builder.AddAnd(this.Where);
                cmd.Where = new Expression(where_builder.ToString());
                #endregion

                #region 将刻度列关联到查询条件
                // Each division with a non-blank MatchExpression gets the alias ParamDivScale{i},
                // by index. Where names the same aliases, so this test and its indexing must stay
                // in step with Where and ExecuteSum.
                for (i = 0; i < this._ParamRule.Param.Divs.Count; i++)
                    if (_ParamRule.Param.Divs[i].MatchExpression != null && _ParamRule.Param.Divs[i].MatchExpression.Exp.Trim() != "")
                        cmd.AddExtTable("ParamDivScale", "ParamDivScale" + i);
                #endregion

                #region 设置值列
                // Value column i (0-based) is read from table column Val_(i+1); e.g. Vals[2] takes
                // TblName.Val_3. Null or nameless entries are skipped but still use up their
                // index.
                for (i = 0; i < this._ParamRule.Vals.Length; i++)
                    if (_ParamRule.Vals[i] != null)
                        if (_ParamRule.Vals[i].FieldName != null && _ParamRule.Vals[i].FieldName != "")
                            cmd.Set(_ParamRule.Vals[i]
                                , new Expression(_Table.TblName + ".Val_" + (i + 1))
                                );
                cmd.AddExtTable(_Table.TblName);
                #endregion
                BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "正在执行："+this._Rule.RuleName);
                Int64 n = cmd.Execute();
                BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "执行结束：" + this._Rule.RuleName);
                return n;
            }
            #endregion
        }

        /// <summary>
        /// Sums the matching parameter rows per employee in a grouped select, then updates target
        /// rows joined to that result by emp_id. Each value field takes the sum of its Val_n
        /// column.
        /// </summary>
        private Int64 ExecuteSum()
        {
            string update_context_clause = this._RunTimeInfo.Clause(_Update.Context);

            string s;
            string tbl;
            int i;
            WhereBuilder where_builder;
            string where;
            TableClause tables;
            // g starts as the group column and becomes the select list. Each value column appends
            // ",sum ( T.Val_n ) as Val_n".
            string g = "emp_id";

            #region 预先的处理 where等
            i = 0;

            where_builder = new WhereBuilder();
            where_builder.AddAnd(update_context_clause);
            where_builder.AddAnd(this.Where);
            where = where_builder.EndString();

            tables = new TableClause();
            // The FROM list is built from the tables the TableClause collects from the where text
            // and from emp_id, with the parameter table appended by name.
            tables.AddTable(where);
            tables.AddTable("emp_id");

            tbl = tables.FromTableString() + "," + _Table.TblName;

            #region 刻度列

            // These are the same ParamDivScale{i} aliases that ExecuteSearch adds, because Where
            // refers to them.
            for (i = 0; i < this._ParamRule.Param.Divs.Count; i++)
                if (this._ParamRule.Param.Divs[i].MatchExpression != null && this._ParamRule.Param.Divs[i].MatchExpression.Exp.Trim() != "")
                    tbl = tbl + ",ParamDivScale as ParamDivScale" + i;

            #endregion

            #region 值列
            for (i = 0; i < this._ParamRule.Vals.Length; i++)
                if (_ParamRule.Vals[i]!=null)
                    if(_ParamRule.Vals[i].FieldName!=null && _ParamRule.Vals[i].FieldName != "")
                        g=g+",sum ( "+_Table.TblName+".Val_"+(i+1)+" )"
                            +" as Val_"+(i+1);
            #endregion

            // Relation, time and version conditions for the collected tables are tied to
            // _workingDate and to the update's context.
            where_builder.AddAnd(tables.BuildRelationSql());
            where_builder.AddAnd(tables.BuildTimeSql(_workingDate,_Update.Context));
            where_builder.AddAnd(tables.BuildVersionSql(_workingDate, _Update.Context));
            s = "select " + g + " from " + tbl + where_builder.EndString()
                + " group by emp_id";
            // AttachFieldPrefix is applied to the fully assembled statement.
            s = tables.AttachFieldPrefix(s);
            
            #endregion

            UpdateCommand cmd = new UpdateCommand(
                this
                , "查表:" + _ParamRule.Param.Name
                , this._workingDate
                , this._Update);

            // The grouped select becomes derived table cc, and target rows are matched to it on
            // emp_id.
            cmd.AddExtTable("("+s+")", "cc");
            cmd.Where = new Expression("emp_id = cc.emp_id");
            #region 设置值列
            for (i = 0; i < this._ParamRule.Vals.Length; i++)
                if (_ParamRule.Vals[i] != null)
                    if (_ParamRule.Vals[i].FieldName != null && _ParamRule.Vals[i].FieldName != "")
                        cmd.Set(_ParamRule.Vals[i]
                                , new Expression("cc.Val_" + (i + 1))
                                );
            #endregion
            BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "正在执行：" + this._Rule.RuleName);
            Int64 n = cmd.Execute();
            BackgroundTaskContainer.SetMessage(Executor.BackgroundTaskID, "执行结束：" + this._Rule.RuleName);
            return n;
        }

        /// <summary>
        /// Builds the division condition once and caches it. For a MatchExpression containing {1},
        /// the pattern is used only when the rule's division has an expression; other patterns are
        /// always used, with {0} filled by the alias. Each matched division then joins its scale
        /// row by division ID to table column div_(i+1), using Scale_N for Int and Scale_C
        /// otherwise. Divisions without a pattern compare the rule's division SQL directly with
        /// div_(i+1).
        /// </summary>
        private string Where
        {
            get
            {
                if (_where != null)
                    return _where;

                string s = "";

                // For any other call type the condition stays empty.
                if (_ParamRule.CallType == ParamCallType.Query
                    || _ParamRule.CallType == ParamCallType.Group)
                {
                    for (int i = 0; i < this._ParamRule.Divs.Length; i++)
                        if (this._ParamRule.Param.Divs[i].MatchExpression != null && this._ParamRule.Param.Divs[i].MatchExpression.Exp.Trim() != "")
                        {
                            if (this._ParamRule.Param.Divs[i].MatchExpression.Exp.IndexOf("{1}") >= 0)
                            {
                                if (this._ParamRule.Divs[i] != null && this._ParamRule.Divs[i].Exp.Trim() != "")
                                {
                                    if (s != "")
                                        s = s + " and ";
                                    // {0} becomes the alias and {1} the rule's division SQL. For
                                    // example, a pattern "{0}.x<{1}" with i = 2 yields
                                    // "ParamDivScale2.x<" followed by that SQL.
                                    s = s + string.Format(
                                            this._ParamRule.Param.Divs[i].MatchExpression.ToSql(this._Context)
                                            , "ParamDivScale" + i
                                            , this._ParamRule.Divs[i].ToSql(this._Context)
                                    );
                                    
                                }
                            }
                            else
                            {
                                if (s != "")
                                    s = s + " and ";
                                s = s + string.Format(
                                        this._ParamRule.Param.Divs[i].MatchExpression.ToSql(this._Context)
                                        , "ParamDivScale" + i
                                );
                            }
                            // These joins are added even when the placeholder condition was
                            // skipped.
                            if (s != "")
                                s = s + " and ";
                            // For i = 1, Int type and table T this appends
                            // "ParamDivScale1.param_div_id=<ID> and ParamDivScale1.Scale_N =
                            // T.div_2".
                            s = s
                                + "ParamDivScale" + i + ".param_div_id=" 
                                    + this._ParamRule.Param.Divs[i].ID;
                            s = s + " and "
                                + "ParamDivScale" + i;
                            if (this._ParamRule.Param.Divs[i].DataType == SupportedType.Int)
                                s = s + ".Scale_N = ";
                            else
                                s = s + ".Scale_C = ";
                            s = s + _Table.TblName;
                            s = s + ".div_";
                            s = s + (i + 1);
                        }
                        else
                            if (this._ParamRule.Divs[i] != null && this._ParamRule.Divs[i].Exp.Trim() != "")
                            {
                                if (s != "")
                                    s = s + " and ";
                                // Without a match pattern the division value must equal the
                                // table's div column exactly.
                                s = s + this._ParamRule.Divs[i].ToSql(this._Context);
                                s = s + "=";
                                s = s + _Table.TblName;
                                s = s + ".div_";
                                s = s + (i + 1);
                            }
                }

                _where = s;

                return this._where;
            }
        }
        /// <summary>
        /// Returns the settings ID, or the empty-GUID text when init found no settings row.
        /// </summary>
        protected override string GetInstanceID()
        {
            if (_ParamRule != null)
                return _ParamRule.ID;

            Guid g = Guid.Empty;
            return g.ToString();
        }
    }
}
