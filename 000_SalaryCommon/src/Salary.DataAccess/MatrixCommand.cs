/*
 * Writes a grid of values back to the database row by row. Key columns form a where clause from
 * the runtime clause plus an equality on each key field. The other columns are grouped by their
 * field's table into one UpdateCommand per table per row. The Check methods count the records each
 * row matches within the time scope's current versions, so callers can find rows that hit none or
 * several records before executing. Matrix rows are numbered from 1; returned row indexes start at
 * 0.
 */
using System;
using System.Collections;
using Salary.Common.DataSqlHelper;
using Salary.Common.ExecuteInfo;
using Salary.Common.Field;

namespace Salary.DataAccess
{
	/// <summary>
	/// 一个数据修改命令的执行记录，记在调用者提供的容器元素之下
	/// </summary>
	public abstract class CommandExeInformation : ExecuteInfoBase
	{
		protected CommandExeInformation(System.Xml.XmlElement container) : base(container)
		{
		}
	}

	/// <summary>
	/// 把矩阵的每一行写入关键列所指的记录：列按 ColumnName 取矩阵中的同名列，非关键列按所在的表
	/// 分别修改，没有字段的列不修改。
	/// </summary>
	public class MatrixCommand
	{
		private Fetch.Common.IMatrix _Matrix;
		private ICommandColumn[] _Columns;
		private RuntimeInfo _Info;
		private ICommandCaller _Caller;
		private Update _Update;

		public MatrixCommand(Fetch.Common.IMatrix matrix, ICommandColumn[] columns, RuntimeInfo info, ICommandCaller caller, Update update, ExecuteInfoBase exeInfo)
		{
			_Matrix = matrix;
			_Columns = columns;
			_Info = info;
			_Caller = caller;
			_Update = update;
		}

		/// <summary>
		/// 第 row 行的关键列条件
		/// </summary>
		private string KeyWhere(int row)
		{
			// Each key value is quoted by DBString; the runtime clause adds the additional
			// condition and the employee type filter.
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			where.AddAnd(_Info.Clause(_Update.Context));
			foreach (ICommandColumn column in _Columns)
				if (column.IsKeyColumn)
					where.AddAnd(column.ColumnField.FieldName + "=" + _Update.Context.db.DBString(_Matrix[row, column.ColumnName]));
			return where.ToString();
		}

		/// <summary>
		/// 第 row 行的关键列条件在时间范围内对应的记录数
		/// </summary>
		private long Matches(int row)
		{
			Salary.Common.Context.Context context = _Update.Context;
			TableClause tc = new TableClause();
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			where.AddAnd(KeyWhere(row));
			// Same order as RuntimeInfo.RangeSql: the key condition is passed to tc before the
			// relation, time and version conditions are added.
			tc.AddTable(where.ToString());
			where.AddAnd(tc.BuildRelationSql());
			where.AddAnd(tc.BuildTimeSql(_Info.Time, context));
			where.AddAnd(tc.BuildVersionSql(_Info.Time, context));
			return Convert.ToInt64(context.ExecuteScalar(tc.AttachFieldPrefix("select count(*) from " + tc.FromTableString() + where.EndString())));
		}

		// 满足条件的行，从 0 开始编号
		private int[] Rows(Predicate<long> test)
		{
			ArrayList rows = new ArrayList();
			// Matrix row 1 is reported as index 0.
			for (int row = 1; row <= _Matrix.RowCount; row++)
				if (test(Matches(row))) rows.Add(row - 1);
			return (int[])rows.ToArray(typeof(int));
		}

		/// <summary>
		/// 已有记录的行，进度按 message（已验证行数，总行数）报告给后台任务
		/// </summary>
		public int[] CheckEffect(Guid taskID, string message)
		{
			ArrayList rows = new ArrayList();
			for (int row = 1; row <= _Matrix.RowCount; row++)
			{
				if (Matches(row) > 0) rows.Add(row - 1);
				// The message is formatted after every row, matched or not; "{0}/{1}" reads "3/10"
				// after the third of ten rows.
				Fetch.Common.BackgroundTaskContainer.SetMessage(taskID, string.Format(message, row, _Matrix.RowCount));
			}
			return (int[])rows.ToArray(typeof(int));
		}

		/// <summary>
		/// 没有对应记录的行
		/// </summary>
		public int[] CheckNoEffect()
		{
			return Rows(delegate(long n) { return n == 0; });
		}

		/// <summary>
		/// 对应多条记录的行
		/// </summary>
		public int[] CheckMultiEffect()
		{
			return Rows(delegate(long n) { return n > 1; });
		}

		public long ExecuteWithBatchMode()
		{
			return Execute();
		}

		/// <summary>
		/// 返回修改的记录数
		/// </summary>
		public long Execute()
		{
			long count = 0;
			for (int row = 1; row <= _Matrix.RowCount; row++)
			{
				// Commands are keyed by DataTable, so columns on the same table merge into one
				// update with several set items.
				Hashtable commands = new Hashtable();
				foreach (ICommandColumn column in _Columns)
				{
					// Key columns only feed the where clause; columns without a field or a table
					// are skipped.
					if (column.IsKeyColumn || column.ColumnField == null || column.ColumnField.Table == null)
						continue;
					DataTable table = column.ColumnField.Table;
					UpdateCommand command = (UpdateCommand)commands[table];
					if (command == null)
					{
						// The time scope comes from the runtime info; the description is empty
						// when there is no caller.
						command = new UpdateCommand(_Caller, _Caller == null ? "" : _Caller.CallerDescription, _Info.Time, _Update);
						command.Where = new Salary.Common.Expression.Expression(KeyWhere(row));
						commands[table] = command;
					}
					// The cell is written as a literal produced by DBString, not as an expression.
					command.Set(column.ColumnField, new Salary.Common.Expression.Expression(_Update.Context.db.DBString(_Matrix[row, column.ColumnName])));
				}
				foreach (UpdateCommand command in commands.Values)
					count += command.Execute();
			}
			return count;
		}
	}
}
