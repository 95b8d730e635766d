/*
 * Holds one definition of a data-entry form, with its ordered items, validity dates, person-type
 * selection and aliases, and passes storage, matrix fetching and alias persistence to
 * FormDataAccess. ID is shared by all dated versions of a form, while InstanceId identifies one
 * version, so GetSerial loads every version by ID and Raw reloads this version by InstanceId.
 * Saving depends on CheckTarget, which fixes the inherited Target to the table category of the
 * editable items and rejects forms whose editable items span categories. Aliases are kept in an
 * in-memory list that SaveAlias checks against other forms' person types and then writes back.
 */
namespace Salary.DataModi.Form
{	
	using System;
	using System.IO;
	using System.Collections;
	using Salary.Common;
	using Salary.Common.Field;
	using Salary.Common.Time;
	using Salary.Common.Etype;
	using Salary.Common.Context;
	using Salary.Common.ExecuteInfo;
	using Salary.Purview;
	using Salary.DataConfig;
	using Salary.DataConfig.Field;
	using Salary.DataAccess;
	using Salary.Rule;

	/// <summary>
	/// 表示一个数据查询界面定义
	/// </summary>
	[Serializable()]
	public class Form : DataModiBase, IEtypeObject, ITime
	{
		/// <summary>
		/// 驱动类型。说明本Form使用的执行器。当为空时使用FormNormal执行器。
		/// </summary>
		public string Driver;

		private string _instanceId;
		private string _name;
		private Guid _id;
		private string _desc;
		private FormItemList items;

	    private EtypeSelection _es;
		private DateTime _bgn_date;
		private DateTime _end_date;
		private DateTime _implement_date;
		private DateTime _disable_date;

		/// <summary>
		/// Alias buffer holding strings only; setFormAlias adds to it, SaveAlias clears and refills
		/// it, and FormAlias and AliasString read it.
		/// </summary>
		internal ArrayList _formAlias;
		/// <summary>
		/// 唯一标识符。
		/// </summary>
		public string InstanceId
		{
			get{return _instanceId;}
			set{_instanceId=value;}
		}

		/// <summary>
		/// 查看界面的名称。
		/// </summary>
		public string Name
		{
			get{return _name;}
			set{_name=value;}
		}

		/// <summary>
		/// 数据表中的标识
		/// </summary>
		public Guid ID
		{
			get{return _id;}
			set{_id=value;}
		}

		/// <summary>
		/// 描述，备用。
		/// </summary>
		public string Desc
		{
			get{return _desc;}
			set{_desc=value;}
		}

		/// <summary>
		/// 界面项。
		/// </summary>
		public FormItemList Items
		{
			get{return items;}
		}

		/// <summary>
		/// 界面项的索引。
		/// </summary>
		public FormItem this[int index]
		{
			get{return items[index];}
			set{items[index]=value;}
		}

		/// <summary>
		/// 存在的固定列数。
		/// </summary>
		public int FixColCount
		{
			// Returns the index of the first item that is neither read-only nor a key, so the
			// items before it count as fixed columns; for example items [key, read-only, editable]
			// give 2. If no item is editable the result is 0, the same as when the first item is
			// editable.
			get
			{
				for (int i=0;i<items.Count;i++)
				{
					if (items[i].ItemReadOnly==false && items[i].ItemIsKey==false)
						return i;
				}
				return 0;
			}
		}

		/// <summary>
		/// 检查界面项目的内容是否针对同一个目标。
		/// </summary>
		/// <returns></returns>
		public bool CheckTarget()
		{
			// Only editable non-key items are checked. While the inherited Target is None, the
			// first table of the first such item sets it, and each later item must have at least
			// one table with that category. The assignment stays after the call, so a Target
			// already set earlier is used as it is.
			for (int i=0;i<items.Count;i++)
			{
				if (items[i].ItemIsKey==false && items[i].ItemReadOnly==false)
				{
					int j=0;
					for (j=0;j<items[i].ItemField.Tables.Length;j++)
					{
						if (Target==DataTableCategoryEnum.None)
						{
							Target=items[i].ItemField.Tables[j].Category;
							break;
						}
						else
						{
							if (items[i].ItemField.Tables[j].Category==Target)
							{
								break;
							}
						}
					}
				
					// The inner loop ran to its end without a break, so no table of this item
					// matched Target; an item with no tables also ends here and fails the check.
					if (j==items[i].ItemField.Tables.Length)
						return false;
				}
			}			

			return true;
		}

		/// <summary>
		/// 数据库存储的表名。
		/// </summary>
		public string TableName
		{
			get{return "FormEtype";}
		}

		/// <summary>
		/// 数据库存储时的键字段。
		/// </summary>
		public string KeyFieldName
		{
			get{return "form_id";}
		}

		/// <summary>
		/// 数据库存储时的键值。
		/// </summary>
		public Object KeyValue
		{
			// The stored key is the shared ID, whereas TimeKeyValue uses the per-version
			// InstanceId.
			get{return _id;}
		}

		/// <summary>
		/// 人员类型选择。
		/// </summary>
        public EtypeSelection ES
		{
			get
			{
				// Created on the first read with the selector string "*0" and cached, so later
				// reads return the same object until the setter replaces it.
				if (_es == null)
					_es = new EtypeSelection(this, "*0");
				return _es;
			}
			set{_es=value;}
		}

        /// <summary>
        /// 时间信息的主键值。
        /// </summary>
        public object TimeKeyValue
        {
            get
            {
                return _instanceId;
            }
        }
        
        /// <summary>
        /// 有效期起日。
        /// </summary>
		public DateTime Bgn_Date
		{
			get{return _bgn_date;}
			set{_bgn_date=value;}
		}

        /// <summary>
        /// 有效期止日。
        /// </summary>
		public DateTime End_Date
		{
			get{return _end_date;}
			set{_end_date=value;}
		}

        /// <summary>
        /// 使用开始日。
        /// </summary>
		public DateTime Implement_Date
		{
			get{return _implement_date;}
			set{_implement_date=value;}
		}

        /// <summary>
        /// 使用截止日。
        /// </summary>
		public DateTime Disable_Date
		{
			get{return _disable_date;}
			set{_disable_date=value;}
		}

		/// <summary>
		/// 显示名称中要包括信息有效期。
		/// </summary>
		public string Display
		{
			get
			{
                return Name + "(" + TimeController.Display(this) + ")";
			}
		}

		/// <summary>
		/// 利用给定的上下文得到数据界面序列。
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
        public ITime[] GetSerial(Context context)
		{
			// Finds every stored version that shares this ID and loads the details of each before
			// returning them.
			Form[] ret = FormDataAccess.SearchByID(ID, context);
			for (int i=0;i<ret.Length;i++)
				FormDataAccess.LoadDetail(ret[i], context);

			return ret;
		}

		/// <summary>
		/// 覆盖模式的保存。将忽略现有数据。
		/// </summary>
		/// <returns></returns>
        public bool SaveAsOld(Context context)
		{
			// Both save modes throw before anything is written when the editable items target more
			// than one kind of data.
			if (CheckTarget() == false)
				throw new Exception("录入界面值可以修改一个目标的数据：单位、部门或个人");

			return FormDataAccess.Update(this, context);
		}

		/// <summary>
		/// 新增模式的保存。利用ID识别记录。
		/// </summary>
		/// <returns></returns>
        public bool SaveAsNew(Context context)
		{
			if (CheckTarget() == false)
				throw new Exception("录入界面值可以修改一个目标的数据：单位、部门或个人");

			return FormDataAccess.Insert(this, context);
		}

		/// <summary>
		/// 按照保存为新记录的要求克隆一份自己并返回。
		/// </summary>
		/// <returns></returns>
        public ITime CloneAsNew(Context context)
		{
			// MemberwiseClone is shallow, so the clone shares the item list and alias list with
			// this form. Only the instance key is reset, to the value the constructor gives a new
			// form; ID is kept.
			Form fm = (Form)this.MemberwiseClone();
			fm._instanceId = Guid.Empty.ToString();
			return fm;
		}

        /// <summary>
        /// 判断给定对象是否与本对象相同。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool SameWith(ITime obj)
        {
            // Forms count as the same only if both keys, the item count, each item's field and
            // expression (compared in order with !=) and all four dates match; an object that is
            // not a Form is always different.
            if (obj is Form)
            {
				if (((Form) obj).InstanceId != _instanceId)
					return false;

				if (((Form) obj).ID != ID)
					return false;

				if (((Form) obj).Items.Count != Items.Count)
					return false;

				for (int i=0;i<Items.Count;i++)
				{
					if (((Form) obj).Items[i].ItemField != Items[i].ItemField)
						return false;
					if (((Form) obj).Items[i].ItemExpression != Items[i].ItemExpression)
						return false;
				}

                if (obj.Bgn_Date != Bgn_Date)
                    return false;
                if (obj.End_Date != End_Date)
                    return false;
                if (obj.Implement_Date != Implement_Date)
                    return false;
                if (obj.Disable_Date != Disable_Date)
                    return false;
            }
            else
                return false;

            return true; 
        }

        /// <summary>
        /// 根据当前对象的属性，得到原来的数据文件版本。
        /// </summary>
        /// <returns></returns>
        public ITime Raw(Context context)
        {
			return FormDataAccess.SearchByInstanceID(_instanceId, context);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <returns></returns>
        public bool Delete(Context context)
        {
			return FormDataAccess.Delete(this, context);
        }

		/// <summary>
		/// 给出数据界面的实例。
		/// </summary>
		public Form() : base()
		{
			Driver = "";
			this._instanceId = Guid.Empty.ToString();
			this._name="";
			this._id=Guid.Empty;
			this.items=new FormItemList();
			_formAlias = new ArrayList();
		}

		/// <summary>
		/// 从数据访问层接收数据矩阵。
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public Fetch.Common.Matrix GetDataMatrix(string scope, Context context)
		{
			return FormDataAccess.GetDataMatrix(this, scope, context);
		}
		
		/// <summary>
		/// 从数据访问层接收标题矩阵。
		/// </summary>
		/// <returns></returns>
		public Fetch.Common.Matrix GetTitleMatrix(string scope, Context context)
		{
			return FormDataAccess.GetTitleMatrix(this, scope, context);
		}

		/// <summary>
		/// 数据界面操作的对象集。
		/// </summary>
        public new DataFieldCollection Targets
		{
			// Both members hide the base members with new and return null, so code holding a
			// Form-typed reference gets null here.
			get{return null;}
		}

		/// <summary>
		/// 描述。
		/// </summary>
		public new string Description
		{
			get{return null;}
		}

		/// <summary>
		/// 数据界面使用之前调用。
		/// </summary>
		/// <param name="ec"></param>
		/// <param name="workingDate"></param>
        public void LoadItemDetails(EtypeCollection ec, DateTime workingDate, Context context)
        {
			//获得时间范围
			TimeScope workingTime = new TimeScope(workingDate, context);

			//获得人员类型的交集
			EtypeSelection etypes = new EtypeSelection(this, context);
            // The available person types are this form's types intersected with ec, or all of this
            // form's types when ec is null. If none remain, the method returns with no item
            // touched; otherwise fields are resolved for the first available type only.
            EtypeCollection availableEtype=null;
            if (ec != null)
                availableEtype = etypes.AllEtypes.And(ec);
            else
                availableEtype = etypes.AllEtypes;
			if (availableEtype == null || availableEtype.Count == 0)
				return;
			EtypeData defaultEtypeData = availableEtype[0];
	
			for (int i=0;i<items.Count;i++)
			{
				// Fixed fields are left as they are, and every other item's field is replaced by
				// the dictionary's definition for the working date. A missing definition throws,
				// and items earlier in the list have already been replaced by then.
				if (items[i].ItemField.IsFix == false)
				{	
					Field itemField = FieldDictionary.GetField(
						items[i].ItemField, defaultEtypeData, workingTime, context);

					if (itemField != null)
						items[i].ItemField = itemField;
					else
						throw new Exception("指定的项目不存在：" + items[i].ItemField.FieldName);
				}
			}
        }

		/// <summary>
		/// 可见项目数。
		/// </summary>
		/// <returns></returns>
		public int VisibleItemCount()
		{
			int ret=0;

			for (int i=0;i<items.Count;i++)
			{
				if (items[i].ItemInvisible==false)
					ret++;
			}

			return ret;
		}

		/// <summary>
		/// 根据字段找相应的界面项
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public FormItem SearchItemByName(string fieldName)
		{
			for (int i=0;i<items.Count;i++)
			{
				if (items[i].ItemField.FieldName==fieldName)
					return items[i];
			}

			return null;
		}
		/// <summary>
		/// 根据字段得到对应界面项的序号
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public int SearchItemIndexByName(string fieldName)
		{
			for (int i=0;i<items.Count;i++)
			{
                if (items[i].ItemField.FieldName == fieldName)
                    return i; 
			}

			return -1;
		}

		/// <summary>
		/// Alias解析
		/// </summary>
		public string[] FormAlias
		{
			get
			{
				return (string[])_formAlias.ToArray(typeof(string)); 
			}
		}
		
		/// <summary>
		/// Alias字符串化
		/// </summary>
		public string AliasString
		{
			get
			{
				// Joins the aliases with semicolons in insertion order, e.g. ["a", "b"] gives
				// "a;b"; an empty buffer gives an empty string.
				string Result=""; 
				if (_formAlias.Count>0)
				{
					for (int i=0;i<_formAlias.Count;i++)
					{
						if (Result!="")
							Result+=";";
						Result+=_formAlias[i];
					}
				}
				return Result;
			}
		}
		
		/// <summary>
		/// 保存Alias
		/// </summary>
		/// <param name="alias"></param>
		/// <param name="ErrorMsg"></param>
		/// <returns></returns>
        public bool SaveAlias(string[] alias, Context context, out string ErrorMsg)
		{
			bool Result = true;
			ErrorMsg = "";
			
			// A form not yet stored, with an empty ID, gets no aliases and the error text, and
			// nothing is cleared.
			if (ID == Guid.Empty)
			{
				ErrorMsg = "查询不存在！";
				return false;
			}
			// The stored aliases of this form and the buffer are cleared before any check, so the
			// result replaces the old set instead of extending it. With an empty array the method
			// returns right after clearing, without calling SaveFormAliasToDB.
			FormDataAccess.ClearFormAliasByForm(this, context);
			
			_formAlias.Clear();
			if (alias.Length == 0)
				return true;

			for (int i = 0; i <alias.Length ; i++)
			{
				// Each alias is trimmed before it is checked and stored. A rejected alias adds a
				// message, joined to earlier ones with semicolons, and makes the result false, but
				// the accepted aliases are still buffered and saved; duplicates are dropped by
				// setFormAlias without any message.
				if (!CheckAliasInDB(alias[i].Trim(), context))
				{
					Result = false;
					if (ErrorMsg != "")  ErrorMsg += ";";
					ErrorMsg += "'" + alias[i].Trim() + "'添加失败：已有相同人员类型！";
				}
				else
				{
					setFormAlias(alias[i].Trim());
				}
			}
			FormDataAccess.SaveFormAliasToDB(this, context);
			return Result;
		}
		
		/// <summary>
		/// 检查数据库中类型名是否已经存在
		/// </summary>
		/// <param name="alias"></param>
		/// <returns></returns>
        public bool CheckAliasInDB(string alias, Context context)
		{
			if (_id == Guid.Empty) //新数据界面定义，此前数据库中没有类型，所以肯定不包括相同的。这个判断必须做，以区分新建与修改
				return true;

			int i;
			EtypeSelection es = new EtypeSelection(this, context);
					
			// This test comes after the empty-ID shortcut, so for an unsaved form even an empty
			// alias counts as valid.
			if (alias == "" || alias == null)
				return false;
			
			//得到数据库中符合本类型名的根数据界面定义
			Form[] forms = FormDataAccess.SearchFormByAlias(alias, context);

			if (forms.Length == 0)	//如果数据库中没有相符的记录则此alias有效
				return true;

			//如果有根数据界面相符的。
			EtypeCollection setInDB = new EtypeCollection();
			// Builds the union of the person types of every form that already uses this alias; the
			// alias is rejected when that union shares any person type with this form.
			for (i = 0; i < forms.Length; i++)
			{
				EtypeSelection esi=new EtypeSelection(forms[i], context);
				setInDB = setInDB.Or(esi.AllEtypes);
			}

			if((setInDB.And(es.AllEtypes)).Count > 0) //相符的根数据界面定义是否包括此节点
				return false;

			return true;
		}

		/// <summary>
		/// 在类型缓冲中增加。
		/// </summary>
		/// <param name="alias"></param>
		public bool setFormAlias(string alias)
		{
			// Adds the alias only when it is non-empty and not yet present, and returns false
			// otherwise; the comparison is exact, so aliases that differ in case count as
			// different.
			if (!_formAlias.Contains(alias))
			{
				if (alias != "" && alias != null)
				{
					_formAlias.Add(alias);	//增加到缓冲中
					return true; 
				}
				else
				{
					return false;
				}
			}
			else
				return false;
		}
		
		/// <summary>
		/// 界面实际使用的权限字段。
		/// 不会重复地给出他们。
		/// </summary>
		public override DataFieldCollection AccessFields
		{
			get
			{
				DataFieldCollection ret = new DataFieldCollection();
				for (int i=0;i<Items.Count;i++)
				{
					if (Items[i].ItemReadOnly==false) //FormInput界面，且不为只读字段
					{
						if (Items[i].ItemIsKey==false)
						{
							ret.Add(Items[i].ItemField);
						}
					}
				}
				return ret;
			}
		}

        /// <summary>
        /// 根据本对象的属性构造一个执行器。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public FormNormalExecutor BuildNormalExecutor(RuntimeInfo info,
            TimeScope time, Context context)
        {
            // A non-empty Driver is looked up as a key in the FormNormalExecutor configuration
            // section, read as a NameValueCollection. If the key is found, ObjectTypeSettings
            // creates that type with the arguments (form, info, time, context), and the cast
            // requires it to derive from FormNormalExecutor. A missing section or key gives the
            // default executor.
            if (Driver != string.Empty)
            {
                object config = System.Configuration.ConfigurationSettings.GetConfig("FormNormalExecutor");
                if (config != null)
                {
                    System.Collections.Specialized.NameValueCollection settings = (System.Collections.Specialized.NameValueCollection)config;
                    if (settings[Driver] != null)
                    {
                        Fetch.Common.ObjectTypeSettings setting = new Fetch.Common.ObjectTypeSettings(settings, Driver);
                        return (FormNormalExecutor)setting.Create(new object[] { this, info, time, context });
                    }
                }
            }

            return new FormNormalExecutor(this, info, time, context);
        }

        /// <summary>
        /// 根据本对象的属性构造一个执行器。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public FormCreateExecutor BuildCreateExecutor(RuntimeInfo info,
            TimeScope time, Context context)
        {
            // Same lookup as BuildNormalExecutor, but in the FormCreateExecutor section and cast
            // to FormCreateExecutor.
            if (Driver != string.Empty)
            {
                object config = System.Configuration.ConfigurationSettings.GetConfig("FormCreateExecutor");
                if (config != null)
                {
                    System.Collections.Specialized.NameValueCollection settings = (System.Collections.Specialized.NameValueCollection)config;
                    if (settings[Driver] != null)
                    {
                        Fetch.Common.ObjectTypeSettings setting = new Fetch.Common.ObjectTypeSettings(settings, Driver);
                        return (FormCreateExecutor)setting.Create(new object[] { this, info, time, context });
                    }
                }
            }

            return new FormCreateExecutor(this, info, time, context);
        }
	}
}
