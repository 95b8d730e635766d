/*
 * Base for executors that read and write the data of one form. The constructor narrows the person
 * types of a cloned RuntimeInfo to the form's types, downgrades items the user lacks rights to,
 * and records once whether the form passes CheckForm. PrepareData and the three-argument
 * AcceptData run CheckForm again and then call the subclass hooks. The two-argument AcceptData
 * wraps this in an Update that it begins and then ends or cancels. HasField maps a title or a
 * field to the index of a form item.
 */
namespace Salary.DataModi.Form
{
	using System;
	using System.Data;
	using System.Xml;
	using Salary.Common;
	using Salary.Common.Etype;
	using Salary.Common.Field;
	using Salary.Common.Time;
    using Salary.Common.Context;
	using Salary.Common.ExecuteInfo;
	using Salary.DataConfig.Field;
	using Salary.Purview;
	using Salary.DataAccess;
	using DataTable = Salary.Common.Field.DataTable;

	/// <summary>
	/// 数据界面执行器的基类。
	/// </summary>
	public abstract class FormExecutorBase : ICommandCaller
	{
		/// <summary>
		/// 相关数据界面的引用。
		/// </summary>
		protected Form _Form;

        /// <summary>
        /// 操作上下文。
        /// </summary>
        protected Context _context;

        /// <summary>
        /// 描述运行时状态的类。
        /// </summary>
        protected RuntimeInfo _Info;

        /// <summary>
        /// 执行报表时的业务日期。
        /// </summary>
        protected TimeScope _WorkingDate;

		/// <summary>
		/// 相关数据界面的引用属性。
		/// </summary>
		public Form Form
		{
			get{return _Form;}
		}

		/// <summary>
		/// 执行数据准备的过程。
		/// </summary>
		/// <returns></returns>
		protected abstract DataSet _PrepareData();

		/// <summary>
		/// 数据接收过程。
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		protected abstract bool _AcceptData(DataSet ds, Update update);

		/// <summary>
		/// 从附加参数容器中得到执行信息。
		/// </summary>
		/// <param name="exeInfoContainer"></param>
		/// <returns></returns>
		protected abstract ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer);

		/// <summary>
		/// 执行时的附加信息。
		/// </summary>
		protected ExecuteInfoBase _ExeInfo=null;

		/// <summary>
		/// 可运行属性
		/// </summary>
		private bool runable=false;

		/// <summary>
		/// 界面的可行性。
		/// </summary>
		public bool Runable
		{
			get{return runable;}
		}
        
		/// <summary>
		/// 错误消息。
		/// </summary>
		public string[] ErrorMessages=null;

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="form"></param>
        /// <param name="info"></param>
        /// <param name="workingDate"></param>
        protected FormExecutorBase(Form form,
            RuntimeInfo info, TimeScope workingDate, Context context)
        {
			this._context = context;
			// The person types of the cloned info are intersected with the form's, and this
			// narrowed set drives the permission checks, HasField and the Update.
			this._Info = info.Clone();

			//将Form的人员类型列表增加到这里
			EtypeSelection es=new EtypeSelection(form, this._context);
			this._Info.EC=this._Info.EC.And(es.AllEtypes);

			//与权限联系上
			this._Form = form;
			// Only the start date of workingDate is kept.
			this._WorkingDate = new TimeScope(workingDate.FromDate, this._context);
			// For each field the user lacks rights to, the first item with that field name becomes
			// read-only, and it also loses its title when the user cannot read it. These changes,
			// and clearing PurviewLack, are made on the Form object itself, so they stay on that
			// instance after the executor is gone.
			if (_Form.CheckPurview(_Info, context) == false)
			{
				for (int i = 0; i < _Form.PurviewLack.Length; i++)
				{
					for (int j = 0; j < _Form.Items.Count; j++)
					{
						if (_Form.Items[j].ItemField.FieldName == _Form.PurviewLack[i].Field.FieldName)
						{
							if (Salary.Purview.PurviewManager.CanRead(info.Scope, _Form.Items[j].ItemField, _Info.EC, context) == false)
							{
								_Form.Items[j].ItemTitle = "";	//无读权限则将标题清空
							}
							//无写权快则读不能修改
							_Form.Items[j].ItemReadOnly = true;
							break;
						}
					}
				}

				_Form.PurviewLack=null;
			}
			
			// Computed once here; PrepareData and AcceptData call CheckForm again rather than
			// reading Runable.
			runable=CheckForm();
		}

        /// <summary>
        /// 获取数据。
        /// </summary>
        /// <returns></returns>
        public DataSet PrepareData()
        {
            if (CheckForm() == false)
                return null;
				
            return _PrepareData();
        }

        /// <summary>
        /// 接受数据。
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public bool AcceptData(DataSet ds, Update update, XmlElement exeInfoContainer)
        {
			if (CheckForm() == false)
				return false;

			// _ExeInfo is set before _AcceptData runs, so the subclass can read it.
			_ExeInfo = GetExeInfo(exeInfoContainer);

			return _AcceptData(ds, update);
        }

		/// <summary>
		/// 针对不同用途对数据进行检验。
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		protected virtual bool CheckData(DataSet ds)
		{
            //这里取消了对软件自带的规则的检查。
            //对数据的检测交由调用这来处理。
			return true;
		}
		
		/// <summary>
		/// 调用此方法将更新数据到数据库中去。
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public bool AcceptData(DataSet ds, XmlElement exeInfoContainer)
		{
            // The Update begins before the try block and ends only when the check and the subclass
            // both succeed; a false result or an exception cancels it. An exception, including one
            // thrown by EndUpdate, is rethrown wrapped with the form's name and instance id.
            Update update = new Update(_context, this._Info.EC);
			update.BeginUpdate();

			bool ret = false;
			try
			{
				// The base version always passes.
				if (CheckData(ds) == false)
				{
					update.CancelUpdate();
					return false;
				}
					
				ret = AcceptData(ds, update, exeInfoContainer);
				if (ret)
					update.EndUpdate();
				else
					update.CancelUpdate();
			}
			catch(Exception ex)
			{
				update.CancelUpdate();
				throw new Exception("执行界面数据修改："+this._Form.Name+"("+this._Form.InstanceId.ToString()+")"+"失败",ex);
			}
			
			return ret;
		}

		/// <summary>
		/// 对界面定义的可行性进行检验。
		/// 检查界面的项目是否针对同一个目标。
		/// </summary>
		/// <returns></returns>
		public virtual bool CheckForm()
		{
			if (_Form.CheckTarget()==false)
			{
				// CheckTarget can set the form's Target as a side effect; on failure this message
				// replaces ErrorMessages.
				this.ErrorMessages=new string[]{"不能同时修改多种数据"};
				return false;
			}
			  
			return true;
		}
		
        /// <summary>
        /// 确认字段是否存在,存在返回 对应索引,不存在返回 索引-1;
        /// </summary>
        /// <param name="fld"></param>
        /// <returns></returns>
		protected int HasField(string fld)
		{
			EtypeData etypeData = null;
			// Fields are looked up for the first person type of the narrowed set, or for a new
			// EtypeData(0) when the set is empty.
			if (_Info.EC.Count > 0)
				etypeData = _Info.EC[0];
			else
				etypeData = new EtypeData(0);

			//固定信息子集
			FieldCollection EMfields = FieldDictionary.GetFields(DataTable.EmployeeFix, fld, etypeData, new TimeScope(_context), this._context);
			// The title is searched in five tables in turn: employee fixed, employee changing,
			// department fixed, department changing and Section. In each table, more than one
			// match throws, exactly one match returns that field's item index (or -1 when the form
			// has no such item), and no match moves on to the next table; no match in Section
			// throws. For example, a title found once only in the department fixed table returns
			// the index of that form item.
			if (EMfields.Count > 1)		//出现该字段错误!
				throw new Exception("根据标题:\""+fld+"\"无法得到唯一项目。");
			if (EMfields.Count == 1)	
			{
				int ret = Form.SearchItemIndexByName(EMfields[0].FieldName);
				if (ret == -1)	//出错
					return -1; 
				return ret;
			}
			//变动信息子集
			EMfields = FieldDictionary.GetFields(DataTable.EmployeeUnFix, fld, etypeData, new TimeScope(_context), this._context);
			if (EMfields.Count > 1)		//出现该字段错误!
				throw new Exception("根据标题:\""+fld+"\"无法得到唯一项目。");
			if (EMfields.Count == 1)
			{
				int ret = Form.SearchItemIndexByName(EMfields[0].FieldName);
				if (ret == -1)	//出错
					return -1; 
				return ret;
			}

			//部门固定子集
			FieldCollection DPfields = FieldDictionary.GetFields(DataTable.DepartmentFix, fld, etypeData, new TimeScope(_context), this._context);
			if (DPfields.Count > 1)		//出现该字段错误!
				throw new Exception("根据标题:\""+fld+"\"无法得到唯一项目。");
			if (DPfields.Count == 1)
			{
				int ret = Form.SearchItemIndexByName(DPfields[0].FieldName);
				if (ret == -1)	//出错
					return -1; 
				return ret;
			}
			//部门变动子集
			DPfields = FieldDictionary.GetFields(DataTable.DepartmentUnFix, fld, etypeData, new TimeScope(_context), this._context);
			if (DPfields.Count > 1)		//出现该字段错误!
				throw new Exception("根据标题:\""+fld+"\"无法得到唯一项目。");
			if (DPfields.Count == 1)
			{
				int ret = Form.SearchItemIndexByName(DPfields[0].FieldName);
				if (ret == -1)	//出错
					return -1; 
				return ret;
			}

			//SECTION
			FieldCollection SCfields = FieldDictionary.GetFields(DataTable.Section, fld, etypeData, new TimeScope(_context), this._context);
			if (SCfields.Count > 1)		//出现该字段错误!
				throw new Exception("根据标题:\""+fld+"\"无法得到唯一项目。");
			if (SCfields.Count == 1)
			{
				int ret = Form.SearchItemIndexByName(SCfields[0].FieldName);
				if (ret == -1)	//出错
					return -1; 
				return ret;
			}
			if (SCfields.Count < 1)		//字段不存在!
				throw new Exception("根据标题:\""+fld+"\"无法得到项目。");

			return -1;				//字段不存在!
		}

        /// <summary>
        /// 确认字段是否存在,存在返回 对应索引,不存在返回-1;
        /// </summary>
        /// <param name="fld"></param>
        /// <returns></returns>
		protected int HasField(DataField fld)
		{			
			EtypeData etypeData = null;
			if (_Info.EC.Count > 0)
				etypeData = _Info.EC[0];
			else
				etypeData = new EtypeData(0);

			// The field is resolved with a TimeScope built from the context alone, not with
			// _WorkingDate.
			Field field = FieldDictionary.GetField(fld, etypeData, new TimeScope(_context), this._context);
			if (field == null)
				throw new Exception("根据标题:\""+fld+"\"无法得到项目。");	//字段不存在!
			
			//有可能是连带字段，不存在于界面
			int ret = Form.SearchItemIndexByName(field.FieldName);
			if (ret == -1)	//出错
				return -1; 
			return ret;
		}

		/// <summary>
		/// 执行器的行为描述。
		/// </summary>
		public string CallerDescription
		{
			// _Form is typed as Form, whose new Description returns null, so the result is the
			// name followed by one space, e.g. "Pay " for a form named Pay.
			get{return _Form.Name + " "+_Form.Description;}
		}

		/// <summary>
		/// CommandMonitor的样式
		/// </summary>
		public ICommandCallerStyle CallerStyle
		{
			get{return ICommandCallerStyle.DataModiForm;}
		}

		/// <summary>
		/// 执行器的标识符。
		/// </summary>
		public string CallerID
		{
			get{return _Form.InstanceId.ToString();}
		}

		/// <summary>
		/// 执行器的附加参数。
		/// </summary>
		public XmlElement ExeInfoContainer
		{
			// Dereferences _ExeInfo, which stays null until the three-argument AcceptData has run.
			get{return _ExeInfo.XmlElement;}
		}
	}
}
