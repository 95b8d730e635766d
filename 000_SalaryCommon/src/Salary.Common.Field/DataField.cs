/*
 * Describes a column by name, an optional table name and an optional type. When table or type are
 * not given, they come from the field dictionary held by DataTable, so they can change after
 * LoadDictionary runs. DataFieldManager builds fields from the FieldDictionary table in the
 * database.
 */
using System;

namespace Salary.Common.Field
{
	/// <summary>
	/// 数据字段
	/// </summary>
	[Serializable]
	public class DataField
	{
		/// <summary>
		/// Fields with a fixed table name, so their table does not come from the dictionary.
		/// </summary>
		public static readonly DataField EmpID = new DataField("emp_id", "EmployeeFix");
		public static readonly DataField EmpName = new DataField("emp_name", "EmployeeFix");
		public static readonly DataField EtypeID = new DataField("etype_id", "EmployeeFix");
		public static readonly DataField EtypeName = new DataField("etype_name", "Etype");
		public static readonly DataField DeptID = new DataField("dept_id", "DepartmentFix");
		public static readonly DataField DeptName = new DataField("dept_name", "DepartmentFix");
		public static readonly DataField SuperDepartment = new DataField("super_department", "DepartmentFix");
		public static readonly DataField SecID = new DataField("sec_id", "Section");
		public static readonly DataField SecName = new DataField("sec_name", "Section");
		public static readonly DataField SuperSection = new DataField("super_section", "Section");

		private string _FieldName = "";
		private string _TableName = "";
		private SupportedType _DataType;

		public DataField()
		{
		}

		/// <summary>
		/// 表名为空时由字段名决定所在的表
		/// </summary>
		public DataField(string fieldName, string tableName)
		{
			_FieldName = fieldName;
			_TableName = tableName;
		}

		/// <summary>
		/// 尚未指定名称、只有类型的字段
		/// </summary>
		public DataField(SupportedType dataType)
		{
			_DataType = dataType;
		}

		/// <summary>
		/// 字段所在的表；未知时为 null
		/// </summary>
		public DataTable Table
		{
			// A named table is looked up among the five known tables only, so EtypeName, named
			// with "Etype", has a null Table.
			get { return _TableName != "" ? DataTable.GetTable(_TableName) : DataTable.TableOfField(_FieldName); }
		}

		/// <summary>
		/// 字段的类型，未指定时取数据字典中的类型
		/// </summary>
		public SupportedType DataType
		{
			// Null when no type was given and the dictionary has none either.
			get { return _DataType != null ? _DataType : DataTable.TypeOfField(_FieldName); }
		}

		/// <summary>
		/// 字段名
		/// </summary>
		public string FieldName
		{
			get { return _FieldName; }
			// When no table name was given, changing the name also changes Table and DataType.
			set { _FieldName = value; }
		}
	}
}

namespace Salary.Common.Field
{
	/// <summary>
	/// 按名称取数据字典中的字段
	/// </summary>
	public class DataFieldManager
	{
		private Salary.Common.Context.Context _Context;

		public DataFieldManager(Salary.Common.Context.Context context)
		{
			_Context = context;
		}

		/// <summary>
		/// 字段及其所在的表；数据字典中没有的字段不带表名
		/// </summary>
		public DataField GetFieldByName(string name)
		{
			// Queries the database on each call. No matching row gives null and then an empty
			// table name, so Table falls back to the in-memory dictionary.
			object table = _Context.GetCommand("select table_name from FieldDictionary where field_name=@p0", name).ExecuteScalar();
			return new DataField(name, table == null ? "" : table.ToString().Trim());
		}
	}

	/// <summary>
	/// 数据字段集合
	/// </summary>
	[Serializable]
	public class DataFieldCollection : System.Collections.CollectionBase
	{
		public DataField this[int index]
		{
			get { return (DataField)List[index]; }
		}

		public int Add(DataField field)
		{
			return List.Add(field);
		}
	}
}
