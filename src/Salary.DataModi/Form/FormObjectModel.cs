/*
 * Defines a data-entry screen as an ordered list of field items with validity dates and staff-type
 * aliases, a collection of such screens, and an abstract executor that runs a screen.
 * Form.CheckTarget fixes the one table category that all editable items must share, and SaveAsNew,
 * SaveAsOld, PrepareData and AcceptData refuse to go on when it fails. BuildNormalExecutor or
 * BuildCreateExecutor makes an executor, either from a type named in configuration under Driver or
 * the default one. The executor's constructor narrows the caller's staff types to the form's,
 * changes the shared Form's items to read-only where rights are missing, and then checks the form.
 * AcceptData saves edits inside one Update, which is ended on success and cancelled on failure or
 * exception.
 */
using System;
using System.Xml;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

using Fetch.Common;

using Salary.DataConfig;
using Salary.DataConfig.Field;
using Salary.DataAccess;
using Salary.Rule;
using Salary.Purview;

using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.ExecuteInfo;

using Context = Salary.Common.Context;
using DataTable = Salary.Common.Field.DataTable;

namespace Salary.DataModi.Form
{
	#region 类型

	/// <定义为界面的数据>
	/// Form为界面存储对象,与一般Object的不同的是,它在调用类型函数为:
	/// 1:CheckPurview(检查调用者的权限是否含有界面所要求的权限)
	/// 2:Target(并不是一个确定的项目,而是在调用到时候由明细项目,或者说真正的修改项目所决定的)
	/// 3:AccessFields (由前两个方法生成的,根据调用者的权限和界面的配制要求。界面真正可以使用的字段)
	///   (与Target类似,也是一个集合的动态生成操作)
	/// 
	/// </定义为界面的数据>
	[Serializable]
	public class Form : DataModiBase , IEtypeObject,ITime
	{
		/// <summary>
		/// Key into the FormNormalExecutor and FormCreateExecutor configuration sections; the
		/// constructor sets it empty, and while it stays empty the builders return the default
		/// executor types.
		/// </summary>
		public string Driver;
		/// <summary>
		/// 界面实例化ID,表示本界面的一个具体实例化
		/// </summary>
		private string _instanceId;

		/// <summary>
		/// 界面名称
		/// </summary>
		private string _name;

		/// <summary>
		/// 界面ID,表示这个界面逻辑上定义的ID
		/// </summary>
		private Guid _id;

		/// <summary>
		/// 界面描述
		/// </summary>
		private string _desc;
		
		/// <summary>
		/// 界面设置项目
		/// </summary>
		private FormItemList items;

		public string InstanceId
		{
			set
			{
				_instanceId = value;
			}
			get
			{				
				return _instanceId;
			}
		}

	    public string Name
		{
			set
			{
				_name = value;
			}
			get
			{
				return _name;
			}
		}
		public Guid ID
		{
			set
			{
				_id = value;
			}
			get
			{
				return _id;
			}
		}
		public string Desc
		{
			set
			{
				_desc = value;
			}
			get
			{
				return _desc;
			}
		}
		public FormItemList Items
		{
			get
			{
				return items;
			}
		}

		public FormItem this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				items[index] = value;
			}
		}

		/// <summary>
		/// Index of the first item that is neither read-only nor a key, e.g. items [key, read-only,
		/// editable] give 2. An empty list, or one where every item is read-only or a key, also
		/// gives 0.
		/// </summary>
		public int FixColCount
		{
			get
			{				
				for(int i = 0;i < items.Count;i++)
				{					
					if(!(items[i].ItemReadOnly||items[i].ItemIsKey))
					{
						return i;						
					}
				}
				return 0;
			}
		}
		
		/// <summary>
		/// 检查该界面的权限,每项的操作只有一个
		/// </summary>
		/// <returns></returns>
		public bool CheckTarget()
		{
			// Only items that are neither keys nor read-only are checked. The first table of the
			// first such item sets Target, and each later editable item needs some table of that
			// same category. Example: B has tables [category X] and C has [Y, X], so B sets Target
			// to X and C matches at j = 1, giving true. If C had only [Y], j would reach 1, the
			// table count, giving false. This method never resets Target, so a category set
			// earlier stays in force.
			for(int i = 0;i < items.Count;i ++)
			{
				//批量录入先简单处理
				if(!(items[i].ItemIsKey || items[i].ItemReadOnly))
				{

					int j = 0;
					// An editable item whose field has no tables at all makes the whole check
					// fail.
					if (items[i].ItemField.Tables.Length != 0)
						for(j = 0;j < items[i].ItemField.Tables.Length;j ++)
						{
							//如果还没有确定目标则给目标赋值
							if(Target == DataTableCategoryEnum.Unknown)
							{
								Target = items[i].ItemField.Tables[j].Category;
								break;
							}
							//确定了目标时则相同
							if(items[i].ItemField.Tables[j].Category == Target)
								break;
						}
						//找不到相同的目标
						else
						{
							return false;
						}
						//到了末尾一个都没有相同的则错误
						if(j == (items[i].ItemField.Tables.Length))
							return false;
				}
			}
			return true;
		}

		#region IEtypeObject

		public string TableName
		{
			get
			{
				return "FormEtype";
			}
		}

		public string KeyFieldName
		{
			get
			{				
				return "form_id";
			}
		}

		/// <summary>
		/// The logical screen ID is the key, while TimeKeyValue below uses the instance ID. All
		/// instances in one time series share ID and differ by instance.
		/// </summary>
		public object KeyValue
		{
			get
			{				
				return _id;
			}
		}

		EtypeSelection _es;

		public EtypeSelection ES
		{
			get
			{	
				// Created lazily on first read, with a fixed selection string, unless a value was
				// assigned first.
				if(_es==null)
					_es = new EtypeSelection(this,"*0");
				return _es;
			}
			set
			{
				this._es = value;
			}
		}

		#endregion

		#region  ITime 成员

		public object TimeKeyValue
		{
			get
			{				
				return _instanceId;
			}
		}

		private DateTime _bgn_date;

		public DateTime Bgn_Date
		{
			get
			{				
				return _bgn_date;
			}
			set
			{
				_bgn_date = value;
			}
		}

		private DateTime _end_date;

		public DateTime End_Date
		{
			get
			{				
				return _end_date;
			}
			set
			{
				_end_date = value;
			}
		}

		private DateTime _implement_date;

		public DateTime Implement_Date
		{
			get
			{				
				return _implement_date;
			}
			set
			{
				_implement_date = value;
			}
		}

		private DateTime _disable_date;

		public DateTime Disable_Date
		{
			get
			{				
				return _disable_date;
			}
			set
			{
				_disable_date = value;
			}
		}

		public string Display
		{
			get
			{
				return this.Name + "(" +  TimeController.Display(this) + ")";
			}
		}

		public ITime[] GetSerial(Context.Context context)
		{
			// Loads every instance that shares this logical ID and fills in each one's items,
			// giving the full time series.
			Form[] forms = FormDataAccess.SearchByID( this.ID,context );
			foreach( Form fm in forms )
			{
				FormDataAccess.LoadDetail( fm,context );
			}
			return forms;
		}

		// 修改的数据可能放在Rows[1]以后,需要用Update
		// 要求Status = DataRowState.Modified;
		public bool SaveAsOld( Context.Context context)
		{
			// 不符合权限修改时抛出异常
			if(!CheckTarget())
				throw new Exception("录入界面值可以修改一个目标的数据：单位、部门或个人");
			// The target check runs before any database write, so a form that mixes categories
			// throws instead of saving.
			return FormDataAccess.Update( this ,context);
		}

		// 特别要求新录入的表达式, status = DataRowState.Added
		// 修改后的行在rows[0]
		public bool SaveAsNew( Context.Context context)
		{
			//录入行为执行的异常处理

			if(!CheckTarget())
				throw new Exception("录入界面值可以修改一个目标的数据：单位、部门或个人");
			return FormDataAccess.Insert( this ,context);;
		}

		public ITime CloneAsNew( Context.Context context )
		{
			Form fm = (Form)this.MemberwiseClone();
			// 生成一个新的实例
			fm._instanceId = Guid.Empty.ToString();
			return fm;
		}

		public bool SameWith( ITime obj )
		{
			// Equal only when the instance, the logical ID, the item count and each item's field
			// and expression (in order, compared with !=) and all four dates match.
			if( !(obj is Form) )
				return false;
			// 取实例
			if( ((Form)obj).InstanceId != _instanceId )
				return false;
			// 取主键，也等于实例,其实不需要的！
			if( ((Form)obj).ID != ID )
				return false;
			// 包含的项目个数
			if( ((Form)obj).Items.Count != Items.Count )
				return false;
			for( int i = 0;i < Items.Count;i ++ )
			{
				if( ((Form)obj).Items[i].ItemField != Items[i].ItemField )
					return false;
				if( ((Form)obj).Items[i].ItemExpression != Items[i].ItemExpression )
					return false;
			}
			if( obj.Bgn_Date != Bgn_Date )
				return false;
			if( obj.End_Date != End_Date )
				return false;
			if( obj.Implement_Date != Implement_Date )
				return false;
			if( obj.Disable_Date != Disable_Date )
				return false;
			return true;
		}

		// 根据实例ID装载原始数据,创建时没有意义装载原始数据
		public ITime Raw(Context.Context context)
		{
			// Looks up by instance ID, so a form that was never saved still holds the empty-GUID
			// instance string set by the constructor.
			return FormDataAccess.SearchByInstanceID( this._instanceId ,context);
		}

		public bool Delete(Context.Context context)
		{
			return FormDataAccess.Delete( this ,context);
		}
		#endregion
		
			
		public Form()
		{
			Driver = "";
			// Starts with the empty GUID as an unsaved instance, an empty item list and an empty
			// alias list, so FormAlias and AliasString work before any load.
			this._instanceId = Guid.Empty.ToString();
			_name = "";
			this._id = Guid.Empty;
			items = new FormItemList();
			_formAlias = new System.Collections.ArrayList();
		}

		public Matrix GetDataMatrix(string scope,Context.Context context)
		{
			return FormDataAccess.GetDataMatrix(this,scope,context);
		}

		public Matrix GetTitleMatrix(string scope,Context.Context context)
		{
			return FormDataAccess.GetTitleMatrix(this,scope,context);
		}
		public DataFieldCollection Targets
		{
			get
			{
				return null;
			}			
		}
		public string Description
		{
			get
			{
				return null;
			}
		}

		//下面的函数不能支持集合计算
		public void LoadItemDetails(EtypeCollection ec,DateTime workingDate,Context.Context context)
		{	
			// Only the first staff type left after intersecting the form's selection with ec is
			// used to resolve fields, which is why one set of field definitions is applied to the
			// whole form.
			TimeScope time = new TimeScope(workingDate,context);
			EtypeSelection sectionSel = new EtypeSelection(this,context);

			EtypeCollection sectionEC;

			if (ec != null)
			{
				sectionEC = sectionSel.AllEtypes.And(ec);
			}
			else
			{
				sectionEC = sectionSel.AllEtypes;
			}

			// No shared staff type means the items keep their current fields and no error is
			// raised.
			if (sectionEC == null || sectionEC.Count == 0)
				return;

			EtypeData ed= sectionEC[0];

			for(int i = 0;i < items.Count;i ++)
			{
				// Fixed fields are kept as they are; every other field is replaced by the
				// definition valid for that staff type at workingDate, and a missing one throws.
				if(items[i].ItemField.IsFix == false)
				{
					Field field = FieldDictionary.GetField( items[i].ItemField,ed,time, context);

					if( field != null )
						items[i].ItemField = field;
					else
						throw new Exception("指定的项目不存在："+items[i].ItemField.FieldName);
				}
			}
		}

		/// <summary>
		/// 不是 ItemInvisible 状态的数目
		/// </summary>
		/// <returns></returns>
		public int VisibleItemCount()
		{
			int count = 0;
			for(int ii = 0; ii < this.items.Count; ii++)
			{
				if( ! this.items[ii].ItemInvisible )
				{
					count ++;
				}
			}
			return count;
		}

		/// <summary>
		/// 根据名称查找字段所对应的Item项目
		/// </summary>
		/// <param name="fieldName">唯一的项目名称</param>
		/// <returns>搜索的对应项</returns>
		public FormItem SearchItemByName(string fieldName)
		{
			// Returns the first item whose field name matches exactly, or null when none does; the
			// index variant below returns -1 instead.
			for(int i = 0;i < items.Count;i ++)
			{
				if(items[i].ItemField.FieldName == fieldName)
					return items[i];
			}
			return null;
		}
		public int SearchItemIndexByName(string fieldName)
		{
			for(int i = 0;i < items.Count;i ++)
			{
				if(items[i].ItemField.FieldName == fieldName)
					return i;
			}
			return -1;
		}

		#region 人员类型的批量调整

		/// <summary>
		/// Staff-type aliases of this form, filled through setFormAlias, which drops duplicates and
		/// empty or null names.
		/// </summary>
		internal ArrayList _formAlias;

		public string[] FormAlias
		{
			get
			{
				return (string[])(this._formAlias.ToArray(typeof(string)));
			}
		}

		public string AliasString
		{
			get
			{
				// Joins the aliases with ";", e.g. ["A", "B"] gives "A;B", and no aliases give "".
				string S = "";
				if(this._formAlias.Count > 0)
				{
					for(int i = 0; i < this._formAlias.Count; i++)
					{
						if(S != "")
						{
							S = S + ";";
						}
						S = S + this._formAlias[i];
					}
				}
				return S;
			}
		}

		/// <summary>
		/// 清除旧的人员类型别名,检查并保存新的别名到数据库.
		/// 程序的第一种use case(添加/修改已查询的界面)
		/// </summary>
		public bool SaveAlias(string[] alias,Context.Context context,out string ErrorMsg)
		{
			bool ret = true;
			ErrorMsg = "";
			// A form without a logical ID cannot own aliases, so the method stops before touching
			// the database.
			if(this.ID == Guid.Empty)
			{
				ErrorMsg = "查询不存在！";
				return false;
			}
			//删除旧的别名数据(为什么"Alias"别名,因为"alias"是SQL server保留字)
			FormDataAccess.ClearFormAliasByForm(this,context);

			_formAlias.Clear();
			// An empty array still leaves the old aliases deleted, so it removes all aliases; a
			// null array throws when Length is read.
			if(alias.Length == 0)
			{
				//不保存
				return true;
			}
			// Each trimmed alias is checked on its own. Rejected ones add a message to ErrorMsg,
			// separated by ";", and accepted ones go into the list that is saved.
			for(int i=0;i<alias.Length;i++)
			{
				if(!CheckAliasInDB(alias[i].Trim(),context))//检查重名
				{
					ret = false;
					if(ErrorMsg != "")
					{
						ErrorMsg = ErrorMsg + ";";
					}
					ErrorMsg = ErrorMsg + "'"+alias[i].Trim()+"'添加失败：已有相同人员类型！";
				}
				else
				{
					setFormAlias(alias[i].Trim());
				}
			}
			// The accepted aliases are saved even when some were rejected; the return value is
			// false if any alias was rejected.
			FormDataAccess.SaveFormAliasToDB(this,context);
			return ret;
		}

		/// <summary>
		/// 检查界面类型数据库表是否符合新的类型定义
		/// </summary>
		public bool CheckAliasInDB(string alias,Context.Context context)
		{
			// Rules for the result: a form with no logical ID passes, while an empty or null alias
			// fails.
			if(this._id == Guid.Empty)
			{
				return true;
			}
			EtypeSelection es = new EtypeSelection(this,context);
			if(alias == "" || alias == null)
			{
				return false;
			}
			//找别名相同的数据
			Form[] fs = FormDataAccess.SearchFormByAlias(alias,context);
			// The staff types of all other forms using this alias are joined together; any overlap
			// with this form's staff types rejects the alias.
			if(fs.Length > 0)
			{
				EtypeCollection ec = new EtypeCollection();
				for(int i=0;i<fs.Length;i++)
				{
					EtypeSelection esf = new EtypeSelection(fs[i],context);
					ec = ec.Or(esf.AllEtypes);
				}
				if((ec.And(es.AllEtypes)).Count>0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true only when the alias was actually added; duplicates and empty or null names
		/// return false.
		/// </summary>
		public bool setFormAlias(string alias)
		{
			if(!this._formAlias.Contains(alias))
			{
				if(alias != "" && alias != null)
				{
					this._formAlias.Add(alias);
					return true;
				}
				return false;
			}
			return false;
		}

		#endregion

		#region 权限的分析函数

		/// <summary>
		/// Same condition as CheckTarget, so these are exactly the fields whose tables decide the
		/// target.
		/// </summary>
		public override DataFieldCollection AccessFields
		{
			get
			{
				DataFieldCollection fields = new DataFieldCollection();
				//根据权限等结果检测有哪几项
				for(int i = 0;i < this.Items.Count;i ++)
				{
					if(!this.Items[i].ItemReadOnly && !this.Items[i].ItemIsKey)
					{
						fields.Add(Items[i].ItemField);
					}
				}				
					return fields;
			}
		}
		#endregion

		#region 两种执行器

		public FormNormalExecutor BuildNormalExecutor(RuntimeInfo info,TimeScope time,Context.Context context)
		{
			// A Driver key found in the section decides the type, created from (form, info, time,
			// context) and cast to the return type. Otherwise, with no section or no key, the
			// default executor is returned.
			if(this.Driver != string.Empty)
			{
				object configuration = ConfigurationSettings.GetConfig( "FormNormalExecutor" );
				if( configuration != null )
				{
					NameValueCollection settings = (NameValueCollection) configuration;
					if( settings[ this.Driver ] != null )
					{
						ObjectTypeSettings oTypeSettings = new ObjectTypeSettings( settings,this.Driver );
						return (FormNormalExecutor) oTypeSettings.Create( this,info,time,context );
					}
				}
			}
			return new FormNormalExecutor(this,info,time,context);
		}

		/// <summary>
		/// Same lookup as BuildNormalExecutor, using the FormCreateExecutor configuration section.
		/// </summary>
		public FormCreateExecutor BuildCreateExecutor(RuntimeInfo info,TimeScope time,Context.Context context)
		{			
			if(this.Driver != string.Empty)
			{
				object configuration = ConfigurationSettings.GetConfig( "FormCreateExecutor" );
				if( configuration != null )
				{
					NameValueCollection settings = (NameValueCollection) configuration;
					if( settings[ this.Driver ] != null )
					{
						ObjectTypeSettings oTypeSettings = new ObjectTypeSettings( settings,this.Driver );
						return (FormCreateExecutor) oTypeSettings.Create( this,info,time,context );
					}
				}
			}
			return new FormCreateExecutor(this,info,time,context);
		}
		#endregion
	}

	#region Form的集合
	//Form的集合
	[Serializable]
	public class FormCollection : CollectionBase
	{
		public FormCollection()
		{
		}

		public Form this[int index]
		{
			get{ return (Form)List[index]; }
			set{ List[index] = value; }
		}

		/// <summary>
		/// Non-Form values and Forms already held (compared with ==) are not added and return -1;
		/// otherwise returns the new index.
		/// </summary>
		public int Add(object value)
		{
			if(value is Form)
			{
				for(int i = 0;i < this.Count;i ++)
				{
					if(this[i] == (Form)value)
						return -1;
				}
				return List.Add(value);
			}
			return -1;
		}

		/// <summary>
		/// Removes only the first matching entry and does nothing for non-Form values.
		/// </summary>
		public void Remove(object obj)
		{
			if(!(obj is Form))
				return;
			for(int i = 0;i < List.Count;i ++)
			{
				if(this[i] == (Form)obj)
				{
					List.RemoveAt(i);
					return;
				}
			}
		}

		public bool Contains(object value)
		{
			if(value is Form)
			{
				for(int i = 0;i < this.Count;i ++)
				{
					if(this[i] == (Form)value)
						return true;
				}
			}
			return false;
		}
	}

	#endregion
	#endregion

	#region 界面的执行器
	public abstract class FormExecutorBase : ICommandCaller
	{

		protected Form _Form;
		protected Context.Context _context;
		/// <summary>
		/// A clone of the caller's runtime info, whose EC is narrowed in the constructor to the
		/// staff types this form covers.
		/// </summary>
		protected RuntimeInfo _Info;
		/// <summary>
		/// Built from only the FromDate of the scope passed to the constructor.
		/// </summary>
		protected TimeScope _WorkingDate;

		protected abstract DataSet _PrepareData();
		protected abstract bool _AcceptData(DataSet ds, DataAccess.Update update);
		//特殊操作的参数,异常偏移量参数的缺省
		protected ExecuteInfoBase _ExeInfo=null;

		/// <summary>
		/// 界面对象
		/// </summary>
		public Form Form
		{
			get
			{
				return _Form;
			}
		}

		private bool runable = false;
		/// <summary>
		/// 如果界面是可以用的, 应该Runable = true,否则是false, 用以判断是否可以执行
		/// </summary>
		public bool Runable
		{
			get
			{
				return this.runable;
			}
		}

		/// <summary>
		/// 检查的结果，error 信息
		/// </summary>
		public string []ErrorMessages = null;
		

		protected FormExecutorBase(Form form, RuntimeInfo info, TimeScope workingDate,Context.Context context)
		{
			this._context = context;
			//查询时用到 EC(人员类型)中的条件,条件在界面修改的时候添加
			this._Info = info.Clone();

			EtypeSelection formSel = new EtypeSelection(form,_context);
			this._Info.EC = this._Info.EC.And(formSel.AllEtypes);

			_Form = form;

			this._WorkingDate = new TimeScope(workingDate.FromDate,_context);

			// For every field the caller lacks rights to, the matching item becomes read-only, and
			// its title is blanked too if the field cannot be read. This changes the shared Form
			// object, and PurviewLack is cleared afterwards.
			if(!this._Form.CheckPurview(this._Info,context))
			{
				for(int i = 0;i < this._Form.PurviewLack.Length; i++)
				{
					for(int j = 0; j < this._Form.Items.Count; j++)
					{
						if( this._Form.Items[j].ItemField.FieldName == 
							this._Form.PurviewLack[i].Field.FieldName)
						{
							if(!Salary.Purview.PurviewManager.CanRead(info.Scope, this._Form.Items[j].ItemField,this._Info.EC,context))
								this._Form.Items[j].ItemTitle = "";
							this._Form.Items[j].ItemReadOnly = true;
							break;
						}
					}
				}
				this._Form.PurviewLack = null;
			}
			//一定在权限检查之后才能检查界面是否合法:主要是检查是否对字段是否对目标集合有相同索引
			this.runable = this.CheckForm();
		}

		

		public DataSet PrepareData()
		{
			// The form is checked again on each call, because its items may have changed since
			// construction; an invalid form yields null and ErrorMessages is set.
			if (!this.CheckForm())//事先检查界面窗体是否合法！
			{
				return null;
			}
			return _PrepareData();
		}

		public bool AcceptData(DataSet ds,DataAccess.Update update,XmlElement exeInfoContainer)
		{
			if (!this.CheckForm())
			{
				return false;
			}
			// Set before _AcceptData, so subclasses can read the execute info while applying the
			// data; ExeInfoContainer needs it.
			_ExeInfo=this.GetExeInfo(exeInfoContainer);
			return _AcceptData(ds,update);
		}

		//虚函数供Override使用
		protected virtual bool CheckData(DataSet ds)
		{
			return true;
		}

		/// <summary>
		/// 接收修改的数据
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public bool AcceptData(DataSet ds,XmlElement exeInfoContainer)
		{
			bool result;	
			// One Update spans the whole save: EndUpdate runs only when the overload below returns
			// true, and CancelUpdate runs when it returns false or throws. Exceptions are wrapped
			// with the form name and instance ID.
			DataAccess.Update update = new DataAccess.Update(this._context,this._Info.EC);
			update.BeginUpdate();
			try
			{
				if(!this.CheckData(ds))
				{
					update.CancelUpdate();
					return false;
				}
				result = this.AcceptData(ds,update,exeInfoContainer);
				if(result)				
					update.EndUpdate();
				else
					update.CancelUpdate();
			}
			catch(Exception exp)
			{
				update.CancelUpdate();
				throw new Exception("执行界面数据修改：" +
					_Form.Name  + "(" + _Form.InstanceId.ToString()  + ")" + 
					"失败",  exp);
			}
			return result;
		}

		//检查窗体是否合法：检查字段是否只能对一个实体操作
		public virtual bool CheckForm()
		{
			// Stores one message for the caller to show and reports the form as not runnable.
			if(!this._Form.CheckTarget())
			{
				this.ErrorMessages = new string[]{"不能同时修改多种数据"} ;
				return false;
			}
			return true;
		}

		//只有特定界面需要的函数
		protected int HasField(string fld)
		{
			//根据第一个Etype的field
			EtypeData ed = null;
			// Fields are resolved for the first staff type in the narrowed EC, with a default
			// EtypeData used when EC is empty.
			if(this._Info.EC.Count > 0)
			{
				ed = this._Info.EC[0];				
			}
			else
			{				
				ed = new EtypeData(0);
			}
			// Searches by title in the order EmployeeFix, EmployeeUnFix, DepartmentFix,
			// DepartmentUnFix, Section, and the first table with exactly one match decides.
			// Example: no match in EmployeeFix and one in EmployeeUnFix returns that field's form
			// index, or -1 when the form lacks it, and later tables are not searched. Two or more
			// matches in a table throw, and no match in any table throws.
			DataConfig.Field.FieldCollection successNames = FieldDictionary.GetFields(DataTable.EmployeeFix,
				fld,ed,new TimeScope(this._context) ,this._context);
			if(successNames.Count > 1)	throw new Exception("根据标题:\"" +fld + "\"无法得到唯一项目。");
			else if(successNames.Count == 1)
			{
				int fldIndex = this._Form.SearchItemIndexByName(successNames[0].FieldName);
				return fldIndex == -1 ? -1 : fldIndex ; 
			}

			successNames = FieldDictionary.GetFields(DataTable.EmployeeUnFix,
				fld,ed,new TimeScope(this._context) ,this._context);
			if(successNames.Count > 1)	throw new Exception("根据标题:\"" +fld + "\"无法得到唯一项目。");
			else if(successNames.Count == 1)
			{
				int fldIndex = this._Form.SearchItemIndexByName(successNames[0].FieldName);
				return fldIndex == -1 ? -1 : fldIndex ; 
			}

			successNames = FieldDictionary.GetFields(DataTable.DepartmentFix,
				fld,ed,new TimeScope(this._context) ,this._context);
			if(successNames.Count > 1)	throw new Exception("根据标题:\"" +fld + "\"无法得到唯一项目。");
			else if(successNames.Count == 1)
			{
				int fldIndex = this._Form.SearchItemIndexByName(successNames[0].FieldName);
				return fldIndex == -1 ? -1 : fldIndex ; 
			}

			successNames = FieldDictionary.GetFields(DataTable.DepartmentUnFix,
				fld,ed,new TimeScope(this._context) ,this._context);
			if(successNames.Count > 1)	throw new Exception("根据标题:\"" +fld + "\"无法得到唯一项目。");
			else if(successNames.Count == 1)
			{
				int fldIndex = this._Form.SearchItemIndexByName(successNames[0].FieldName);
				return fldIndex == -1 ? -1 : fldIndex ; 
			}

			successNames = FieldDictionary.GetFields(DataTable.Section,
				fld,ed,new TimeScope(this._context) ,this._context);
			if(successNames.Count > 1)	throw new Exception("根据标题:\"" +fld + "\"无法得到唯一项目。");
			else if(successNames.Count == 1)
			{
				int fldIndex = this._Form.SearchItemIndexByName(successNames[0].FieldName);
				return fldIndex == -1 ? -1 : fldIndex ; 
			}
			else if(successNames.Count < 1)
				throw new Exception("根据标题:\"" +fld + "\"无法得到项目。");
			return -1;
		}

		protected int HasField(DataField fld)
		{
			//返加 Form.SearchItemByName(fld.FieldName);不为null即可
			//根据第一个Etype的field
			EtypeData ed = null;
			if(this._Info.EC.Count > 0)
			{
				ed = this._Info.EC[0];				
			}
			else
			{				
				ed = new EtypeData(0);
			}
			// A field that cannot be resolved for the staff type throws; a resolved field that is
			// not on the form gives -1.
			Field successName= FieldDictionary.GetField(fld,ed,new TimeScope(this._context) ,this._context);
			if(successName == null)
				throw new Exception("根据标题:\"" +fld + "\"无法得到项目。");
			int fldIndex = this._Form.SearchItemIndexByName(successName.FieldName);
			return fldIndex == -1 ? -1 : fldIndex ; 
		}


		#region 自动批量录入中需要的代码 ICommandCaller接口的实现

		public string CallerDescription
		{
			get
			{
				return this._Form.Name + " " +
					this._Form.Description;
			}
		}

		/// <summary>
		/// 投射的类型
		/// </summary>
		public ICommandCallerStyle CallerStyle
		{
			get
			{
				return ICommandCallerStyle.FormNormalExecutor;
			}
		}

		/// <summary>
		///  投切的ID
		/// </summary>
		public string CallerID
		{
			get
			{
				// Uses the instance ID, so different instances of one logical screen are told
				// apart.
				return this._Form.InstanceId.ToString();
			}
		}

		/// <summary>
		/// 容器对象存储的方式非常简单就行一个集合对象
		/// </summary>
		public XmlElement ExeInfoContainer
		{
			// Reading this before AcceptData has set _ExeInfo throws a NullReferenceException.
			get
			{
				return this._ExeInfo.XmlElement;
			}
		}

		protected abstract ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer);

		#endregion



	}

	#endregion
}
