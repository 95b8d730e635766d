/*
 * Runs an import in the foreground or as a background task. Init builds a MatrixCommand from the
 * import's items only when base setup left no error messages, and turns a build failure into the
 * single error. Execute may first check rows: every row must match data and, unless AllowMulti,
 * match only one record. It then runs the command, records the affected count, and ends the update
 * only when the update is local. A failure cancels the update. Run wraps Execute for the
 * background container and reports either completion or an exception that holds the joined errors.
 */
using System;
using System.Xml;

using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.Exception;
using Salary.Common.ExecuteInfo;

using Salary.DataAccess;

using Salary.SystemFramework;

namespace Salary.DataModi.Import
{
	/// <summary>
	/// ImportNormalExecutor 导入执行
	/// </summary>
	public class ImportNormalExecutor : ImportExecutorBase , IBackgroundTask 
	{
		#region Internal Variables Declared
		/// <summary>
		/// 主数据表
		/// </summary>
		protected MatrixCommand Command;
		/// <summary>
		/// Set through BackgroundTaskID; progress messages and completion reports use it as the
		/// key.
		/// </summary>
		Guid _BackgroundTaskID;
		/// <summary>
		/// Setting this to false skips the row checks in Execute.
		/// </summary>
		public bool NeedCheck = true;
		#endregion
		/// <summary>
		/// ImportNormalExecutor的构造函数中初始化_Matrix\_ExeInfo\_Import\_Info\_WorkingDate
		/// 需要初始化_ErrorMessages\_Commander\_Update
		/// </summary>
		/// <param name="import"></param>
		/// <param name="info"></param>
		/// <param name="workingDate"></param>
		/// <param name="matrix"></param>
		/// <param name="exeInfoContainer"></param>
		public ImportNormalExecutor( Import import, RuntimeInfo info, TimeScope workingDate, IMatrix matrix, XmlElement exeInfoContainer, Salary.Common.Context.Context context )
			:base( import, info, workingDate, matrix, exeInfoContainer, context )
		{ 
			Init( import, info, workingDate, matrix, exeInfoContainer );
		}//ImportNormalExecutor

		public ImportNormalExecutor( Import import, RuntimeInfo info, TimeScope workingDate, IMatrix matrix, XmlElement exeInfoContainer, Update update )
			:base( import, info, workingDate, matrix, exeInfoContainer, update )
		{ 
			Init( import, info, workingDate, matrix, exeInfoContainer );
		}//ImportNormalExecutor

		protected override void Init( Import import, RuntimeInfo info, TimeScope workingDate, IMatrix matrix, XmlElement exeInfoContainer )
		{
			base.Init( import, info, workingDate, matrix, exeInfoContainer );
			// With earlier errors Command stays null, and both execute methods return false before
			// using it.
			if( ErrorMessages.Length == 0 )
			{
				try
				{
					Command	= new MatrixCommand( _Matrix, _Import.Items.ToArray(), _Info, this, _Update, _ExeInfo );
				}
				catch( Exception e )
				{
					ErrorMessages = new string[] { e.Message };
				}
			}
		}//Init

		/// <summary>
		/// Creates the import-specific record from the current import and working date.
		/// </summary>
		protected override ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer)
		{
			return new ImportExeInfo( exeInfoContainer, _Import, _WorkingDate );
		}//GetExeInfo

		/// <summary>
		/// 以批的形式执行改动
		/// </summary>
		/// <returns></returns>
		public bool ExecuteInBatchMode()
		{
			if( ErrorMessages.Length > 0 ) return false;

			// TickCount is in milliseconds; the finally block stores the elapsed time even when
			// the run fails.
			long startAt = Environment.TickCount;
			try
			{
				long affected = Command.ExecuteWithBatchMode();
				this.ExeInfo.Normal( affected );
				// The update is ended only when it was started here, but any failure cancels it.
				if( _LocalUpdate ) _Update.EndUpdate();
			}
			catch( Exception e )
			{
				_Update.CancelUpdate();
				ErrorMessages = new string[] { ApplicationLog.FormatException(e,"执行数据导入：" + _Import.Name + "(" + _Import.ID.ToString() + ")失败"  ) };
				return false;
			}
			finally
			{
				ExeInfo.SpentTime = Environment.TickCount - startAt;
			}
			return true;
		}//ExecuteInBatchMode

		/// <summary>
		/// 执行策略 
		/// </summary>
		/// <returns></returns>
		public override bool Execute()
		{
			if( ErrorMessages.Length > 0 ) return false;

			long startAt = Environment.TickCount;

			if( NeedCheck )
			{
				Fetch.Common.BackgroundTaskContainer.SetMessage( _BackgroundTaskID, "开始检查数据" );
				// Row indexes are zero-based, so the messages add one: index 4 is reported as 第5行.
				int[] noEffectRows				= Command.CheckNoEffect();
				int[] multiEffectRows			= new int[0];
				if( ! _Import.AllowMulti )
					multiEffectRows				= Command.CheckMultiEffect();

				if( noEffectRows.Length > 0 || multiEffectRows.Length > 0 )
				{
					// Rows with no match are listed first, followed by rows with several matches.
					ErrorMessages = new string[ multiEffectRows.Length + noEffectRows.Length ];
					for( int i = 0; i < noEffectRows.Length; i ++ )
						ErrorMessages[i] = string.Format( "第{0}行无法找到相应数据", noEffectRows[i] + 1 );
					for( int i = 0; i < multiEffectRows.Length; i ++ )
						ErrorMessages[ noEffectRows.Length + i ] = string.Format( "第{0}行对应多条数据", multiEffectRows[i] + 1 );
					// Returns before any data is written, so the update is neither ended nor
					// cancelled on this path.
					return false;
				}
			}

			try
			{
				Fetch.Common.BackgroundTaskContainer.SetMessage( _BackgroundTaskID, "开始导入数据" );
				long affected = Command.Execute();
				this.ExeInfo.Normal( affected );
				if( _LocalUpdate ) _Update.EndUpdate();
			}
			catch( Exception e )
			{
				_Update.CancelUpdate();
				ErrorMessages = new string[] { ApplicationLog.FormatException(e,"执行数据导入：" + _Import.Name + "(" + _Import.ID.ToString() + ")失败"  ) };
				return false;
			}
			finally
			{
				ExeInfo.SpentTime = Environment.TickCount - startAt;
			}
			return true;
		}//Execute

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
		/// Exceptions thrown by Execute are reported to the container rather than rethrown.
		/// </summary>
		public void Run()
		{
			try
			{
				if( Execute() ) Fetch.Common.BackgroundTaskContainer.TaskFinished( this.BackgroundTaskID );
				else
				{
					Exception ex = new Exception( "数据有以下错误:\r\n" + string.Join( "\r\n" , ErrorMessages ) );
					Fetch.Common.BackgroundTaskContainer.TaskException( _BackgroundTaskID, ex );
				}
			}
			catch( Exception e )
			{
				Fetch.Common.BackgroundTaskContainer.TaskException( this.BackgroundTaskID, e );
			}
		}
		#endregion
	}//class ImportNormalExecutor
}//namespace Salary.DataModi.Import
