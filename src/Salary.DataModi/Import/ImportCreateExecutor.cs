/*
 * Creates new employee, department or section records from the rows of an imported matrix, as a
 * background task that reports its progress. Execute first runs CheckData, which rejects the
 * import when CheckImportForCreate finds required columns missing, and otherwise asks a
 * MatrixCommand which rows are already present. Only when ErrorMessages is empty does it build one
 * object per row, fill it from the mapped columns, write the object's ID back into the matrix and
 * log it under the CreateObjectInfo made by GetExeInfo. When _LocalUpdate is set, all rows are
 * committed together at the end or cancelled together on an exception.
 */
namespace Salary.DataModi.Import
{
	using System;
	using System.Xml;
	using Salary.DataAccess;
	using Salary.Rule;
	using Salary.SystemFramework;
	using Salary.Common.Context;
	using Salary.Common.ExecuteInfo;
	using Fetch.Common;
	using Salary.Common.Field;
	using Salary.Common.Time;

	/// <summary>
	/// 执行创建数据的类
	/// </summary>
	public class ImportCreateExecutor : ImportExecutorBase, IBackgroundTask
	{
		
		/// <summary>
		/// Key under which progress and the outcome are reported to BackgroundTaskContainer; it is
		/// set through BackgroundTaskID before Run.
		/// </summary>
		private Guid _BackgroundTaskID;

		/// <summary>
		/// 实现构造函数
		/// </summary>
		/// <param name="import">要执行的导入工作</param>
		/// <param name="info">运行轮次参数</param>
		/// <param name="workingDate">工作日期范围</param>
		/// <param name="matrix">导入时需要的矩阵数据</param>
		/// <param name="exeInfoContainer">外部提供的运行信息容器</param>
		public ImportCreateExecutor(Import import,RuntimeInfo info ,TimeScope workingDate, IMatrix matrix,XmlElement exeInfoContainer,Context context):base(import,info,workingDate,matrix,exeInfoContainer,context)
		{
			_Create = true;
			Init(import,info,workingDate,matrix,exeInfoContainer);
		}
		
		/// <summary>
		/// 实现构造函数
		/// </summary>
		/// <param name="import">要执行的导入工作</param>
		/// <param name="info">运行轮次参数</param>
		/// <param name="workingDate">工作日期范围</param>
		/// <param name="matrix">导入时需要的矩阵数据</param>
		/// <param name="exeInfoContainer">外部提供的运行信息容器</param>
		/// <param name="update">外部提供的事务控制</param>
		public ImportCreateExecutor(Import import,RuntimeInfo info,TimeScope workingDate, IMatrix matrix,XmlElement exeInfoContainer,Update update ):base(import,info,workingDate,matrix,exeInfoContainer,update)
		{
			_Create = true;
			Init(import,info,workingDate,matrix,exeInfoContainer);
		}
		
		/// <summary>
		/// 初始化对象的方法
		/// </summary>
		/// <param name="import">要执行的导入工作</param>
		/// <param name="info">运行轮次参数</param>
		/// <param name="matrix">导入时需要的矩阵数据</param>
		/// <param name="exeInfoContainer">外部提供的运行信息容器</param>
		/// <param name="workingDate">工作日期范围</param>
		protected override void Init(Import import,RuntimeInfo info ,TimeScope workingDate, IMatrix matrix,XmlElement exeInfoContainer)
		{
			//调用导入执行类的构造函数
			base.Init(import,info,workingDate,matrix,exeInfoContainer);
			
		}
		
		// 检查矩阵数据是否与现有数据冲突（用于增加新员工等）
		/// <summary>
		/// 检查从外部传入的矩阵数据是否符合要求
		/// </summary>
		private void CheckData()
		{
			// Errors left by earlier initialisation stop the check at once. The column check runs
			// only when there are none, and its failure replaces the messages with a single one,
			// so no row check is made.
			if (this.ErrorMessages.Length == 0)
			{
				if (!this.CheckImportForCreate())
				{
					this.ErrorMessages = new string[1]{"缺少必要的列，如单位、部门、人员类型等"};
					return ;
				}
			}
			else
				return ;
			ImportItem[] ImportItemArray;
            ImportItemArray = this._Import.Items.ToArray();
			MatrixCommand mc;
            mc = new MatrixCommand(_Matrix, ImportItemArray, _Info, this, _Update, null);
	
			
			
			int[] ints;
			// CheckEffect returns zero-based indexes of the rows that the messages below report as
			// already present. It updates the task's progress through the template with the
			// verified and total row counts.
			ints = mc.CheckEffect(this._BackgroundTaskID,"已验证{0}行，共{1}行");
			
			
			// Each flagged index becomes a one-based row message, so index 0 gives "第1行已存在于系统中".
			// An empty result leaves ErrorMessages as it was, and Execute goes on to import.
			if (ints.Length > 0)
			{
				this.ErrorMessages = new String[ints.Length];
				for (int i =0;i<ints.Length;i++)
				{
					this.ErrorMessages[i] = String.Format("第{0}行已存在于系统中",ints[i]+1);
				}
			}
		}

		
		/// <summary>
		/// 检查对象导入时是否存在必要的各种成员
		/// </summary>
		/// <returns>是否满足要求</returns>
		protected virtual bool CheckImportForCreate()
		{
			// For employees, each of department, section and employee type must be mapped, either
			// as its ID column or as its name column.
			if (_Import.Target==Salary.Common.Field.DataTableCategoryEnum.Employee) //人员基本信息
			{	
				if (this._Import.SearchItemByName(Salary.Common.Field.DataField.DeptID.FieldName)==null && 
					this._Import.SearchItemByName(Salary.Common.Field.DataField.DeptName.FieldName)==null)
					return false;

				if (this._Import.SearchItemByName(Salary.Common.Field.DataField.SecID.FieldName)==null && 
					this._Import.SearchItemByName(Salary.Common.Field.DataField.SecName.FieldName)==null)
					return false;

				if (this._Import.SearchItemByName(Salary.Common.Field.DataField.EtypeID.FieldName)==null && 
					this._Import.SearchItemByName(Salary.Common.Field.DataField.EtypeName.FieldName)==null)
					return false;
			}

			// A department needs its parent department column.
			if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Department) //单位资料
			{
				if (this._Import.SearchItemByName(Salary.Common.Field.DataField.SuperDepartment.FieldName)==null)
					return false;
			}

			// A section needs its parent section column, plus the department as either an ID or a
			// name.
			if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Section)
			{
				if (this._Import.SearchItemByName(Salary.Common.Field.DataField.SuperSection.FieldName)==null)
					return false;				

	
				if (this._Import.SearchItemByName(Salary.Common.Field.DataField.DeptID.FieldName)==null && 
					this._Import.SearchItemByName(Salary.Common.Field.DataField.DeptName.FieldName)==null)
					return false;
			}

			// Any other target passes without checks.
			return true;

		}
		
		/// <summary>
		/// 执行过程
		/// </summary>
		/// <returns>false表示错误</returns>
		public override bool Execute()
		{
			// TickCount is in milliseconds; the difference at the end is stored as SpentTime.
			long spentTime = Environment.TickCount;

			try //先进行检查
			{
				BackgroundTaskContainer.SetMessage(_BackgroundTaskID,"开始检查数据");
				this.CheckData(); //在该方法中会给错误信息复制

				#region 标记开始事务
				// Only a transaction this executor owns is begun here. An Update supplied by the
				// caller is left for the caller to begin and end.
				if (this._LocalUpdate)
					this._Update.BeginUpdate();
				#endregion
				int cnt = 0;
				if (this.ErrorMessages.Length == 0)
				{
					BackgroundTaskContainer.SetMessage(_BackgroundTaskID,"开始导入数据");
					// Matrix cells are read with i+1, so data rows are addressed from 1 while i
					// counts from 0.
					for (int i =0;i<this._Matrix.RowCount;i++)
					{
						cnt++;
						DataObject newObject = null;
						if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Employee)
							newObject = new Employee(0){};//创建一个对象来存储搬移过来的数据
						if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Department)
							newObject = new Department(0){};
						if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Section)
						{
							// A non-zero DeptID from the runtime info becomes the section's
							// department; otherwise -1 is passed.
							if (_Info.DeptID!=0)
								newObject = new Section(_Info.DeptID,0){};
							else
								newObject = new Section(-1,0){};
						}
						// The object gets this executor, the shared Update and the working dates
						// before any field is assigned. Every mapped column is then copied into it
						// between BeginUpdate and EndUpdate.
						newObject .SetEnv(this,this._Update,this._WorkingDate);
						newObject .BeginUpdate();
						for (int j=0;j<this._Import.Items.Count;j++)
						{
							newObject [this._Import.Items[j].Target] = _Matrix[i+1,this._Import.Items[j].ColumnName];
						}	
						newObject .EndUpdate();

						//将产生的数据更新到矩阵上
						for (int j=0;j<this._Import.Items.Count;j++)
						{
							// Only the column mapped to the target's own ID field (EmpID, DeptID
							// or SecID) is overwritten with IDS[0], so the caller's matrix shows
							// the ID each row received.
							if (this._Import.Target==Salary.Common.Field.DataTableCategoryEnum.Employee &&
								this._Import.Items[j].Target.FieldName == DataField.EmpID.FieldName)
							{
								this._Matrix[i+1,this._Import.Items[j].ColumnName] = newObject.IDS[0];
							}

							if (this._Import.Target==Salary.Common.Field.DataTableCategoryEnum.Department &&
								this._Import.Items[j].Target.FieldName == DataField.DeptID.FieldName)
							{
								this._Matrix[i+1,this._Import.Items[j].ColumnName] = newObject.IDS[0];
							}

							if (this._Import.Target==Salary.Common.Field.DataTableCategoryEnum.Section &&
								this._Import.Items[j].Target.FieldName == DataField.SecID.FieldName)
							{
								this._Matrix[i+1,this._Import.Items[j].ColumnName] = newObject.IDS[0];
							}
						}
						// Each row adds one item record. Employees and departments log their ID
						// with 0 as the second ID; sections log the department and section IDs.
						if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Employee)
							new CreateObjectItemInfo(this.exeInfo,(int)newObject[DataField.EmpID],0);
						if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Department)
							new CreateObjectItemInfo(this.exeInfo,(int)newObject[DataField.DeptID],0);
						if (this._Import.Target == Salary.Common.Field.DataTableCategoryEnum.Section)
							new CreateObjectItemInfo(this.exeInfo,(int)newObject[DataField.DeptID],(int)newObject[DataField.SecID]);
						// cnt counts rows since the last message, so with 250 rows messages appear
						// after rows 100 and 200 only.
						if (cnt==100)
						{
							cnt = 0;
							BackgroundTaskContainer.SetMessage(_BackgroundTaskID,"已导入" + (i+1).ToString() + "行，共" + _Matrix.RowCount.ToString()+ "行");
						}
					}
					#region 标记执行事务
					// The commit is reached only after every row has gone through. An exception in
					// any row skips it and lands in the catch below.
					if (this._LocalUpdate)
						this._Update.EndUpdate();
					#endregion
					// Affected records the full row count, since each row produced one object.
					this.exeInfo.Affected(this._Matrix.RowCount);

					this._ExeInfo.SpentTime = Environment.TickCount - spentTime;
					return true;
				
				}
				else //如果有错误信息
				{
					// With errors, the loop never runs, a local transaction is cancelled and the task
					// is reported failed with all messages joined by line breaks. Returning false
					// keeps Run from calling TaskFinished.
					if (this._LocalUpdate)
						this._Update.CancelUpdate();
					Exception mExp = new Exception("数据有以下错误:\r\n"+string.Join("\r\n",this.ErrorMessages));
					BackgroundTaskContainer.TaskException(this._BackgroundTaskID,mExp);
					return false;	
				}
			}
			catch (Exception mExp)
			{
				// A local transaction is cancelled so none of the rows created so far are kept.
				// The exception then goes on to Run, which reports it.
				if (this._LocalUpdate)
				this._Update.CancelUpdate();
				throw mExp;
			}
		}
		/// <summary>
		/// 获取运行信息的方法
		/// </summary>
		/// <param name="exeInfoContainer">外部运行信息上下文</param>
		/// <returns>创建等工作信息</returns>
		protected override ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer)
		{
			// The CreateObjectInfo made here is the type that the exeInfo property casts _ExeInfo
			// back to.
			return new CreateObjectInfo(exeInfoContainer,this._Import ,this._WorkingDate);
		}

		/// <summary>
		/// 访问类型转换后的运行信息的属性
		/// </summary>
		private CreateObjectInfo exeInfo
		{
			get
			{
				return (CreateObjectInfo)this._ExeInfo;
			}
		}
		/// <summary>
		/// 实现接口 IBackgroundTask的方法
		/// 任务类使用BackgroundTaskID用来展示在后台正在执行的任务
		/// </summary>
		public Guid BackgroundTaskID
		{
			set
			{
				this._BackgroundTaskID = value;
			}
			get
			{
				return this._BackgroundTaskID;
			}
		}

		/// <summary>
		/// 实现接口 IBackgroundTask的方法，此方法为线程运行时自动调用
		/// </summary>
		public void Run()
		{
			try
			{
				// Execute reports its own failure before returning false, so only success needs
				// TaskFinished here; thrown exceptions are reported in the catch.
				bool rightOrNot = this.Execute();
				if (rightOrNot)
					BackgroundTaskContainer.TaskFinished(this.BackgroundTaskID);
			}
			catch (Exception mExp)
			{
				BackgroundTaskContainer.TaskException(this.BackgroundTaskID,mExp);
			}
		}
	}
}
