/*
 * Describes one column of a data-entry form and holds the form's ordered set of such columns.
 * FormItem pairs a configured field with display settings (title, format, length, read-only, key
 * flag, expression). It exposes the field through ICommandColumn, so command code can read the
 * column's name, type and key status. FormItemList is a typed collection that ignores values that
 * are not FormItem. It also refuses to add the same instance twice.
 */
using System;
using System.Collections;
using Salary.Common;
using Salary.Common.Field;
using Salary.DataAccess;
using Salary.DataConfig.Field;
using Salary.Common.Expression;


namespace Salary.DataModi.Form
{
	[Serializable()]
	public class FormItem:ICommandColumn
	{
		private Form form;
		private Salary.DataConfig.Field.Field fldItemField;
		private string strItemFormat = "";
		private bool itemReadOnly = false;
		private Salary.Common.Expression.Expression expItemExpression;
		private string strItemTitle = "";
		private bool itemIsKey = false;
		private int itemLength=0;
		/// <summary>
		/// Starts at -1; nothing in this class assigns it.
		/// </summary>
		public int EnumFieldIndex = -1;
		public Form Form
		{
			get{return form;}
			set{form = value;}
		}
		public Salary.DataConfig.Field.Field ItemField
		{
			get{return fldItemField;}
			set{fldItemField = value;}
		}
		public string ItemFormat
		{
			get{return strItemFormat;}
			set{strItemFormat = value;}
		}
		public bool ItemReadOnly
		{
			get{return itemReadOnly;}
			set{itemReadOnly = value;}
		}
		public Salary.Common.Expression.Expression ItemExpression
		{
			get{return expItemExpression;}
			set{expItemExpression = value;}
		}
		public string ItemTitle
		{
			get{return strItemTitle;}
			set{strItemTitle = value;}
		}
		/// <summary>
		/// A null or empty title marks the column hidden; there is no separate visibility flag.
		/// </summary>
		public bool ItemInvisible
		{
			get{return (strItemTitle == null || strItemTitle=="");}
		}
		public bool ItemIsKey
		{
			get{return itemIsKey;}
			set{itemIsKey = value;}
		}
		public int ItemLength
		{
			get{return itemLength;}
			set{itemLength=value;}
		}
		/// <summary>
		/// The expression starts as an empty instance, so ItemExpression is non-null until it is
		/// reassigned.
		/// </summary>
		public FormItem(Form _form)
		{
			form = _form;
			expItemExpression = new Salary.Common.Expression.Expression();
		}
		#region ICommandColumn 成员
		/// <summary>
		/// The name and data type come from ItemField, so that field must be assigned before these
		/// members are read.
		/// </summary>
		public string ColumnName
		{
			get
			{
				return fldItemField.FieldName;
			}
			set
			{
				return ;
			}
		}

		public bool IsKeyColumn
		{
			get
			{
				return itemIsKey;
			}
		}

		public Salary.Common.Field.SupportedType ColumnDataType
		{
			get
			{
				return fldItemField.DataType;
			}
		}
		/// <summary>
		/// Editable columns and key columns return the field, while a read-only non-key column
		/// returns null. For example, ReadOnly true with IsKey false gives null, and ReadOnly true
		/// with IsKey true gives the field.
		/// </summary>
		public DataField ColumnField
		{
			get
			{
				if(!ItemReadOnly || ItemIsKey)
					return fldItemField;
				return null;
			}
		}			
		#endregion

	}
	[Serializable()]
	public class FormItemList	: System.Collections.CollectionBase
	{
		public FormItemList()
		{
		}
		public FormItem this[int index]
		{
			get {return (FormItem)List[index];}
			set {List[index] = value;}
		}
		/// <summary>
		/// Duplicates are found by reference comparison. A repeated instance, or any value that is
		/// not a FormItem, returns -1 instead of an index.
		/// </summary>
		public int Add(object value)
		{
			if(value is FormItem)
			{
				for(int i=0;i<base.Count;i++)
					if(this[i] == (FormItem)value)
						return -1;
				return List.Add(value);
			}
			else
				return -1;
		}
		/// <summary>
		/// Only the first matching instance is removed, and values of other types are ignored.
		/// </summary>
		public void Remove(object obj)
		{
			if(!(obj is FormItem))
				return;
			for(int i=0;i<List.Count;i++)
				if(this[i] == (FormItem) obj)
				{
					List.RemoveAt(i);
					break;
				}
		}
		/// <summary>
		/// Does nothing for values that are not FormItem or that the list already holds.
		/// </summary>
		public void Insert(int index, object value)
		{
			if(value is FormItem && !List.Contains(value))
				List.Insert(index,value);
		}
		public bool Contains(object value)
		{
			if(value is FormItem)
				for(int i=0;i<base.Count;i++)
					if(this[i] == (FormItem)value)
						return true;
			return false;
		}
		/// <summary>
		/// Copies the item references in list order into a new array.
		/// </summary>
		public FormItem[] ToArray()
		{
			FormItem[] ary = new FormItem[base.Count];
			for(int i=0;i<ary.Length;i++)
				ary[i] = this[i];
			return ary;
		}
	}
}
