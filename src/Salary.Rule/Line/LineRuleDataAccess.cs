/*
 * Reads, writes and deletes line rules: a header row in LineRule plus an ordered list of step
 * rules in LineItem. LoadMainFromReader fills a LineRule from the shared eight-column select list,
 * filling defaults where a column is null. The search methods use it, and only SearchByID and
 * SearchFirstByRule then call LoadDetail to resolve the steps. Update and Insert write the header,
 * then write every step with line_sort set to its list position. LoadDetail later reads the steps
 * back in that order.
 */
using System;
using System.Data;
using System.Collections;
using Salary.Common.Time;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Rule.Common;

namespace Salary.Rule.Line
{
	/// <summary>
	/// LineRuleDataAccess 的摘要说明。
	/// </summary>
	public class LineRuleDataAccess
	{
		/// <summary>
		/// Returns one more than the largest line_id, or 1 when the table is empty and max() yields
		/// DBNull; for example, a largest id of 7 gives 8.
		/// </summary>
		private static int MAXID(Salary.Common.Context.Context context)
		{
			object o_ret = context.ExecuteScalar("select max(line_id) from LineRule" );
			if( o_ret is DBNull )
				return 1;
			int i_ret = (int)o_ret;
			return i_ret + 1;
		}

		#region 从数据库中读取基本计算进程
		/// <summary>
		/// Column 0 holds a rule ID as a Guid string, which is resolved to a full RuleData through
		/// RuleDataAccess.
		/// </summary>
		private static RuleData LoadDetailFromReader( IDataReader idr , Context context )
		{
			return RuleDataAccess.GetRuleDataByID( new Guid(idr.GetString(0) ) , context ) ;
		}
		/// <summary>
		/// Column positions must match the select lists used by the search methods: line_id,
		/// rule_id, line_name, condition, then the four dates.
		/// </summary>
		private static void LoadMainFromReader( LineRule line , IDataReader idr , Context context )
		{
			line.ID = idr.GetString(0).Trim();
			if( !idr.IsDBNull(1) )
				line.RuleID = new Guid(idr.GetString(1));
			if( !idr.IsDBNull(2) )
				line.Name = idr.GetString(2);
			// A null condition becomes "1 = 1", which is true for every row.
			if( !idr.IsDBNull(3) )
				line.Condition = new Expression(idr.GetString(3));
			else
				line.Condition = new Expression("1 = 1");
			// Null begin and implement dates default to the context's current date; null end and
			// disable dates default to TimeController.MaxDate(), leaving the range open.
			if( idr.IsDBNull(4) )
				line.Bgn_Date = TimeController.CurrentDate(context);
			else
				line.Bgn_Date = idr.GetDateTime(4);
			if( idr.IsDBNull(5) )
				line.End_Date = TimeController.MaxDate();
			else
				line.End_Date = idr.GetDateTime(5);
			if( idr.IsDBNull(6) )
				line.Implement_Date = TimeController.CurrentDate(context);
			else
				line.Implement_Date = idr.GetDateTime(6);
			if( idr.IsDBNull(7) )
				line.Disable_Date = TimeController.MaxDate();
			else
				line.Disable_Date = idr.GetDateTime(7);
		}
		#endregion 从数据库中读取基本计算进程

		#region 读取操作
		/// <summary>
		/// Loads the head rule, then replaces Items with the steps of this line, ordered by
		/// line_sort.
		/// </summary>
		public static void LoadDetail( LineRule line , Context context )
		{
			line.Rule = RuleDataAccess.GetRuleDataByID( line.RuleID , context );
			if( line == null )
				return;
			line.Items.Clear() ;
			context.ExecuteReader( "select line_rule_id ,line_sort from LineItem where line_id=" + context.db.DBString( line.ID ) +" order by line_sort");
			IDataReader idr = context.Reader ;
			// Only the IDs are collected first, and the reader is closed before any lookup, so no
			// reader on the context is open while GetRuleDataByID runs.
			while( idr.Read() )
			{
				RuleData rule = new RuleData( new Guid(idr.GetString(0) ) );
				line.Items.Add( rule ) ;
			}
			idr.Close() ;
			for( int i = 0 ; i < line.Items.Count ; i ++ )
			{
				RuleData item = RuleDataAccess.GetRuleDataByID( ((RuleData)line.Items[i]).ID , context ) ;
				if( item != null )
					line.Items[i] = item ;
				else
				{
					// Steps whose rule is no longer found are dropped, and i is stepped back so
					// the item that shifts into slot i is still checked. For example, with [A,B,C]
					// and B missing at i=1, the list becomes [A,C] and the next pass checks C at
					// i=1.
					line.Items.RemoveAt( i ) ;
					i -- ;
				}
			}
		}

		/// <summary>
		/// Uses its own command from the context rather than context.ExecuteReader; returns null
		/// when no row has this line_id.
		/// </summary>
		public static LineRule SearchByID( string id , Context context )
		{
			IDbCommand command = context.GetCommand() ;
			LineRule lineRule = new LineRule();
			command.CommandText = "select line_id,rule_id,line_name,condition,bgn_date,end_date,implement_date,disable_date from LineRule where line_id="+context.db.DBString(id);
			IDataReader idr = command.ExecuteReader() ;
			if(idr.Read())
			{
				LoadMainFromReader( lineRule ,idr , context ) ;
				// The reader is closed before LoadDetail, which issues its own queries.
				idr.Close();
				LoadDetail( lineRule , context );
				return lineRule;
			}
			else 
			{	
				idr.Close();
				return null;
			}
		}
		/// <summary>
		/// Returns the first line for the rule in the sort order: latest disable date, then latest
		/// begin date, then latest implement date. Its steps are loaded. A null rule gives null.
		/// </summary>
		public static LineRule SearchFirstByRule( RuleData rule 
													, Context context )
		{
			if( rule == null )
				return null ;
			context.ExecuteReader("Select line_id,rule_id,line_name,condition,bgn_date,end_date,implement_date,disable_date " +
										" from LineRule where rule_id=" + context.db.DBString(rule.ID) +
										" order by disable_date desc,bgn_date desc,implement_date desc");
			if(context.Reader.Read())
			{
				LineRule lineRule = new LineRule() ;
				LoadMainFromReader( lineRule , context.Reader , context );
				context.Reader.Close();
				LoadDetail( lineRule , context );
				return lineRule;
			}
			else
			{
				context.Reader.Close();
				return null;
			}

		}

		/// <summary>
		/// Returns every line for the rule with header fields only; Items is not loaded here.
		/// </summary>
		public static LineRule[] SearchByRule( RuleData rule 
													, Context context )
		{
			if( rule == null )
				return null ;
			context.ExecuteReader("Select line_id,rule_id,line_name,condition,bgn_date,end_date,implement_date,disable_date" +
										" from LineRule where rule_id=" + context.db.DBString(rule.ID) +
										" order by disable_date desc,bgn_date desc,implement_date desc");

			IDataReader idr = context.Reader  ;
			ArrayList list = new ArrayList();
			while(idr.Read())
			{
				LineRule lineRule = new LineRule() ;
				LoadMainFromReader( lineRule , idr , context );
				list.Add( lineRule );
			}
			idr.Close();
			// ToArray with the LineRule type builds a typed LineRule[] instead of object[], so the
			// cast succeeds.
			return (LineRule[])list.ToArray( Type.GetType( "Salary.Rule.Line.LineRule")) ;
		}
		/// <summary>
		/// Like the overload above, but also filtered by the SQL conditions that the TimeScope
		/// builds for the LineRule table's dates and version.
		/// </summary>
		public static LineRule[] SearchByRule( RuleData rule , TimeScope scope , Context context )
		{
			if( rule == null )
				return null ;

			context.ExecuteReader("Select  line_id,rule_id,line_name,condition,bgn_date,end_date,implement_date,disable_date" +
										" from LineRule" + 
										" where rule_id=" + context.db.DBString(rule.ID) + 
										" and " + scope.TableTimeString( "LineRule" , context ) +
										" and " + scope.TableVersionString   ( "LineRule" , context ) +
										" order by disable_date desc,bgn_date desc,implement_date desc");
			
			IDataReader idr = context.Reader;
			ArrayList list = new ArrayList();
			while(idr.Read())
			{
				LineRule lineRule = new LineRule() ;
				LoadMainFromReader( lineRule , idr , context );
				list.Add( lineRule );
			}
			idr.Close();
			return (LineRule[])list.ToArray( Type.GetType( "Salary.Rule.Line.LineRule")) ;
		}
		#endregion 读取操作

		#region 维护操作
		public static bool Update( LineRule line , Context context )
		{
			// A line whose ID is the empty Guid string is not updated, and false is returned.
			if( line.ID == Guid.Empty.ToString() )
				return false;

			#region 更新记录
			System.Text.StringBuilder ssb = new System.Text.StringBuilder( "update LineRule set rule_id=");
			ssb.Append( context.db.DBString(line.RuleID) );
			ssb.Append( ",line_name="); 
			ssb.Append( context.db.DBString(line.Name) );
			ssb.Append( ",condition="); 
			ssb.Append( context.db.DBString(line.Condition.Exp) );
			ssb.Append( ",bgn_date="); 
			ssb.Append( context.db.DBString(line.Bgn_Date) );
			ssb.Append( ",end_date="); 
			ssb.Append( context.db.DBString(line.End_Date) );
			ssb.Append( ",implement_date="); 
			ssb.Append( context.db.DBString(line.Implement_Date) );
			ssb.Append( ",disable_date="); 
			ssb.Append( context.db.DBString(line.Disable_Date) );
			ssb.Append(" where line_id=");
			ssb.Append( context.db.DBString(line.ID) );
			context.ExecuteNonQuery( ssb.ToString() );
			#endregion 更新记录

			#region 重置所有关联信息
			// Steps are replaced wholesale: all old rows are deleted, then each item is inserted
			// with line_sort equal to its index (0, 1, 2, ...).
			context.ExecuteNonQuery( "delete from LineItem where line_id=" + context.db.DBString(line.ID) );
			string s_LineItem = "insert into LineItem (line_id,line_sort,line_rule_id)values" + "(" + context.db.DBString(line.ID) + ",{0},{1})" ;
			for( int i = 0 ; i < line.Items.Count ; i ++ )
				context.ExecuteNonQuery( string.Format( s_LineItem , context.db.DBString(i) , context.db.DBString(line[i].ID)  ) );
			#endregion 重置所有关联信息
			return true;
		}
		public static bool Insert( LineRule line , Context context )
		{
			// Always assigns a fresh Guid string, overwriting any ID the line already had.
			line.ID = Guid.NewGuid().ToString();
			#region 插入记录
			System.Text.StringBuilder ssb = new System.Text.StringBuilder( "insert into LineRule (line_id,rule_id,line_name,condition,bgn_date,end_date,implement_date,disable_date) values(");
			ssb.Append( context.db.DBString(line.ID) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.RuleID) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.Name) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.Condition.Exp) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.Bgn_Date) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.End_Date) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.Implement_Date) );
			ssb.Append( ",");
			ssb.Append( context.db.DBString(line.Disable_Date) );
			ssb.Append( ")");
			context.ExecuteNonQuery( ssb.ToString() );
			#endregion 插入记录
			#region 重置所有关联信息
			string s_LineItem = "insert into LineItem (line_id,line_sort,line_rule_id)values" + "(" + context.db.DBString(line.ID) + ",{0},{1})" ;
			for( int i = 0 ; i < line.Items.Count ; i ++ )
				context.ExecuteNonQuery( string.Format( s_LineItem , context.db.DBString(i) , context.db.DBString(line[i].ID)  ) );
			#endregion 重置所有关联信息
			return true;
		}
		public static bool Delete( LineRule line , Context context )
		{
			#region 删除关联详细记录
			// Step rows are deleted before the header row.
			context.ExecuteNonQuery( "Delete from LineItem where line_id=" + context.db.DBString(line.ID) );
			#endregion 删除关联详细记录
			#region 删除记录
			context.ExecuteNonQuery( "Delete from LineRule where line_id=" + context.db.DBString(line.ID) );
			#endregion 删除记录
			return true;
		}
		#endregion

	}
}
