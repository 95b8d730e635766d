/*
 * Collects the tables a SQL text uses and builds the pieces of a query around them. Tables enter
 * through AddTable or AttachFieldPrefix, which both go through Scan. The from list, join
 * conditions, and time and version conditions are then produced from that same list. Reading
 * Tables may add EmployeeFix, so the generated clauses can include it even though no caller added
 * it.
 */
using System;
using System.Collections;
using System.Text;
using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.Common.DataSqlHelper
{
	/// <summary>
	/// 收集 SQL 文本中用到的数据表（表名限定的字段和数据字典中的字段），
	/// 生成它们的 from 列表、相互的关联条件、时间和版本条件，并给字段加上表名。
	/// </summary>
	public class TableClause
	{
		/// <summary>
		/// Distinct tables in the order first seen. They are compared by reference, which works
		/// because DataTable has only fixed shared instances.
		/// </summary>
		private ArrayList _Tables = new ArrayList();

		public void AddTable(DataField field)
		{
			Add(field.Table);
		}

		/// <summary>
		/// 加入文本中用到的表
		/// </summary>
		public void AddTable(string sql)
		{
			Scan(sql, null);
		}

		private void Add(DataTable table)
		{
			if (table != null && !_Tables.Contains(table))
				_Tables.Add(table);
		}

		/// <summary>
		/// 人员表与部门、科室表之间经 EmployeeFix 关联
		/// </summary>
		private ArrayList Tables
		{
			get
			{
				bool employee = false, other = false;
				foreach (DataTable t in _Tables)
					if (t.IsEmployee) employee = true; else other = true;
				// Employee tables join department and section tables through EmployeeFix, so it is
				// added whenever both kinds appear; this changes _Tables itself.
				if (employee && other) Add(DataTable.EmployeeFix);
				return _Tables;
			}
		}

		/// <summary>
		/// 逗号分隔的表名，不包括 except
		/// </summary>
		public string FromTableString(DataTable except)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataTable t in Tables)
				if (t != except)
					sb.Append(sb.Length > 0 ? "," : "").Append(t.TableName);
			return sb.ToString();
		}

		/// <summary>
		/// 逗号分隔的表名，没有用到任何表时为 EmployeeFix
		/// </summary>
		public string FromTableString()
		{
			// A statement with no recognized tables still needs a from list.
			if (_Tables.Count == 0) Add(DataTable.EmployeeFix);
			return FromTableString(null);
		}

		/// <summary>
		/// 时间范围内的 from 列表：表的时间条件由 BuildTimeSql、BuildVersionSql 给出
		/// </summary>
		public string FromTableString(TimeScope scope, Salary.Common.Context.Context context)
		{
			return FromTableString();
		}

		/// <summary>
		/// 同类的表以主键关联，部门和科室表以 EmployeeFix 的 dept_id、sec_id 关联
		/// </summary>
		public string BuildRelationSql()
		{
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			ArrayList tables = Tables;
			for (int i = 0; i < tables.Count; i++)
			{
				DataTable t = (DataTable)tables[i];
				for (int j = 0; j < i; j++)
				{
					DataTable s = (DataTable)tables[j];
					// Links each table to the first earlier table with the same key field. With
					// EmployeeUnFix and DepartmentFix, Tables appends EmployeeFix. DepartmentFix
					// then gets EmployeeFix.dept_id=DepartmentFix.dept_id, and EmployeeFix gets
					// EmployeeUnFix.emp_id=EmployeeFix.emp_id.
					if (s.KeyFields[0].FieldName == t.KeyFields[0].FieldName)
					{
						where.AddAnd(s.TableName + "." + t.KeyFields[0].FieldName + "=" + t.TableName + "." + t.KeyFields[0].FieldName);
						break;
					}
				}
				// Non-employee tables join on their own key, so Section links through
				// EmployeeFix.sec_id.
				if (!t.IsEmployee && tables.Contains(DataTable.EmployeeFix))
					where.AddAnd("EmployeeFix." + t.KeyFields[0].FieldName + "=" + t.TableName + "." + t.KeyFields[0].FieldName);
			}
			return where.ToString();
		}

		public string BuildTimeSql(TimeScope scope, Salary.Common.Context.Context context)
		{
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			foreach (DataTable t in Tables)
				if (t.IsTimed) where.AddAnd(scope.TableTimeString(t.TableName, context));
			return where.ToString();
		}

		public string BuildVersionSql(TimeScope scope, Salary.Common.Context.Context context)
		{
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			foreach (DataTable t in Tables)
				if (t.IsTimed) where.AddAnd(scope.TableVersionString(t.TableName, context));
			return where.ToString();
		}

		/// <summary>
		/// 给未限定表名的数据字典字段加上它所在的表名；字典中的表不在语句中而语句中的表以它为主键时，
		/// 加上语句中那个表的表名
		/// </summary>
		public string AttachFieldPrefix(string sql)
		{
			ArrayList named = new ArrayList();
			// Every word of the text is checked, and the words that are table names form the list
			// of tables the statement names.
			foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(sql, @"\w+"))
			{
				DataTable t = DataTable.GetTable(m.Value);
				if (t != null) named.Add(t);
			}
			return Scan(sql, named);
		}

		// 字段所在的表：字典中的表不在 named（语句中出现的表）中时，取 named 中以它为主键的表
		private static DataTable Holder(DataTable table, string fieldName, ArrayList named)
		{
			// Example: if the dictionary places emp_id in EmployeeFix and the statement names only
			// EmployeeUnFix, whose key is emp_id, the field gets EmployeeUnFix as its table.
			if (table == null || named.Contains(table)) return table;
			foreach (DataTable t in named)
				if (string.Compare(t.KeyFields[0].FieldName, fieldName, true) == 0) return t;
			return table;
		}

		/// <summary>
		/// 逐个读出文本中的名称，跳过字符串常量、函数名和已限定的字段名；named 不为 null 时给字段加表名。
		/// </summary>
		private string Scan(string sql, ArrayList named)
		{
			bool prefix = named != null;
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				if (c == '\'')
				{
					int end = sql.IndexOf('\'', i + 1);
					// Doubled quotes are escapes, so 'it''s' is copied whole; an unterminated
					// literal runs to the end of the text.
					while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == '\'')
						end = sql.IndexOf('\'', end + 2);
					end = end < 0 ? sql.Length : end + 1;
					sb.Append(sql, i, end - i);
					i = end;
				}
				else if (char.IsLetter(c) || c == '_')
				{
					int start = i;
					while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i++;
					string name = sql.Substring(start, i - start);
					// Only spaces are skipped when looking for a following dot or parenthesis.
					int next = i;
					while (next < sql.Length && sql[next] == ' ') next++;
					bool qualified = start > 0 && sql[start - 1] == '.';
					// A word followed by a dot is a table qualifier and adds that table. A word
					// right after a dot is an already qualified field and is left alone.
					if (!qualified && next < sql.Length && sql[next] == '.')
						Add(DataTable.GetTable(name));
					else if (!qualified && (next >= sql.Length || sql[next] != '('))
					{
						// A word not followed by ( is taken as a field. Keywords and unknown words
						// find no table and pass through unchanged.
						DataTable t = prefix ? Holder(DataTable.TableOfField(name), name, named) : DataTable.TableOfField(name);
						Add(t);
						if (prefix && t != null)
							sb.Append(t.TableName).Append('.');
					}
					sb.Append(name);
				}
				else if (char.IsDigit(c))
				{
					// Number runs, including letters and dots, are copied whole so that 1.5 or 2e3
					// is never read as names.
					int start = i;
					while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
					sb.Append(sql, start, i - start);
				}
				else
				{
					sb.Append(c);
					i++;
				}
			}
			return sb.ToString();
		}
	}
}
