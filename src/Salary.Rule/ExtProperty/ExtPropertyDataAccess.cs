/*
 * Loads and saves ExtPropertyRule records with their ordered set items, which live in the
 * ExtPropertyRule and ExtPropertyRuleSetItem tables. Each search reads the main rows through
 * LoadMainFromReader and closes the reader. It then calls LoadDetail for the set items and
 * LoadDetailTran to resolve the rule, the item fields and the external table. Every query goes
 * through the context's single Reader, so each reader is drained and closed before the next query
 * runs. Insert and Update require a transaction and write each item's list position as item_index,
 * the order LoadDetail reads them back in.
 */
using System;
using System.Data;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.Rule.Common;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.DataConfig.Field;

namespace Salary.Rule.ExtProperty
{
	public class ExtPropertyDataAccess
	{
		/// <summary>
		/// Reads one row shaped like LoadDetail's SELECT: column 1 is the data field name and
		/// column 2 the expression text, both trimmed. A database null leaves the matching member
		/// null.
		/// </summary>
		private static void LoadDetailFromReader(SetItem item, IDataReader idr)
		{
			if(!idr.IsDBNull(1))
				item.Field = new DataField(idr.GetString(1).Trim(),string.Empty);
			else
				item.Field = null;
			if(!idr.IsDBNull(2))
				item.Exp = new Expression(idr.GetString(2).Trim());
			else
				item.Exp = null;
		}
		/// <summary>
		/// Must run after LoadDetail, because it rewrites the items that call creates. It loads
		/// RuleData from RuleID. When the rule's etype selection has any etype, each item's field
		/// is looked up against the first one only, and a null lookup keeps the name-only
		/// DataField.
		/// </summary>
		private static void LoadDetailTran(ExtPropertyRule obj,Context context)
		{
			obj.Rule = RuleDataAccess.GetRuleDataByID(obj.RuleID,context);
			EtypeSelection selection = new EtypeSelection(obj.Rule,context);
			if(selection.AllEtypes.Count>0)
			{
				EtypeData ety = selection.AllEtypes[0];
				for(int i=0;i<obj.ValueSettings.Count;i++)
				{
					Salary.DataConfig.Field.Field f = FieldDictionary.GetField(obj.ValueSettings[i].Field,ety,new TimeScope(context),context);
					if(f!=null)
						obj.ValueSettings[i].Field = f;
				}
			}
            
			// Replaces the name-only ExtTable from LoadMainFromReader with one built from the same
			// name and the context.
			obj.ExtProperty = new ExtTable(obj.ExtProperty.TableName,context);
		}
		/// <summary>
		/// Clearing first means a repeated call, as the executor makes after a search, replaces the
		/// items instead of duplicating them.
		/// </summary>
		public static void LoadDetail(ExtPropertyRule extProperty,Context context)
		{
			extProperty.ValueSettings.Clear();
			context.ExecuteReader(
				String.Format("SELECT ext_id,ext_datafield,ext_expression,item_index FROM ExtPropertyRuleSetItem WHERE ext_id={0}" ,
				context.db.DBString(extProperty.ID)) + "order by item_index");
			IDataReader	idr = context.Reader;
			while(idr.Read())
			{
				SetItem item = new SetItem(); 

				LoadDetailFromReader(item,idr);
				extProperty.ValueSettings.Add(item);
			}
			idr.Close();
		}
		/// <summary>
		/// Reads by position from a SELECT * row, in the order of the Insert column list: ext_id,
		/// rule_id, ext_name, condition, ext_table, access_mode, access_filter and the four dates.
		/// </summary>
		private static void LoadMainFromReader(ExtPropertyRule extProperty,IDataReader idr)
		{
			extProperty.ID=idr.GetString(0).Trim();
			if(!idr.IsDBNull(1))
				extProperty.RuleID = new Guid(idr.GetString(1));
			else
				extProperty.RuleID = Guid.Empty;
			if(!idr.IsDBNull(2))
				extProperty.Name=idr.GetString(2);
			else
				extProperty.Name= null;
			// From here on, a null column leaves the member unchanged, except ext_table.
			if(!idr.IsDBNull(3))
				extProperty.Condition=new Expression(idr.GetString(3).Trim());
			// ExtProperty is never left null: a null table name gives an ExtTable with an empty
			// name.
			if(!idr.IsDBNull(4))
			{
				ExtTable table = new ExtTable();
				table.TableName = idr.GetString(4);
				extProperty.ExtProperty=table;
			}
			else
			{
				ExtTable table = new ExtTable();
				table.TableName = "";
				extProperty.ExtProperty=table;
			}
			if(!idr.IsDBNull(5))
				extProperty.AccessMode = idr.GetInt32(5);
			if(!idr.IsDBNull(6))
				extProperty.Filter = new Expression(idr.GetString(6).Trim());
			if(!idr.IsDBNull(7))
				extProperty.Bgn_Date = idr.GetDateTime(7);
			if(!idr.IsDBNull(8))
				extProperty.End_Date = idr.GetDateTime(8);
			if(!idr.IsDBNull(9))
				extProperty.Implement_Date = idr.GetDateTime(9);
			if(!idr.IsDBNull(10))
				extProperty.Disable_Date = idr.GetDateTime(10);

		}
		/// <summary>
		/// Returns null when no row matches. No RuleData is passed in, so LoadDetailTran fills Rule
		/// from the RuleID read here. The reader is closed first because LoadDetail issues its own
		/// query.
		/// </summary>
		public static ExtPropertyRule SearchByID(string id, Context context)
		{
			ExtPropertyRule ev = new ExtPropertyRule(null);
			context.ExecuteReader("SELECT * FROM ExtPropertyRule WHERE ext_id=" + context.db.DBString(id));
			IDataReader idr = context.Reader;
			if(idr.Read())
			{
				LoadMainFromReader(ev,idr);
				idr.Close();
				LoadDetail(ev,context);
				LoadDetailTran(ev,context);
				return ev;
			}
			else
			{
				idr.Close();
				return null;
			}
		}
		/// <summary>
		/// Returns null for a null rule and an empty array when nothing matches. All main rows are
		/// collected before any detail query, since each detail load replaces the context's reader.
		/// </summary>
		public static ExtPropertyRule[] SearchByRule(RuleData rule,Context context)
		{
			if (rule==null) return null;

			context.ExecuteReader("SELECT * FROM ExtPropertyRule WHERE rule_id="+ context.db.DBString(rule.ID) +
				"ORDER BY disable_date DESC,bgn_date DESC,implement_date DESC");
			IDataReader idr=context.Reader;
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			while(idr.Read())
			{
				ExtPropertyRule extProperty = new ExtPropertyRule(rule);
				LoadMainFromReader(extProperty,idr);
				list.Add(extProperty);
			}
			idr.Close();
			// Type.GetType supplies the element type, so ToArray yields a typed ExtPropertyRule[].
			ExtPropertyRule[] res =  (ExtPropertyRule[])list.ToArray(Type.GetType("Salary.Rule.ExtProperty.ExtPropertyRule"));
			for(int i=0;i<res.Length;i++)
			{
				LoadDetail(res[i],context);
				LoadDetailTran(res[i],context);
			}
			return res;
		}
		/// <summary>
		/// Adds the scope's time and version conditions; the executor uses this overload to find
		/// the instance valid in its working period.
		/// </summary>
		public static ExtPropertyRule[] SearchByRule(RuleData rule,TimeScope scope,Context context)
		{
			if (rule==null) return null;

			context.ExecuteReader("SELECT * FROM extPropertyRule WHERE rule_id="+ context.db.DBString(rule.ID) +
				" AND "+scope.TableTimeString("extPropertyRule",context)+" AND "+scope.TableVersionString("extPropertyRule",context)+
				"ORDER BY disable_date DESC,bgn_date DESC,implement_date DESC");
			IDataReader idr=context.Reader;
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			while(idr.Read())
			{
				ExtPropertyRule extProperty = new ExtPropertyRule(rule);
				LoadMainFromReader(extProperty,idr);
				list.Add(extProperty);
			}
			idr.Close();
			ExtPropertyRule[] res =  (ExtPropertyRule[])list.ToArray(Type.GetType("Salary.Rule.ExtProperty.ExtPropertyRule"));
			for(int i=0;i<res.Length;i++)
			{
				LoadDetail(res[i],context);
				LoadDetailTran(res[i],context);
			}
			return res;
		}
		/// <summary>
		/// Throws ArgumentException without a transaction. Returns false without writing when ID is
		/// the string form of Guid.Empty.
		/// </summary>
		public static bool Update(ExtPropertyRule extProperty ,Context context)
		{
			if(context.Transaction == null)
				throw new System.ArgumentException("执行此命令必须提供支持事务的数据库联接");

			if(extProperty.ID==Guid.Empty.ToString()) 
				return false;

			context.ExecuteNonQuery(string.Format("UPDATE extPropertyRule SET rule_id={0},ext_name={1},condition={2},ext_table={3},access_mode={4},access_filter={5},bgn_date={6},end_date={7},implement_date={8},disable_date={9} WHERE ext_id={10}",
				context.db.DBString(extProperty.Rule.ID),
				context.db.DBString(extProperty.Name),
				context.db.DBString(extProperty.Condition.Exp),
				context.db.DBString(extProperty.ExtProperty.TableName),
				context.db.DBString(extProperty.AccessMode),
				context.db.DBString(extProperty.Filter.Exp),
				context.db.DBString(extProperty.Bgn_Date),
				context.db.DBString(extProperty.End_Date),
				context.db.DBString(extProperty.Implement_Date),
				context.db.DBString(extProperty.Disable_Date),
				context.db.DBString(extProperty.ID)));

			// Items are rewritten, not matched: all old rows are deleted and each item is inserted
			// with its position as item_index, so three items get 0, 1 and 2.
			context.ExecuteNonQuery(String.Format("DELETE FROM ExtPropertyRuleSetItem WHERE ext_id={0}",context.db.DBString(extProperty.ID)));
			string sql = "INSERT INTO extPropertyRuleSetItem(ext_id,ext_datafield,ext_expression,item_index)VALUES({0},{1},{2},{3})";
			for(int i=0;i<extProperty.ValueSettings.Count;i++)
				context.ExecuteNonQuery(String.Format(sql,context.db.DBString(extProperty.ID),
					context.db.DBString(extProperty.ValueSettings[i].Field.FieldName),
					context.db.DBString(extProperty.ValueSettings[i].Exp.Exp),
					context.db.DBString(i)));

			return true;
		}
		/// <summary>
		/// Always gives the object a new Guid ID, overwriting any it had, so later Update or Delete
		/// calls target the new row.
		/// </summary>
		public static bool Insert(ExtPropertyRule extProperty,Context context)
		{

			if(context.Transaction == null)
				throw new System.ArgumentException("执行此命令必须提供支持事务的数据库联接");
			extProperty.ID = Guid.NewGuid().ToString();
			context.ExecuteNonQuery(String.Format("INSERT INTO ExtPropertyRule (ext_id,rule_id,ext_name,condition,ext_table,access_mode,access_filter," + 
				"bgn_date,end_date,implement_date,disable_date) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10})",
				context.db.DBString(extProperty.ID),
				context.db.DBString(extProperty.Rule.ID),
				context.db.DBString(extProperty.Name),
				context.db.DBString(extProperty.Condition.Exp),
				context.db.DBString(extProperty.ExtProperty.TableName),
				context.db.DBString(extProperty.AccessMode),
				context.db.DBString(extProperty.Filter.Exp),
				context.db.DBString(extProperty.Bgn_Date),
				context.db.DBString(extProperty.End_Date),
				context.db.DBString(extProperty.Implement_Date),
				context.db.DBString(extProperty.Disable_Date)));
			
			string sql = "INSERT INTO ExtPropertyRuleSetItem(ext_id,ext_datafield,ext_expression,item_index) VALUES({0},{1},{2},{3})";
			for(int i=0;i<extProperty.ValueSettings.Count;i++)
				context.ExecuteNonQuery(string.Format(sql,
					context.db.DBString(extProperty.ID),
					context.db.DBString(extProperty.ValueSettings[i].Field.FieldName),
					context.db.DBString(extProperty.ValueSettings[i].Exp.Exp),
					context.db.DBString(i)));
			return true;
		}
		/// <summary>
		/// Removes the set items before the main row; returns false for the empty-Guid ID.
		/// </summary>
		public static bool Delete(ExtPropertyRule extProperty, Context context)
		{

			if(extProperty.ID==Guid.Empty.ToString()) 
				return false;

			context.ExecuteNonQuery(string.Format("DELETE FROM ExtPropertyRuleSetItem WHERE ext_id={0}",context.db.DBString(extProperty.ID)));	
			context.ExecuteNonQuery(string.Format("DELETE FROM ExtPropertyRule WHERE ext_id={0}",context.db.DBString(extProperty.ID)));
			return true;
		}
	}
}
