/*
 * Reads and writes complex rules in ComplexRule and their two child tables, ComplexRuleSetItem
 * (value assignments) and ComplexRuleParameterTable (joined parameter tables), through a shared
 * Context. The searches read the main rows with LoadMainFromReader and close the reader. They then
 * call LoadDetail to fill the child lists ordered by item_index, and LoadDetailTran to swap the
 * id-only field and parameter objects for full ones. Every query reads through context.Reader, so
 * each reader is closed before the next query is issued. Update and Insert require a transaction
 * on the context, rewrite all child rows, and store each item's list position as its item_index.
 */
using System;
using System.Data;

using Fetch.Common;

using Salary.Common;
using Salary.Common.DataSqlHelper;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Common.Time;

using Salary.DataConfig.Field;
using Salary.DataAccess;

using Salary.Rule.Common;
using Salary.Rule.Parameter;

namespace Salary.Rule.Complex
{
	/// <summary>
	/// Every member is static and runs its SQL on the Context passed in.
	/// </summary>
	public class ComplexDataAccess
	{
        /// <summary>
        /// Returns one more than the largest complex_id, or 1 when the table is empty and MAX
        /// yields DBNull; for example a maximum of 41 gives 42. The cast needs the scalar to be a
        /// boxed int.
        /// </summary>
        private static int MAXID(Context context)
        {
            object maxid = context.ExecuteScalar("SELECT MAX(complex_id) FROM ComplexRule");
            if(maxid is DBNull)
                return 1;
            else
            {
                int i = (int)maxid;
                ++i;
                return i;
            }
        }
        /// <summary>
        /// Column positions follow the SELECT in LoadDetail: 1 is set_target and 2 is
        /// set_expression, and column 0 (complex_id) is skipped. The field built here carries only
        /// its name; LoadDetailTran later replaces it with the dictionary field when one is found.
        /// </summary>
        private static void LoadSetItemDetailFromReader(SetItem item, IDataReader idr)
        {
            if (!idr.IsDBNull(1))
                item.Field = new Salary.Common.Field.DataField(idr.GetString(1).Trim(), "");
            else
                item.Field = null;
            if (!idr.IsDBNull(2))
                item.Exp = new Expression(idr.GetString(2).Trim());
            else
                item.Exp = null;
        }
        /// <summary>
        /// Column 1 is param_id, column 2 param_alias and column 3 relation_condition, as selected
        /// in LoadDetail. The alias is read with no null check, so that column must hold a value.
        /// </summary>
        private static void LoadParameterDetailFromReader(ComplexRuleParameterTable item, IDataReader idr)
        {
            item.Table = new Parameter.Parameter(idr.GetInt32(1), "");
            item.Alias = idr.GetString(2).Trim();
            if (!idr.IsDBNull(3))
                item.Relation = new Expression(idr.GetString(3).Trim());
            else
                item.Relation = null;
        }
        /// <summary>
        /// Replaces the name-only fields and id-only parameters that LoadDetail leaves with full
        /// objects. Fields are resolved against the first etype of the rule's etype selection. Any
        /// item whose lookup finds nothing keeps the object it already had.
        /// </summary>
        private static void LoadDetailTran(ComplexRule obj,Context context)
        {
            EtypeSelection eSel = new EtypeSelection(obj.Rule,context);
            // A rule with no etypes leaves every value setting and table as LoadDetail built it.
            if (eSel.AllEtypes.Count > 0)
            {
                Salary.Common.Etype.EtypeData etype = eSel.AllEtypes[0];
                for (int i = 0; i < obj.ValueSettings.Count; ++i)
                {
                    Salary.DataConfig.Field.Field field = Salary.DataConfig.Field.FieldDictionary.GetField(obj.ValueSettings[i].Field,etype, new TimeScope(context),context);
                    if (field != null)
                        obj.ValueSettings[i].Field = field;
                }
                for (int i = 0; i < obj.Tables.Count; ++i)
                {
                    // A found parameter has its own detail loaded before it replaces the id-only
                    // one.
                    Parameter.Parameter table = Rule.Parameter.ParameterDataAccess.SearchByID(obj.Tables[i].Table.ID,context);
                    if (table != null)
                    {
                        table.LoadDetail(context);
                        obj.Tables[i].Table = table;
                    }
                }
 
            }
        }

        /// <summary>
        /// 读取项目详细内容
        /// </summary>
		public static void LoadDetail(ComplexRule Complex ,Context context)
		{
            // The Rule is fetched from RuleID, so a rule built with a null RuleData, as in
            // SearchByID, gets one here.
            Complex.Rule = Rule.Common.RuleDataAccess.GetRuleDataByID(Complex.RuleID,context);

            // The list is cleared first, so calling LoadDetail twice does not duplicate items; the
            // ORDER BY restores the saved list order.
            Complex.ValueSettings.Clear();
            context.ExecuteReader(string.Format("SELECT complex_id,set_target,set_expression,item_index FROM ComplexRuleSetItem WHERE complex_id={0}" ,context.db.DBString(Complex.ID)) + " order by item_index");
            IDataReader idr = context.Reader;
            while(idr.Read())
            {
                SetItem item = new SetItem();
                LoadSetItemDetailFromReader(item,idr);
                Complex.ValueSettings.Add(item);
            }
            // Closed before the next ExecuteReader, because context.Reader is replaced by each
            // query.
            idr.Close();

            Complex.Tables.Clear();
            context.ExecuteReader(string.Format("SELECT complex_id,param_id,param_alias,relation_condition,item_index FROM ComplexRuleParameterTable WHERE complex_id={0}",context.db.DBString(Complex.ID)) + " order by item_index");
            idr = context.Reader;
            while(idr.Read())
            {
                ComplexRuleParameterTable item = new ComplexRuleParameterTable();
                LoadParameterDetailFromReader(item,idr);
                Complex.Tables.Add(item);
            }
            idr.Close();

		}

        /// <summary>
        /// 从一行数据库输入流简历复杂计算的主内容
        /// </summary>
        /// <param name="Complex">需要建立的计算方法</param>
        /// <param name="idr">读取数据库获得的数据库端数据缓冲区</param>
        private static void LoadMainFromReader(ComplexRule Complex ,IDataReader idr)
		{
			// SELECT * is read by position, so this depends on the ComplexRule column order: 0
			// complex_id, 2 call_type, 3 rule_id, 4 condition, 5 where_clause, then the four
			// dates; column 1 is not read.
			Complex.ID = idr.GetString(0).Trim();
            Complex.AccessMode = idr.GetInt32(2);
            // A null rule_id gives Guid.Empty. The other nullable columns, when null, leave
            // whatever value the object already held.
            if(!idr.IsDBNull(3))
                Complex.RuleID = new Guid( idr.GetString(3) );
            else
                Complex.RuleID = Guid.Empty;
            if (!idr.IsDBNull(4))
                Complex.Condition=new Expression(idr.GetString(4).Trim());
            if (!idr.IsDBNull(5))
                Complex.WhereClause=new Expression(idr.GetString(5).Trim());
            if(!idr.IsDBNull(6))
                Complex.Bgn_Date=idr.GetDateTime(6);
            if(!idr.IsDBNull(7))
                Complex.End_Date=idr.GetDateTime(7);
            if(!idr.IsDBNull(8))
                Complex.Implement_Date=idr.GetDateTime(8);
            if(!idr.IsDBNull(9))
                Complex.Disable_Date=idr.GetDateTime(9);
		}

        /// <summary>
        /// Returns null when no row matches. Otherwise the reader is closed first, because
        /// LoadDetail and LoadDetailTran issue their own queries on the same context.
        /// </summary>
        public static ComplexRule SearchByID(string id, Context context)
        {
            ComplexRule rv = new ComplexRule(null);
            context.ExecuteReader("SELECT * FROM ComplexRule WHERE complex_id=" + context.db.DBString(id));
            IDataReader idr = context.Reader;
            if(idr.Read())
            {
                LoadMainFromReader(rv,idr);
                idr.Close();
                LoadDetail(rv,context);
                LoadDetailTran(rv,context);
                return rv;
            }
            else
            {
                idr.Close();
                return null;
            }
        }

        public static ComplexRule[] SearchByRule(RuleData rule, Context context)
        {
            // Returns null for a null rule, and an empty array when the rule has no complex rows.
            if (rule == null)
                return null;
            context.ExecuteReader("SELECT * FROM ComplexRule WHERE rule_id="+context.db.DBString(rule.ID) + "ORDER BY disable_date DESC,bgn_date DESC,implement_date DESC");
            IDataReader idr = context.Reader;
            System.Collections.ArrayList tmpArray = new System.Collections.ArrayList();
            while(idr.Read())
            {
                ComplexRule Complex = new ComplexRule(rule);
                LoadMainFromReader(Complex,idr);
                tmpArray.Add(Complex);
            }
            // All main rows are collected and the reader is closed before any detail is loaded,
            // because the detail queries reuse the context's reader.
            idr.Close();
            // The ArrayList is copied into a typed ComplexRule array by looking up the type from
            // its full name.
            ComplexRule[] rv = (ComplexRule[])tmpArray.ToArray(System.Type.GetType("Salary.Rule.Complex.ComplexRule"));

            for (int i = 0; i < rv.Length;i++)
            {
                LoadDetail(rv[i],context);
                LoadDetailTran(rv[i],context);
            }
            return rv;
        }

        public static ComplexRule[] SearchByRule(RuleData rule,TimeScope scope, Context context)
        {
            if (rule == null)
                return null;
            // Same as the overload above, but limited to rows that the scope's time and version
            // conditions for ComplexRule accept.
            context.ExecuteReader("SELECT * FROM ComplexRule WHERE rule_id=" + context.db.DBString(rule.ID) + " AND " + 
                scope.TableTimeString("ComplexRule",context) + " AND " + scope.TableVersionString("ComplexRule",context)
                + "ORDER BY disable_date DESC,bgn_date DESC,implement_date DESC");
            IDataReader idr = context.Reader;
            System.Collections.ArrayList tmpArray = new System.Collections.ArrayList();
            while (idr.Read())
            {
                ComplexRule Complex = new ComplexRule(rule);
                LoadMainFromReader(Complex, idr);
                tmpArray.Add(Complex);
            }
            idr.Close();
            ComplexRule[] rv = (ComplexRule[])tmpArray.ToArray(System.Type.GetType("Salary.Rule.Complex.ComplexRule"));

            for (int i = 0; i < rv.Length;i++ )
            {
                LoadDetail(rv[i], context);
                LoadDetailTran(rv[i], context);                
            }
            return rv;
        }

        public static bool Update(ComplexRule Complex, Context context)
        {
            // Throws unless the context has a transaction. Without one, the delete and reinsert of
            // child rows below could be left half done.
            if (context.Transaction == null)
                throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");

            // A rule still holding the empty-Guid ID has never been inserted, so it is rejected
            // with false.
            if (Complex.ID == Guid.Empty.ToString())
                return false;

            // Condition, WhereClause, Rule and every child's Relation and Exp are dereferenced
            // here and below, so none of them may be null.
            context.ExecuteNonQuery(string.Format("UPDATE ComplexRule SET call_type={1} ,rule_id={2},condition={3},where_clause={4},bgn_date={5},end_date={6},implement_date={7},disable_date={8} WHERE complex_id={0}",
                context.db.DBString(Complex.ID),
                context.db.DBString(Complex.AccessMode),
                context.db.DBString(Complex.Rule.ID),
                context.db.DBString(Complex.Condition.Exp),
                context.db.DBString(Complex.WhereClause.Exp),
                context.db.DBString(Complex.Bgn_Date),
                context.db.DBString(Complex.End_Date),
                context.db.DBString(Complex.Implement_Date),
                context.db.DBString(Complex.Disable_Date)));

            // Child rows are not updated in place: all are deleted and the current lists are
            // written again.
            context.ExecuteNonQuery(string.Format(
                "DELETE FROM ComplexRuleSetItem WHERE complex_id={0}",
                context.db.DBString(Complex.ID))
                );

            context.ExecuteNonQuery(string.Format(
                "DELETE FROM ComplexRuleParameterTable WHERE complex_id={0}",
                context.db.DBString(Complex.ID))
                );

            string insertSQL = "INSERT INTO ComplexRuleParameterTable(complex_id,item_index,param_id,param_alias,relation_condition) VALUES({0},{1},{2},{3},{4})";
            // item_index is the list position, 0, 1, 2 and so on, which is the order LoadDetail
            // reads back.
            for (int i = 0; i < Complex.Tables.Count; ++i)
                context.ExecuteNonQuery(string.Format(
                    insertSQL
                    , context.db.DBString(Complex.ID)
                    , context.db.DBString(i)
                    , context.db.DBString(Complex.Tables[i].Table.ID)
                    , context.db.DBString(Complex.Tables[i].Alias)
                    , context.db.DBString(Complex.Tables[i].Relation.Exp)));
            insertSQL = "INSERT INTO ComplexRuleSetItem(complex_id,set_target,set_expression,item_index)VALUES({0},{1},{2},{3})";
            for (int i = 0; i < Complex.ValueSettings.Count;++i )
                context.ExecuteNonQuery(string.Format(
                    insertSQL
                    ,context.db.DBString(Complex.ID)
                    ,context.db.DBString(Complex.ValueSettings[i].Field.FieldName)
                    ,context.db.DBString(Complex.ValueSettings[i].Exp.Exp)
                    ,context.db.DBString(i)));
            return true;
        }

		public static bool Insert(ComplexRule Complex, Context context)
		{
            if (context.Transaction == null)
                throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");
			// A new Guid is assigned before the insert, so after the call the caller's object
			// carries the stored ID.
			Complex.ID = Guid.NewGuid().ToString();

            context.ExecuteNonQuery(string.Format("INSERT INTO ComplexRule (complex_id,call_type,rule_id,condition,where_clause,bgn_date,end_date,implement_date,disable_date) values({0},{1},{2},{3},{4},{5},{6},{7},{8})",
                context.db.DBString(Complex.ID),
                context.db.DBString(Complex.AccessMode),
                context.db.DBString(Complex.Rule.ID),
                context.db.DBString(Complex.Condition.Exp),
                context.db.DBString(Complex.WhereClause.Exp),
                context.db.DBString(Complex.Bgn_Date),
                context.db.DBString(Complex.End_Date),
                context.db.DBString(Complex.Implement_Date),
                context.db.DBString(Complex.Disable_Date)));

            string insertSQL = "INSERT INTO ComplexRuleParameterTable(complex_id,item_index,param_id,param_alias,relation_condition) VALUES({0},{1},{2},{3},{4})";
            for (int i = 0; i < Complex.Tables.Count; ++i)
                context.ExecuteNonQuery(string.Format(
                    insertSQL
                    , context.db.DBString(Complex.ID)
                    , context.db.DBString(i)
                    , context.db.DBString(Complex.Tables[i].Table.ID)
                    , context.db.DBString(Complex.Tables[i].Alias)
                    , context.db.DBString(Complex.Tables[i].Relation.Exp)));
            insertSQL = "INSERT INTO ComplexRuleSetItem(complex_id,set_target,set_expression,item_index)VALUES({0},{1},{2},{3})";
            for (int i = 0; i < Complex.ValueSettings.Count; ++i)
                context.ExecuteNonQuery(string.Format(
                    insertSQL
                    , context.db.DBString(Complex.ID)
                    , context.db.DBString(Complex.ValueSettings[i].Field.FieldName)
                    , context.db.DBString(Complex.ValueSettings[i].Exp.Exp)
                    , context.db.DBString(i)));
            return true;
		}

        /// <summary>
        /// Returns false for an unsaved rule with an empty ID. Child rows are deleted before the
        /// main row. No transaction is required here.
        /// </summary>
        public static bool Delete(ComplexRule Complex,Context context)
        {
            if (Complex.ID == Guid.Empty.ToString())
                return false;
            context.ExecuteNonQuery(string.Format(
                        "DELETE FROM ComplexRuleParameterTable WHERE complex_id={0}",
                        context.db.DBString(Complex.ID))
                        );

            context.ExecuteNonQuery(string.Format(
                    "DELETE FROM ComplexRuleSetItem WHERE complex_id={0}",
                    context.db.DBString(Complex.ID))
                    );

            context.ExecuteNonQuery(string.Format(
                    "DELETE FROM ComplexRule WHERE complex_id={0}",
                    context.db.DBString(Complex.ID))
                    );
            return true;
       }
	}
}
