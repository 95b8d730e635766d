/*
 * Maps one source column (ColName) to one target field, with IsKey marking key columns; the
 * ICommandColumn members expose the same values to MatrixCommand. ToString writes "column=field",
 * plus "(k)" for keys, which is the format ImportItemList.ToString joins and FromString parses.
 */
namespace Salary.DataModi.Import
{
	using System;
	using Salary.Rule;
	using Salary.DataAccess;
	using Salary.DataConfig ;
	using Salary.DataConfig .Field ;
	using Salary.Common.Field;

	/// <summary>
	/// 导入项目对象
	/// </summary>
	/// <remarks>
	/// 导入项目是供执行导入的基本工作单元
	/// 定义出特定的数据到数据源中特定的列的对应关系，
	/// 同时指出是否参与专家项生成
	/// </remarks>
    public class ImportItem:ICommandColumn
	{
		public ImportItem()
		{
			
		}

		private bool iskey=false;
		public bool IsKey
		{
			set
			{
				iskey= value;
			}
			get
			{
				return iskey ;
			}
		}

		private Field target;
		/// <summary>
		/// 导入目标对象代表数据库内的特定的列
		/// </summary>
		public Field Target
		{
			set
			{
				target = value;
			}
			get
			{
				return target;
			}
		}

		private string colName;
		/// <summary>
		/// 导入数据源的的特定列
		/// </summary>
		public string ColName
		{
			set
			{
				colName = value;
			}
			get
			{
				return colName;
			}
		}

        /// <summary>
        /// 获得列所代表的数据库字段名称
        /// </summary>
        /// <returns>该列所代表的数据库字段。如果Key,则在后面附加“(k)”</returns>
		public override string ToString()
		{
			// For column Col1 mapped to key field FieldA, this gives "Col1=FieldA(k)".
			String retValue = ColName+ "=" + target.FieldName ;
			if (iskey)
				retValue += "(k)";
			return retValue;
		}


        #region ICommandColumn 成员

        public string ColumnName
        {
            get { return this.ColName; }
            set { /*设置被忽略*/ }
        }


        public SupportedType ColumnDataType
        {
            get { return this.Target.DataType; }
        }

        public DataField ColumnField
        {
            get { return this.Target; }
        }

        public bool IsKeyColumn
        {
            get { return this.IsKey; }
        }

        #endregion
    }
}
