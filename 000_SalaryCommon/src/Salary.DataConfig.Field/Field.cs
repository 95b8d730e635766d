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
		Add = 0,
		Sum = 1,
		Max = 2,
		Min = 3
	}

	/// <summary>
	/// 字典中登记的字段
	/// </summary>
	[Serializable]
	public class Field : Salary.Common.Field.DataField
	{
		public Field(string fieldName, string tableName) : base(fieldName, tableName)
		{
		}
	}

	/// <summary>
	/// 字段字典：字段名所在的表
	/// </summary>
	public class FieldDictionary
	{
		/// <summary>
		/// 字典中没有该字段时返回 null
		/// </summary>
		public static Field GetField(Salary.Common.Field.DataField field, EtypeData etype, TimeScope time, Context context)
		{
			object table = context.GetCommand("select table_name from FieldDictionary where field_name=@p0", field.FieldName).ExecuteScalar();
			if (table == null || table is DBNull) return null;
			return new Field(field.FieldName, table.ToString());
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

		public ExtTable()
		{
		}

		public ExtTable(string tableName, Context context)
		{
			_TableName = tableName;
			context.ExecuteReader("select phy_table_name,key_field from ExtTable where table_name=" + context.db.DBString(tableName));
			IDataReader idr = context.Reader;
			if (idr.Read())
			{
				_PhyTableName = idr.GetString(0);
				_KeyField = idr.GetString(1);
			}
			idr.Close();
		}

		public string TableName
		{
			get { return _TableName; }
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
