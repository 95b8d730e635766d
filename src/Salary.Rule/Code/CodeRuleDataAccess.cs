/*
 * Static persistence for code calculation methods across three tables: CodeRule holds the main
 * row, CodeField holds read and write field names flagged 'r' or 'w', and CodeRefRule holds
 * referenced rule IDs. The Search methods fill only the main columns through LoadMainFromReader,
 * and LoadDetail must be called afterwards to fill fields, referenced rules and the Rule object.
 * Update, Insert and Delete all require a context with an open transaction, and they write child
 * rows by deleting and reinserting them.
 */
using System;
using System.Text;
using System.Data;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Rule.Common;


namespace Salary.Rule.Code
{
    /// <summary>
    /// 代码计算方法数据访问
    /// </summary>
    public class CodeRuleDataAccess
    {
        static CodeRuleDataAccess()
        {
        }

        /// <summary>
        /// 当前数据库的最大ID
        /// </summary>
        /// <returns></returns>
        private static int MAXID(Context context)
        {
            // A max over an empty table comes back as DBNull, which gives 1; otherwise the next
            // number is max plus one, e.g. 41 gives 42.
            int MaxID;
            object o = context.ExecuteScalar(@"select max(code_id) from CodeRule");
            if (o is DBNull)
                MaxID = 1;
            else
            {
                MaxID = (int)o;
                MaxID++;
            }
            return MaxID;
        }

        #region
        /// <summary>
        /// 填充中有关读取字段和写字段部分,来自表CodeField
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="idr"></param>
        private static void LoadFieldsFromReader(CodeRule code, IDataReader idr)
        {
            // Column 0 is the field name and column 1 the flag: "r" in any letter case goes to
            // ReadFields, any other non-null flag goes to WriteFields, and a null flag adds
            // nothing.
            DataField f = new DataField ();
            if (!idr.IsDBNull(0)) f.FieldName=idr.GetString(0);
            if (!idr.IsDBNull(1))
                if (idr.GetString(1).ToLower() == "r")
                    code.ReadFields.Add(f);
                else
                    code.WriteFields.Add(f);
        }

        /// <summary>
        /// 填充中有关引用的计算方法部分，来自表CodeRefRule
        /// </summary>
        /// <param name="code"></param>
        /// <param name="idr"></param>
        private static void LoadRefRulesFromReader(CodeRule code, IDataReader idr,Context context)
        {
            // Each non-null rule_id is read as Guid text and resolved to a full RuleData through
            // RuleDataAccess before it is added.
            if (!idr.IsDBNull(0))
            {
                RuleData r = RuleDataAccess.GetRuleDataByID(new Guid(idr.GetString(0)), context);
                code.RefRules.Add(r);
            }
        }

        /// <summary>
        /// 填充CodeRule的主题信息，来自CodeRule
        /// </summary>
        /// <param name="code"></param>
        /// <param name="idr"></param>
        private static void LoadMainFromReader(CodeRule code, IDataReader idr,Context context)
        {
            // The column indexes follow the select lists in the Search methods, from code_id
            // through code_parameters; code_id is trimmed and is read without a null check.
            code.ID = idr.GetString(0).Trim();
            if (!idr.IsDBNull(1)) code.RuleID = new Guid(idr.GetString(1));
            if (!idr.IsDBNull(2)) code.Name = idr.GetString(2);
            // A missing condition becomes " 1 = 1 ", which RuleWhere in RuleExecutorInstance
            // treats as no extra restriction once the spaces are removed.
            if (!idr.IsDBNull(3))
                code.Condition = new Expression(idr.GetString(3));
            else
                code.Condition = new Expression(" 1 = 1 ");

            if (!idr.IsDBNull(4)) code.ClassName = idr.GetString(4);
            if (!idr.IsDBNull(5)) code.DllFile = idr.GetString(5);
            // Missing begin and implement dates default to TimeController's current date, and
            // missing end and disable dates default to TimeController.MaxDate, so a loaded version
            // always has all four dates.
            if (idr.IsDBNull(6))
                code.Bgn_Date = TimeController.CurrentDate(context);
            else
                code.Bgn_Date = idr.GetDateTime(6);
            if (idr.IsDBNull(7))
                code.End_Date = TimeController.MaxDate();
            else
                code.End_Date = idr.GetDateTime(7);
            if (idr.IsDBNull(8))
                code.Implement_Date = TimeController.CurrentDate(context);
            else
                code.Implement_Date = idr.GetDateTime(8);
            if (idr.IsDBNull(9))
                code.Disable_Date = TimeController.MaxDate();
            else
                code.Disable_Date = idr.GetDateTime(9);
            if (idr.IsDBNull(10))
                code.ParametersString = "";
            else
                code.ParametersString = idr.GetString(10).Trim();
        }

        /// <summary>
        /// 获取细节信息
        /// </summary>
        /// <param name="code"></param>
        /// <param name="context"></param>
        public static void LoadDetail(CodeRule code, Context context)
        {
            // A null code is ignored; otherwise the rule, fields and referenced rules are loaded
            // in that order.
            if (code == null)
                return;

            // The field lists and RefRules are cleared before reload so a second call does not add duplicates.
            code.ReadFields.Clear();
            code.WriteFields.Clear();
            code.RefRules.Clear();
            // Going through the Rule setter means a stored rule that is not of the Code type makes
            // this throw.
            code.Rule = RuleDataAccess.GetRuleDataByID(code.RuleID, context);
            // Rows are sorted by flag and then by name, and each reader is closed before the next
            // query is run on the same context.
            context.ExecuteReader("select field_name ,read_write from CodeField where code_id=" + context.db.DBString(code.ID)+ " order by read_write,field_name");
            IDataReader idr = context.Reader;
            while (idr.Read())
                LoadFieldsFromReader(code, idr);
            idr.Close();

            context.ExecuteReader("Select rule_id from CodeRefRule where code_id=" + context.db.DBString(code.ID));
            idr = context.Reader;
            while (idr.Read())
                LoadRefRulesFromReader(code, idr, context);
            idr.Close();

        }
        /// <summary>
        /// 根据编号获得编号数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static CodeRule SearchByID(string id, Context context)
        {
            // Fills only the main columns, so fields and referenced rules stay empty until
            // LoadDetail; returns null when no row matches.
            CodeRule code = new CodeRule();
            context.ExecuteReader(@"select code_id,rule_id,code_desc,condition,code_class,code_dll,bgn_date,end_date,implement_date,disable_date,code_parameters from CodeRule where code_id=" + context.db.DBString(id));
            IDataReader idr = context.Reader;
            if (idr.Read())
            {
                LoadMainFromReader(code, idr, context);
                idr.Close();
                return code;
            }
            else
            {
                idr.Close();
                return null;
            }
        }
        /// <summary>
        /// 根据规则搜寻编号数据
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static CodeRule SearchFirstByRule(RuleData rule, Context context)
        {
            if (rule == null) return null;

            // Rows are ordered newest disable date first, then by begin and implement dates, and
            // only the top row is used.
            context.ExecuteReader(@"Select code_id,rule_id,code_desc,condition,code_class,code_dll,bgn_date,end_date,implement_date,disable_date,code_parameters  from CodeRule where rule_id=" + context.db.DBString(rule.ID) + " order by disable_date desc,bgn_date desc,implement_date desc");
            IDataReader idr = context.Reader;
            if (idr.Read())
            {
                CodeRule code = new CodeRule();
                LoadMainFromReader(code, idr, context);
                idr.Close();
                // The passed rule is attached through the Rule setter, which throws if its type is
                // not Code.
                code.Rule = rule;
                return code;
            }
            else
            {
                idr.Close();
                return null;
            }
        }

        /// <summary>
        /// 根据规则搜寻编号数据
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static CodeRule[] SearchByRule(RuleData rule, Context context)
        {
            if (rule == null) return null;
            // Returns every stored version in the same order as SearchFirstByRule, as an empty
            // array when there are none; null is returned only for a null rule, and Rule is not
            // attached to the results.
            context.ExecuteReader(@"Select  code_id,rule_id,code_desc,condition,code_class,code_dll,bgn_date,end_date,implement_date,disable_date,code_parameters from CodeRule where rule_id=" + context.db.DBString(rule.ID) + " order by disable_date desc,bgn_date desc,implement_date desc");
            IDataReader idr = context.Reader;
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            while (idr.Read())
            {
                CodeRule code = new CodeRule();
                LoadMainFromReader(code, idr, context);
                al.Add(code);
            }
            idr.Close();
            return (CodeRule[])al.ToArray(typeof(Salary.Rule.Code.CodeRule));
        }

        public static CodeRule[] SearchByRule(RuleData rule, TimeScope scope, Context context)
        {
            if (rule == null) return null;
            // The scope adds time and version conditions for the CodeRule table; CodeRuleExecutor
            // treats more than one result as a time overlap and none as no instance.
            context.ExecuteReader("Select  code_id,rule_id,code_desc,condition,code_class,code_dll,bgn_date,end_date,implement_date,disable_date,code_parameters from CodeRule where rule_id=" + context.db.DBString(rule.ID)
                + " and " + scope.TableTimeString("CodeRule", context) + " and " + scope.TableVersionString("CodeRule", context) + " order by disable_date desc,bgn_date desc,implement_date desc");
            IDataReader idr = context.Reader;
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            while (idr.Read())
            {
                CodeRule code = new CodeRule();
                LoadMainFromReader(code, idr, context);
                al.Add(code);
            }
            idr.Close();
            return (CodeRule[])al.ToArray(typeof(Salary.Rule.Code.CodeRule));
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="code"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Update(CodeRule code, Context context)
        {
            // The transaction check runs first, so a context without a transaction throws even for
            // an ID that is not yet stored.
            if (context.Transaction == null) throw new ArgumentException("修改代码计算方法必须提供支持事务的数据库联接");
            IDbCommand cmd = context.GetCommand();
            // An instance that still has the empty-Guid ID has never been inserted, so nothing is
            // written and false is returned.
            if (code.ID == Guid.Empty.ToString()) return false;
            StringBuilder sql = new StringBuilder("update CodeRule set rule_id=");
            sql.Append(context.db.DBString(code.RuleID));
            sql.Append(",code_desc=" );
            sql.Append(context.db.DBString( code.Name ));
            sql.Append(",condition=" );
            sql.Append(context.db.DBString( code.Condition.Exp ));
            sql.Append(",code_dll="  );
            sql.Append(context.db.DBString( code.DllFile ));
            sql.Append(",code_class="  );
            sql.Append(context.db.DBString( code.ClassName ));
            sql.Append(",bgn_date=" );
            sql.Append(context.db.DBString( code.Bgn_Date ));
            sql.Append(",end_date=" );
            sql.Append(context.db.DBString( code.End_Date ));
            sql.Append(",implement_date="  );
            sql.Append(context.db.DBString( code.Implement_Date ));
            sql.Append(",disable_date=" );
            sql.Append(context.db.DBString( code.Disable_Date ));
            sql.Append(",code_parameters=");
            sql.Append(context.db.DBString(code.ParametersString ));
            sql.Append(" where code_id=" );
            sql.Append(context.db.DBString( code.ID ));

            cmd.CommandText = sql.ToString();
            cmd.ExecuteNonQuery();

            // All CodeField rows are deleted and rewritten from ReadFields and WriteFields, so the
            // in-memory lists fully replace the stored ones; an empty list leaves no rows of that
            // kind.
            cmd.CommandText = @"delete from CodeField where code_id=" + context.db.DBString(code.ID);
            cmd.ExecuteNonQuery();
            string strField = @"insert into CodeField (code_id,field_name,read_write)values(" + context.db.DBString(code.ID) + ",{0},'r')";
            for (int i = 0; i < code.ReadFields.Count;i ++)
            {
                cmd.CommandText = string.Format(strField, context.db.DBString(code.ReadFields[i].FieldName));
                cmd.ExecuteNonQuery();
            }
            strField = @"insert into CodeField (code_id,field_name,read_write)values(" + context.db.DBString(code.ID) + ",{0},'w')";
            for (int i = 0; i < code.WriteFields.Count; i++)
            {
                cmd.CommandText = string.Format(strField, context.db.DBString(code.WriteFields[i].FieldName));
                cmd.ExecuteNonQuery();
            }
            
            // Referenced rules are replaced the same way, and each entry in RefRules must be a
            // RuleData for the cast to work.
            cmd.CommandText = "delete from CodeRefRule where code_id=" + context.db.DBString(code.ID);
            cmd.ExecuteNonQuery();
            strField = @"insert into CodeRefRule (code_id,rule_id)values(" + context.db.DBString(code.ID) + ",{0})";
            for (int i = 0; i < code.RefRules.Count; i++)
            {
                cmd.CommandText = string.Format(strField, context.db.DBString(((RuleData)code.RefRules[i]).ID));
                cmd.ExecuteNonQuery();
            }
            // Returns true whenever no exception occurs, even if no CodeRule row matched the ID.
            return true;
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="code"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Insert(CodeRule code, Context context)
        {
            // Like Update and Delete, this requires a transaction, so the main row and child rows
            // are written within it.
            if (context.Transaction == null) throw new ArgumentException("建立新的代码计算方法必须提供支持事务的数据库联接");
            // Any existing ID is overwritten with a new Guid, so after the call the caller's
            // object carries the stored ID.
            code.ID = Guid.NewGuid().ToString();
            StringBuilder sql = new StringBuilder("insert into CodeRule (code_id,rule_id,code_desc,condition,code_class,code_dll,bgn_date,end_date,implement_date,disable_date,code_parameters) values(");
            sql.Append(context.db.DBString(code.ID));
            sql.Append("," );
            sql.Append(context.db.DBString(code.RuleID));
            sql.Append("," );
            sql.Append(context.db.DBString(code.Name ));
            sql.Append("," );
            sql.Append(context.db.DBString( code.Condition.Exp ));
            sql.Append("," );
            sql.Append(context.db.DBString( code.ClassName ));
            sql.Append(",");
            sql.Append(context.db.DBString( code.DllFile ));
            sql.Append(",");
            sql.Append(context.db.DBString( code.Bgn_Date ));
            sql.Append(",");
            sql.Append(context.db.DBString( code.End_Date ));
            sql.Append(",");
            sql.Append(context.db.DBString( code.Implement_Date ) );
            sql.Append(",");
            sql.Append(context.db.DBString( code.Disable_Date ));
            sql.Append(",");
            sql.Append(context.db.DBString(code.ParametersString ));
            sql.Append(")" );
            context.ExecuteNonQuery(sql.ToString());

            // Each field name becomes one CodeField row, with the 'r' or 'w' flag passed through
            // DBString.
            string strField = @"insert into CodeField (code_id,field_name,read_write)values(" + context.db.DBString(code.ID) + ",{0},{1})";
            for (int i = 0; i < code.ReadFields.Count; i++)
                context.ExecuteNonQuery(string.Format(strField, context.db.DBString(code.ReadFields[i].FieldName), context.db.DBString("r")));
            strField = @"insert into CodeField (code_id,field_name,read_write)values(" + context.db.DBString(code.ID) + ",{0},{1})";
            for (int i = 0; i < code.WriteFields.Count; i++)
                context.ExecuteNonQuery(string.Format(strField, context.db.DBString(code.WriteFields[i].FieldName),context.db.DBString("w")));

            strField = @"insert into CodeRefRule (code_id,rule_id)values(" + context.db.DBString(code.ID) + ",{0})";
            for (int i = 0; i < code.RefRules.Count; i++)
                context.ExecuteNonQuery(string.Format(strField, context.db.DBString(((RuleData)code.RefRules[i]).ID)));

            return true;
        }
        #endregion
        public static bool Delete(CodeRule code, Context context)
        {
            // Removes the main row first, then its field rows, then its referenced-rule rows, all
            // on the transaction's context.
            if (context.Transaction == null) throw new ArgumentException("删除代码计算方法必须提供支持事务的数据库联接");

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = "Delete from CodeRule where code_id=" + context.db.DBString(code.ID);
            cmd.ExecuteNonQuery();
            
            cmd.CommandText = "Delete from CodeField where code_id=" + context.db.DBString(code.ID);
            cmd.ExecuteNonQuery();
            // This last delete uses a parameterized command, with the code ID bound to @p0.
            context.GetCommand("delete from CodeRefRule where code_id=@p0", code.ID).ExecuteNonQuery();

            return true;
        }
    }
}
