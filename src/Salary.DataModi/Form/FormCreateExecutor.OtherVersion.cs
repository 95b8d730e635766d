/*
 * Creates new employee, department or section records from a form, with _Form.Target choosing the
 * branch in each step. CheckForm adds create-specific layout rules after the base checks.
 * _PrepareData builds a one-row DataSet with a column for each form item and fills in default
 * parent IDs from the runtime info. CheckData rejects rows whose name is blank or whose required
 * parent ID is null or zero. _AcceptData writes each row through a DataObject, copies the
 * generated keys back into the row, and records each creation in the CreateObjectInfo that
 * GetExeInfo supplies.
 */
namespace Salary.DataModi.Form {
	using System;
	using System.Data;
	using System.Xml;

	using MyData = System.Data.SqlTypes;
	using Salary.Common;
	using Salary.Common.Field;
	using Salary.Common.Time;
	using Salary.Common.Context;
	using Salary.DataAccess;
	using Salary.DataModi;
	using Salary.Common.ExecuteInfo;
	using Salary.Rule;
	using Salary.Rule.Exchange;


	public class FormCreateExecutor : FormExecutorBase {

		public FormCreateExecutor(Form form,RuntimeInfo info,TimeScope workingDate,Context context) 
			: base(form,info,workingDate,context) {
			}

		//为插入记录检查表单
		public override bool CheckForm() {
			// The create-specific rules run only when the base checks pass, so the first failure
			// decides ErrorMessages.
			if (!base.CheckForm())
				return false;

			return CheckFormForCreate();
		}

		//分析FORM结构，具体填充为一个DATASET
		protected override DataSet _PrepareData() {

			//创建一个新的DataSet以备填写 结构
			DataSet ds=new DataSet();
			// There is one table whose columns follow the order of _Form.Items; _AcceptData relies
			// on that order when it reads values by position.
			DataTable table=new DataTable();

			// 创建数据结构
			ds.Tables.Add(table);

			// 创建字段结构
			for (int i=0;i<this._Form.Items.Count;i++) {
				//定义该列
				DataColumn column=new DataColumn(((DataField)this._Form.Items[i].ItemField).FieldName,((DataField)this._Form.Items[i].ItemField).DataType.Type);
				// Each ItemField is cast to DataField, and its FieldName and DataType.Type define
				// the column; an item whose field is not a DataField throws here.
				column.Caption=this._Form.Items[i].ItemTitle;
				table.Columns.Add(column);
			}

			// 填充Dataset数值
			DataRow row=ds.Tables[0].NewRow();
			// Exactly one empty row is added, so a freshly prepared set has a row count of 1.
			ds.Tables[0].Rows.Add(row);

			//按不同的类型来进行默认赋值
			if (this._Form.Target==DataTableCategoryEnum.Employees) {
				// A key of 0 marks a new record. The department and section come from the runtime
				// info, and the type comes from the first EC entry. Each assignment needs the
				// column to exist, and CheckFormForCreate demands these columns for this target.
				row[DataField.EmpID.FieldName]=0;
				row[DataField.DeptID.FieldName]=this._Info.DeptID;
				row[DataField.SecID.FieldName]=this._Info.SecID;
				row[DataField.EtypeID.FieldName]=this._Info.EC[0].ID;
			}

			// For a department, the new department's parent defaults to the current DeptID.
			if (this._Form.Target==DataTableCategoryEnum.Departments) {
				row[DataField.DeptID.FieldName]=0;
				row[DataField.SuperDepartment.FieldName]=this._Info.DeptID;
			}
			// For a section, DeptID and the parent section default from the runtime info, and
			// SecID 0 marks the new key.
			if (this._Form.Target==DataTableCategoryEnum.Sections) {
				row[DataField.DeptID.FieldName]=this._Info.DeptID;
				row[DataField.SecID.FieldName]=0;
				row[DataField.SuperSection.FieldName]=this._Info.SecID;
			}
			return ds;
		}

		// 检查粘贴过来的数据，看符不符合要求
		private bool CheckFormForCreate() {

			// An employee form must carry section, department and type columns, and its only key
			// column must be EmpID.
			if (this._Form.Target==DataTableCategoryEnum.Employees) {

				//判断插入记录时的要求
				if (this._Form.SearchItemByName(DataField.SecID.FieldName)==null) {
					this.ErrorMessages=new string[]{"增加人员必须提供所属部门资料"};
					return false;
				}

				if (this._Form.SearchItemByName(DataField.DeptID.FieldName)==null) {
					this.ErrorMessages=new string[]{"增加人员必须提供所属单位资料"};
					return false;
				}

				if (this._Form.SearchItemByName(DataField.EtypeID.FieldName)==null) {
					this.ErrorMessages=new string[]{"增加人员必须提供所属人员类型资料"};
					return false;
				}


				FormItem keyItem =this._Form.SearchItemByName(DataField.EmpID.FieldName);
				// The key column must exist and also be flagged as key. The loop below then
				// rejects any other key flag; for example, a form with emp_name also marked as key
				// fails.
				if (keyItem==null || !keyItem.ItemIsKey) {
					this.ErrorMessages=new string[]{"Form定义有错误，增加人员中必须有empid关键列"};
					return false;
				}

				//然后能保证其它列都不是关键值
				for (int i=0;i<this._Form.Items.Count;i++) {
					if (keyItem != this._Form.Items[i]) 
						if (this._Form.Items[i].ItemIsKey) {
							this.ErrorMessages=new string[]{"Form定义有错误，增加人员中不能有empid列外的关键列"};
							return false;
						}
				}
			} // end of employee
			
			//检查单位
			if (this._Form.Target==DataTableCategoryEnum.Departments) {
				if (this._Form.SearchItemByName(DataField.SuperDepartment.FieldName)==null) {
					this.ErrorMessages=new string[]{"增加单位必须提供上级单位资料"};
					return false;
				}

				FormItem keyItem =this._Form.SearchItemByName(DataField.DeptID.FieldName);
				if (keyItem==null || !keyItem.ItemIsKey) {
					this.ErrorMessages=new string[]{"Form定义有错误，增加单位中必须有deptid关键列"};
					return false;
				}

				//然后能保证其它列都不是关键值
				for (int i=0;i<this._Form.Items.Count;i++) {
					if (keyItem != this._Form.Items[i]) 
						if (this._Form.Items[i].ItemIsKey) {
							this.ErrorMessages=new string[]{"Form定义有错误，增加单位中不能有deptid列外的关键列"};
							return false;
						}
				}
			}

			//检查部门
			if (this._Form.Target==DataTableCategoryEnum.Sections) {
				if (this._Form.SearchItemByName(DataField.SuperSection.FieldName)==null) {
					this.ErrorMessages=new string[]{"增加部门必须提供上级部门资料"};
					return false;
				}

				// A section has a two-part key of SecID and DeptID, so both must be present and
				// flagged as key, and no other item may be a key.
				FormItem keyItem1 =this._Form.SearchItemByName(DataField.SecID.FieldName);
				if (keyItem1==null || !keyItem1.ItemIsKey) {
					this.ErrorMessages=new string[]{"Form定义有错误，增加单位中必须有secid关键列"};
					return false;
				}

				FormItem keyItem2 =this._Form.SearchItemByName(DataField.DeptID.FieldName);
				if (keyItem2==null || !keyItem2.ItemIsKey) {
					this.ErrorMessages=new string[]{"Form定义有错误，增加单位中必须有deptid关键列"};
					return false;
				}

				//然后能保证其它列都不是关键值
				for (int i=0;i<this._Form.Items.Count;i++) {
					if (keyItem1 != this._Form.Items[i] && keyItem2!=this._Form.Items[i])
						if (this._Form.Items[i].ItemIsKey) {
							this.ErrorMessages=new string[]{"Form定义有错误，增加人员中不能有secid、deptid列外的关键列"};
							return false;
						}
				}
			}

			return true;
		}
		// 检查粘贴过来的数据，看是否为空
		protected override bool CheckData(DataSet ds) {
			// Rows are checked in order, and the first failing row sets a single message and stops
			// the scan.
			for (int i=0;i<ds.Tables[0].Rows.Count;i++) {
				//判断是否插入列内容为空
				if (this._Form.Target==DataTableCategoryEnum.Employees) {
					Object obj=ds.Tables[0].Rows[i][DataField.EmpName.FieldName];
					if (obj is System.DBNull) {
						this.ErrorMessages=new string[]{"增加人员必须添加姓名"};
						return false;
					}
					// The name is cast to string before trimming, so a name that contains only
					// spaces counts as empty.
					string s=((string)obj).Trim();
					if (s=="") {//是否为空串
						this.ErrorMessages=new string[]{"增加人员必须添加姓名"};
						return false;
					}

					obj=ds.Tables[0].Rows[i][DataField.DeptID.FieldName];
					// Zero is treated as missing because _PrepareData uses 0 as a placeholder.
					// Equals(0) matches only a boxed Int32 zero.
					if ((obj is System.DBNull) || obj.Equals(0)) {
						this.ErrorMessages=new string[]{"增加人员必须指定单位。“" + s + "”信息错误"};
						return false;
					}

					obj=ds.Tables[0].Rows[i][DataField.SecID.FieldName];
					if ((obj is System.DBNull) || obj.Equals(0)) {
						this.ErrorMessages=new string[]{"增加人员必须指定部门。“" + s + "”信息错误"};
						return false;
					}

					obj=ds.Tables[0].Rows[i][DataField.EtypeID.FieldName];
					if ((obj is System.DBNull) || obj.Equals(0)) {
						this.ErrorMessages=new string[]{"增加人员必须指定人员类型。“" + s + "”信息错误"};
						return false;
					}
				} // end of employee
				if (this._Form.Target==DataTableCategoryEnum.Departments) {
					Object obj=ds.Tables[0].Rows[i][DataField.DeptName.FieldName];
					if (obj is System.DBNull) {
						this.ErrorMessages=new string[]{"增加单位必须添加单位名称"};
						return false;
					}
					string s=((string)obj).Trim();
					if (s=="") {//是否为空串
						this.ErrorMessages=new string[]{"增加单位必须添加单位名称"};
						return false;
					}
				}
				
				if (this._Form.Target==DataTableCategoryEnum.Sections) {
					Object obj=ds.Tables[0].Rows[i][DataField.SecName.FieldName];
					if (obj is System.DBNull) {
						this.ErrorMessages=new string[]{"增加部门必须添加部门名称"};
						return false;
					}
					string s=((string)obj).Trim();
					if (s=="") {//是否为空串
						this.ErrorMessages=new string[]{"增加部门必须添加部门名称"};
						return false;
					}

					obj=ds.Tables[0].Rows[i][DataField.DeptID.FieldName];
					if ((obj is System.DBNull) || obj.Equals(0)) {
						this.ErrorMessages=new string[]{"增加部门必须指定单位。“" + s + "”信息错误"};
						return false;
					}
				}
			}
			// The base checks run only after every row passes the rules for its target.
			return base.CheckData(ds);
		}

		protected override bool _AcceptData(DataSet ds,Update update) {

			// One new DataObject is built per row with key 0. A section is built with the runtime
			// DeptID.
			for (int i=0;i<ds.Tables[0].Rows.Count;i++) {

				DataObject obj=null;
				if (this._Form.Target==DataTableCategoryEnum.Employees)
					obj=new Employee(0);
				if (this._Form.Target==DataTableCategoryEnum.Departments)
					obj=new Salary.DataAccess.Department(0);
				if (this._Form.Target==DataTableCategoryEnum.Sections)
					obj=new Salary.DataAccess.Section(this._Info.DeptID,0);

				obj.SetEnv(this,update,this._WorkingDate);//由于是从表单中输入的数据，执行顺序不能错乱

				obj.BeginUpdate();
				for (int j=0;j<this._Form.Items.Count;j++) {
					// Values are copied by column index j, which lines up with the form item order
					// used in _PrepareData.
					obj[(DataField)this._Form.Items[j].ItemField]=ds.Tables[0].Rows[i][j];

				}
				obj.EndUpdate();

				//得到主键后，把它反写到数据集，为稍后的OPC提供共用的数据集

				if (this._Form.Target==DataTableCategoryEnum.Employees)
					ds.Tables[0].Rows[i]["emp_id"]=((Employee)obj).EmpID;
				// The keys assigned during EndUpdate are written back into the row. A Department's
				// IDS[0] is its department ID; a Section's IDS[0] is its section ID and IDS[1] its
				// department ID.
				if (this._Form.Target==DataTableCategoryEnum.Departments) 
					ds.Tables[0].Rows[i]["dept_id"]=((Salary.DataAccess.Department)obj).IDS[0];
				if (this._Form.Target==DataTableCategoryEnum.Sections) {
					ds.Tables[0].Rows[i]["dept_id"]=((Section)obj).IDS[1];
					ds.Tables[0].Rows[i]["sec_id"]=((Section)obj).IDS[0];
				}

				//补填充OPC信息
				if (this._Form.Target==DataTableCategoryEnum.Employees)
					new CreateObjectItemInfo(exeInfo,(int)obj[DataField.EmpID],0);
				// Each creation is recorded in exeInfo with its new IDs. Employees and departments
				// pass 0 as the second ID.
				if (this._Form.Target==DataTableCategoryEnum.Departments)
					new CreateObjectItemInfo(exeInfo,(int)obj[DataField.DeptID],0);
				if (this._Form.Target==DataTableCategoryEnum.Sections)
					new CreateObjectItemInfo(exeInfo,(int)obj[DataField.DeptID],(int)obj[DataField.SecID]);
			}
			// The affected count equals the number of rows; with the single row from _PrepareData,
			// this is 1.
			exeInfo.Affected(ds.Tables[0].Rows.Count);
			return true;
		}

		protected override ExecuteInfoBase GetExeInfo(System.Xml.XmlElement exeInfoContainer)  {
			// The CreateObjectInfo made here is what the exeInfo property later casts _ExeInfo
			// back to.
			return new CreateObjectInfo(exeInfoContainer,this._Form,this._WorkingDate);
		}

		private CreateObjectInfo exeInfo {
			// If _ExeInfo is any other ExecuteInfoBase type, this cast throws
			// InvalidCastException.
			get {return (CreateObjectInfo)this._ExeInfo;}
		}
	}
}
