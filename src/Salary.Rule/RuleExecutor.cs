/*
 * Runs one salary rule for a working month inside an Update. It first checks purview and the
 * rule's run period, then hands the work to an executor instance chosen by rule type. Execute
 * wraps the work in BeginUpdate and then EndUpdate or CancelUpdate, and saves the execution
 * information file if one was given. Nested executors built with a parent share its Update, its
 * background task ID and its execution-info tree, and only the top-level executor checks purview.
 * Run executes it as a background task and reports the outcome to the container.
 */
using System;
using System.Xml;
using System.Data;


using Salary.DataAccess;
using Salary.DataConfig;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Common.Etype;
using Salary.Purview;
using Salary.Common.ExecuteInfo;
using Salary.Common.Context;
using Fetch.Common;

using Salary.Rule.Common;

namespace Salary.Rule
{
	public class RuleExecutor:IBackgroundTask
	{
		Salary.Common.ExecuteInfo.ExecuteInformation _Eif=null;
		bool _UpdateBeginner;
		RuleExecutor _ParentExecutor;
		RuleExeInfo _ExecuteInfo=null;

		TimeScope _workingDate;

		internal RuleExeInfo ExecuteInfo
		{
			get
			{
				// Built once on first use. A top-level executor starts a new record, read from the
				// XML element when one was given. A nested executor adds its record under the
				// parent's record.
				if(_ExecuteInfo==null)
				{
					if(_ParentExecutor==this)
					{
						if(_XML==null)
							_ExecuteInfo=new RuleExeInfo(this._Rule,null,this._workingDate.FromDate);
						else
							_ExecuteInfo=new RuleExeInfo(this._XML,this._Rule,this._workingDate.FromDate);
					}
					else
						_ExecuteInfo=new RuleExeInfo(this._Rule,this._ParentExecutor.ExecuteInfo,this._workingDate.FromDate);					
				}
				return _ExecuteInfo;
			}
		}
		private System.Xml.XmlElement _XML=null;

		Update _Update;
		RuleData _Rule;
		RuntimeInfo _Info;
		RuleExecutorInstance _RE;

		Guid			backgroundTaskID	= Guid.Empty;

		public RuleExecutor(RuleData rule,DateTime workingDate,RuntimeInfo info,Context context,Salary.Common.ExecuteInfo.ExecuteInformation eif)
		{
			this._Info=info;
			this._Rule=rule;
			// The update's EC is the runtime EC narrowed with And to the AllEtypes of this rule's
			// EtypeSelection.
			this._Update=new Update(context,this._Info.EC.And(new EtypeSelection(rule,context).AllEtypes));
			this._UpdateBeginner=true;
			this._workingDate=new Salary.Common.Time.TimeScope(workingDate,context);
			this._ParentExecutor=this;
			this._Eif=eif;
			this._XML=eif.DocumentElement;
		}

		public RuleExecutor(RuleData rule,DateTime workingDate,RuntimeInfo info,Context context,XmlElement exeInfoXml)
		{
			this._Info=info;
			this._Rule=rule;
			this._Update=new Update(context,this._Info.EC.And(new EtypeSelection(rule,context).AllEtypes));
			this._UpdateBeginner=true;
			this._workingDate=new Salary.Common.Time.TimeScope(workingDate,context);
			this._ParentExecutor=this;
			this._XML=exeInfoXml;
		}

		public RuleExecutor(Update update,RuleData rule,DateTime workingDate,RuntimeInfo info,XmlElement exeInfoXml)
		{
			this._Info=info;
			this._Rule=rule;
			this._Update=update;
			this._UpdateBeginner=false;
			this._workingDate=new Salary.Common.Time.TimeScope(workingDate,update.Context);

			this._ParentExecutor=this;
			this._XML=exeInfoXml;
		}

		internal RuleExecutor(RuleData rule,DateTime workingDate,RuntimeInfo info,RuleExecutor parentExecutor)
		{
			this._Info=info;
			this._Rule=rule;
			// Shares the parent's Update object, so nested work runs in the same update.
			this._Update=parentExecutor._Update;
			this._ParentExecutor=parentExecutor;
			this._UpdateBeginner=false;
			this._workingDate=new Salary.Common.Time.TimeScope(workingDate,this._Update.Context);
			this.BackgroundTaskID = parentExecutor.BackgroundTaskID;
		}

		internal Update Update
		{
			get
			{
				return this._Update;
			}
		}

		public long Execute()
		{
			long cnt=0;
			// Any exception cancels the update and is rethrown wrapped with an empty message. When
			// an ExecuteInformation was passed in, the execution file is saved on both paths.
			this._Update.BeginUpdate();
			try
			{
				cnt=this.ExecuteDirect();
				this._Update.EndUpdate();
			}
			catch(Exception e)
			{
				this._Update.CancelUpdate();
				throw new Exception("",e);
			}
			finally
			{
				if(this._Eif!=null)
					this._Eif.SaveToFile();
			}
			return cnt;
		}
        
		private long ExecuteDirect()
		{
			if(this._ParentExecutor==this)
			{
				// A null result means there is no purview at all. A non-empty array lists the
				// missing purviews, each recorded through LackPurview, so the thrown message names
				// the last one. An empty array lets the run go on.
				Purview.Purview[] pv=Purview.PurviewManager.HasPurview(this._Rule,this._Info.Scope,this._Rule.PurviewAttribute[0].Value,this._Update.Context);
				if(pv==null)
				{
					this.ExecuteInfo.RuleExeInfoCode=RuleExeInfoCodeEnum.NoPurview;
					this.ExecuteInfo.Message=String.Format("对指定范围：{0}内的数据执行计算方法({1})时缺少权限",this._Info.Scope.Name,this._Rule.RuleName);
					throw new Exception(this.ExecuteInfo.Message);
				}
				else
					if(pv.Length>0)
				{
					for(int i=0;i<pv.Length;i++)
						this.ExecuteInfo.LackPurview(this._Info.Scope,pv[i]);
					throw new Exception(this.ExecuteInfo.Message);
				}
			}
			if(this._Rule.RuleRunTimeMode==RuleData.RuleRunTimeModeEnum.Period)
			{
			   
				// Period rules run only in their set year (0 means any year) and in one of the
				// listed months. For RunMonth {1,7} and a March working date, the loop ends with i
				// equal to 2, so an out-of-time note is written and 0 is returned.
				if(this._Rule.RunYear!=0)
					if(this._Rule.RunYear!=this._workingDate.FromDate.Year)
						return 0;
				int i=0;
				for(;i<this._Rule.RunMonth.Length;i++)			
					if(this._workingDate.FromDate.Month==this._Rule.RunMonth[i])				
						break;				
				if(i==this._Rule.RunMonth.Length)
				{
					this.ExecuteInfo.OutOfTimeMessage(this._workingDate);
					return 0;
				}
			}
			// Returns 0 without running anything when no instance matches the rule type or the
			// instance's runtime EC is empty.
			if(this.RuleExecutorInstance!=null&&this.RuleExecutorInstance._RunTimeInfo.EC.Count>0)
				return this.RuleExecutorInstance.Execute();
			else
				return 0;
		}
		

//执行实例分配
		internal RuleExecutorInstance RuleExecutorInstance
		{
			get
			{
				// Created once per executor according to RuleType; a type that matches none of
				// these branches leaves it null.
				if(this._RE==null)
				{
					if(this._Rule.RuleType==(int)RuleTypeEnum.Parameter)					
						this._RE=new Salary.Rule.Parameter.ParamRuleExecutor(this._Info,this._workingDate,this._Rule,this);	
					
					if(this._Rule.RuleType==(int)RuleTypeEnum.Formula)					
						this._RE=new Salary.Rule.Formula.FormulaRuleExecutor(this._Info,this._workingDate,this._Rule,this);
					
					if(this._Rule.RuleType==(int)RuleTypeEnum.Code)					
						this._RE=new Salary.Rule.Code.CodeRuleExecutor(this._Info,this._workingDate,this._Rule,this);	
										
					if(this._Rule.RuleType==(int)RuleTypeEnum.Query)					
						this._RE=new Salary.Rule.Query.ParamRuleExecutor(this._Info,this._workingDate,this._Rule,this);	
					
					if(this._Rule.RuleType==(int)RuleTypeEnum.Line)					
						this._RE=new Salary.Rule.Line.LineRuleExecutor(this._Info,this._workingDate,this._Rule,this);	

					if(this._Rule.RuleType==(int)RuleTypeEnum.Agent)					
						this._RE=new ProxyRuleExecutor(this._Info,this._workingDate,this._Rule,this);

					if(this._Rule.RuleType==(int)RuleTypeEnum.ExtProperty)					
						this._RE=new Salary.Rule.ExtProperty.ExtPropertyRuleExecutor(this._Info,this._workingDate,this._Rule,this);	
					if(this._Rule.RuleType==(int)RuleTypeEnum.Complex)					
						this._RE=new Salary.Rule.Complex.ComplexRuleExecutor(this._Info,this._workingDate,this._Rule,this);	

				}
				return this._RE;
			}
		}

		public Guid BackgroundTaskID
		{
			get
			{
				return this.backgroundTaskID;
			}
			set
			{
				this.backgroundTaskID = value;
			}
		}

		public void Run()
		{
			try
			{
				Execute();
				// Completion, or the wrapped exception, is reported under this executor's
				// background task ID.
				Fetch.Common.BackgroundTaskContainer.TaskFinished(this.backgroundTaskID);
			}
			catch(Exception e)
			{
				Fetch.Common.BackgroundTaskContainer.TaskException(this.backgroundTaskID, new Exception("",e));
			}
		}
	}
}
