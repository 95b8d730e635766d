/*
 * Holds one batch edit of an extension-property table as a typed DataSet and applies it to
 * employees. The DataSet has a single header row with child rows: common items, plus formula
 * groups and parameter groups. Each group is keyed by its condition text and holds items that name
 * table columns by field Desc. The constructors that take a table and item name load the
 * definition from an XML resource file (or start a fresh header), and Save writes it back. Execute
 * first requires Validate to pass, then runs SQL selects to collect per-employee values and writes
 * them into each employee's extension property rows.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

using Fetch.Common;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.DataSqlHelper;
using Salary.Common.Expression;
using Salary.Common.Etype;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.DataConfig.Field;

using Salary.SystemFramework;
using Salary.Rule.Parameter;

namespace Salary.DataModi.ExtPropertyBatchModi
{
	/// <summary>
	/// Implements ICommandCaller, so it reports a low caller style and a description, and carries
	/// an optional XML container that Execute passes to each ExtProperty.
	/// </summary>
	[Serializable()]
	public class ExtPropBatchModi:ICommandCaller
	{
		/// <summary>
		/// Stores the employee-type selection as its string form in batch_etype; assigning null
		/// stores "*0", the same value written into a freshly created header.
		/// </summary>
		public EtypeSelection ES
		{
			get
			{
				return new EtypeSelection(EPBM.batch_etype);
			}
			set
			{
				if(value!=null)
					EPBM.batch_etype=value.ToString();
				else
					EPBM.batch_etype="*0";
			}
		}

		/// <summary>
		/// This header row is null until Load has read a file or added a row, so every member that
		/// goes through EPBM needs an instance built with a table and item name.
		/// </summary>
		public DSExtBatchModi.EPBMRow EPBM
		{
			get
			{
				if(ds.EPBM.Rows.Count>0)
					return ds.EPBM[0];
				else return null;
			}
		}
	
		public string Description
		{
			get{return EPBM.description;}
			set{EPBM.description=value;}
		}

		/// <summary>
		/// Formulas, Parameters and CommonItems return the header's child rows; each call builds a
		/// new array.
		/// </summary>
		public DSExtBatchModi.FormulaRow[] Formulas
		{
			get
			{
				return EPBM.GetFormulaRows();
			}
		}

		public DSExtBatchModi.ParameterRow[] Parameters
		{
			get
			{
				return EPBM.GetParameterRows();
			}
		}

		public DSExtBatchModi.CommonItemRow[] CommonItems
		{
			get
			{
				return EPBM.GetCommonItemRows();
			}
		}

	
		/// <summary>
		/// Matches the condition text exactly and uses the first match; returns an empty array, not
		/// null, when no group matches.
		/// </summary>
		public DSExtBatchModi.ParameterItemRow[] GetParameterItems(string condition)
		{
			DSExtBatchModi.ParameterRow[] list=EPBM.GetParameterRows();
			for(int i=0;i<list.Length;i++)
				if(list[i].condition==condition)
					return list[i].GetParameterItemRows();
			return new DSExtBatchModi.ParameterItemRow[0];
		}

		public DSExtBatchModi.FormulaItemRow[] GetFormulaItems(string condition)
		{
			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=0;i<list.Length;i++)
				if(list[i].condition==condition)
					return list[i].GetFormulaItemRows();
			return new DSExtBatchModi.FormulaItemRow[0];
		}


		/// <summary>
		/// 对应的扩展属性
		/// </summary>
		public ExtTable table=new ExtTable();

		/// <summary>
		/// 批量修改条目
		/// </summary>
		public string item_name="";		

		/// <summary>
		/// The XML files read by Load and written by Save are this DataSet's serialized form.
		/// </summary>
		private DSExtBatchModi ds=new DSExtBatchModi();
		/// <summary>
		/// Only Execute adds to this list and nothing here clears it, so messages accumulate across
		/// calls.
		/// </summary>
		private ArrayList errMsg=new ArrayList();

		/// <summary>
		/// 批量修改时的补充模式，否则为直接修改模式
		/// 补充模式一在员工该扩展属性存在时为其赋值，否则忽略
		/// 直接模式是未存在的扩展属性项也赋值
		/// </summary>
		public bool SupplementMode=true;		

		/// <summary>
		/// Leaves the DataSet without a header row, so EPBM is null and members that dereference it
		/// fail.
		/// </summary>
		public ExtPropBatchModi()
		{
			
		}
	
		/// <summary>
		/// Looks the file up with an empty login name; an empty item_name skips loading and leaves
		/// no header row.
		/// </summary>
		public ExtPropBatchModi(ExtTable _table,string _item_name)
		{
			table=_table;
			item_name=_item_name;
			Load();
		}

		/// <summary>
		/// Same as above, but resolves the file under the current login's name.
		/// </summary>
		public ExtPropBatchModi(ExtTable _table,string _item_name,Context context)
		{
			table=_table;
			item_name=_item_name;
			Load(context);
		}

		/// <summary>
		/// Checks that the items cover every column of the table exactly once, matching item
		/// col_name against field Desc. Common items fill a shared flag array, and each formula or
		/// parameter group starts from a copy of it, must not repeat a set column, and must end
		/// with every column set. Item names that match no field are ignored. Example: fields A, B
		/// and C with common item A; formula items B and C pass, items A and B fail because A
		/// repeats, and item B alone fails because C stays unset.
		/// </summary>
		public bool Validate()
		{
			DSExtBatchModi.CommonItemRow[] cms=EPBM.GetCommonItemRows();
			DSExtBatchModi.FormulaRow[] fms=EPBM.GetFormulaRows();
			DSExtBatchModi.ParameterRow[] pms=EPBM.GetParameterRows();

			// flag[j] marks field j as already assigned by a common item.
			bool[] flag=new bool[table.Fields.Count];
			for(int i=0;i<flag.Length;i++)
				flag[i]=false;
			for(int i=0;i<cms.Length;i++)
			{
				for(int j=0;j<table.Fields.Count;j++)
					if(table.Fields[j].Desc==cms[i].col_name)
					{
						if(flag[j]) //重复
							return false;
						flag[j]=true;
						break;
					}
			}
			for(int i=0;i<fms.Length;i++)
			{
				// Copying the flags means each group is checked only against the common items, not
				// against other groups.
				bool []flag1=new bool[table.Fields.Count];
				for(int j=0;j<table.Fields.Count;j++)
					flag1[j]=flag[j];
				DSExtBatchModi.FormulaItemRow[] list=fms[i].GetFormulaItemRows();
				for(int j=0;j<list.Length;j++)
				{
					for(int k=0;k<table.Fields.Count;k++)
						if(table.Fields[k].Desc==list[j].col_name)
						{
							if(flag1[k]) //重复
								return false;
							flag1[k]=true;
							break;
						}
				}
				for(int j=0;j<table.Fields.Count;j++)
					if(flag1[j]==false)  //没有全部包含
						return false;
			}
			for(int i=0;i<pms.Length;i++)    //参数
			{
				bool []flag1=new bool[table.Fields.Count];
				for(int j=0;j<table.Fields.Count;j++)
					flag1[j]=flag[j];

				DSExtBatchModi.ParameterItemRow[] list=pms[i].GetParameterItemRows();
				for(int j=0;j<list.Length;j++)
				{
					for(int k=0;k<table.Fields.Count;k++)
						if(table.Fields[k].Desc==list[j].col_name)
						{
							if(flag1[k]) //重复
								return false;
							flag1[k]=true;
							break;
						}
				}
				for(int j=0;j<table.Fields.Count;j++)
					if(flag1[j]==false)  //没有全部包含
						return false;
			}

			// With no groups, the common items alone must cover every column.
			if(pms.Length==0 && fms.Length==0)
			{
				for(int i=0;i<flag.Length;i++)
					if(flag[i]==false)
						return false;			
			}
			return true;
		}

		/// <summary>
		/// An empty result from FindResourceFile counts as not found, and then a new header row is
		/// built from the table and item names.
		/// </summary>
		private void Load()
		{
			if(item_name!="")
			{
                string strRelativeName = "扩展属性批量修改\\" + table.TableName + "\\" + item_name + ".xml";
                string strFileName = ApplicationConfiguration.FindResourceFile("", strRelativeName);
				if(strFileName!="")
					ds.ReadXml(strFileName);
				else
					ds.EPBM.AddEPBMRow(table.TableName,item_name,"","*0","");			
			}
		}

		private void Load(Context context)
		{
			if(item_name!="")
			{
                string strRelativeName = "扩展属性批量修改\\" + table.TableName + "\\" + item_name + ".xml";
                string strFileName = ApplicationConfiguration.FindResourceFile(context.Logon.LoginName, strRelativeName);
				if(strFileName != "")	
					ds.ReadXml(strFileName);
				else
					ds.EPBM.AddEPBMRow(table.TableName,item_name,"","*0","");			
			}
		}
		
		/// <summary>
		/// A blank or all-space item_name writes nothing.
		/// </summary>
		public void Save()
		{
			if(item_name.Trim()!="")
			{
                string strRelativeName = "扩展属性批量修改\\" + table.TableName + "\\" + item_name + ".xml";
                string strFileName = ApplicationConfiguration.GetResourceFileName(strRelativeName);

				ds.WriteXml(strFileName);
			}
		}

		public void Save(Context context)
		{
			if(item_name.Trim()!="")
			{
                string strRelativeName = "扩展属性批量修改\\" + table.TableName + "\\" + item_name + ".xml";
                string strFileName = ApplicationConfiguration.GetResourceFileName(context.Logon.LoginName, strRelativeName);

				ds.WriteXml(strFileName);
			}
		}

		/// <summary>
		/// Deletes the old file under the application file path, creating the table folder if it is
		/// absent. It then switches item_name and the header's batch_name to the new name and saves
		/// through the parameterless Save.
		/// </summary>
		public void ReName(string name)
		{
			string path=ApplicationConfiguration.ApplicationFilePath+"\\扩展属性批量修改\\"+table.TableName;
			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);
			if(System.IO.File.Exists(path+"\\"+item_name+".xml"))
				System.IO.File.Delete(path+"\\"+item_name+".xml");

			item_name=name;
			EPBM.batch_name=name;

			Save();
		}

		public void SetCondition(string condition)
		{
			EPBM.batch_condition=condition;
		}

		public void SetEtype(Salary.Common.Etype.EtypeSelection es)
		{
			EPBM.batch_etype=es.ToString();
		}

		/// <summary>
		/// The array is a snapshot, so each row is reached even while rows are being deleted.
		/// </summary>
		public void ClearCommonItems()
		{
			DSExtBatchModi.CommonItemRow[] list=EPBM.GetCommonItemRows();
			for(int i=list.Length-1;i>=0;i--)
				list[i].Delete();
		}

		/// <summary>
		/// 添加或修改公用项目
		/// </summary>
		/// <param name="item_name"></param>
		/// <param name="item_value"></param>
		public void SetCommonItem(string item_name,string item_value)
		{
			if(!IsValidExtColumn(item_name))
				return;
			DSExtBatchModi.CommonItemRow[] comlist=EPBM.GetCommonItemRows();
			for(int i=0;i<comlist.Length;i++)
			{
				if(comlist[i].col_name==item_name)
				{
					comlist[i].col_value=item_value;
					return;
				}
			}
			ds.CommonItem.AddCommonItemRow(item_name,item_value,EPBM);
		}
		
		/// <summary>
		/// 移除一个公用项目
		/// </summary>
		/// <param name="item_name"></param>
		public void DelCommonItem(string item_name)
		{
			DSExtBatchModi.CommonItemRow[] comlist=EPBM.GetCommonItemRows();
			for(int i=0;i<comlist.Length;i++)
			{
				if(comlist[i].col_name==item_name)
				{
					ds.CommonItem.RemoveCommonItemRow(comlist[i]);
					break;
				}
			}
		}
	
		/// <summary>
		/// Deletes whole parameter groups, including their items.
		/// </summary>
		public void ClearParameterItems()
		{
			DSExtBatchModi.ParameterRow[] list=EPBM.GetParameterRows();
			for(int i=list.Length-1;i>=0;i--)
				list[i].Delete();
		}

		/// <summary>
		/// 移除其中的一组参数
		/// </summary>
		/// <param name="condition"></param>
		public void DelParameter(string condition)
		{
			DSExtBatchModi.ParameterRow[] paralist=EPBM.GetParameterRows();
			for(int i=0;i<paralist.Length;i++)
			{
				if(paralist[i].condition==condition)
				{					
					ds.Parameter.RemoveParameterRow(paralist[i]);
					break;
				}
			}
		}

		/// <summary>
		/// 添加或修改其中的一组参数
		/// </summary>
		/// <param name="param_id"></param>
		/// <param name="condition"></param>
		/// <param name="desc"></param>
		public void SetParameter(int param_id,string condition,string div1,string div2,
			string div3,string div4,string desc)
		{			
			DSExtBatchModi.ParameterRow[] paralist=EPBM.GetParameterRows();
			for(int i=0;i<paralist.Length;i++)
			{
				if(paralist[i].condition==condition)
				{					
					paralist[i].param_id=param_id;
					paralist[i].condition=condition;
					paralist[i].decsription=desc;

					paralist[i].div1=div1;
					paralist[i].div2=div2;
					paralist[i].div3=div3;
					paralist[i].div4=div4;
					return;
				}
			}
			ds.Parameter.AddParameterRow(param_id,condition,div1,div2,div3,div4,desc,EPBM);
		}

		/// <summary>
		/// Only the parameter id changes; a condition with no group is ignored.
		/// </summary>
		public void ChangeParameter(string condition,int new_id)
		{
			DSExtBatchModi.ParameterRow[] paralist=EPBM.GetParameterRows();
			for(int i=0;i<paralist.Length;i++)
			{
				if(paralist[i].condition==condition)
				{					
					paralist[i].param_id=new_id;
					break;
				}
			}
		}

		/// <summary>
		/// 添加或修改对应的参数中的项目
		/// 在已有的项目中按属性名称查找，找到则设置新的值，否则增加
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="item_name"></param>
		/// <param name="item_value"></param>
		public void SetParameterItem(string condition,string item_name,string item_value)
		{			
			if(!IsValidExtColumn(item_name))
				return;

			DSExtBatchModi.ParameterRow[] paralist=EPBM.GetParameterRows();
			for(int i=0;i<paralist.Length;i++)
			{				
				if(paralist[i].condition==condition)
				{					
					DSExtBatchModi.ParameterItemRow[] itemlist=paralist[i].GetParameterItemRows();	
					for(int j=0;j<itemlist.Length;j++)
						if(itemlist[j].col_name==item_name)   //在已有的项目中找到
						{
							itemlist[j].col_value=item_value;
							return;
						}
					ds.ParameterItem.AddParameterItemRow(item_name,item_value,paralist[i]);
					break;
				}
			}
		}

		public void DelParameterItem(string condition,string item_name)
		{
			DSExtBatchModi.ParameterRow[] paralist=EPBM.GetParameterRows();
			for(int i=0;i<paralist.Length;i++)
			{				
				if(paralist[i].condition==condition)
				{					
					DSExtBatchModi.ParameterItemRow[] itemlist=paralist[i].GetParameterItemRows();	
					for(int j=0;j<itemlist.Length;j++)
						if(itemlist[j].col_name==item_name)   //在已有的项目中找到
						{
							ds.ParameterItem.RemoveParameterItemRow(itemlist[j]);
							return;
						}
				}
			}
		}

		/// <summary>
		/// Deletes whole formula groups, not only their items.
		/// </summary>
		public void ClearFormulaItems()
		{
			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=list.Length-1;i>=0;i--)
				list[i].Delete();
		}	

		/// <summary>
		/// 移除一条计算公式
		/// </summary>
		/// <param name="condition"></param>
		public void DelFormula(string condition)
		{
			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=0;i<list.Length;i++)
			{
				if(list[i].condition==condition)
				{
					ds.Formula.RemoveFormulaRow(list[i]);
					break;
				}
			}
		}

		/// <summary>
		/// An existing condition only gets its description updated, so conditions stay unique.
		/// </summary>
		public void AddFormula(string condition,string desc)
		{
			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=0;i<list.Length;i++)
			{
				if(list[i].condition==condition)
				{
					list[i].decsription=desc;
					return;
				}
			}
			ds.Formula.AddFormulaRow(condition,desc,EPBM);
		}

		/// <summary>
		/// Renames only the first matching group; if newC already belongs to another group, lookups
		/// by condition then find whichever comes first.
		/// </summary>
		public void ChangeFormula(string oldC,string newC)
		{
			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=0;i<list.Length;i++)
			{
				if(list[i].condition==oldC)
				{
					list[i].condition=newC;
					break;
				}
			}		
		}

		/// <summary>
		/// 设置公式项目
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="item_name"></param>
		/// <param name="item_value"></param>
		public void SetFormulaItem(string condition,string item_name,string item_value)
		{
			if(!IsValidExtColumn(item_name))
				return;

			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=0;i<list.Length;i++)
			{
				if(list[i].condition==condition)
				{
					DSExtBatchModi.FormulaItemRow[] rows=list[i].GetFormulaItemRows();
					for(int j=0;j<rows.Length;j++)
						if(rows[j].col_name==item_name)
						{
							rows[j].col_value=item_value;
							return;
						}
					ds.FormulaItem.AddFormulaItemRow(item_name,item_value,list[i]);
					return;
				}
			}

			//如果没有找到
			DSExtBatchModi.FormulaRow row=ds.Formula.AddFormulaRow(condition,"",EPBM);
			ds.FormulaItem.AddFormulaItemRow(item_name,item_value,row);
		}
		/// <summary>
		/// Searches only the first group with the condition.
		/// </summary>
		public void DelFormulaItem(string condition,string item_name)
		{
			DSExtBatchModi.FormulaRow[] list=EPBM.GetFormulaRows();
			for(int i=0;i<list.Length;i++)
			{
				if(list[i].condition==condition)
				{
					DSExtBatchModi.FormulaItemRow[] rows=list[i].GetFormulaItemRows();
					for(int j=0;j<rows.Length;j++)
						if(rows[j].col_name==item_name)
						{
							ds.FormulaItem.RemoveFormulaItemRow(rows[j]);
							return;
						}
					break;
				}
			}
		}
	

		public string[] ErrorMessage
		{
			get
			{
				return (string[])errMsg.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Narrows the runtime info to the selected employee types and the batch condition. It then
		/// runs one query per formula group, one per usable parameter group, or a single query when
		/// there are neither. Each result row becomes a dictionary of emp_id plus column name to
		/// value, and every dictionary is written into that employee's extension property. Returns
		/// false only when Validate fails.
		/// </summary>
		public bool Execute(RuntimeInfo info, Context context)
		{
			if(!Validate())
			{
				errMsg.Add("定义错误");
				return false;
			}

			ArrayList assign_list=new ArrayList();

			//首先确定约束条件
			info=info.Clone();
			info.EC=info.EC.And(ES.AllEtypes);
			WhereBuilder wb=new WhereBuilder();
			wb.AddAnd(info.Clause(context));
			// The combined clause becomes where_prefix, the base of every query below.
			wb.AddAnd(new Expression(EPBM.batch_condition).ToSql(context));

			//公共项目
			DSExtBatchModi.CommonItemRow[] comlist=EPBM.GetCommonItemRows();
			//公式项目
			DSExtBatchModi.FormulaRow[] fmlist=EPBM.GetFormulaRows();
			//参数项目
			DSExtBatchModi.ParameterRow[] paralist=EPBM.GetParameterRows();

			//构建查询条件
			string where_prefix=wb.ToString();

			//首先获得通用的select语句的值
			string select_sql="distinct emp_id";

			for(int i=0;i<comlist.Length;i++)
			{
				Expression ex=new Expression(comlist[i].col_value);
				// Each common value is an expression converted to SQL and aliased by the column
				// Desc, which becomes the dictionary key.
				select_sql+=","+ex.ToSql(context)+" as "+comlist[i].col_name+" ";
			}

			//如果有公式
			if(fmlist.Length>0)
			{
				for(int i=0;i<fmlist.Length;i++)
				{
					// A fresh copy per group keeps one group's formula columns out of the next
					// group's query.
					string select_sql1=select_sql;
					wb.Clear();
					wb.AddAnd(where_prefix);
					wb.AddAnd(new Expression(fmlist[i].condition).ToSql(context));
					
					//加入公式项目
					DSExtBatchModi.FormulaItemRow[] fmitemlist=fmlist[i].GetFormulaItemRows();
					for(int j=0;j<fmitemlist.Length;j++)
					{
						Expression ex=new Expression(fmitemlist[j].col_value);
						select_sql1+=","+ex.ToSql(context)+" as "+fmitemlist[j].col_name+" ";
					}
					
					//形成关联
					TableClause tc=new TableClause();
					tc.AddTable(wb.ToString());
					tc.AddTable(select_sql1);
					wb.AddAnd(tc.BuildRelationSql());
					wb.AddAnd(tc.BuildTimeSql(info.Time,context));
					wb.AddAnd(tc.BuildVersionSql(info.Time,context));

					string sql=tc.AttachFieldPrefix("select "+select_sql1+" from "+tc.FromTableString(info.Time,context)+wb.EndString());

					context.ExecuteReader(sql);
					while(context.Reader.Read())
					{
						ListDictionary datarow=new ListDictionary();
						datarow["emp_id"]=context.Reader.GetInt32(0);
						// Positions follow the select list: common item j at j+1, formula item k
						// at k+comlist.Length+1. Example: two common items and one formula item
						// put emp_id at 0, the common items at 1 and 2, and the formula item at 3.
						for(int j=0;j<comlist.Length;j++)
							datarow[comlist[j].col_name]=context.Reader[j+1];
						for(int k=0;k<fmitemlist.Length;k++)
							datarow[fmitemlist[k].col_name]=context.Reader[k+comlist.Length+1];
						assign_list.Add(datarow);
					}
					context.Reader.Close();
				}
			}

			//如果有参数
			if(paralist.Length>0)
			{
				for(int i=0;i<paralist.Length;i++)
				{
					// A group is skipped without a message when its parameter or an instance for
					// the current time is missing; only the first instance found is used.
					Parameter param=ParameterDataAccess.SearchByID(paralist[i].param_id,context);
					if(param==null)
						continue;
					ParameterInstance param_ins=null;
					ParameterInstance[] inslist=ParameterInstanceDataAccess.SearchByParameter(param,new TimeScope(context),context);
					if(inslist.Length>0)
						param_ins=inslist[0];
					if(param_ins==null)
						continue;	

					string select_sql1=select_sql;

					wb.Clear();
					wb.AddAnd(where_prefix);
					wb.AddAnd(new Expression(paralist[i].condition).ToSql(context));

					//构建 div 条件
					if(paralist[i].div1!="")
					{
						wb.AddAnd("div_1="+paralist[i].div1);
						if(paralist[i].div2!="")
						{
							wb.AddAnd("div_2="+paralist[i].div2);
							if(paralist[i].div3!="")
							{
								wb.AddAnd("div_3="+paralist[i].div3);
								if(paralist[i].div4!="")
									wb.AddAnd("div_4="+paralist[i].div4);
							}
						}
					}

					//加入参数项目
					DSExtBatchModi.ParameterItemRow[] paritemlist=paralist[i].GetParameterItemRows();
					for(int j=0;j<paritemlist.Length;j++)
					{
						string val_name="";
						// Maps the item's value, a parameter value name, to the 1-based column
						// val_k. Example: a match at index 1 gives val_2. An item whose name
						// matches no value adds no column.
						for(int k=0;k<param.Vals.Count;k++)
							if(param.Vals[k].Name==paritemlist[j].col_value)
							{
								val_name="val_"+(k+1);
								break;
							}
							
						if(val_name!="")
						{							
							select_sql1+=","+val_name+" as "+paritemlist[j].col_name+" ";
						}
					}
					
					//形成关联
					TableClause tc=new TableClause();
					tc.AddTable(wb.ToString());
					tc.AddTable(select_sql1);
					wb.AddAnd(tc.BuildRelationSql());
					wb.AddAnd(tc.BuildTimeSql(info.Time,context));
					wb.AddAnd(tc.BuildVersionSql(info.Time,context));

					// The parameter instance table is added to the FROM list by name.
					string sql=tc.AttachFieldPrefix("select "+select_sql1+" from "+tc.FromTableString(info.Time,context)+","+param_ins.TblName+wb.EndString());

					context.ExecuteReader(sql);
					while(context.Reader.Read())
					{
						ListDictionary datarow=new ListDictionary();
						datarow["emp_id"]=context.Reader.GetInt32(0);
						for(int j=0;j<comlist.Length;j++)
							datarow[comlist[j].col_name]=context.Reader[j+1];
						// Parameter columns are read by their reader names rather than by item
						// position, because unmatched items add no column.
						for(int k=comlist.Length+1;k<context.Reader.FieldCount;k++)
							datarow[context.Reader.GetName(k)]=context.Reader[k];
						assign_list.Add(datarow);
					}
					context.Reader.Close();
				}
			}

			//如果既没有参数也没有公式
			if(paralist.Length==0 && fmlist.Length==0)
			{
				string select_sql1=select_sql;

				TableClause tc=new TableClause();
				tc.AddTable(where_prefix);
				tc.AddTable(select_sql1);
				wb.AddAnd(tc.BuildRelationSql());
				wb.AddAnd(tc.BuildTimeSql(info.Time,context));
				wb.AddAnd(tc.BuildVersionSql(info.Time,context));

				string sql=tc.AttachFieldPrefix("select "+select_sql1+" from "+tc.FromTableString(info.Time,context)+wb.EndString());

				context.ExecuteReader(sql);
				while(context.Reader.Read())
				{
					ListDictionary datarow=new ListDictionary();
					datarow["emp_id"]=context.Reader.GetInt32(0);
					for(int j=0;j<comlist.Length;j++)
						datarow[comlist[j].col_name]=context.Reader[j+1];
					assign_list.Add(datarow);
				}
				context.Reader.Close();
			}

			//获得了原始数据
			//所有的select  语句已经完成

			//将所有的数据都写入到相应员工的扩展属性
			for(int i=0;i<assign_list.Count;i++)
			{
				ListDictionary dictionary=(ListDictionary)assign_list[i];

				ExtProperties ext=new ExtProperties((int)dictionary["emp_id"],context);
				ExtProperty prop=new ExtProperty(ext,table,context);
				if(ExeInfoContainer!=null)
					prop.SetExeInfo(ExeInfoContainer);

				//排序检索
				int sort_index=prop.getSortIndex(dictionary);

				if(prop.Select("sort_index ="+sort_index) > 0 )
				{
					prop.First();
					for(int j=0;j<prop.ExtTable.Fields.Count;j++)
						if(!dictionary.Contains(prop.ExtTable.Fields[j].Name) &&
							!dictionary.Contains(prop.ExtTable.Fields[j].Desc))  //修改的是名称
							dictionary[prop.ExtTable.Fields[j].Name]=prop[prop.ExtTable.Fields[j].Name];  //得到原始值
				}
				if(SupplementMode)
					prop.AcceptSingleListDictionaryIfNotExist(dictionary,context);
				else
					prop.AcceptSingleListDictionary(dictionary,context);

				// Each employee is saved as soon as it is processed, not collected into a single
				// final save.
				prop.SaveDirect(context);
			}
			return true;
		}
		
		/// <summary>
		/// Item column names are field Desc values, not Name; the Set*Item methods and
		/// SetCommonItem use this check to reject unknown columns.
		/// </summary>
		private bool IsValidExtColumn(string item_name)
		{
			for(int i=0;i<table.Fields.Count;i++)
				if(table.Fields[i].Desc==item_name)
					return true;
			return false;
		}	

		#region ICommandCaller 成员
		public Salary.DataAccess.ICommandCallerStyle CallerStyle 
		{
			get
			{
				return Salary.DataAccess.ICommandCallerStyle.Low;
			}
		}
    
		public string CallerDescription
		{
			get
			{
				return "批量修改";
			}
		}
    
		/// <summary>
		/// When set, Execute hands this element to each ExtProperty through SetExeInfo.
		/// </summary>
		public XmlElement ExeInfoContainer
		{
			get { return exeInfoContainer; }
			set { exeInfoContainer = value; }
		}

		/// <summary>
		/// Excluded from serialization, so a deserialized instance has this field null.
		/// </summary>
		[NonSerialized()]
		private XmlElement exeInfoContainer = null;		
		#endregion
	}
}
