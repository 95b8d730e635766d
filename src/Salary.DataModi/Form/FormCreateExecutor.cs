using System;
using System.Data;

using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.ExecuteInfo;
using Salary.DataAccess;
using DataTable = System.Data.DataTable;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// 增加对象的Form执行者
	/// </summary>
	public class FormCreateExecutor:FormExecutorBase
	{
		public FormCreateExecutor(Form form, 
								RuntimeInfo info, 
								TimeScope workingDate,
								Context context)
								:base(form, info, workingDate, context)
		{

		}

		public override bool CheckForm()
		{
			if(!base.CheckForm())
				return false;

			return CheckFormForCreate();
		}

		protected override DataSet _PrepareData()
		{
			DataSet ds = new DataSet();
			DataTable dt = new DataTable();
			ds.Tables.Add(dt);
	
			int i;
			DataColumn dataColumn;

			for(i=0;i<this._Form.Items.Count;i++)
			{
				// Columns are added in the same order as _Form.Items, and _AcceptData relies on
				// that by reading row values by position j.
				dataColumn = new DataColumn(_Form.Items[i].ItemField.FieldName,
					_Form.Items[i].ItemField.DataType.Type);
				dataColumn.Caption = this._Form.Items[i].ItemTitle;

				dt.Columns.Add(dataColumn);
			}

			//增加一个空白行
			DataRow dr = ds.Tables[0].NewRow();
			ds.Tables[0].Rows.Add(dr);

			// The blank row holds 0 in the new object's own key column, meaning "not yet
			// assigned"; the parent keys come from the caller's current department and section so
			// the new object lands under the current selection.
			if(this._Form.Target == DataTableCategoryEnum.Employee)
			{
				dr[DataField.EmpID.FieldName] = 0;
				dr[DataField.DeptID.FieldName] = _Info.DeptID;
				dr[DataField.SecID.FieldName] = _Info.SecID;
				// Defaults to the first entry of _Info.EC; this throws if that collection is
				// empty.
				dr[DataField.EtypeID.FieldName] = _Info.EC[0].ID;
			}

			if(this._Form.Target == DataTableCategoryEnum.Department)
			{
				dr[DataField.DeptID.FieldName] = 0;
				dr[DataField.SuperDepartment.FieldName] = _Info.DeptID;
			}

			if(this._Form.Target == DataTableCategoryEnum.Section)
			{
				dr[DataField.DeptID.FieldName] = _Info.DeptID;
				dr[DataField.SecID.FieldName] = 0;
				dr[DataField.SuperSection.FieldName] = _Info.SecID;
			}	 

			return ds;
		}


		/// <summary>
		/// A create form must carry exactly the key columns listed for its target: empid for
		/// employees, deptid for departments, secid and deptid for sections. Any other key column,
		/// or a missing parent column, rejects the form before any data is read.
		/// </summary>
		private bool CheckFormForCreate()
		{
			FormItem item;
			int j;

			//检查关键字段
			if(this._Form.Target == DataTableCategoryEnum.Employee)
			{
				//不能没有部门
				if(this._Form.SearchItemByName(DataField.SecID.FieldName) == null)
				{
					ErrorMessages = new string[]{"增加人员必须提供所属部门资料"};
					return false;
				}
				//不能没有单位
				if(this._Form.SearchItemByName(DataField.DeptID.FieldName) == null)
				{
					ErrorMessages = new string[]{"增加人员必须提供所属单位资料"};
					return false;
				}
				//不能没有人员类型
				if(this._Form.SearchItemByName(DataField.EtypeID.FieldName) == null)
				{
					ErrorMessages = new string[]{"增加人员必须提供所属人员类型资料"};
					return false;
				}
				//应包含empid
				item = this._Form.SearchItemByName(DataField.EmpID.FieldName);
				if(item == null || !item.ItemIsKey)
				{
					ErrorMessages = new string[]{"Form定义有错误，增加人员中必须有empid关键列"};
					return false;
				}
				//不能由除empid之外的关键列
				for(j=0; j<this._Form.Items.Count; j++)
				{
					// Reference comparison works because item was returned by the same form's
					// lookup, so the required key item itself is skipped and any other key item is
					// an error.
					if(item != this._Form.Items[j] && this._Form.Items[j].ItemIsKey)
					{
						ErrorMessages = new string[]{"Form定义有错误，增加人员中不能有empid列外的关键列"};
						return false;
					}					
				}
				
			}
			if(this._Form.Target == DataTableCategoryEnum.Department)
			{
				//不能没有上级单位
				if(this._Form.SearchItemByName(DataField.SuperDepartment.FieldName) == null)
				{
					ErrorMessages = new string[]{"增加单位必须提供上级单位资料"};
					return false;
				}
				//应包含deptid
				item = this._Form.SearchItemByName(DataField.DeptID.FieldName);
				if(item == null || !item.ItemIsKey)
				{
					ErrorMessages = new string[]{"Form定义有错误，增加单位中必须有deptid关键列"};
					return false;
				}
				//不能由除deptid之外的关键列
				for(j=0; j<this._Form.Items.Count; j++)
				{
					if(item != this._Form.Items[j] && this._Form.Items[j].ItemIsKey)
					{
						ErrorMessages = new string[]{"Form定义有错误，增加单位中不能有deptid列外的关键列"};
						return false;
					}					
				}
			}
			if(this._Form.Target == DataTableCategoryEnum.Section)
			{
				//不能没有上级部门
				if(this._Form.SearchItemByName(DataField.SuperSection.FieldName) == null)
				{
					ErrorMessages = new string[]{"增加部门必须提供上级部门资料"};
					return false;
				}
				//应包含secid
				item = this._Form.SearchItemByName(DataField.SecID.FieldName);
				if(item == null || !item.ItemIsKey)
				{
					ErrorMessages = new string[]{"Form定义有错误，增加单位中必须有secid关键列"};
					return false;
				}
				
				//应包含deptid
				FormItem item1 = this._Form.SearchItemByName(DataField.DeptID.FieldName);
				if(item1 == null || !item1.ItemIsKey)
				{
					ErrorMessages = new string[]{"Form定义有错误，增加单位中必须有deptid关键列"};
					return false;
				}

				//不能由除secid、deptid之外的关键列
				for(j=0; j<this._Form.Items.Count; j++)
				{
					if(item != this._Form.Items[j] && item1 != this._Form.Items[j] && this._Form.Items[j].ItemIsKey)
					{
						ErrorMessages = new string[]{"Form定义有错误，增加人员中不能有secid、deptid列外的关键列"};
						return false;
					}					
				}
			}

			return true;
		}

		/// <summary>
		/// Only the first failing row is reported, and the check stops there. A name that is DBNull
		/// or only whitespace counts as missing. An ID of 0, the blank-row default, counts as not
		/// chosen. The base checks run only after every row passes these.
		/// </summary>
		protected override bool CheckData(DataSet ds)
		{
			//检查每行的关键列是否都有效，错误报告行的信息
			for(int i=0; i<ds.Tables[0].Rows.Count; i++)
			{
				if(this._Form.Target == DataTableCategoryEnum.Employee)
				{
					//员工姓名
					object oName = ds.Tables[0].Rows[i][DataField.EmpName.FieldName];
					if(oName is DBNull)
					{
						ErrorMessages = new string[]{"增加人员必须添加姓名"};
						return false; 
					}
					// The cast assumes the name column holds a string; any other stored type
					// throws here.
					string name = ((string)oName).Trim();
					if(name == "")
					{
						ErrorMessages = new string[]{"增加人员必须添加姓名"};
						return false; 
					}

					//检查是否选择了单位
					object oDeptID = ds.Tables[0].Rows[i][DataField.DeptID.FieldName];

					// Equals(0) matches only a boxed int, so a zero stored as another numeric type
					// would not be caught.
					if(oDeptID is DBNull || oDeptID.Equals(0))
					{
						ErrorMessages = new string[]{"增加人员必须指定单位。“" + name + "”信息错误"};
						return false; 
					}
				
					//检查是否选择了部门
					oDeptID = ds.Tables[0].Rows[i][DataField.SecID.FieldName];

					if(oDeptID is DBNull || oDeptID.Equals(0))
					{
						ErrorMessages = new string[]{"增加人员必须指定部门。“" + name + "”信息错误"};
						return false; 
					}

					//检查是否选择了人员类型
					oDeptID = ds.Tables[0].Rows[i][DataField.EtypeID.FieldName];

					if(oDeptID is DBNull || oDeptID.Equals(0))
					{
						ErrorMessages = new string[]{"增加人员必须指定人员类型。“" + name + "”信息错误"};
						return false; 
					}

				}


				if(this._Form.Target == DataTableCategoryEnum.Department)
				{
					//单位名称
					object oName = ds.Tables[0].Rows[i][DataField.DeptName.FieldName];
					if(oName is DBNull)
					{
						ErrorMessages = new string[]{"增加单位必须添加单位名称"};
						return false; 
					}
					string name = ((string)oName).Trim();
					if(name == "")
					{
						ErrorMessages = new string[]{"增加单位必须添加单位名称"};
						return false; 
					}

				}

				if(this._Form.Target == DataTableCategoryEnum.Section)
				{
					//检查部门名称是否有效
					object oName = ds.Tables[0].Rows[i][DataField.SecName.FieldName];
					if(oName is DBNull)
					{
						ErrorMessages = new string[]{"增加部门必须添加部门名称"};
						return false; 
					}
					string name = ((string)oName).Trim();
					if(name == "")
					{
						ErrorMessages = new string[]{"增加部门必须添加部门名称"};
						return false; 
					}

					//检查单位是否有效
					object oDeptID = ds.Tables[0].Rows[i][DataField.DeptID.FieldName];

					if(oDeptID is DBNull || oDeptID.Equals(0))
					{
						ErrorMessages = new string[]{"增加部门必须指定单位。“" + name + "”信息错误"};
						return false; 
					}
				
				}
			}


			return base.CheckData(ds);
		}

		/// <summary>
		/// Each row becomes a new object with ID 0. After EndUpdate, the assigned IDs are read back
		/// and written into the row so the caller sees the new identifiers, and each creation is
		/// recorded in exeInfo.
		/// </summary>
		protected override bool _AcceptData(DataSet ds, Update update)
		{
			for(int i=0;i< ds.Tables[0].Rows.Count;i++)
			{
				DataObject o = null;
			
				if(this._Form.Target == DataTableCategoryEnum.Employee)
				{
					// If the target is none of the three categories, o stays null and SetEnv below
					// throws.
					o = new Employee(0);
				}
				if(this._Form.Target == DataTableCategoryEnum.Department)
				{
					o = new Salary.DataAccess.Department(0);
				}

				if(this._Form.Target == DataTableCategoryEnum.Section)
				{
					// A section is built with the current department from _Info, not the DeptID in
					// the row; the row's value is then applied through the field loop.
					o = new Salary.DataAccess.Section(this._Info.DeptID,0);
				}
					
				o.SetEnv(this,update,_WorkingDate);

				o.BeginUpdate();
				for(int j=0; j<_Form.Items.Count; j++)
				{
					// Row values are taken by column index, which matches _Form.Items order only
					// because _PrepareData built the columns that way.
					o[_Form.Items[j].ItemField] = ds.Tables[0].Rows[i][j];
				}
				o.EndUpdate();

				//通知返回参数
				if(this._Form.Target == DataTableCategoryEnum.Employee)
				{
					ds.Tables[0].Rows[i]["emp_id"] = ((Employee)o).EmpID;
				}
				if(this._Form.Target == DataTableCategoryEnum.Department)
				{
					ds.Tables[0].Rows[i]["dept_id"] = ((Salary.DataAccess.Department)o).IDS[0];
				}

				if(this._Form.Target == DataTableCategoryEnum.Section)
				{
					// For a section, IDS[1] is written back as the department ID and IDS[0] as the
					// section ID.
					ds.Tables[0].Rows[i]["dept_id"] = ((Salary.DataAccess.Section)o).IDS[1];
					ds.Tables[0].Rows[i]["sec_id"]  = ((Salary.DataAccess.Section)o).IDS[0];
				}

				if(this._Form.Target == DataTableCategoryEnum.Employee)
				{
					// The constructed item is not stored here.
					new CreateObjectItemInfo(this.exeInfo, (int)o[DataField.EmpID], 0);
				}
				if(this._Form.Target == DataTableCategoryEnum.Department)
				{
					new CreateObjectItemInfo(this.exeInfo, (int)o[DataField.DeptID], 0);
				}

				if(this._Form.Target == DataTableCategoryEnum.Section)
				{
					new CreateObjectItemInfo(this.exeInfo, (int)o[DataField.DeptID], (int)o[DataField.SecID]);
				}
					
			}

			// The affected count equals the number of rows, since every row is created or an
			// exception ends the loop.
			exeInfo.Affected(ds.Tables[0].Rows.Count);
			return true;
		}

		protected override ExecuteInfoBase GetExeInfo(System.Xml.XmlElement exeInfoContainer)
		{
			return new CreateObjectInfo(exeInfoContainer, _Form, _WorkingDate);
		}

		private CreateObjectInfo exeInfo
		{
			get
			{
				return (CreateObjectInfo)this._ExeInfo;
			}
		}
	}  
}
