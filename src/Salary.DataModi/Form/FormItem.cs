/*
 * Describes one column of a data-entry form: its field, display format and title, length,
 * read-only and key flags, an expression, and a link back to the owning form. Through
 * ICommandColumn the same object serves as a column description when FormNormalExecutor passes the
 * form's items to MatrixCommand.
 */
using System;

using Salary.DataAccess;

using Salary.DataConfig.Field;
using Salary.Common.Expression;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Field;


namespace Salary.DataModi.Form
{
	/// <summary>
	/// FormItem 的摘要说明。
	/// 窗体定义的细目定义。
	/// </summary>
	[Serializable]
	public class FormItem : ICommandColumn
	{
		/// <summary>
		/// The expression is created here so loaders can set its Exp text without a null check.
		/// </summary>
		public FormItem(Salary.DataModi.Form.Form _form)
		{
			form = _form;
			expItemExpression = new Expression();
		}

		/// <summary>
		/// 窗体定义
		/// </summary>
		private Salary.DataModi.Form.Form form;
		public Salary.DataModi.Form.Form Form
		{
			get { return form;}
			set {form = value;}
		}

		// 字段信息
		private DataConfig.Field.Field fldItemField;
		public DataConfig.Field.Field ItemField
		{
			get
			{
				return fldItemField;
			}
			set 
			{
				fldItemField=value;
			}
		}

		// 格式
		private string strItemFormat = "";
		public string ItemFormat
		{
			get { return strItemFormat; }
			set { strItemFormat = value; }
		}
		
		// 此细目是否只读
		private bool itemReadOnly=false;
		public bool ItemReadOnly
		{
			get { return itemReadOnly; }
			set { itemReadOnly = value; }
		}

		// 相应的表达式
		private Salary.Common.Expression.Expression expItemExpression;
		public Salary.Common.Expression.Expression ItemExpression
		{
			get { return expItemExpression; }
			set { expItemExpression = value; }
		}

		// 定义的窗体列头
		private string strItemTitle="";
		public string ItemTitle
		{
			get { return strItemTitle; }
			set { strItemTitle = value; }
		}

		/// <summary>
		/// 标记此列在窗体中是否可见
		/// </summary>
		public bool ItemInvisible
		{
			get
			{
				// A null or empty title hides the column. The loader turns a null title into an
				// empty string, so untitled columns are hidden.
				return this.strItemTitle == null || this.strItemTitle == "";
			}
		}

		// 是说明此细目的是不是关键字。
		// 是的话，那么肯定是只读的。
		private bool itemIsKey = false;
		public bool ItemIsKey
		{
			get { return itemIsKey; }
			set { itemIsKey = value; }
		}

		// 长度
		private int itemLength = 0;
		public int ItemLength
		{
			get { return itemLength; }
			set { itemLength = value; }
		}

		[NonSerialized()]
		public int EnumFieldIndex = -1;



		#region ICommandColumn 成员

		/// <summary>
		/// The name always comes from ItemField, so assigning it has no effect.
		/// </summary>
		public string ColumnName
		{
			get
			{
				return this.ItemField.FieldName;
			}
			set
			{
			}
		}

		public bool IsKeyColumn
		{
			get
			{
				return this.itemIsKey;
			}
		}

		public SupportedType ColumnDataType
		{
			get 
			{
				return this.ItemField.DataType;
			}
		}

		/// <summary>
		/// Read-only columns that are not keys report no field, while key columns keep their field
		/// even when read-only.
		/// </summary>
		public Salary.Common.Field.DataField ColumnField
		{
			get
			{
				if(this.ItemReadOnly && !this.ItemIsKey)
					return null;
				else
					return this.ItemField;
			}
		}

		#endregion
	}
	
	
}
