/*
 * Maps ParamRule objects to rows of the ParamRule table using SQL text built by concatenation,
 * with each value passed through context.db.DBString. Every query runs through
 * context.ExecuteReader and is read from the shared context.Reader, which each search closes after
 * reading. LoadFromReader turns a row into a ParamRule by column position; LoadDetail must follow
 * when a caller needs Rule and Param attached. Update and Insert write the same columns: division
 * columns come from DivCount, and the value column joins Vals with '|', which LoadFromReader
 * splits back apart.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Fetch.Common;
using Fetch.DatabaseAccess;

using Salary.Common.Context; 
using Salary.Common.Time;
using Salary.Common.Expression;
using Salary.Common.Field;

using Salary.Rule.Common;


namespace Salary.Rule.Parameter
{
    public class ParamRuleDataAccess
    {
        #region 默认构造函数
        static ParamRuleDataAccess()
        {
        }
        #endregion

        #region 生成池中最大的标识

        /// <summary>
        /// 生成池中最大的标识
        /// </summary>
        /// <returns>返回生成池中最大的标识</returns>
        private static int MAXID(Context context)
        {
            // 如果插入池中元素，那么可以生成一个新的标识
            object maxid = context.ExecuteScalar("select max(paramrule_id) from ParamRule");

            if (maxid is System.DBNull)
            {
                return 1;
            }
            else
            {
                // The scalar is unboxed to int, so the max must come back as a 32-bit integer.
                // Example: a max of 41 yields 42; an empty table takes the DBNull branch and
                // yields 1.
                int MaxRowId = (int)maxid;

                return (MaxRowId + 1);
            }
        }
        #endregion

        #region 实例化函数

        public static void LoadDetail(ParamRule pr, Context context)
        {
            // Goes through the Rule setter, which throws if the loaded rule is not of the
            // Parameter type.
            pr.Rule = RuleDataAccess.GetRuleDataByID(pr.RuleID, context);
            Parameter param = ParameterDataAccess.SearchByID(pr.ParamID, context);
            // The parameter's own detail is loaded before assignment because the Param setter
            // reads its Divs and Vals counts.
            if (param != null) param.LoadDetail(context);
            // If no parameter was found, this stores null while ParamID keeps its value. When that
            // value is above 0, a later Param read throws.
            pr.Param = param;
        }
        /// <summary>
        /// 实例化
        /// </summary>
        /// <param name="pr">实例化后的规则</param>
        /// <param name="idr">待实例化的数据库读取器</param>
        private static void LoadFromReader(ParamRule pr, IDataReader idr, Context context)
        {
            // Columns are read by position from a select *, so the table must keep this order: 0
            // id, 1 param_id, 2 call_type, 3 rule_id, 4 condition, 5 division count, 6-9
            // divisions, 10 value count, 11 joined values, 12-15 begin, end, implement and disable
            // dates.
            pr.ID = idr.GetString(0).Trim();
            // ParamID is set directly rather than through Param, so Divs and Vals come from this
            // row instead of being reshaped to a parameter.
            if (!idr.IsDBNull(1)) pr.ParamID = idr.GetInt32(1);
            if (!idr.IsDBNull(2)) pr.CallType = (ParamCallType)idr.GetInt32(2);
            if (!idr.IsDBNull(3)) pr.RuleID = new Guid(idr.GetString(3));
            // A NULL condition becomes an always-true expression.
            if (!idr.IsDBNull(4)) pr.Condition = new Expression(idr.GetString(4)); else pr.Condition = new Expression(" 1 = 1 ");
            int n = idr.GetInt32(5);
            // At most four division columns follow column 5. A stored count of 6 reads only
            // columns 6 to 9; a count of 2 reads columns 6 and 7.
            if (n > 4) n = 4;
            pr.Divs = new Expression[n];
            // NULL and blank divisions both become an empty expression, so Divs never holds null
            // after a load.
            for (int i = 0; i < n; i++)
                if (!idr.IsDBNull(i + 6) && idr.GetString(i + 6).Trim() != "")
                {
                    Expression div = new Expression(idr.GetString(i + 6).Trim());
                    pr.Divs[i] = div;
                }
                else
                    pr.Divs[i] = new Expression("");
            n = idr.GetInt32(10);
            if (n > 3) n = 3;
            if (!idr.IsDBNull(11))
            {
                // The number of fields comes from the split, not from column 10. Example: "A||C"
                // gives three entries with a null in the middle, matching how Update writes a null
                // field. When column 11 is NULL, Vals keeps the array the constructor left.
                string[] vs = idr.GetString(11).Split('|');
                pr.Vals = new DataField[vs.Length];
                for (int i = 0; i < vs.Length; i++)
                    if (vs[i].Trim() != "")
                        pr.Vals[i] = new DataField(vs[i], "");
                    else
                        pr.Vals[i] = null;
            }
            // Missing begin and implement dates default to the current date. Missing end and
            // disable dates default to TimeController.MaxDate, leaving the rule open-ended.
            if (idr.IsDBNull(12)) pr.Bgn_Date = TimeController.CurrentDate(context); else pr.Bgn_Date = idr.GetDateTime(12);
            if (idr.IsDBNull(13)) pr.End_Date = TimeController.MaxDate(); else pr.End_Date = idr.GetDateTime(13);
            if (idr.IsDBNull(14)) pr.Implement_Date = TimeController.CurrentDate(context); else pr.Implement_Date = idr.GetDateTime(14);
            if (idr.IsDBNull(15)) pr.Disable_Date = TimeController.MaxDate(); else pr.Disable_Date = idr.GetDateTime(15);
        }

        #endregion

        #region ParamRuleDataAccess

        /// <summary>
        /// 根据参数规则的ID查询数据库，然后生成有关的参数规则。
        /// </summary>
        /// <param name="id">参数规则的ID</param>
        /// <param name="context">目标数据源</param>
        /// <returns>得到的参数规则</returns>
        public static ParamRule SearchByID(string id, Context context)
        {
            ParamRule pr = new ParamRule();
            context.ExecuteReader("select * from ParamRule where paramrule_id=" + context.db.DBString(id));

            IDataReader idr = context.Reader;

            // The reader is closed on both the found and the not-found paths before returning.
            if (idr.Read())
            {
                LoadFromReader(pr, idr, context);
                idr.Close();

                return pr;
            }
            else
            {
                idr.Close();
                return null;
            }
        }

        public static ParamRule SearchFirstByRule(RuleData rule, Context context)
        {
            if (rule == null)
                return null;
            // Uses the same ordering as SearchByRule. It returns the version with the latest
            // disable date, with ties broken by begin date and then implement date.
            context.ExecuteReader("Select * from ParamRule where rule_id="
                + context.db.DBString(rule.ID) + " order by disable_date desc,bgn_date desc,implement_date desc");
            IDataReader reader = context.Reader;
            if (reader.Read())
            {
                ParamRule pr = new ParamRule();
                LoadFromReader(pr, reader, context);
                reader.Close();
                return pr;
            }
            else
            {
                reader.Close();
                return null;
            }
        }
        /// <summary>
        /// Returns an empty array when the rule has no rows, and null only for a null rule.
        /// </summary>
        public static ParamRule[] SearchByRule(RuleData rule, Context context)
        {
            if (rule == null)
                return null;
            context.ExecuteReader("Select * from ParamRule where rule_id=" + context.db.DBString(rule.ID) + " order by disable_date desc,bgn_date desc,implement_date desc");
            IDataReader idr = context.Reader;
            ArrayList al = new ArrayList();
            while (idr.Read())
            {
                ParamRule pr = new ParamRule();
                LoadFromReader(pr, idr, context);
                al.Add(pr);
            }
            idr.Close();

            // The type name is resolved at run time to build a typed ParamRule[] from the
            // ArrayList.
            return (ParamRule[])al.ToArray(System.Type.GetType("Salary.Rule.Parameter.ParamRule"));
        }
        public static ParamRule[] SearchByRule(RuleData rule, TimeScope scope, Context context)
        {
            if (rule == null)
                return null;
            // TimeScope supplies the date and version filters for the ParamRule table. Results are
            // ordered by disable date then end date, unlike the unscoped overload.
            context.ExecuteReader("Select * from ParamRule where rule_id=" + context.db.DBString(rule.ID)
                + " and " + scope.TableTimeString("ParamRule", context) + " and " + scope.TableVersionString("ParamRule", context)
                + " order by disable_date desc,end_date desc");
            IDataReader idr = context.Reader;
            ArrayList al = new ArrayList();
            while (idr.Read())
            {
                ParamRule pr = new ParamRule();
                LoadFromReader(pr, idr, context);
                al.Add(pr);
            }
            idr.Close();

            return (ParamRule[])al.ToArray(System.Type.GetType("Salary.Rule.Parameter.ParamRule"));
        }

        /// <summary>
        /// 在数据库中更新参数规则
        /// </summary>
        /// <param name="paramRule">待更新的参数规则</param>
        /// <param name="context">存储参数规则的数据库</param>
        /// <returns>是否修改成功</returns>
        public static bool Update(ParamRule paramRule, Context context)
        {
            // An unsaved object (empty-Guid ID) is refused without touching the database.
            // Otherwise true is returned whatever the affected row count.
            if (paramRule.ID == Guid.Empty.ToString())
                return false;

            StringBuilder sb = new StringBuilder("update ParamRule set rule_id=");
            sb.Append(context.db.DBString(paramRule.RuleID));
            sb.Append(",param_id=");
            sb.Append(paramRule.ParamID);
            sb.Append(",call_type=");
            sb.Append((int)(paramRule.CallType));
            sb.Append(",condition=");
            sb.Append(context.db.DBString(paramRule.Condition.Exp));
            sb.Append(",param_div_count=");
            sb.Append(paramRule.DivCount);
            // Only param_div1 to param_divN are written, where N is DivCount. With DivCount 2,
            // param_div3 and param_div4 keep their old contents, but the stored count of 2 makes
            // LoadFromReader ignore them.
            for (int i = 0; i < paramRule.DivCount; i++)
            {
                sb.Append(",param_div");
                sb.Append(i + 1);
                sb.Append("=");
                sb.Append(context.db.DBString(paramRule.Divs[i].Exp));
            }
            sb.Append(",param_val_count=");
            sb.Append(paramRule.ValCount);
            StringBuilder sb1 = new StringBuilder();
            // Null fields still get their separator, so [A, null, C] is stored as "A||C" and keeps
            // its positions on reload.
            for (int i = 0; i < paramRule.ValCount; i++)
            {
                if (i > 0) sb1.Append('|');
                if (paramRule.Vals[i] != null)
                    sb1.Append(paramRule.Vals[i].FieldName);
            }
            sb.Append(",param_val=");
            sb.Append(context.db.DBString(sb1.ToString()));
            sb.Append(",bgn_date=");
            sb.Append(context.db.DBString(paramRule.Bgn_Date));
            sb.Append(",end_date=");
            sb.Append(context.db.DBString(paramRule.End_Date));
            sb.Append(",implement_date=");
            sb.Append(context.db.DBString(paramRule.Implement_Date));
            sb.Append(",disable_date=");
            sb.Append(context.db.DBString(paramRule.Disable_Date));
            sb.Append(" where paramRule_id=");
            sb.Append(context.db.DBString(paramRule.ID));

            context.ExecuteNonQuery(sb.ToString());
            return true;
        }

        /// <summary>
        /// 在数据库中产生一个新的参数规则
        /// </summary>
        /// <param name="paramRule">待插入的参数规则</param>
        /// <param name="context">存储参数规则的数据库</param>
        /// <returns>是否生成成功</returns>
        public static bool Insert(ParamRule paramRule, Context context)
        {
            // A new Guid is always assigned, replacing any existing ID on the passed object, so
            // the caller's object then refers to the inserted row.
            paramRule.ID = Guid.NewGuid().ToString();
            StringBuilder sb = new StringBuilder("insert into ParamRule (paramRule_id,rule_id,condition,param_id,call_type,param_div_count");
            // The column list and the values list are both bounded by DivCount, which keeps their
            // positions aligned.
            for (int i = 0; i < paramRule.DivCount; i++)
            {
                sb.Append(",param_div");
                sb.Append(i + 1);
            }
            sb.Append(",param_val_count,param_val");
            sb.Append(",bgn_date,end_date,implement_date,disable_date) values(");
            sb.Append(context.db.DBString(paramRule.ID));
            sb.Append(",");
            sb.Append(context.db.DBString(paramRule.RuleID));
            sb.Append(",");
            sb.Append(context.db.DBString(paramRule.Condition.Exp));
            sb.Append(",");
            sb.Append(paramRule.ParamID);
            sb.Append(",");
            sb.Append((int)(paramRule.CallType));
            sb.Append(",");
            sb.Append(paramRule.DivCount);
            for (int i = 0; i < paramRule.DivCount; i++)
            {
                sb.Append(",");
                sb.Append(context.db.DBString(paramRule.Divs[i].Exp));
            }
            sb.Append(",");
            sb.Append(paramRule.ValCount);
            StringBuilder sb1 = new StringBuilder();
            for (int i = 0; i < paramRule.ValCount; i++)
            {
                if (i > 0) sb1.Append('|');
                if (paramRule.Vals[i] != null)
                    sb1.Append(paramRule.Vals[i].FieldName);
            }
            sb.Append(',');
            sb.Append(context.db.DBString(sb1.ToString()));
            sb.Append(",");
            sb.Append(context.db.DBString(paramRule.Bgn_Date));
            sb.Append(",");
            sb.Append(context.db.DBString(paramRule.End_Date));
            sb.Append(",");
            sb.Append(context.db.DBString(paramRule.Implement_Date));
            sb.Append(",");
            sb.Append(context.db.DBString(paramRule.Disable_Date));
            sb.Append(")");

            context.ExecuteNonQuery(sb.ToString());

            return true;
        }

        /// <summary>
        /// 从数据库中删除参数规则
        /// </summary>
        /// <param name="paramRule">待删除的参数规则</param>
        /// <param name="context">存储参数规则的数据库</param>
        /// <returns>是否删除成功</returns>
        public static bool Delete(ParamRule paramRule, Context context)
        {
            // Reports true whatever number of rows was deleted.
            context.ExecuteNonQuery("Delete from ParamRule where paramRule_id=" + context.db.DBString(paramRule.ID));
            return true;
        }
        #endregion
    }
}
