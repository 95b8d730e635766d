/*
 * Base for running an import: it holds the definition, a matrix of imported cells addressed by row
 * (from 1) and column name, runtime info, working date and context, and leaves the writing itself
 * to Execute in subclasses. The first constructor checks write permission and the target table,
 * recording the outcome in Runable and ErrorMessages; the second only takes an externally managed
 * Update and its context. Init narrows the employee groups, creates an Update when none was given,
 * builds the execution info and, if no errors are recorded yet, loads field details, rechecks the
 * target and runs CheckData. CheckData rewrites matrix cells in place, turning employee,
 * department, section, yes/no and coded-value names into ids, and returns each problem as a
 * message.
 */
using System;
using Salary.Common;
using Salary;
using Salary.DataAccess;
using Salary.Common.Etype;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Context;
using System.Xml;
using Salary.Common.ExecuteInfo;
using Salary.Common.Enum;
using Fetch.Common;
using System.Collections;
using Salary.Purview;
namespace Salary.DataModi.Import
{
	public abstract class ImportExecutorBase:ICommandCaller
	{
		protected Import _Import;
		protected IMatrix _Matrix;
		protected Context _context;
		protected RuntimeInfo _Info;
		protected TimeScope _WorkingDate;
		/// <summary>
		/// Create mode changes how CheckData treats department and section values it cannot find;
		/// it starts false.
		/// </summary>
		protected bool _Create
		{
			get
			{
				return __Create;
			}
			set
			{
				__Create = value;
			}
		}

		/// <summary>
		/// 是否执行成功，如果不可执行请重新初始化
		/// </summary>
		public bool Runable
		{
			get{return runable;}
		}

		public Import Import
		{
			get{return _Import;}
		}
		private bool __Create = false;
		private bool runable = false;
		/// <summary>
		/// An empty array means no errors so far; Init only loads details and checks data while it
		/// is still empty.
		/// </summary>
		public string[] ErrorMessages = new string[0];
		/// <summary>
		/// True when Init had to build its own Update because none was supplied.
		/// </summary>
		protected bool _LocalUpdate = false;
		protected Update _Update = null;
		protected ExecuteInfoBase _ExeInfo = null;

		/// <summary>
		/// 构造器
		/// </summary>
		/// <param name="import"></param>
		/// <param name="info"></param>
		/// <param name="workingDate"></param>
		/// <param name="matrix"></param>
		/// <param name="exeInfoContainer"></param>
		/// <param name="context"></param>
		public ImportExecutorBase(Import import,
			RuntimeInfo info,
			TimeScope workingDate,
			IMatrix matrix,
			XmlElement exeInfoContainer,
			Context context)
		{
			this._context = context;
			this._Info = info;
			this._Matrix = matrix;
			// Permission comes first; on failure the messages list the fields lacking write ('w')
			// rights and construction stops with Runable false.
			runable = import.CheckPurview(this._Info,context);
			if(!runable)
			{
				ErrorMessages = PurviewManager.FieldPurviewString(import.PurviewLack,'w');
				return ;
			}

			// CheckTarget can also set Import.Target as it runs.
			runable = import.CheckTarget();
			if(!runable)
			{
				ErrorMessages = new string[]{"数据导入定义错误，不能同时修改多张表"};
				return ;
			}

			
			
		}

		/// <summary>
		/// 受外部管理的构造过程
		/// </summary>
		/// <param name="import"></param>
		/// <param name="info"></param>
		/// <param name="workingDate"></param>
		/// <param name="matrix"></param>
		/// <param name="exeInfoContainer"></param>
		/// <param name="update"></param>
		public ImportExecutorBase(Import import,
			RuntimeInfo info,
			TimeScope workingDate,
			IMatrix matrix,
			XmlElement exeInfoContainer,
			Update update)
		{
			// Only the Update and its context are set here; Runable stays false and the other
			// fields are left for Init.
			this._Update = update;
			this._context = update.Context;
		}
		protected virtual void Init(Import import,
			RuntimeInfo info,
			TimeScope workingDate,
			IMatrix matrix,
			XmlElement exeInfoContainer)
		{
			_Info = info.Clone();
			EtypeSelection es = new EtypeSelection(import,_context);
			// The condition is combined through And with all groups the import selects; if nothing
			// remains, Init reports that the import does not fit the current run.
			_Info.EC = _Info.EC.And(es.AllEtypes);

			if (_Update == null)
			{
				_LocalUpdate = true;
				// Built from the caller's info.EC, not from the narrowed _Info.EC.
				_Update = new Update(this._context,info.EC);
			}

			_Import = import;
			// Only the start date of the supplied scope is carried into the working scope.
			_WorkingDate = new TimeScope(workingDate.FromDate,_context);

			//Reading matrix
			_Matrix = matrix;
			
			_ExeInfo = GetExeInfo(exeInfoContainer);
		
			if(ErrorMessages.Length == 0)
			{
				if(_Info.EC.Count>0)
				{
					import.GetFieldDetail(_Info.EC[0],_WorkingDate,_context);
					if(!import.CheckTarget())
					{
						ErrorMessages = new string[]{"不能同时对多张表进行数据导入"};
						return ;
					}
					// Data errors replace the message list.
					ErrorMessages = CheckData(); //CheckData
				}
				else
					ErrorMessages = new string[]{"导入不适用于当前运行要求"};						
			}		
		}

		protected abstract ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer);

		#region ICommandCaller 成员
		public string CallerDescription
		{
			get
			{
				return _Import.Name;
			}
		}

		public ICommandCallerStyle CallerStyle
		{
			get
			{
				return ICommandCallerStyle.Import;
			}
		}

		public string CallerID
		{
			get
			{
				return "";
			}
		}
		#endregion		

		/// <summary>
		/// 返回执行包含账套、时间、员工及其它信息子元素的文档片断(4.1)
		/// 如同其它调用者返回自身定义的文档一样，如果成功则返回的文档只有三个子元素,否则还包含错误信息
		/// </summary>
		public XmlElement ExeInfoContainer 
		{
			get
			{
				return _ExeInfo.XmlElement;
			}
		}

		public ImportExeInfo ExeInfo
		{
			get
			{
				// Cast without a check, so a GetExeInfo that returns another ExecuteInfoBase type
				// throws InvalidCastException here.
				return (ImportExeInfo) _ExeInfo;
			}
		}
		
		/// <summary>
		/// 待导入数据合法性检查
		/// </summary>
		/// <returns></returns>
		public virtual string[] CheckData()
		{
			// Collects messages for all rows rather than stopping at the first. secIDname records
			// the column holding the department, which section checks need because sections are
			// looked up within a department.
			ArrayList errors = new ArrayList();
			//另加部门和单位的检查
			string secIDname = "";

			foreach(ImportItem item in _Import.Items)
			{
				if(item.Target.FieldName == DataField.DeptID.FieldName)
				{
					secIDname = item.ColName;
					break;
				}
			}

			//如果是导入一个单位，不允许修改单位编码
			if (_Import.Target != DataTableCategoryEnum.DeptTurn_Tab && secIDname == "")
			{
				foreach(ImportItem item in _Import.Items)
				{
					if(item.Target.FieldName == DataField.DeptName.FieldName)
					{
						secIDname = item.ColName;
						// Renaming the item's field makes the department branch below resolve this
						// column to ids.
						item.Target.FieldName = DataField.DeptID.FieldName;
						break;
					}
				}
			}

			ArrayList limitedDeptIDs;
			ArrayList limitedEtypeIDs;
			// Comma-separated department ids the user may reach; an empty list means no limit.
			// Example: "3,5" lets 3 and 5 through and rejects 7.
			object logonValue = _context.Logon["LimitedDeptID"];
			if(logonValue != null)
				limitedDeptIDs = new ArrayList(logonValue.ToString().Trim().Split(','));
			else
				limitedDeptIDs = new ArrayList();
			logonValue = _context.Logon["LimitedEtypeID"];
			// "0" or a missing value means no limit on employee groups.
			if(logonValue != null && logonValue.ToString() != "0")
				limitedEtypeIDs = new ArrayList(logonValue.ToString().Trim().Split(','));
			else
				limitedEtypeIDs = new ArrayList();

			foreach(ImportItem importItem in _Import.Items)
			{
				ImportItem relateItem=null;
				// A coded field's value list is loaded on first use. For a proxy list, the item
				// whose field is the list's EnumField supplies each row's proxy key; relateItem is
				// found only when the list is loaded in this pass.
				if(importItem.Target.EnumID != 0 && importItem.Target.Enum == null)
				{
					importItem.Target.Enum = EnumDataAccess.GetEnumByID(importItem.Target.EnumID,_context);
					if(importItem.Target.Enum is ProxyEnum)
					{
						foreach(ImportItem relElement in _Import.Items)
						{
							if(relElement.Target.FieldName == importItem.Target.EnumField)
							{
								relateItem = relElement;
								break;
							}
						}
					}
				}

				// Employee columns accept a name or an integer id, and each good cell is replaced
				// by the id text. Empty cells, unknown values, ids of 0 or less and ids outside
				// the user's limit are reported.
				if(importItem.Target.FieldName == DataField.EtypeID.FieldName||importItem.Target.FieldName == DataField.EtypeName.FieldName)
				{
					importItem.Target.FieldName = DataField.EtypeID.FieldName;

					for(int row=1;row<=_Matrix.RowCount;row++)
					{
						object value = _Matrix[row,importItem.ColName];
						if(value != null)
						{
							string strValue = value.ToString().Trim();
							EtypeData ed;
							if(!PowerTools.IsInteger(strValue))
								ed = EtypeHelper.GetEtypeData(strValue);
							else
								ed = EtypeHelper.GetEtypeData(int.Parse(strValue));
							
							if(ed == null)
								errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
									row,importItem.Target.FieldDesc,value));
							else if(ed.ID>0)
							{
								string id = ed.ID.ToString();
								if(limitedEtypeIDs.Count > 0 && !limitedEtypeIDs.Contains(id))
									errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
										row,importItem.Target.FieldDesc,value));
								else
									_Matrix[row,importItem.ColName] = id;
							}	
							else
							{
								errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
									row,importItem.Target.FieldDesc,value));
							}
						}
						else
							errors.Add(string.Format("第{0}行缺少列{1}",row,importItem.Target.FieldDesc));
					}
				}
				else if(importItem.Target.FieldName == DataField.DeptID.FieldName || importItem.Target.FieldName == DataField.SuperDepartment.FieldName ||(importItem.Target.FieldName == DataField.DeptName.FieldName && _Import.Target != DataTableCategoryEnum.DeptTurn_Tab))
				{
					// Department and superior-department columns, including DeptName unless the
					// import targets DeptTurn_Tab, are resolved through a fresh DeptFixDS for this
					// item.
					DeptFixDS dd = DeptFixDS.GenerateDeptFixDS(_context);
					for(int row=1;row<=_Matrix.RowCount;row++)
					{
						object value = _Matrix[row,importItem.ColName];
						if(value != null)
						{
							string strValue = value.ToString().Trim();
							// An empty superior department becomes 0 in both the value and the
							// cell.
							if(strValue == "" && importItem.Target.FieldName == DataField.SuperDepartment.FieldName)
							{
								strValue="0";
								_Matrix[row,importItem.ColName]="0";
							}
							if(!PowerTools.IsInteger(strValue))
							{
								strValue = dd.GetIDByName(strValue).ToString();

								// Zero means the name was not found. That is always an error for a
								// superior department; for a department, the only case without an
								// error is create mode on DeptTurn_Tab.
								if(strValue == "0")
								{
									if(importItem.Target.FieldName == DataField.SuperDepartment.FieldName)
									{
										errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
											row,importItem.Target.FieldDesc,value));
									}
									else
									{
										if(!_Create)
										{
											errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
												row,importItem.Target.FieldDesc,value));
										}

										if(_Create && _Import.Target != DataTableCategoryEnum.DeptTurn_Tab)
										{
											errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
												row,importItem.Target.FieldDesc,value));
										}
									}
								}
								else if(limitedDeptIDs.Count > 0 && !limitedDeptIDs.Contains(strValue))
									errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
										row,importItem.Target.FieldDesc,value));
								else
									_Matrix[row,importItem.ColName] = strValue;
							}	
							else if(strValue !="0"&&dd.GetNameByID(int.Parse(strValue))=="")
							{
								if(importItem.Target.FieldName == DataField.SuperDepartment.FieldName)
								{
									errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
										row,importItem.Target.FieldDesc,value));
								}
								else
								{
									if(!_Create)
									{
										errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
											row,importItem.Target.FieldDesc,value));
									}

									if(_Create && _Import.Target != DataTableCategoryEnum.DeptTurn_Tab)
									{
										errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
											row,importItem.Target.FieldDesc,value));
									}
								}
							}
						}
						else
							errors.Add(string.Format("第{0}行缺少列{1}",row,importItem.Target.FieldDesc));
					}
				}
				else if(importItem.Target.FieldName == DataField.SecID.FieldName || importItem.Target.FieldName == DataField.SuperSection.FieldName ||(importItem.Target.FieldName == DataField.SecName.FieldName && _Import.Target != DataTableCategoryEnum.SecTurn_Tab))
				{
					// Without a department column no section can be resolved, so one message
					// replaces all row checks.
					if(secIDname=="")
						errors.Add("处理部门信息必须提供相应单位信息");
					else
					{
						DeptFixDS df = DeptFixDS.GenerateDeptFixDS(_context);
						if(importItem.Target.FieldName != DataField.SuperSection.FieldName)
							importItem.Target.FieldName = DataField.SecID.FieldName;
						for(int row=1;row<=_Matrix.RowCount;row++)
						{
							object value = _Matrix[row,importItem.ColName];
							if(value != null)
							{
								string strValue = value.ToString().Trim();
								//区别ID和名称
								string strSecID = Convert.ToString(_Matrix[row,secIDname]);
								int secid = 0;
								if(PowerTools.IsInteger(strSecID))
									secid = int.Parse(strSecID);
								else
								{
									secid = df.GetIDByName(strSecID);
								}
								// The department's access limit applies before any section lookup.
								if(limitedDeptIDs.Count > 0 && !limitedDeptIDs.Contains(secid.ToString()))
									errors.Add(string.Format("第{0}行列{1}值:{2}不合法",row,"单位ID",strSecID));
								else
								{
									SecDS sec = SecDS.GenerateSecDS(secid,_context);
									if(!PowerTools.IsInteger(strValue))
									{
										// An empty section becomes 0.
										if(strValue =="")
										{
											strValue="0";
											_Matrix[row,importItem.ColumnName]="0";
										}
										else
										{
											strValue = sec.GetIDByName(strValue).ToString();
											if(strValue == "0")
											{
												// An unknown section name is an error and the row is
												// skipped unless in create mode on SecTurn_Tab,
												// where "0" is written instead.
												if(! _Create || Import.Target!=DataTableCategoryEnum.SecTurn_Tab)
												{
													errors.Add(string.Format("第{0}行列{1}值:{2}不合法",
														row,importItem.Target.FieldDesc,value));
													continue;
												}
											}
											_Matrix[row,importItem.ColumnName] = strValue;
										}
									}
									else if(sec.GetNameByID(int.Parse(strValue))=="" && !_Create)
									{
										Section dt = new Section(secid,int.Parse(strValue));
										dt.New = true;
										dt.SetEnv(this,_Update,_WorkingDate);
										dt.BeginUpdate();
										dt[DataField.SecName] = int.Parse(strValue);
										dt[DataField.SuperSection]=0;
										dt.EndUpdate();
									}
								}
							}
							else
								errors.Add(string.Format("第{0}行缺少列{1}",row,importItem.Target.FieldDesc));
						}
					}
				}
				else
				{
					for(int row=1;row<=_Matrix.RowCount;row++)
					{
						object cellValue = _Matrix[row,importItem.ColName];
						// Null, DBNull and empty cells skip conversion; in Int and Decimal columns
						// they become "0".
						if(cellValue != null && cellValue != DBNull.Value && cellValue.ToString()!="")
						{
							string strValue = cellValue.ToString().Trim();
							if(importItem.Target.DataType == SupportedType.Int)
							{
								// Int columns also accept yes, true, 是 and 真 as 1, and no, false,
								// 否 and 假 as 0, ignoring case.
								if(String.Compare(strValue,"yes",true) == 0 || String.Compare(strValue,"true",true) == 0
									|| String.Compare(strValue,"是",true) == 0 || String.Compare(strValue,"真",true) == 0)
								{
									_Matrix[row,importItem.ColName] = "1";
									strValue = "1";
								}
								if(String.Compare(strValue,"no",true) == 0 || String.Compare(strValue,"false",true) == 0
									|| String.Compare(strValue,"否",true) == 0 || String.Compare(strValue,"假",true) == 0)
								{
									_Matrix[row,importItem.ColName] = "0";
									strValue = "0";
								}
							}
							// Coded values are checked for plain lists, and for proxy lists only
							// when a related key column exists.
							if(importItem.Target.Enum != null
								&&(!(importItem.Target.Enum is ProxyEnum) || relateItem!=null))
							{
								//替代型但代理字段没有设置代理关键字
								Salary.Common.Enum.Enum curEnum = importItem.Target.Enum;
								if (importItem.Target.Enum is ProxyEnum)
								{
									curEnum = null;
									if(relateItem!=null)
									{
										// Each row sets its own proxy key; when the key is missing
										// or not accepted, the row's value is left unchecked.
										object proxyKey = _Matrix[row,relateItem.ColName];
										if(proxyKey!=null && !(proxyKey is DBNull) && ((ProxyEnum)importItem.Target.Enum).SetProxyKey(proxyKey.ToString(),_context))
											curEnum = importItem.Target.Enum;
									}
								}
								if(curEnum != null)
								{
									int enumIndex;
									// A value matches an entry by id text or by name and the cell
									// becomes the id. Example: with entries (1, "A") and (2, "B"),
									// "B" becomes "2" and "C" is reported.
									for(enumIndex=0;enumIndex<importItem.Target.Enum.Count;enumIndex++)
									{
										if(strValue == importItem.Target.Enum[enumIndex].ID.ToString().Trim()
											|| strValue == importItem.Target.Enum[enumIndex].Name.Trim())
										{
											strValue = importItem.Target.Enum[enumIndex].ID.ToString();
											_Matrix[row,importItem.ColName] = strValue;
											break;
										}
									}
									if(enumIndex==importItem.Target.Enum.Count)
									{
										strValue = "0";
										errors.Add(string.Format("第{0}行列{1}值{2}不在合法的标准值范围内",
											row,importItem.Target.FieldDesc,cellValue));
									}
								}
							}
						}
						else if(importItem.Target.DataType == SupportedType.Int|| importItem.Target.DataType == SupportedType.Decimal)
						{
							this._Matrix[row,importItem.ColName] = "0";							
						}
					}
				}
			}
			// Empty when every row passed.
			return (string[])errors.ToArray(typeof(string));
		}

		/// <summary>
		/// Subclasses write the checked matrix and report success as a bool.
		/// </summary>
		public abstract bool Execute();
	}
}
