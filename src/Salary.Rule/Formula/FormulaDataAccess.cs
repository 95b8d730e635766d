/*
 * Loads and saves formula rules across two tables: Formula holds one header row per version (rule,
 * name, condition, target field and four dates), and FormulaItem holds that version's ordered
 * steps. The search methods build FormulaRule objects from header rows through LoadMainFromReader
 * and leave Items empty. LoadDetail fills Items in a separate query, so a caller that needs the
 * steps must call it next. Insert and Update need a transaction on the context because each writes
 * the header and then rewrites every item row. Each read runs ExecuteReader, takes context.Reader
 * and closes it before returning.
 */
using System;
using System.Collections;
using System.Data;
using Salary.Common;
using Salary.Common.Expression;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.Field;

namespace Salary.Rule.Formula 
{
	/// <summary>
	/// FormulaDataAccess 的摘要说明。
	/// </summary>
	public class FormulaDataAccess
	{
		/// <summary>
		/// Last formula id handed out, keyed by connection string, so that each database keeps its
		/// own counter for the life of the process.
		/// </summary>
		private static Hashtable _htMaxIDs = new Hashtable();

		/// <summary>
		/// The first call for a connection seeds the counter from max(formula_id) and returns one
		/// more. For example, a stored maximum of 41 returns 42, and the next call returns 43. An
		/// empty table starts the counter at 1. The cast requires the scalar to come back as an
		/// int.
		/// </summary>
		private static int MAXID(Context context)
		{
			int id;
			if(_htMaxIDs.Contains(context.db.DbConnectString))
			{
				id = (int)_htMaxIDs[context.db.DbConnectString];
				
				_htMaxIDs[context.db.DbConnectString] = ++id;
				return id;
			}
			else
			{
				object objMaxID= context.ExecuteScalar("select max(formula_id) from formula");
				if(objMaxID is DBNull)
				{
					_htMaxIDs[context.db.DbConnectString] =1;
					return 1;
				}
				else
				{
					id = (int)objMaxID;
					_htMaxIDs[context.db.DbConnectString] = ++id;
					return id;
				}
			}

		}

		/// <summary>
		/// Reads columns by position in the order selected by LoadDetail: 2 and 3 are the
		/// expression text and its named id, 4 and 5 the condition text and its named id, and 6 the
		/// description. A non-zero named id takes precedence over the text. For example,
		/// named_expression 7 with text "a+b" gives Expression(7). Null text gives an empty
		/// expression.
		/// </summary>
		private static void LoadDetailFromReader(FormulaItem item, IDataReader idr)
		{
			if(!idr.IsDBNull(3) && idr.GetInt32(3)!=0)
				item.Exp= new Expression(idr.GetInt32(3));
			else if(idr.IsDBNull(2))
				item.Exp = new Expression("");
			else 
				item.Exp = new Expression(idr.GetString(2).Trim());
			
			if(!idr.IsDBNull(5) && idr.GetInt32(5)!=0)
				item.Condition = new Expression(idr.GetInt32(5));
			else if(idr.IsDBNull(4))
				item.Condition = new Expression("");
			else 
				item.Condition = new Expression(idr.GetString(4).Trim());

			if(!idr.IsDBNull(6))
				item.Description = idr.GetString(6);
			else
				item.Description="";
		}

		/// <summary>
		/// 得到当前的计算方法详细信息
		/// </summary>
		/// <param name="formula"></param>
		public static void LoadDetail(FormulaRule formula, Context context)
		{
			// Cleared first so that loading twice does not append the same steps again.
			formula.Items.Clear();
			// Ordered by formula_sort, so Items follow the step order that Insert and Update write
			// as the list index.
			context.ExecuteReader("select formula_id,formula_sort,formula_expression,named_expression,formula_condition,named_condition,formula_item_description" 
				+" from FormulaItem where formula_id="+context.db.DBString(formula.ID) 
				+" order by formula_sort");
			IDataReader idr=context.Reader;
			
			FormulaItem item;
			while(idr.Read())
			{
				item = new FormulaItem(formula);
				// Items.Add drops an item whose Condition equals one already in the list, so such
				// a row is not loaded.
				LoadDetailFromReader(item,idr);
				//将对象实例加入到列表中
				formula.Items.Add(item);
			}
			idr.Close();
		}

		/// <summary>
		/// Reads the Formula row by column position: 0 id, 1 rule_id, 2 name, 3 condition, 4 target
		/// field, 5 to 8 begin, end, implement and disable dates. The table's column order must
		/// match this. rule_id must be Guid text, or the Guid constructor throws.
		/// </summary>
		private static void LoadMainFromReader(FormulaRule formula, IDataReader idr, Context context)
		{
			formula.ID = idr.GetString(0).Trim();
			formula.RuleID = new Guid(idr.GetString(1));
			if(idr.IsDBNull(2))
				formula.Name = "";
			else 
				formula.Name = idr.GetString(2).Trim();
			// A null condition becomes " 1 = 1 ", which matches every row.
			if(!idr.IsDBNull(3))
				formula.Condition = new Expression(idr.GetString(3));
			else 
				formula.Condition =new Expression(" 1 = 1 ");
			formula.Field = new DataField();
			if(idr.IsDBNull(4))
				formula.Field.FieldName = "";
			else
				formula.Field.FieldName = idr.GetString(4).Trim();

			// A missing begin or implement date defaults to the current date, and a missing end or
			// disable date defaults to TimeController.MaxDate(), which leaves the version
			// open-ended.
			if(idr.IsDBNull(5))
				formula.Bgn_Date = TimeController.CurrentDate(context);
			else
				formula.Bgn_Date = idr.GetDateTime(5);
			if(idr.IsDBNull(6))
				formula.End_Date = TimeController.MaxDate();
			else
				formula.End_Date = idr.GetDateTime(6);
			if(idr.IsDBNull(7))
				formula.Implement_Date = TimeController.CurrentDate(context);
			else
				formula.Implement_Date = idr.GetDateTime(7);
			if(idr.IsDBNull(8))
				formula.Disable_Date = TimeController.MaxDate();
			else
				formula.Disable_Date = idr.GetDateTime(8);
		}

		/// <summary>
		/// 根据ID检索计算方法
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static FormulaRule SearchByID(string id, Context context)
		{
			// The formula is created with no RuleData, and only the header is loaded. It returns
			// null when no row has this id.
			FormulaRule formula = new FormulaRule(null);

			context.ExecuteReader("select * from Formula where formula_id="+context.db.DBString(id));
			IDataReader idr=context.Reader;
			if(idr.Read())
			{
				LoadMainFromReader(formula, idr,context);
				idr.Close();
				return formula;
			}
			else
			{
				idr.Close();
				return null;
			}
		}

		/// <summary>
		/// 根据计算规则，得到计算方法的列表
		/// </summary>
		/// <param name="rule"></param>
		/// <returns></returns>
		public static FormulaRule[] SearchByRule(RuleData rule, Context context)
		{
			// A null rule gives null, not an empty array.
			if(rule == null)
				return null;
			// All versions of the rule, ordered by latest disable date first, then begin date and
			// implement date.
			context.ExecuteReader("Select * from Formula where rule_id="+context.db.DBString(rule.ID)+
				" order by disable_date desc,bgn_date desc,implement_date desc");
			IDataReader idr=context.Reader;
			ArrayList result = new ArrayList();
			FormulaRule formula;
			while(idr.Read())
			{
				formula =new FormulaRule(rule);
				LoadMainFromReader(formula,idr,context);
				
				result.Add(formula);
			}
			idr.Close();
			// The typed array lets the cast to FormulaRule[] succeed; an untyped object[] would
			// fail it.
			return (FormulaRule[])result.ToArray(Type.GetType("Salary.Rule.Formula.FormulaRule"));
		}

		/// <summary>
		/// 根据计算规则与时空，得到计算方法的列表
		/// </summary>
		/// <param name="rule"></param>
		/// <returns></returns>
		public static FormulaRule[] SearchByRule(RuleData rule, TimeScope scope, Context context)
		{
			if(rule == null)
				return null;

			// Adds the scope's time and version filters to the rule filter. The executor treats
			// more than one match as an overlap error.
			context.ExecuteReader("Select * from Formula where rule_id="+context.db.DBString(rule.ID) 
				+" and "+ scope.TableTimeString("Formula",context)+" and "+ scope.TableVersionString("Formula",context)+
				" order by disable_date desc,bgn_date desc,implement_date desc");
			IDataReader idr=context.Reader;

			ArrayList result = new ArrayList();
			FormulaRule formula;
			while(idr.Read())
			{
				formula =new FormulaRule(rule);
				LoadMainFromReader(formula, idr, context);
				result.Add(formula);
			}
			idr.Close();
			return (FormulaRule[])result.ToArray(Type.GetType("Salary.Rule.Formula.FormulaRule"));
		}

		/// <summary>
		/// 更新计算方法
		/// </summary>
		/// <param name="formula"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool Update(FormulaRule formula,Context context)
		{
			// Throws ArgumentException when the context has no transaction.
			if(context.Transaction == null) 
				throw new ArgumentException("执行此命令必须提供支持事务的数据库联接"); 
			// An ID equal to the empty-Guid string marks a formula that has never been inserted,
			// so there is nothing to update.
			if(formula.ID == System.Guid.Empty.ToString())
				return false;
			context.ExecuteNonQuery(string.Format("update Formula set rule_id={0},formula_name={1},target_field={2},bgn_date={3},end_date={4},"
				+"implement_date={5},disable_date={6},condition={7} where formula_id={8}",
				context.db.DBString(formula.Rule.ID),
				context.db.DBString(formula.Name),
				context.db.DBString(formula.Field.FieldName),
				context.db.DBString(formula.Bgn_Date),
				context.db.DBString(formula.End_Date),
				context.db.DBString(formula.Implement_Date),
				context.db.DBString(formula.Disable_Date),
				context.db.DBString(formula.Condition.Exp),
				context.db.DBString(formula.ID)));

			//需要先删除原有的所有的公式
			context.ExecuteNonQuery("delete from FormulaItem where formula_id="+context.db.DBString(formula.ID));
			
			//公式插入
			string sqlItem="insert into FormulaItem(formula_id,formula_sort,formula_expression,named_expression," 
				+"formula_condition,named_condition,formula_item_description)" 
				+ "values({0},{1},{2},{3},{4},{5},{6})";
			// Item rows are deleted and rewritten, with sort equal to the list position. For
			// example, three items are stored with sort 0, 1 and 2.
			for(int i=0;i<formula.Items.Count;i++)
			{
				context.ExecuteNonQuery(string.Format(sqlItem,context.db.DBString(formula.ID),context.db.DBString(i), 
					context.db.DBString(formula[i].Exp.Exp), context.db.DBString(formula[i].Exp.ID), 
					context.db.DBString(formula[i].Condition.Exp), context.db.DBString(formula[i].Condition.ID), context.db.DBString(formula[i].Description)));

			}
			return true;
		}

		/// <summary>
		/// 插入计算方法
		/// </summary>
		/// <param name="formula"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool Insert(FormulaRule formula,Context context)
		{
			if(context.Transaction == null) 
				throw new ArgumentException("执行此命令必须提供支持事务的数据库联接"); 
			// Always assigns a fresh Guid to the formula object itself, replacing any earlier ID,
			// before the header and item rows are written.
			formula.ID = Guid.NewGuid().ToString();

			context.ExecuteNonQuery(string.Format("insert into Formula (formula_id,rule_id,formula_name,condition,target_field,bgn_date,end_date,implement_date,disable_date)" 
				+" values({0},{1},{2},{3},{4},{5},{6},{7},{8})",
				context.db.DBString(formula.ID),
				context.db.DBString(formula.Rule.ID),
				context.db.DBString(formula.Name),
				context.db.DBString(formula.Condition.Exp),
				context.db.DBString(formula.Field.FieldName),
				context.db.DBString(formula.Bgn_Date),
				context.db.DBString(formula.End_Date),
				context.db.DBString(formula.Implement_Date),
				context.db.DBString(formula.Disable_Date)));

			//公式插入
			string sqlItem="insert into FormulaItem(formula_id,formula_sort,formula_expression,named_expression,formula_condition,named_condition,formula_item_description)" 
				+ "values({0},{1},{2},{3},{4},{5},{6})";

			for(int i=0;i<formula.Items.Count;i++)
			{
				context.ExecuteNonQuery(string.Format(sqlItem,context.db.DBString(formula.ID),context.db.DBString(i), 
					context.db.DBString(formula[i].Exp.Exp), context.db.DBString(formula[i].Exp.ID), 
					context.db.DBString(formula[i].Condition.Exp), context.db.DBString(formula[i].Condition.ID), context.db.DBString(formula[i].Description)));
			}
			return true;
		}


		/// <summary>
		/// 删除计算方法
		/// </summary>
		/// <param name="formula"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool Delete(FormulaRule formula,Context context)
		{
			// Removes the header row and all its item rows, then returns true.
			context.ExecuteNonQuery("Delete from Formula where formula_id="+context.db.DBString(formula.ID));
			context.ExecuteNonQuery("Delete from FormulaItem where formula_id="+context.db.DBString(formula.ID));
			return true;
		}
	}
}
