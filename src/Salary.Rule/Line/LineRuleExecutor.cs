/*
 * Runs a line rule. At construction, it finds the one LineRule for the rule within the working
 * time scope and uses that line's condition as the rule filter. It then loads the line's steps.
 * More than one match is logged and thrown as a TimeOverlapException. No match, or a failed
 * runtime check, marks the executor as having nothing to run. Execute then runs each step in order
 * as a nested RuleExecutor, reports progress through BackgroundTaskContainer, and returns the sum
 * of the step results.
 */
using System;
using System.Data;
using Salary.Common.Time;

using Fetch.Common;

using Salary.Common.Context;
using Salary.Common.Expression;

using Salary.DataAccess;

using Salary.Rule;
using Salary.Rule.Line;
using Salary.Rule.Common;

namespace Salary.Rule.Line
{
	/// <summary>
	/// LineRuleExecutor 的摘要说明。
	/// </summary>
	internal class LineRuleExecutor : RuleExecutorInstance
	{
		private bool _NeedExecute ;
		private LineRule _Line ;

		public LineRuleExecutor( RuntimeInfo info , TimeScope workingDate , RuleData rule , RuleExecutor executor ) : base ( info , workingDate , rule , executor )
		{
			// Decided once at construction; init may also throw.
			_NeedExecute = init() ;
		}

		private bool init()
		{
			LineRule[] lines = LineRuleDataAccess.SearchByRule( _Rule , _workingDate , _Context ) ;
			if( lines.Length > 1 )
			{
				TimeOverlapException tex = new TimeOverlapException( lines ) ;
				ExecuteInfo.Error( tex , string.Empty );
				throw tex ;
			}
			if( lines.Length < 1 )
			{
				ExecuteInfo.NoInstance( this._workingDate );
				return false ;
			}
			// After the two checks above, exactly one line remains here.
			if( lines.Length == 1 )
			{
				this._Line = lines[0] ;
				base.RuleWhere = _Line.Condition ;
			}
			if( !_RunTimeInfo.IsNotNull( _Context ) )
			{
				ExecuteInfo.OutofRange();
				return false ;
			}
			// SearchByRule loads header fields only, so the steps of the chosen line are loaded
			// here.
			LineRuleDataAccess.LoadDetail( this._Line , _Context ) ;
			return true ;
		}

		public override long Execute()
		{
			if( !_NeedExecute )
				return 0 ;

			long ret = 0 ;
			ExecuteInfo.BeginTime = DateTime.Now ;
			// Environment.TickCount is in milliseconds, so SpentTime holds elapsed milliseconds.
			long startTick = Environment.TickCount ;
			try
			{
				//	下面对执行行号来进行调度
				_Context.Commit() ;
				Fetch.Common.BackgroundTaskContainer.SetMessage( Executor.BackgroundTaskID , "正在执行："+ _Rule.RuleName + "，共" + _Line.Items.Count + "个步骤");
				Fetch.Common.BackgroundTaskContainer.SetPercent( Executor.BackgroundTaskID , 0 );
				for( int i=0 ; i < _Line.Items.Count ; i ++ )
				{
					// Each step gets an equal slice of the percent range, computed with integer
					// division. For example, with 3 steps, step i=1 gets 33 to 66.
					Fetch.Common.BackgroundTaskContainer.EnterSubTask( Executor.BackgroundTaskID , 100*i / _Line.Items.Count , 100*(i+1) / _Line.Items.Count);
					Fetch.Common.BackgroundTaskContainer.SetMessage( Executor.BackgroundTaskID , "        "+ _Rule.RuleName + "第" + (i+1) +"步：" + _Line[i].RuleName);
					//	开始执行
					RuleExecutor rulex = new RuleExecutor( _Line[i] , this._workingDate.FromDate , _RunTimeInfo , this.Executor );
					// Each step runs as its own rule, at the start date of the working scope,
					// sharing the runtime info and parent executor.
					ret += rulex.Execute();
					Fetch.Common.BackgroundTaskContainer.ExitSubTask( Executor.BackgroundTaskID );
				}
				Fetch.Common.BackgroundTaskContainer.SetMessage( Executor.BackgroundTaskID , "执行结束：" + _Rule.RuleName);
				ExecuteInfo.Normal( ret ) ;
			}
			catch( Exception x )
			{
				throw new Exception( "" , x ) ;
			}
			finally
			{
				ExecuteInfo.SpentTime = Environment.TickCount - startTick
;
			}
			return ret ;
		}

		protected override string GetInstanceID()
		{
			// With no line chosen, the empty Guid string stands in as the instance ID.
			if( _Line == null )
				return Guid.Empty.ToString() ;
			return _Line.ID;
		}

	}
}
