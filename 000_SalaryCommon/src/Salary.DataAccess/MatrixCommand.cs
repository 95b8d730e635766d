using System;
using System.Collections;
using Salary.Common.ExecuteInfo;
using Salary.Common.Field;

namespace Salary.DataAccess
{
	/// <summary>
	/// 把矩阵的每一行写入关键列所指的记录：第 i 列对应 columns[i-1]，非关键列按所在的表分别修改，
	/// 没有字段的列不修改。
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
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			where.AddAnd(_Info.Clause(_Update.Context));
			for (int i = 0; i < _Columns.Length; i++)
				if (_Columns[i].IsKeyColumn)
					where.AddAnd(_Columns[i].ColumnField.FieldName + "=" + _Update.Context.db.DBString(_Matrix[row, i + 1]));
			return where.ToString();
		}

		/// <summary>
		/// 返回修改的记录数
		/// </summary>
		public long Execute()
		{
			long count = 0;
			for (int row = 1; row <= _Matrix.RowCount; row++)
			{
				Hashtable commands = new Hashtable();
				for (int i = 0; i < _Columns.Length; i++)
				{
					if (_Columns[i].IsKeyColumn || _Columns[i].ColumnField == null || _Columns[i].ColumnField.Table == null)
						continue;
					DataTable table = _Columns[i].ColumnField.Table;
					UpdateCommand command = (UpdateCommand)commands[table];
					if (command == null)
					{
						command = new UpdateCommand(_Caller, _Caller == null ? "" : _Caller.CallerDescription, _Info.Time, _Update);
						command.Where = new Salary.Common.Expression.Expression(KeyWhere(row));
						commands[table] = command;
					}
					command.Set(_Columns[i].ColumnField, new Salary.Common.Expression.Expression(_Update.Context.db.DBString(_Matrix[row, i + 1])));
				}
				foreach (UpdateCommand command in commands.Values)
					count += command.Execute();
			}
			return count;
		}
	}
}
