/*
 * Runs a query, and for each result row issues an UpdateCommand. Its where clause is the runtime
 * clause plus equalities on the key columns; its set list holds every other column that has a
 * named field. Columns match result columns by position, so columns[i] must describe result column
 * i.
 */
using System;
using System.Data;
using Salary.Common.Time;

namespace Salary.DataAccess
{
	/// <summary>
	/// 执行查询，把每一行的值列写入关键列所指的记录。查询的第 i 列对应 columns[i]。
	/// 没有查询语句时不修改任何记录。
	/// </summary>
	public class QueryCommand
	{
		private string _Sql;
		private ICommandColumn[] _Columns;
		private TimeScope _Scope;
		private RuntimeInfo _Info;
		private ICommandCaller _Caller;
		private Update _Update;
		private string _Description;

		public QueryCommand(string sql, ICommandColumn[] columns, TimeScope scope, RuntimeInfo info, ICommandCaller caller, Update update, string description)
		{
			_Sql = sql;
			_Columns = columns;
			_Scope = scope;
			_Info = info;
			_Caller = caller;
			_Update = update;
			_Description = description;
		}

		/// <summary>
		/// 返回修改的记录数
		/// </summary>
		public long Execute()
		{
			// A null or blank query returns 0 without touching the database.
			if (_Sql == null || _Sql.Trim() == "") return 0;
			Salary.Common.Context.Context context = _Update.Context;
			DataSet ds = new DataSet();
			context.db.Fill(context.GetCommand(_Sql), ds);
			long count = 0;
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				// A new command for each result row, so each row gives its own update statement.
				UpdateCommand uc = new UpdateCommand(_Caller, _Description, _Scope, _Update);
				Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
				where.AddAnd(_Info.Clause(context));
				for (int i = 0; i < _Columns.Length; i++)
					if (_Columns[i].IsKeyColumn)
						where.AddAnd(_Columns[i].ColumnField.FieldName + "=" + context.db.DBString(row[i]));
					else if (_Columns[i].ColumnField != null && _Columns[i].ColumnField.FieldName != "")
						uc.Set(_Columns[i].ColumnField, new Salary.Common.Expression.Expression(context.db.DBString(row[i])));
				uc.Where = new Salary.Common.Expression.Expression(where.ToString());
				// The total is the sum of the affected counts of all per-row updates.
				count += uc.Execute();
			}
			return count;
		}
	}
}
