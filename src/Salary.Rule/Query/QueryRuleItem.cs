/*
 * Describes the columns of a query rule: each item holds a data type, a key flag and an optional
 * field, and exposes them through ICommandColumn. The collection builds its items from three
 * parallel encoded strings. These are one character per type, one key flag per column, and a
 * '|'-separated field list.
 */
namespace Salary.Rule.Query
{
	using System;
	using System.Collections;
	using System.Data;
	using Salary.Common.Field;
	using Salary.DataAccess;

	/// <summary>
	/// 存放基本工资修改查询条件的类
	/// </summary>
	public class QueryRuleItem:ICommandColumn
	{
		private SupportedType _DataType;
		private DataField _Field;
		/// <summary>
		/// Items default to non-key with an empty column name; ColumnName is not part of
		/// ICommandColumn.
		/// </summary>
		private bool _IsKey=false;
		private string _ColumnName ="";

		public QueryRuleItem(SupportedType type)
		{
			_DataType = type;
		}

		public SupportedType DataType
		{ 
			get{return _DataType;}
		}

		public DataField Field
		{
			get{return _Field;}
			set{_Field = value;}
		}

		public bool IsKey
		{
			get{return _IsKey;}
			set{_IsKey=value;}

		}
		public string ColumnName
		{
			get{return _ColumnName;}
			set{_ColumnName = value;}
		}

		#region ICommandColumn メンバ

		public bool IsKeyColumn
		{
			get
			{
				return _IsKey;
			}
		}

		public SupportedType ColumnDataType
		{
			get
			{
				return DataType;
			}
		}

		public DataField ColumnField
		{
			get
			{
				return Field;
			}
		}

		#endregion
	}

	/// <summary>
	/// 将QueryRuleItem 放到ArrayList里面的
	/// </summary>
	public class QueryRuleItemCollection:System.Collections.CollectionBase
	{
		public QueryRuleItemCollection(string DataTypeString,string KeyString,string FieldString)
		{
			// The type string's length fixes the item count, one type character per column.
			int i=DataTypeString.Length;
			// A short key string is padded with '0', so missing flags mean non-key; for three
			// types and key "1" it becomes "100", and only the first item is a key. Extra key
			// characters are ignored.
			if(KeyString.Length<i)
				KeyString=KeyString.PadRight(i,'0');
			// The split is capped at the item count, so with two types "a|b|c" yields "a" and
			// "b|c"; fewer parts leave the later items' Field null.
			string[] fs=FieldString.Split("|".ToCharArray(),i);
			for(int j=0;j<i;j++)
			{
				QueryRuleItem item=new QueryRuleItem(new SupportedType(DataTypeString[j].ToString()));
				if(KeyString[j]=='1')
					item.IsKey=true;
				if(j<fs.Length)
					item.Field=new DataField(fs[j],"");			
				List.Add(item);
			}
		}
		public QueryRuleItem this[int index]
		{
			get {return (QueryRuleItem) List[index];}
			set {List[index]=value;}
		}


	}
}
