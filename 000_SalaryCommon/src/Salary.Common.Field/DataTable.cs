/*
 * Defines the fixed set of tables, each with its key field and whether it is split by time, plus
 * the in-memory field dictionary that gives each field's table and type. Only the five shared
 * instances exist, so other code compares tables by reference. LoadDictionary fills the
 * dictionary; until it runs, every field lookup returns null. UnSchemedField and its collection
 * describe columns outside these tables and save them as one line of text.
 */
using System;
using System.Collections;
using System.Data;

namespace Salary.Common.Field
{
	/// <summary>
	/// 数据表所属的对象：人员、部门或科室。固定信息表和变动信息表属于同一对象，其余名称是别名。
	/// </summary>
	public enum DataTableCategoryEnum
	{
		/// <summary>
		/// Names with equal values are aliases, so comparing Employee with EmployeeUnFix gives
		/// true.
		/// </summary>
		None = 0,
		Unknown = 0,
		Default = 0,
		Employee = 1,
		EmployeeUnFix = 1,
		Department = 2,
		DepartmentUnFix = 2,
		DeptTurn_Tab = 2,
		Section = 3,
		SecTurn_Tab = 3
	}

	/// <summary>
	/// 人员、部门和科室的数据表。Fix 表每个对象一行；UnFix 表和科室表按 bgn_date/end_date 分月、
	/// 按 implement_date/disable_date 分版本。字段属于哪个表由数据字典 FieldDictionary 决定。
	/// </summary>
	[Serializable]
	public class DataTable
	{
		public static readonly DataTable EmployeeFix = new DataTable("EmployeeFix", "emp_id", DataTableCategoryEnum.Employee, false);
		public static readonly DataTable EmployeeUnFix = new DataTable("EmployeeUnFix", "emp_id", DataTableCategoryEnum.Employee, true);
		public static readonly DataTable DepartmentFix = new DataTable("DepartmentFix", "dept_id", DataTableCategoryEnum.Department, false);
		public static readonly DataTable DepartmentUnFix = new DataTable("DepartmentUnFix", "dept_id", DataTableCategoryEnum.Department, true);
		public static readonly DataTable Section = new DataTable("Section", "sec_id", DataTableCategoryEnum.Section, true);
		/// <summary>
		/// The list that GetTable searches.
		/// </summary>
		private static readonly DataTable[] _All = { EmployeeFix, EmployeeUnFix, DepartmentFix, DepartmentUnFix, Section };

		// 字段名（小写）→ 数据字典的一行 { 表, 类型 }
		private static Hashtable _Dictionary = new Hashtable();

		private string _TableName;
		private DataTableCategoryEnum _Category;
		private string _KeyFieldName;
		private bool _Timed;

		/// <summary>
		/// The constructor is private, so no other tables can be created.
		/// </summary>
		private DataTable(string tableName, string keyFieldName, DataTableCategoryEnum category, bool timed)
		{
			_TableName = tableName;
			_KeyFieldName = keyFieldName;
			_Category = category;
			_Timed = timed;
		}

		public string TableName
		{
			get { return _TableName; }
		}

		public DataTableCategoryEnum Category
		{
			get { return _Category; }
		}

		public DataField[] KeyFields
		{
			// Returns a new one-element array on every call; callers use index 0.
			get { return new DataField[] { new DataField(_KeyFieldName, _TableName) }; }
		}

		/// <summary>
		/// 按时间分月、分版本的表
		/// </summary>
		public bool IsTimed
		{
			get { return _Timed; }
		}

		/// <summary>
		/// 人员表以 emp_id 关联，部门表以 dept_id 关联，科室表以 sec_id 关联
		/// </summary>
		public bool IsEmployee
		{
			// Both EmployeeFix and EmployeeUnFix count as employee tables.
			get { return _Category == DataTableCategoryEnum.Employee; }
		}

		public static DataTable GetFixTableByCategory(DataTableCategoryEnum category)
		{
			if (category == DataTableCategoryEnum.Employee) return EmployeeFix;
			if (category == DataTableCategoryEnum.Department) return DepartmentFix;
			// Section is the only section table and is returned even though it is timed; other
			// categories give null.
			return category == DataTableCategoryEnum.Section ? Section : null;
		}

		public static DataField[] GetKeyFieldsByCategory(DataTableCategoryEnum category)
		{
			DataTable table = GetFixTableByCategory(category);
			// Returns an empty array, not null, for categories without a table.
			return table == null ? new DataField[0] : table.KeyFields;
		}

		public static DataTable GetTable(string tableName)
		{
			// Ignores case, so "employeefix" finds EmployeeFix.
			foreach (DataTable t in _All)
				if (string.Compare(t._TableName, tableName, true) == 0) return t;
			return null;
		}

		/// <summary>
		/// 读入数据字典。数据库的表建立后由宿主程序调用一次。
		/// </summary>
		public static void LoadDictionary(Salary.Common.Context.Context context)
		{
			Hashtable dictionary = new Hashtable();
			// Keys are trimmed and lower-cased. A table name that is not one of the five gives a
			// null table, a null field_type gives a null type, and a repeated field name keeps its
			// last row.
			using (IDataReader dr = context.GetCommand("select field_name,table_name,field_type from FieldDictionary").ExecuteReader())
				while (dr.Read())
					dictionary[dr.GetString(0).Trim().ToLower()] = new object[] { GetTable(dr.GetString(1).Trim()), dr.IsDBNull(2) ? null : new SupportedType(dr.GetString(2)) };
			// Swapped in only after reading succeeds, so a failed read leaves the old dictionary
			// in place.
			_Dictionary = dictionary;
		}

		/// <summary>
		/// 字段所在的表，字典中没有时为 null
		/// </summary>
		public static DataTable TableOfField(string fieldName)
		{
			// The name is trimmed and lower-cased like the keys, so " Emp_ID" finds emp_id.
			object[] entry = (object[])_Dictionary[fieldName.Trim().ToLower()];
			return entry == null ? null : (DataTable)entry[0];
		}

		public static SupportedType TypeOfField(string fieldName)
		{
			object[] entry = (object[])_Dictionary[fieldName.Trim().ToLower()];
			return entry == null ? null : (SupportedType)entry[1];
		}
	}

	/// <summary>
	/// 不属于数据表的字段，如参数表的值列
	/// </summary>
	[Serializable]
	public class UnSchemedField
	{
		private string _Name;
		private SupportedType _DataType;
		private string _Length;

		public UnSchemedField(string name, SupportedType dataType, string length)
		{
			_Name = name;
			_DataType = dataType;
			_Length = length;
		}

		public string Name
		{
			get { return _Name; }
		}

		public SupportedType DataType
		{
			get { return _DataType; }
		}

		/// <summary>
		/// 建表语句中的列类型
		/// </summary>
		public string BuildSql(Salary.Common.Context.Context context)
		{
			return _DataType.CreateTableString(_Length, true, context);
		}

		public override string ToString()
		{
			// The length may be empty, giving text that ends with a comma.
			return _Name + "," + _DataType.ShortName + "," + _Length;
		}
	}

	[Serializable]
	public class UnSchemedFieldCollection : System.Collections.CollectionBase
	{
		public UnSchemedField this[int index]
		{
			get { return (UnSchemedField)List[index]; }
			set { List[index] = value; }
		}

		public int Add(UnSchemedField field)
		{
			return List.Add(field);
		}

		/// <summary>
		/// 保存形式：名称,类型简称,长度;名称,类型简称,长度...
		/// </summary>
		public override string ToString()
		{
			string[] items = new string[Count];
			for (int i = 0; i < Count; i++) items[i] = this[i].ToString();
			// Fields are separated by ";" and their parts by ",", which is the form FromString
			// reads.
			return string.Join(";", items);
		}

		public void FromString(string text)
		{
			Clear();
			// The collection is cleared first, and empty segments are skipped, so a trailing ";"
			// is allowed.
			foreach (string item in text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = item.Split(',');
				// A missing length part becomes empty text.
				Add(new UnSchemedField(parts[0], new SupportedType(parts[1]), parts.Length > 2 ? parts[2] : ""));
			}
		}
	}
}
