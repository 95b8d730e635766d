/*
 * Bundles the range of one run (authorization scope, employee types, time scope, selected
 * department and section, and an extra condition) and turns it into SQL. Clause gives the
 * condition text; QuickIDsSQL and IsNotNull add tables, relations, time overlap and current
 * version through TableClause.
 */
using System;
using Salary.Common.DataSqlHelper;
using Salary.Common.Etype;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Purview;

namespace Salary.DataAccess
{
	/// <summary>
	/// 一次执行的运行范围：授权范围、可以修改的人员类别、时间和附加条件。
	/// </summary>
	[Serializable]
	public class RuntimeInfo
	{
		public EtypeCollection EC;
		public Scope Scope;
		public TimeScope Time;
		/// <summary>
		/// 当前选中的部门和科室，新建的人员、部门、科室默认属于它们
		/// </summary>
		public int DeptID;
		public int SecID;
		/// <summary>
		/// Starts empty, so Clause always has text to trim.
		/// </summary>
		public Salary.Common.Expression.Expression AdditionalCondition = new Salary.Common.Expression.Expression("");

		public RuntimeInfo(Scope scope, EtypeCollection ec, TimeScope time)
		{
			Scope = scope;
			EC = ec;
			Time = time;
		}

		public RuntimeInfo Clone()
		{
			// Shallow copy: EC, Scope, Time and AdditionalCondition are shared with the original,
			// while DeptID and SecID are copied.
			return (RuntimeInfo)MemberwiseClone();
		}

		/// <summary>
		/// 附加条件和可以修改的人员类别（不是全部类别时）的 SQL 文本，没有条件时为空
		/// </summary>
		public string Clause(Salary.Common.Context.Context context)
		{
			string where = AdditionalCondition.Exp.Trim();
			Fetch.Common.WhereBuilder clause = new Fetch.Common.WhereBuilder();
			// A "1=1" condition in any spacing, such as "1 = 1", is replaced by empty text.
			clause.AddAnd(where.Replace(" ", "") == "1=1" ? "" : where);
			if (!EC.IsAll)
				clause.AddAnd("etype_id in (" + EC + ")");
			return clause.ToString();
		}

		/// <summary>
		/// 范围内 table 的记录的主键：可以修改的人员类别中满足附加条件、在本时间范围内有效的记录
		/// </summary>
		public string QuickIDsSQL(DataTable table, Salary.Common.Context.Context context, bool distinct)
		{
			TableClause tc = new TableClause();
			// Only the table's first key field is selected.
			tc.AddTable(table.KeyFields[0]);
			string select = "select " + (distinct ? "distinct " : "") + table.TableName + "." + table.KeyFields[0].FieldName;
			return select + " from " + RangeSql(tc, context);
		}

		/// <summary>
		/// 范围内是否有人员
		/// </summary>
		public bool IsNotNull(Salary.Common.Context.Context context)
		{
			TableClause tc = new TableClause();
			tc.AddTable(DataTable.EmployeeFix.KeyFields[0]);
			return Convert.ToInt64(context.ExecuteScalar("select count(*) from " + RangeSql(tc, context))) > 0;
		}

		private string RangeSql(TableClause tc, Salary.Common.Context.Context context)
		{
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			where.AddAnd(Clause(context));
			// The condition is passed to tc before the relation, time and version conditions are
			// built, as in MatrixCommand and UpdateCommand.
			tc.AddTable(where.ToString());
			where.AddAnd(tc.BuildRelationSql());
			where.AddAnd(tc.BuildTimeSql(Time, context));
			where.AddAnd(tc.BuildVersionSql(Time, context));
			return tc.AttachFieldPrefix(tc.FromTableString() + where.EndString());
		}
	}
}
