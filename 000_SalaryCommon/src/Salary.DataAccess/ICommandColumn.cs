/*
 * One column of a write command: its source column name, target DataField, data type, and whether
 * it only identifies the record.
 */
using System;
using Salary.Common.Field;

namespace Salary.DataAccess
{
	/// <summary>
	/// 数据命令的一列：对应的字段、数据类型，是否为关键列
	/// </summary>
	public interface ICommandColumn
	{
		bool IsKeyColumn { get; }
		SupportedType ColumnDataType { get; }
		DataField ColumnField { get; }
		string ColumnName { get; set; }
	}
}
