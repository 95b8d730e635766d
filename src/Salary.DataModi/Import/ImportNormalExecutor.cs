/*
 * Updates existing records from the rows of an imported matrix through a MatrixCommand built in
 * Init. Execute can first check that every row finds a record and, unless AllowMulti is set, that
 * no row finds more than one. It then runs the command, records the count in ImportExeInfo, and
 * commits a local transaction or cancels the Update on an exception. ExecuteInBatchMode skips the
 * checks and runs the command's batch path, and Run wraps Execute for the background task
 * container.
 */
namespace Salary.DataModi.Import
{
	using System;
	using System.Xml;
	using System.Runtime;
	using Salary.DataAccess;
	using Salary.DataConfig ;
	using Salary.DataConfig .Field ;
	using Salary.Rule;
	using Salary.Common ;
	using Salary.Common.Context; 
	using Salary.Common.ExecuteInfo;
	using Salary.DataConfig.Field ;
	using Salary.SystemFramework ;
	using Fetch.Common;
	using Salary.Common.Time;

	/// <summary>
	/// 执行普通导入工作
	/// </summary>
	public class ImportNormalExecutor : ImportExecutorBase,IBackgroundTask 
	{
		/// <summary>
		/// 实现构造函数
		/// </summary>
		/// <param name="import">要执行的导入工作</param>
		/// <param name="info">运行轮次参数</param>
		/// <param name="workingDate">工作日期范围</param>
		/// <param name="matrix">导入时需要的矩阵数据</param>
		/// <param name="exeInfoContainer">外部提供的运行信息容器</param>
		public ImportNormalExecutor(Import import,RuntimeInfo info ,TimeScope workingDate, IMatrix matrix,XmlElement exeInfoContainer,Context context):base(import,info,workingDate,matrix,exeInfoContainer,context)
		{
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
		public ImportNormalExecutor(Import import,RuntimeInfo info,TimeScope workingDate, IMatrix matrix,XmlElement exeInfoContainer,Update update ):base(import,info,workingDate,matrix,exeInfoContainer, update)
		{
			Init(import,info,workingDate,matrix,exeInfoContainer);
		}

		/// <summary>
		/// Null when Init recorded errors; both execute methods return false on those errors before
		/// using it.
		/// </summary>
		protected  MatrixCommand Command;

		/// <summary>
		/// 是否在导入前对数据进行确认
		/// </summary>
		public bool NeedCheck = true;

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
			
			//如有错，现不进行初始化
			if (this.ErrorMessages.Length==0)
			{
				//对数据进行一些检查
				try
				{
					// 建立导入指令对象，准备执行导入
					Command = new MatrixCommand(_Matrix,_Import.Items.ToArray(),_Info,this,this._Update,(CommandExeInformation)this._ExeInfo);
				}
				catch (Exception mExp)
				{
					// A failing MatrixCommand constructor leaves Command null and its message as
					// the only error, which later makes both execute methods return false at once.
					this.ErrorMessages = new String[] {mExp.Message};
				}
				
			}
		}

		/// <summary>
		/// The ImportExeInfo created here receives the result count through Normal.
		/// </summary>
		protected override ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer)
		{
			return new ImportExeInfo(exeInfoContainer,this._Import ,this._WorkingDate);
		}
		/// <summary>
		/// 批量模式导入数据，优化了确认和执行
		/// </summary>
		/// <returns>返回真，批量执行成功，假为不成功，自动调用CancelUpdate</returns>
        public bool ExecuteInBatchMode()
        {
            // Unlike Execute, this method makes no row checks and sends no progress messages.
            if (this.ErrorMessages.Length>0) return false;
            long spentTime = Environment.TickCount;

            //执行导入，有可能错误

            try
            {
                if (this._LocalUpdate)
                    this._Update.BeginUpdate();
                // The returned count goes to Normal, so 0 gives the "no data changed" message.
                long cnt = Command.ExecuteWithBatchMode();
                this.ExeInfo.Normal(cnt);

                if (this._LocalUpdate)
                {
                    this._Update.EndUpdate();
                }
            }
            catch (Exception mExp)
            {
                // The Update is cancelled on failure whether or not this executor owns it. The
                // exception is kept as a formatted message instead of being thrown.
                this._Update.CancelUpdate();
                this.ErrorMessages = new string[] { ApplicationLog.FormatException(mExp, "执行数据导入：" + this._Import.Name + "(" + this._Import.ID.ToString() + ")失败")};
                return false;
            }
            finally
            {
                // The elapsed milliseconds are stored on success and on failure alike.
                this.ExeInfo.SpentTime = Environment.TickCount - spentTime;
            }

            return true;

        }
		
		/// <summary>
		/// 执行过程
		/// </summary>
		/// <returns>false表示错误</returns>
		public override bool Execute() 
		{
			// Errors from Init stop the run before anything is checked or written.
			if (this.ErrorMessages.Length>0) return false;

			long spentTime=Environment.TickCount;

            //对数据进行确认，在正式更新之前
            if ((this.NeedCheck))
            {
                BackgroundTaskContainer.SetMessage(this._BackgroundTaskID, "开始检查数据");
                // i holds the zero-based rows that have no matching record. j stays empty when
                // AllowMulti is set; otherwise it holds the rows that match several records.
                int []i = Command.CheckNoEffect();
                int []j = new int[]{};
                if (!this._Import.AllowMulti)
                {
                    j = Command.CheckMultiEffect(); //判断是否只对应一个
                }
                
                // Messages list the unmatched rows first, then the multi-matched ones. With i =
                // [2] and j = [0, 4], they read row 3 not found, then rows 1 and 5 matched
                // several. Returning here leaves the transaction untouched.
                if (i.Length>0 || j.Length>0)
                {
                    ErrorMessages = new String[j.Length + i.Length];
                    for (int k=0; k < i.Length; k++)
                    {
                        ErrorMessages[k] = string.Format("第{0}行无法找到相应数据", i[k] + 1);
                    }
                    for (int k=0; k < j.Length; k++)
                    {
                        ErrorMessages[i.Length + k] = string.Format("第{0}行对应多条数据", j[k] + 1);
                    }
                    return false;
                }
            }

			try
			{
				//执行导入，有可能错误
                if (_LocalUpdate)
                    this._Update.BeginUpdate();
                BackgroundTaskContainer.SetMessage(this._BackgroundTaskID, "开始导入数据");
				long cnt = Command.Execute();
				this.ExeInfo.Normal(cnt);
				
				// Only a transaction this executor owns is committed here; a caller-supplied
				// Update stays open for the caller.
				if (_LocalUpdate)
				{
					this._Update.EndUpdate();
				}
			}
			catch (Exception mExp)
			{
				// As in batch mode, the Update is cancelled regardless of ownership, and the
				// failure is returned as false with one formatted message.
				this._Update.CancelUpdate();
				this.ErrorMessages = new string[]{ApplicationLog.FormatException(mExp,"执行数据导入：" + this._Import.Name+"("+this._Import.ID+")失败")};
				return false;
			}
			finally
			{
				this.ExeInfo.SpentTime = Environment.TickCount - spentTime;
			}
			return true;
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

		
		private Guid _BackgroundTaskID;

		/// <summary>
		/// 实现接口 IBackgroundTask的方法，此方法为线程运行时自动调用
		/// </summary>
		public void Run()
		{
			try
			{
				// A false result carries its reasons in ErrorMessages, which are joined into one
				// exception for the container; true marks the task finished.
				bool rightOrNot = this.Execute();
				if (rightOrNot)
					BackgroundTaskContainer.TaskFinished(this.BackgroundTaskID);
				else
				{
					Exception mExp = new Exception("数据有以下错误:\r\n"+string.Join("\r\n",this.ErrorMessages));
					BackgroundTaskContainer.TaskException(this._BackgroundTaskID,mExp);	
				}
			}
			catch (Exception mExp)
			{
				BackgroundTaskContainer.TaskException(this.BackgroundTaskID,mExp);
			}
			
		}

	}
}
