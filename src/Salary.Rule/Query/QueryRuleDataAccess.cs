/*
 * Reads and writes query rule settings. Each QueryRule is one QueryRule table row, and its SQL
 * text lives in a QueryItem row keyed by query_id. Every search selects the same twelve columns in
 * the order LoadFromReader expects, closes the reader, and only then loads the SQL for each result
 * with another command. Insert assigns a new GUID and the next query_id before writing both rows.
 * Update and Delete address the rows by ID and QueryID.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Expression;
using Salary.Common.Context;
using Salary.Common.Time;

namespace Salary.Rule.Query
{
	/// <summary>
	/// 查询计算方法的设置相关的数据库访问和操作
	/// </summary>
	public class QueryRuleDataAccess
	{
		static QueryRuleDataAccess()
		{
		}
		
		/// <summary>
		/// Returns max(query_id) + 1, or 1 when the table is empty; a maximum of 7 gives 8.
		/// </summary>
		private static int MAXID(Salary.Common.Context.Context context)
		{
			object o = context.ExecuteScalar("select max(Query_id) from QueryRule");
			if(o is System.DBNull)
				return 1;

			int n = (int)o;
			n=n+1;
			return n;
		}

		/// <summary>
		/// Reads by column position: 0 row ID, 1 rule ID, 2 query_id, 3 name, 4 condition, 5–7 item
		/// strings, 8–11 dates. A null condition becomes " 1 = 1 ". Null begin and implement dates
		/// become the current date, and null end and disable dates the maximum date.
		/// </summary>
		private static void LoadFromReader(QueryRule Query, IDataReader idr,Context context)
		{
			Query.ID = idr.GetString(0).Trim();
			Query.RuleID = new Guid(idr.GetString(1));
			Query.QueryID = idr.GetInt32(2);
			if(!idr.IsDBNull(3))
				Query.Name = idr.GetString(3);			
			if(!idr.IsDBNull(4))
				Query.Condition = new Expression(idr.GetString(4));
			else
				Query.Condition = new Expression(" 1 = 1 ");			
			String StrType,StrKey,StrField;
			StrType=idr.GetString(5);
			StrKey=idr.GetString(6);
			StrField=idr.IsDBNull(7)?"":idr.GetString(7);
			// Items is rebuilt from the three strings; a null query_fields is passed as "".
			Query.Items = new QueryRuleItemCollection(StrType,StrKey,StrField);

			if(idr.IsDBNull(8))
				Query.Bgn_Date = Salary.Common.Time.TimeController.CurrentDate(context);
			else
				Query.Bgn_Date = idr.GetDateTime(8);
			if(idr.IsDBNull(9))
				Query.End_Date = Salary.Common.Time.TimeController.MaxDate();
			else
				Query.End_Date = idr.GetDateTime(9);
			if(idr.IsDBNull(10))
				Query.Implement_Date = Salary.Common.Time.TimeController.CurrentDate(context);
			else
				Query.Implement_Date = idr.GetDateTime(10);
			if(idr.IsDBNull(11))
				Query.Disable_Date = Salary.Common.Time.TimeController.MaxDate();
			else
				Query.Disable_Date = idr.GetDateTime(11);
		}

		/// <summary>
		/// 读出查询语句（QueryItem 中以 query_id 保存）；在计算方法的 reader 关闭后调用
		/// </summary>
		private static void LoadQuerySQL(QueryRule Query,Context context)
		{
			object o = context.GetCommand("select query_sql from QueryItem where query_id=@p0", Query.QueryID).ExecuteScalar();
			// A missing QueryItem row, or a value that is not a string, leaves QuerySQL empty.
			Query.QuerySQL = o is string ? (string)o : "";
		}

		public static QueryRule SearchByID(string id,Context context)
		{
			System.Data.IDbCommand cmd = context.GetCommand(); 
			QueryRule c = new QueryRule();
			cmd.CommandText = "select Query_rule_id,rule_id,query_id,"
							+ "query_rule_name,condition,"
							+ "query_datatype,query_key,query_fields,"
							+ "bgn_date,end_date,implement_date,disable_date"
							+ " from QueryRule"
							+ " where Query_rule_id=" + context.db.DBString(id);
			IDataReader idr = cmd.ExecuteReader();
			if(idr.Read())
			{
				LoadFromReader(c,idr,context);
				idr.Close();
				LoadQuerySQL(c,context);
				return c;
			}
			else
			{
				idr.Close();
				return null;
			}
		}

		/// <summary>
		/// 取得最新的计算表
		/// </summary>
		public static QueryRule SearchFirstByRule(RuleData rule,Context context)
		{
			// Returns the row with the latest disable date, then latest end date. The result is
			// null for a null rule or when there are no rows.
			System.Data.IDbCommand cmd = context.GetCommand(); 
			if(rule == null)
				return null;
			cmd.CommandText = "select Query_rule_id,rule_id,query_id,"
							+ "query_rule_name,condition,"
							+ "query_datatype,query_key,query_fields,"
							+ "bgn_date,end_date,implement_date,disable_date"
							+ " from QueryRule"
							+ " where rule_id=" + context.db.DBString(rule.ID)
							+ " order by disable_date desc,end_date desc";
			IDataReader idr = cmd.ExecuteReader();
			if(idr.Read())
			{
				QueryRule c = new QueryRule();
				LoadFromReader(c,idr,context);
				idr.Close();
				LoadQuerySQL(c,context);
				return c;
			}
			else
			{
				idr.Close();
				return null;
			}
		}

		public static QueryRule[] SearchByRule(RuleData rule,Context context)
		{
			System.Data.IDbCommand cmd = context.GetCommand(); 
			// A null rule returns null rather than an empty array.
			if(rule == null)
				return null;
			cmd.CommandText = "select Query_rule_id,rule_id,query_id,"
							+ "query_rule_name,condition,"
							+ "query_datatype,query_key,query_fields,"
							+ "bgn_date,end_date,implement_date,disable_date"
							+ " from QueryRule"
							+ " where rule_id=" + context.db.DBString(rule.ID)
							+ " order by disable_date desc,end_date desc";
			IDataReader idr = cmd.ExecuteReader();
			ArrayList al = new ArrayList();

			// Rows are collected first, and QuerySQL is loaded in a second pass after the reader
			// closes, with one extra query per result.
			while(idr.Read())
			{
				QueryRule c = new QueryRule();
				LoadFromReader(c,idr,context);

				al.Add(c);
			}

			idr.Close();
			foreach(QueryRule c in al)
				LoadQuerySQL(c,context);
			return (QueryRule[])al.ToArray(Type.GetType("Salary.Rule.Query.QueryRule")); 
		}

		/// <summary>
		/// Same as the overload above, but the WHERE also carries the scope's time and version
		/// conditions on the QueryRule table.
		/// </summary>
		public static QueryRule[] SearchByRule(RuleData rule,TimeScope scope, Context context)
		{
			System.Data.IDbCommand cmd = context.GetCommand(); 
			if(rule == null)
				return null;
			cmd.CommandText = "select Query_rule_id,rule_id,query_id,"
							+ "query_rule_name,condition,"
							+ "query_datatype,query_key,query_fields,"
							+ "bgn_date,end_date,implement_date,disable_date"
							+ " from QueryRule"
							+ " where rule_id=" + context.db.DBString(rule.ID)
							+ " and " + scope.TableTimeString("QueryRule",context)
							+ " and " + scope.TableVersionString("QueryRule",context)
							+ " order by disable_date desc,end_date desc";
			IDataReader idr = cmd.ExecuteReader();
			ArrayList al = new ArrayList();

			while(idr.Read())
			{
				QueryRule c = new QueryRule();
				LoadFromReader(c,idr,context);

				al.Add(c);
			}

			idr.Close();
			foreach(QueryRule c in al)
				LoadQuerySQL(c,context);
			return (QueryRule[])al.ToArray(Type.GetType("Salary.Rule.Query.QueryRule")); 
		}

		public static bool Update(QueryRule Query,Context context)
		{
			IDbCommand comm = context.GetCommand();

			// An empty-GUID ID marks a row that was never inserted, so nothing is written and
			// false is returned.
			if(Query.ID == Guid.Empty.ToString() )
				return false;
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder("update QueryRule set "
					);
				sb.Append("rule_id="+context.db.DBString(Query.RuleID));
				sb.Append(",Query_rule_name="+context.db.DBString(Query.Name));
                sb.Append(",query_id=" + context.db.DBString(Query.QueryID));
				sb.Append(",condition="+context.db.DBString(Query.Condition.Exp));
				sb.Append(",query_datatype=" + context.db.DBString(Query.DataTypeString));
				sb.Append(",query_key=" + context.db.DBString(Query.KeyString));
				sb.Append(",query_fields=" + context.db.DBString(Query.FieldString));
				sb.Append(",bgn_date="+context.db.DBString(Query.Bgn_Date));
				sb.Append(",end_date="+context.db.DBString(Query.End_Date));
				sb.Append(",implement_date="+context.db.DBString(Query.Implement_Date));
				sb.Append(",disable_date="+context.db.DBString(Query.Disable_Date));
				sb.Append(" where Query_rule_id="+context.db.DBString(Query.ID));
				

				comm.CommandText = sb.ToString();
				comm.ExecuteNonQuery();
				// The SQL text goes to the QueryItem row with the same QueryID, through a
				// parameterised command.
				context.GetCommand("update QueryItem set query_sql=@p0 where query_id=@p1", Query.QuerySQL, Query.QueryID).ExecuteNonQuery();
			
				return true;
			}
		}

		public static bool Insert(QueryRule Query,Context context)
		{
			//插入一个新的Query
			Query.ID = Guid.NewGuid().ToString();
			// ID and QueryID on the passed object are overwritten, so the caller sees the new keys
			// afterwards.
			Query.QueryID = MAXID(context);

			IDbCommand comm = context.GetCommand(); 
				

			System.Text.StringBuilder sb = new System.Text.StringBuilder("insert into QueryRule ("
				+"Query_rule_id," 
				+"rule_id,"
                + "query_id,"
				+"query_rule_name,"
				+"condition,"
				+"query_datatype,query_key,query_fields,"
				+"bgn_date,end_date,"
				+"implement_date,"
				+"disable_date"
				+") values("
				+context.db.DBString(Query.ID)+","
				+context.db.DBString(Query.RuleID)+","
				+Query.QueryID+","
				+context.db.DBString(Query.Name)+","
				+context.db.DBString(Query.Condition.Exp)+","
				+context.db.DBString(Query.DataTypeString)+","
				+context.db.DBString(Query.KeyString)+","
				+context.db.DBString(Query.FieldString)+","
				+context.db.DBString(Query.Bgn_Date)+","
				+context.db.DBString(Query.End_Date)+","
				+context.db.DBString(Query.Implement_Date)+","
				+context.db.DBString(Query.Disable_Date)
				+")"
				);

			comm.CommandText = sb.ToString();
			comm.ExecuteNonQuery();
			// The QueryItem row shares the QueryID just assigned.
			context.GetCommand("insert into QueryItem(query_id,query_sql) values(@p0,@p1)", Query.QueryID, Query.QuerySQL).ExecuteNonQuery();
			
			return true;
		}

		public static bool Delete(QueryRule Query,Context context)
		{
            IDbCommand comm = context.GetCommand(); 
			// The QueryItem rows go in a second statement. Nothing here wraps the two deletes in a
			// single transaction.
			comm.CommandText = "Delete from QueryRule where Query_rule_id="
				+ context.db.DBString(Query.ID);
			comm.ExecuteNonQuery();
			
			// Removes the QueryItem rows by QueryID.
			comm.CommandText = "Delete from QueryItem where Query_id="
				+ context.db.DBString(Query.QueryID);
			comm.ExecuteNonQuery();

			return true;
		}
	}
}
