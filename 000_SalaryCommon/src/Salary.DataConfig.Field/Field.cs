/*
 * Holds the fields registered in the FieldDictionary table and the extended-property tables built
 * on them, and reads both from the database through a Context. FieldDictionary.GetFields finds the
 * fields of one table by display title, and GetField looks up one field by name and fills in its
 * display name and code-table columns. The ExtTable constructor first reads the physical table and
 * key field for a table name from ExtTable, then loads every dictionary field registered under
 * that physical table into Fields. Each lookup opens its own reader on the given Context and
 * returns new objects, so no state is shared between calls.
 */
using System;
using System.Data;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Time;

namespace Salary.DataConfig.Field
{
	/// <summary>
	/// 扩展属性的取值方式
	/// </summary>
	public enum AccessModeEnum
	{
		/// <summary>
		/// The int values are what ExtPropertyRule.AccessMode holds: Program stores
		/// (int)AccessModeEnum.Max, which is 2, and casts it back to print the name.
		/// </summary>
		Add = 0,
		Sum = 1,
		Max = 2
	}

	/// <summary>
	/// 字典中登记的字段
	/// </summary>
	[Serializable]
	public class Field : Salary.Common.Field.DataField
	{
		/// <summary>
		/// Stays "" unless the three-argument constructor is used; Desc and FieldDesc both return
		/// it.
		/// </summary>
		private string _Desc = "";

		public Field()
		{
		}

		public Field(string fieldName, string tableName) : base(fieldName, tableName)
		{
		}

		public Field(string fieldName, string tableName, string desc) : base(fieldName, tableName)
		{
			_Desc = desc;
		}

		/// <summary>
		/// 字段名
		/// </summary>
		public string Name
		{
			get { return FieldName; }
		}

		/// <summary>
		/// 字段所在的表
		/// </summary>
		public Salary.Common.Field.DataTable[] Tables
		{
			// A field has at most one table here: an empty array when Table is null, otherwise a
			// one-element array; a new array is built on every get, so changing it leaves the
			// field as it was.
			get { return Table == null ? new Salary.Common.Field.DataTable[0] : new Salary.Common.Field.DataTable[] { Table }; }
		}

		/// <summary>
		/// 字段在不分时间版本的固定信息表中
		/// </summary>
		public bool IsFix
		{
			// False both when the field has no Table and when its table is timed.
			get { return Table != null && !Table.IsTimed; }
		}

		/// <summary>
		/// 字段的显示名称
		/// </summary>
		public string Desc
		{
			get { return _Desc; }
		}

		public string FieldDesc
		{
			get { return _Desc; }
		}

		/// <summary>
		/// 代码字段的代码表编号，0 为非代码字段；代码表按 EnumField 字段的值取代码时为代理代码表
		/// </summary>
		public int EnumID;
		public string EnumField = "";
		/// <summary>
		/// Neither the constructors nor FieldDictionary.GetField set this; it is null until a
		/// caller assigns it.
		/// </summary>
		public Salary.Common.Enum.Enum Enum;
	}

	[Serializable]
	public class FieldCollection : System.Collections.CollectionBase
	{
		public Field this[int index]
		{
			get { return (Field)List[index]; }
		}

		public int Add(Field field)
		{
			return List.Add(field);
		}
	}

	/// <summary>
	/// 字段字典：字段名所在的表
	/// </summary>
	public class FieldDictionary
	{
		/// <summary>
		/// 表中显示名称为 title 的字段
		/// </summary>
		public static FieldCollection GetFields(Salary.Common.Field.DataTable table, string title, EtypeData etype, TimeScope time, Context context)
		{
			FieldCollection fields = new FieldCollection();
			// The etype and time arguments take no part in the query; each row whose field_desc
			// equals title gives one Field carrying title as its Desc, so an unknown title gives
			// an empty collection and a shared title gives several fields.
			using (IDataReader idr = context.GetCommand("select field_name from FieldDictionary where table_name=@p0 and field_desc=@p1", table.TableName, title).ExecuteReader())
				while (idr.Read())
					fields.Add(new Field(idr.GetString(0), table.TableName, title));
			return fields;
		}

		/// <summary>
		/// 字典中没有该字段时返回 null
		/// </summary>
		public static Field GetField(Salary.Common.Field.DataField field, EtypeData etype, TimeScope time, Context context)
		{
			Field found = null;
			// Only the first row is read when a name is registered under several tables; a NULL
			// field_desc falls back to the field name, a NULL enum_id to 0 and a NULL enum_field
			// to "".
			using (IDataReader idr = context.GetCommand("select table_name,field_desc,enum_id,enum_field from FieldDictionary where field_name=@p0", field.FieldName).ExecuteReader())
				if (idr.Read())
				{
					found = new Field(field.FieldName, idr.GetString(0), idr.IsDBNull(1) ? field.FieldName : idr.GetString(1));
					found.EnumID = idr.IsDBNull(2) ? 0 : idr.GetInt32(2);
					found.EnumField = idr.IsDBNull(3) ? "" : idr.GetString(3);
				}
			return found;
		}
	}

	/// <summary>
	/// 扩展属性表：名称、物理表名及其主键字段
	/// </summary>
	[Serializable]
	public class ExtTable
	{
		private string _TableName = "";
		private string _PhyTableName = "";
		private string _KeyField = "";
		private FieldCollection _Fields = new FieldCollection();

		public ExtTable()
		{
		}

		public ExtTable(string tableName, Context context)
		{
			_TableName = tableName;
			// With no ExtTable row for tableName, PhyTableName and KeyField stay "" and the second
			// query then looks for fields registered under the table name "".
			IDataReader idr = context.GetCommand("select phy_table_name,key_field from ExtTable where table_name=@p0", tableName).ExecuteReader();
			if (idr.Read())
			{
				_PhyTableName = idr.GetString(0);
				_KeyField = idr.GetString(1);
			}
			// The first reader is closed before the second command runs on the same Context.
			idr.Close();
			idr = context.GetCommand("select field_name,field_desc from FieldDictionary where table_name=@p0", _PhyTableName).ExecuteReader();
			while (idr.Read())
				_Fields.Add(new Field(idr.GetString(0), _PhyTableName, idr.IsDBNull(1) ? idr.GetString(0) : idr.GetString(1)));
			idr.Close();
		}

		/// <summary>
		/// 数据字典中登记在物理表下的字段
		/// </summary>
		public FieldCollection Fields
		{
			get { return _Fields; }
		}

		public string TableName
		{
			get { return _TableName; }
			// Setting TableName does not reload PhyTableName, KeyField or Fields, which only the
			// constructor fills.
			set { _TableName = value; }
		}

		public string PhyTableName
		{
			get { return _PhyTableName; }
		}

		public string KeyField
		{
			get { return _KeyField; }
		}
	}
}
