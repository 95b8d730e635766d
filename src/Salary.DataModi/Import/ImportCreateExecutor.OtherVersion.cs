/*
 * Creates new employees, departments or sections from the rows of an import matrix, as a
 * background task. Construction sets _Create and then runs the base Init, which validates and
 * normalizes the matrix cells. Execute adds the create-only checks and writes one new object per
 * row inside an update. It then copies each generated ID back into the matrix and records the
 * object in the execution info. Run wraps Execute and reports completion or an exception to
 * BackgroundTaskContainer.
 */
using System;
using Salary.Common.Field;
using Salary.DataAccess;
using Salary.Common.ExecuteInfo;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Rule;
using Fetch.Common;

namespace Salary.DataModi.Import
{
	public class ImportCreateExecutor:ImportExecutorBase,IBackgroundTask
    {
        Guid _BackgroundTaskID;
        #region IBackgroundTask 成员

        public Guid BackgroundTaskID
        {
            get
            {
                return _BackgroundTaskID;
            }
            set
            {
                _BackgroundTaskID = value;
            }
        }

        /// <summary>
        /// When Execute returns false it has already reported a task exception, so only a true
        /// result marks the task finished.
        /// </summary>
        public void Run()
        {
            try
            {
                if (this.Execute())
                    BackgroundTaskContainer.TaskFinished(this.BackgroundTaskID);
            }
            catch (Exception e)
            {
                BackgroundTaskContainer.TaskException(this.BackgroundTaskID, e);
            }
        }

        #endregion

		public ImportCreateExecutor(Import import,RuntimeInfo info,TimeScope workingDate,Fetch.Common.IMatrix matrix
			,System.Xml.XmlElement exeInfoContainer
			,Context context)
            : base(import, info, workingDate, matrix, exeInfoContainer, context)
		{
			// Must be set before Init, because the base CheckData that Init runs treats unknown
			// department and section values differently when creating.
			this._Create=true;
			this.Init(import,info,workingDate,matrix,exeInfoContainer);
		}

		public ImportCreateExecutor(Import import,RuntimeInfo info,TimeScope workingDate,Fetch.Common.IMatrix matrix
			,System.Xml.XmlElement exeInfoContainer
			,Update update) : base(import,info,workingDate,matrix,exeInfoContainer,update)
		{
			this._Create=true;
			this.Init(import,info,workingDate,matrix,exeInfoContainer);
		}
        protected override void Init(Import import, RuntimeInfo info, TimeScope workingDate, Fetch.Common.IMatrix matrix, System.Xml.XmlElement exeInfoContainer)
        {
 	        base.Init(import, info, workingDate, matrix, exeInfoContainer);
  
        }
        /// <summary>
        /// Runs the remaining checks only when the base checks left no messages. Each row index
        /// reported by CheckEffect is shown plus one, so index 4 is reported as row 5.
        /// </summary>
        private void CheckData()
		{
			if(ErrorMessages.Length==0)
			{
				if(!CheckImportForCreate())
				{
					ErrorMessages=new string[]{"缺少必要的列，如单位、部门、人员类型等"};
                    return;
				}
			}
			else
				return;

			ImportItem[] items=this._Import.Items.ToArray();
			MatrixCommand mc=new MatrixCommand(this._Matrix,items,this._Info,this,this._Update,null);
			int[] duplicatedRows=mc.CheckEffect(this._BackgroundTaskID,"已验证{0}行，共{1}行");
			if(duplicatedRows.Length>0)
			{
				ErrorMessages=new string[duplicatedRows.Length];
				for(int i=0;i<duplicatedRows.Length;i++)
					ErrorMessages[i]=string.Format("第{0}行已存在于系统中",duplicatedRows[i]+1);
			}

		}
		/// <summary>
		/// Each required column may be present as either its ID field or its name field, since the
		/// base CheckData may already have renamed name fields to ID fields. Persons need
		/// department, section and employee type; departments need a parent department; sections
		/// need a parent section and a department.
		/// </summary>
		protected virtual bool CheckImportForCreate()
		{
			if(this._Import.Target==DataTableCategoryEnum.Person)
			{
                if (this._Import.SearchItemByName(DataField.DeptID.FieldName) == null
                    && this._Import.SearchItemByName(DataField.DeptName.FieldName) == null) return false;
                if (this._Import.SearchItemByName(DataField.SecID.FieldName) == null
                    && this._Import.SearchItemByName(DataField.SecName.FieldName) == null) return false;
                if (this._Import.SearchItemByName(DataField.EtypeID.FieldName) == null
                    && this._Import.SearchItemByName(DataField.EtypeName.FieldName) == null) return false;
			}
			if(this._Import.Target==DataTableCategoryEnum.Department
                && this._Import.SearchItemByName(DataField.SuperDepartment.FieldName) == null)
                return false;
			if(this._Import.Target==DataTableCategoryEnum.Section)
			{
                if (this._Import.SearchItemByName(DataField.SuperSection.FieldName) == null)
                    return false;
                if (this._Import.SearchItemByName(DataField.DeptID.FieldName) == null
                    && this._Import.SearchItemByName(DataField.DeptName.FieldName) == null)
                    return false;
			}
            return true;
		}

		public override bool Execute()
		{
			long local=Environment.TickCount;
			try
			{
                BackgroundTaskContainer.SetMessage(this._BackgroundTaskID, "开始检查数据");
				CheckData();
				// A locally owned update is opened here and later ended or cancelled here; an
				// update supplied by the caller is left to the caller.
				if(this._LocalUpdate)
					this._Update.BeginUpdate();
				int curRec=0;
				if(ErrorMessages.Length==0)
				{
                    BackgroundTaskContainer.SetMessage(this._BackgroundTaskID, "开始导入数据");
					// Loop index i starts at 0 while matrix rows are addressed from 1, hence i+1.
					for(int i=0;i<this._Matrix.RowCount;i++)
					{
						curRec++;
						DataObject obj=null;
						if(this._Import.Target==DataTableCategoryEnum.Person)
							obj=new Employee(0);
						if(this._Import.Target==DataTableCategoryEnum.Department)
							obj=new Department(0);
						if(this._Import.Target==DataTableCategoryEnum.Section)
						{
							// Sections go under the department from the runtime info when it is
							// set, otherwise under -1.
							if(this._Info.DeptID!=0)
								obj=new Section(this._Info.DeptID,0);
							else
								obj=new Section(-1,0);
						}
						obj.SetEnv(this,this._Update,this._WorkingDate);
						obj.BeginUpdate();
						// Every item, key items included, is copied from its column into the new
						// object.
						for(int n=0;n<this._Import.Items.Count;n++)
                            obj[this._Import.Items[n].Target] = this._Matrix[i + 1, this._Import.Items[n].ColumnName];
						obj.EndUpdate();
						// obj.IDS[0] is written back into whichever column maps to the target's
						// own ID field, so the matrix carries the created records' IDs.
						for(int j=0;j<this._Import.Items.Count;j++)
						{
							if(this._Import.Target==DataTableCategoryEnum.Person
                                && this._Import.Items[j].Target.FieldName == DataField.EmpID.FieldName)
								this._Matrix[i+1,this._Import.Items[j].ColumnName]=obj.IDS[0];
							if(this._Import.Target==DataTableCategoryEnum.Department
                                && this._Import.Items[j].Target.FieldName == DataField.DeptID.FieldName)
								this._Matrix[i+1,this._Import.Items[j].ColumnName]=obj.IDS[0];
							if(this._Import.Target==DataTableCategoryEnum.Section
                                && this._Import.Items[j].Target.FieldName == DataField.SecID.FieldName)
								this._Matrix[i+1,this._Import.Items[j].ColumnName]=obj.IDS[0];
						}
                        if (this._Import.Target == DataTableCategoryEnum.Person)
							new CreateObjectItemInfo(this.exeInfo,(int)obj[DataField.EmpID],0);
                        if (this._Import.Target == DataTableCategoryEnum.Department)
							new CreateObjectItemInfo(this.exeInfo,(int)obj[DataField.DeptID],0);
                        if (this._Import.Target == DataTableCategoryEnum.Section)
                            new CreateObjectItemInfo(this.exeInfo, (int)obj[DataField.DeptID],(int)obj[DataField.SecID]);
						
						// Progress is posted every 100 rows: curRec resets at 100, so messages
						// follow rows 100, 200 and so on.
						if(curRec==100)
						{
							curRec=0;
                            BackgroundTaskContainer.SetMessage(this._BackgroundTaskID, "已导入" + (i + 1) + "行，共" + this._Matrix.RowCount + "行");
						}
					}
					if(this._LocalUpdate)
						this._Update.EndUpdate();
					this.exeInfo.Affected(this._Matrix.RowCount);
					this._ExeInfo.SpentTime=Environment.TickCount-local;
				}
				else
				{
					if(this._LocalUpdate)
						this._Update.CancelUpdate();
					// All collected messages go into one exception, which is reported to the task
					// container; false is then returned without throwing.
					Exception ex=new Exception("数据有以下错误:\r\n"+string.Join("\r\n",this.ErrorMessages));
					BackgroundTaskContainer.TaskException(this._BackgroundTaskID,ex);
					return false;
				}
				return true;
			}
			catch(Exception e)
			{
				// On any exception a local update is cancelled before the exception is rethrown to
				// Run.
				if(this._LocalUpdate)
					this._Update.CancelUpdate();
				throw e;
			}

		}
        protected override ExecuteInfoBase GetExeInfo(System.Xml.XmlElement exeInfoContainer)
        {
            return new CreateObjectInfo(exeInfoContainer, this._Import, this._WorkingDate);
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
