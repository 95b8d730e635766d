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
