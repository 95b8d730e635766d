/*
 * Base for import executors that validate and normalize an import matrix before a subclass writes
 * it. The context constructor checks write permission and the import's single-table target,
 * setting Runable and ErrorMessages. Subclasses then call Init, which narrows the runtime etype
 * set, sets up the update, loads field details and runs CheckData. CheckData rewrites matrix cells
 * in place, turning names of employee types, departments, sections and enum entries into IDs, so
 * Execute can store them directly. ErrorMessages stays an empty array while every check passes,
 * and subclasses test its Length.
 */
using System;
using System.Collections;
using Salary.Common.Etype;
using Salary.Common.Field;
using Salary.DataAccess;
using Salary.Common.ExecuteInfo;
using Salary.Common.Context;
using Salary.Common.Enum;
using Salary.Common.Time;
using Salary.Rule;
using Salary.Purview;
using Salary.DataConfig;
using Salary.DataConfig.Field;
using Fetch.Common;

namespace Salary.DataModi.Import
{
	public abstract class ImportExecutorBase:ICommandCaller
	{
		private bool runable=false;
		public bool Runable
		{
			get{return runable;}
		}
		/// <summary>
		/// Starts empty; an empty array means no problems were found.
		/// </summary>
		public string[] ErrorMessages=new string[0];

		protected Import _Import;
		protected Fetch.Common.IMatrix _Matrix;
		/// <summary>
		/// Read by CheckData to relax the checks for values that are about to be created.
		/// </summary>
		protected bool _Create{get{return __Create;} set{__Create=value;}}
		private bool __Create=false;
		protected Context _context;
		protected RuntimeInfo _Info;
		protected TimeScope _WorkingDate;
		/// <summary>
		/// True when Init created _Update itself, which makes Execute responsible for beginning,
		/// ending or cancelling it.
		/// </summary>
		protected bool _LocalUpdate=false;
		protected Salary.DataAccess.Update _Update=null;
		protected ExecuteInfoBase _ExeInfo=null;
		public Import Import
		{
			get{return _Import;}
		}
        /// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="import"></param>
		/// <param name="info"></param>
		/// <param name="workingDate"></param>
		/// <param name="matrix"></param>
		/// <param name="context"></param>
		public ImportExecutorBase(Import import,RuntimeInfo info,TimeScope workingDate
			,Fetch.Common.IMatrix matrix,System.Xml.XmlElement exeInfoContainer,Context context)
		{
			_context=context;
			_Info=info;
			_Matrix=matrix;
			// The permission check runs first, and the target check is reached only when it
			// passes, so at most one kind of message is set here.
			runable=import.CheckPurview(_Info,context);
			if(!runable)
			{
				ErrorMessages=PurviewManager.FieldPurviewString(import.PurviewLack,'w');
			}
			else
			{
                runable = import.CheckTarget();
				if(!runable)
				{
					ErrorMessages=new string[]{"数据导入定义错误，不能同时修改多张表"};
				}
			}
		}
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="import"></param>
		/// <param name="info"></param>
		/// <param name="workingDate"></param>
		/// <param name="matrix"></param>
		/// <param name="update"></param>
		public ImportExecutorBase(Import import,RuntimeInfo info
			,TimeScope workingDate,Fetch.Common.IMatrix matrix
			,System.Xml.XmlElement exeInfoContainer,Update update)
		{
			_Update=update;
			_context=update.Context;
		}
		protected virtual void Init(Import import,RuntimeInfo info
            , TimeScope workingDate, Fetch.Common.IMatrix matrix
            , System.Xml.XmlElement exeInfoContainer)
		{

			// Cloned so that narrowing EC below does not change the caller's runtime info.
			_Info=(RuntimeInfo)info.Clone();	
			EtypeSelection es=new EtypeSelection(import,_context);
			// The etype set is limited to those that the import's etype selection allows.
			_Info.EC=_Info.EC.And(es.AllEtypes);
			if(_Update==null)
			{
				_LocalUpdate=true;
				_Update=new Update(_context,info.EC);
			}

			_Import=import;
			// Only the start date of the working scope is kept.
			_WorkingDate=new TimeScope(workingDate.FromDate,_context);
			_Matrix=matrix;
			// GetExeInfo is abstract, so each subclass picks its execution info type here.
			_ExeInfo=this.GetExeInfo(exeInfoContainer);
            if (ErrorMessages.Length == 0)
            {
                // Field details come from the first etype left after narrowing; an empty set means
                // the import does not apply to the current run.
                if (_Info.EC.Count > 0)
                {
                    import.GetFieldDetail(_Info.EC[0], _WorkingDate, _context);
                    // The target is checked again because GetFieldDetail replaced every item's
                    // Target.
                    if (!import.CheckTarget())
                    {
                        ErrorMessages = new string[] { "不能同时对多张表进行数据导入" };
                    }
                    else
                        this.ErrorMessages = this.CheckData();
                }
                else
                {
                    ErrorMessages = new string[] { "导入不适用于当前运行要求" };
                }
            }
		}
		protected abstract ExecuteInfoBase GetExeInfo(System.Xml.XmlElement exeInfoContainer);

		#region 通用导入方法
		/// <summary>
		/// Collects messages that use one-based matrix row numbers, and rewrites cells to stored
		/// values as it goes. Item field names may also be changed in place; for instance, name
		/// fields are renamed to ID fields once their values are converted.
		/// </summary>
		public virtual string[] CheckData()
		{
			ArrayList errorMessages=new ArrayList();
			string colDept="";
            //先得到单位导入列
			foreach(ImportItem c in this._Import.Items)
			{
				if(c.Target.FieldName==DataField.DeptID.FieldName)
				{
					colDept=c.ColName;
					break;
				}
			}
			// Outside department imports, a department-name column stands in for a missing ID
			// column. It is renamed to DeptID so its values are resolved to IDs below, and colDept
			// points at it.
			if(_Import.Target!=Salary.Common.Field.DataTableCategoryEnum.Department)  //不是主管部门档案，看是否有单位导入列
			{
				if(colDept=="")  //没有单位导入列
				{
					//看是否有单位名称导入列，如果有，将其名称替换为单位ID
					foreach(ImportItem c in this._Import.Items)
					{
						if(c.Target.FieldName==DataField.DeptName.FieldName)
						{
							colDept=c.ColName;
							c.Target.FieldName=DataField.DeptID.FieldName;
							break;
						}
					}
				}
			}	
            //遍历导入列
			foreach(ImportItem c in this._Import.Items)
			{
				ImportItem proxyImport=null;
				//枚举尚未加载时按ID加载，若为代理枚举则找出其关联的导入列
				if(c.Target.EnumID!=0&&c.Target.Enum==null)
				{
					c.Target.Enum=EnumDataAccess.GetEnumByID(c.Target.EnumID,this._context);
					if(c.Target.Enum is ProxyEnum)
					{
						foreach(ImportItem p in this._Import.Items)
						{
							if(p.Target.FieldName==c.Target.EnumField)
							{
								proxyImport=p;
								break;
							}
						}
					}
				}
				//如果是对人员类型进行导入，则需检查该列正确性
				if(c.Target.FieldName==DataField.EtypeID.FieldName
					||c.Target.FieldName==DataField.EtypeName.FieldName)
				{
					c.Target.FieldName=DataField.EtypeID.FieldName;
					for(int r=1;r<=this._Matrix.RowCount;r++)
					{
						object ov=this._Matrix[r,c.ColName];
						if(ov!=null)
						{
							string val=ov.ToString().Trim();
							EtypeData etype;
							if(!PowerTools.IsInteger(val))
							{
								etype=EtypeHelper.GetEtypeData(val);
							}
							else
								etype=EtypeHelper.GetEtypeData(int.Parse(val));
							if(etype==null)
							{
								errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",r,c.Target.FieldDesc,ov));
							}
							else
							{
								if(etype.ID>0)
									this._Matrix[r,c.ColName]=etype.ID.ToString();
								else
								{
									errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",r,c.Target.FieldDesc,ov));
								}
							}
						}
						else
						{
							errorMessages.Add(string.Format("第{0}行缺少列{1}",r,c.Target.FieldDesc));
						}
					}
				}
					//如果是对单位进行创建或修改，则需检查该列正确性
				else if (c.Target.FieldName == DataField.DeptID.FieldName
                    || c.Target.FieldName == DataField.SuperDepartment.FieldName
                    || c.Target.FieldName == DataField.DeptName.FieldName && this._Import.Target != DataTableCategoryEnum.Department)
				{
					DeptFixDS ds=DeptFixDS.GenerateDeptFixDS(this._context);
					for(int row=1;row<=this._Matrix.RowCount;row++)
					{
						object ov=this._Matrix[row,c.ColName];
						if(ov!=null)
						{
							string val=ov.ToString().Trim();
							// An empty parent department is stored as 0 and then passes the checks
							// below.
							if(val==""&&c.Target.FieldName==DataField.SuperDepartment.FieldName)
							{
								val="0";
								this._Matrix[row,c.ColName]="0";
							}
							if(!PowerTools.IsInteger(val))
							{
								val=ds.GetIDByName(val).ToString();
								// GetIDByName returns 0 for an unknown name. Parent departments
								// must exist. Other department values may be unknown only when
								// creating departments; for example, a new department named in a
								// create import is accepted.
								if(val=="0")
								{
									if(c.Target.FieldName==DataField.SuperDepartment.FieldName)
									{
										errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
									}
									else
									{
										if(!this._Create)
											errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
										if(this._Create&&this._Import.Target!=DataTableCategoryEnum.Department)
											errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
									}
								}
								else
								{
									this._Matrix[row,c.ColName]=val;
								}
							}
							else if(val!="0"&&ds.GetNameByID(int.Parse(val))=="")
							{
								if(c.Target.FieldName==DataField.SuperDepartment.FieldName)
								{
									errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
								}
								else
								{
									if(!this._Create)
										errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
									if(this._Create&&this._Import.Target!=DataTableCategoryEnum.Department)
										errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
								}
							}
						}
						else
						{
							errorMessages.Add(string.Format("第{0}行缺少列{1}",row,c.Target.FieldDesc));
						}
					}
				}
			//如果是对部门档案进行创建或修改，则需检查该列正确性
			else if(c.Target.FieldName==DataField.SecID.FieldName
					||c.Target.FieldName==DataField.SuperSection.FieldName
					||c.Target.FieldName==DataField.SecName.FieldName
					&&this._Import.Target!=DataTableCategoryEnum.Section)
			{
				if(colDept=="")  //无单位信息
				{
					errorMessages.Add("处理部门信息必须提供相应单位信息");
				}
				else
				{
					DeptFixDS deptds=DeptFixDS.GenerateDeptFixDS(this._context);
					if(c.Target.FieldName!=DataField.SuperSection.FieldName)
						c.Target.FieldName=DataField.SecID.FieldName;
					for(int row=1;row<=this._Matrix.RowCount;row++)
					{
						object ov=this._Matrix[row,c.ColName];
						if(ov!=null)
						{
							string val=ov.ToString().Trim();

							string deptVal=Convert.ToString(this._Matrix[row,colDept]);
							int deptID=0;
							if(PowerTools.IsInteger(deptVal))
								deptID=int.Parse(deptVal);
							else
								deptID=deptds.GetIDByName(deptVal);
							SecDS ds=SecDS.GenerateSecDS(deptID,this._context);
							if(!PowerTools.IsInteger(val))
							{
								// An empty section is stored as 0.
								if(val=="")
								{
									val="0";
									this._Matrix[row,c.ColumnName]="0";
								}
								else
								{
									val=ds.GetIDByName(val).ToString();
									if(val=="0")
									{
										// An unknown section name is an error unless sections are
										// being created; continue leaves the cell unchanged.
										if(!this._Create||this.Import.Target!=DataTableCategoryEnum.Section)
										{
											errorMessages.Add(string.Format("第{0}行列{1}值:{2}不合法",row,c.Target.FieldDesc,ov));
											continue;
										}
									}
									this._Matrix[row,c.ColumnName]=val;
								}
							}
							else if(ds.GetNameByID(int.Parse(val))=="") //未找到
							{
								if(!this._Create) //非新建
								{
									Section newSec=new Section(deptID,int.Parse(val));
									newSec.New=true;
									newSec.SetEnv(this,this._Update,this._WorkingDate);
									newSec.BeginUpdate();
									newSec[DataField.SecName]=int.Parse(val);
									newSec[DataField.SuperSection]=0;
									newSec.EndUpdate();
								}
							}

						}
						else
						{
							errorMessages.Add(string.Format("第{0}行缺少列{1}",row,c.Target.FieldDesc));
						}
					}
				}
			}
					//其余情况，如果对应的是枚举类型，则将导入枚举类型的名称转换成枚举ID，即转换成标准值
				else
				{
					for(int row=1;row<=this._Matrix.RowCount;row++)
					{
						Object ovalue=this._Matrix[row,c.ColName];
						// Null, DBNull and empty cells are skipped here; for numeric fields they
						// become 0 in the else branch.
						if(ovalue!=null&&ovalue!=DBNull.Value&&ovalue.ToString()!="")
						{
							string val=ovalue.ToString().Trim();
							if(c.Target.DataType==SupportedType.Int)
							{
								//如果类型为整型，则将文字表示的布尔值转换成0或1
								if(string.Compare(val,"yes",true)==0||string.Compare(val,"true",true)==0||string.Compare(val,"是",true)==0||string.Compare(val,"真",true)==0)
								{
									this._Matrix[row,c.ColName]="1";
									val="1";
								}
								if(string.Compare(val,"no",true)==0||string.Compare(val,"false",true)==0||string.Compare(val,"否",true)==0||string.Compare(val,"假",true)==0)
								{
									this._Matrix[row,c.ColName]="0";
									val="0";
								}
							}
							if(c.Target.Enum!=null)  //是枚举，我们将其转换成枚举对应的ID值
							{

								// A proxy enum is matched only when its key column exists and
								// SetProxyKey accepts this row's key; otherwise the value is left
								// as it is.
								if(!(c.Target.Enum is ProxyEnum)
									||proxyImport!=null)
								{
									Salary.Common.Enum.Enum currentEnum = null;
									if(!(c.Target.Enum is ProxyEnum))
										currentEnum=c.Target.Enum;
									else
									{
										if(proxyImport!=null)
										{
											object proxyImportValue=this._Matrix[row,proxyImport.ColName];
											if(proxyImportValue!=null
												&&!(proxyImportValue is DBNull)
												&&((ProxyEnum)c.Target.Enum).SetProxyKey(proxyImportValue.ToString(),_context))
												currentEnum=c.Target.Enum;
										}
									}
									if(currentEnum!=null)
									{
										int innerCount;
										// A value matches an entry by its ID text or its trimmed
										// name and is replaced by the ID; no match adds an error.
										for(innerCount=0;innerCount<c.Target.Enum.Count;innerCount++)
										{
											if(val==c.Target.Enum[innerCount].ID.ToString().Trim()
												||val==c.Target.Enum[innerCount].Name.Trim())
											{
												val=c.Target.Enum[innerCount].ID.ToString();
												this._Matrix[row,c.ColName]=val;
												break;
											}
										}
										if(innerCount==c.Target.Enum.Count)  //未找到
										{
											val="0";
											errorMessages.Add(string.Format("第{0}行列{1}值{2}不在合法的标准值范围内",row,c.Target.FieldDesc,ovalue));
										}
									}
								}

							}
						}
						else
						{
							if(c.Target.DataType==SupportedType.Int||c.Target.DataType==SupportedType.Decimal)
								this._Matrix[row,c.ColName]="0";
						}

					}
				}
			}

			return (string[])errorMessages.ToArray(typeof(string));
		}
		#endregion
		#region ICommandCaller 成员
		/// <summary>
		/// The import's name serves as the caller description.
		/// </summary>
		public string CallerDescription
		{
			get {return _Import.Name;}
		}

		public ICommandCallerStyle CallerStyle
		{
			get {return ICommandCallerStyle.DataImporter;}
		}

		public string CallerID
		{
            get { return ""; }
		}

		#endregion

        public abstract bool Execute();
        public System.Xml.XmlElement ExeInfoContainer
        {
            get { return _ExeInfo.XmlElement; }
        }
        public ImportExeInfo ExeInfo
        {
            get
            {
                return (ImportExeInfo)_ExeInfo;
            }
        }
    }
}
