using System;

namespace Salary.Common.Field
{
	/// <summary>
	/// 数据字段
	/// </summary>
	[Serializable]
	public class DataField
	{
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
			get { return _TableName != "" ? DataTable.GetTable(_TableName) : DataTable.TableOfField(_FieldName); }
		}

		/// <summary>
		/// 字段的类型，未指定时取数据字典中的类型
		/// </summary>
		public SupportedType DataType
		{
			get { return _DataType != null ? _DataType : DataTable.TypeOfField(_FieldName); }
		}

		/// <summary>
		/// 字段名
		/// </summary>
		public string FieldName
		{
			get { return _FieldName; }
			set { _FieldName = value; }
		}
	}
}

namespace Salary.Common.Field
{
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
