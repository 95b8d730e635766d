/*
 * Edits one batch-modification definition for an extension-property table and runs it against
 * employee data. The definition is held in a DSExtBatchModi, loaded from and saved to an XML
 * resource file named after the table and the item name. Every accessor goes through its first
 * batch row, so that row must exist before they are used. The editing methods find formula and
 * parameter rows by their condition string, and find item rows by a column name that must equal
 * some field's Desc. Execute first checks the definition with Validate, then builds one query per
 * formula or parameter, or a single query when there are neither. It gathers each result row as a
 * dictionary keyed by emp_id and column, and writes each dictionary through ExtProperty.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Collections.Specialized;
using Fetch.DatabaseAccess;
using Fetch.Common;
using Salary.Common;
using Salary.Common.DataSqlHelper;
using Salary.DataAccess;
using Salary.DataConfig.Field;
using Salary.Common.Field;
using Salary.Common.Etype;
using Salary.Common.Time;
using Salary.Common.Output;
using Salary.Common.Context;
using Salary.Rule.Parameter;
using Salary.Formula;
using Salary.Common.Expression;
using Salary.SystemFramework;

namespace Salary.DataModi.ExtPropertyBatchModi
{
	#region ExtPropBatchModi类
	[Serializable]
	/// <summary>
	/// 扩展属性批量修改类
	/// </summary>
	public class ExtPropBatchModi:ICommandCaller
	{
		#region 构造函数&析构函数
		/// <summary>
		/// Nothing is loaded here, so EPBM stays null until a batch row exists.
		/// </summary>
		public ExtPropBatchModi()
		{
			
		}

		/// <summary>
		/// 构造扩展属性批量修改对象
		/// </summary>
		/// <param name="_table"></param>
		/// <param name="_item_name"></param>
		public ExtPropBatchModi(ExtTable _table,string _item_name)
		{
			table=_table;
			item_name=_item_name;
			// Load builds the file path from both table and item_name, so both must be set before
			// it is called.
			Load();
		}

		public ExtPropBatchModi(ExtTable _table,string _item_name,Context context)
		{
			table=_table;
			item_name=_item_name;
			// This constructor differs only in looking the file up under the logon name from the
			// context.
			Load(context);
		}
		#endregion
		#region 公共属性
		/// <summary>
		/// 获取当前批量修改的扩展属性表对象
		/// </summary>
		public ExtTable table=new ExtTable();

		/// <summary>
		/// 批量修改项目名称
		/// </summary>
		public string item_name = "";

		/// <summary>
		/// 是否只补充不存在的数据
		/// </summary>
		public bool SupplementMode = true;

		/// <summary>
		/// 保存人员范围
		/// </summary>
		public EtypeSelection ES
		{
			get
			{
				// A new EtypeSelection is parsed from the stored string on every read, so changes
				// to the returned object are kept only if it is assigned back.
				return new EtypeSelection(EPBM.batch_etype);
			}
			set
			{
				if (value!=null)
				{
					EPBM.batch_etype=value.ToString();
				}
				else
				{
					// "*0" is also the value Load gives a newly created batch.
					EPBM.batch_etype="*0";
				}
			}

		}
		#endregion
		#region 内部属性
		/// <summary>
		/// 内部数据集对象
		/// </summary>
		DSExtBatchModi ds=new DSExtBatchModi();

		/// <summary>
		/// 获取当前对象对象的表示
		/// </summary>
		public DSExtBatchModi.EPBMRow EPBM
		{
			get
			{
				// Only the first batch row is used; any later rows are ignored.
				if(ds.EPBM.Count>0)
				return ds.EPBM[0];
				else
				return null;
			}
		}

		/// <summary>
		/// 扩展属性批量修改说明
		/// </summary>
		public string Description
		{
			get
			{
				// This goes through EPBM, so it throws NullReferenceException when no batch row
				// exists.
				return EPBM.description;
			}
			set
			{
				EPBM.description=value;
			}
		}

		/// <summary>
		/// 获取批量修改公式集合
		/// </summary>
		public DSExtBatchModi.FormulaRow[] Formulas
		{
			get
			{
				return EPBM.GetFormulaRows();
			}
		}

		/// <summary>
		/// 获取批量修改参数集合
		/// </summary>
		public DSExtBatchModi.ParameterRow[] Parameters
		{
			get
			{
				return EPBM.GetParameterRows();
			}
		}

		/// <summary>
		/// 获取默认修改公式集合
		/// </summary>
		public DSExtBatchModi.CommonItemRow[] CommonItems
		{
			get
			{
				return EPBM.GetCommonItemRows();
			}
		}

		/// <summary>
		/// 获取某个参数的定义集合
		/// </summary>
		/// <param name="condition">参数的条件</param>
		/// <returns></returns>
		public DSExtBatchModi.ParameterItemRow[] GetParameterItems(string condition)
		{
			// The first parameter whose condition string equals the argument exactly wins. An
			// empty array is returned when none matches.
			DSExtBatchModi.ParameterRow[] rows=EPBM.GetParameterRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					return rows[i].GetParameterItemRows();
				}
			}
			return new DSExtBatchModi.ParameterItemRow[0];

		}

		/// <summary>
		/// 获取某个公式的定义集合
		/// </summary>
		/// <param name="condition">公式的条件</param>
		/// <returns></returns>
		public DSExtBatchModi.FormulaItemRow[] GetFormulaItems(string condition)
		{
			DSExtBatchModi.FormulaRow[] rows=EPBM.GetFormulaRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					return rows[i].GetFormulaItemRows();
				}
			}
			return new DSExtBatchModi.FormulaItemRow[0];
		}


		ArrayList errMsg=new ArrayList();
		/// <summary>
		/// 检查当前定义的批量修改设置是否合法
		/// 合法的定义要求：
		/// 1。所有列名都在当前的扩展属性表中存在的合法字段
		/// 2。同一个修改公式/条件中不能出现重复的列定义
		/// 3。当只有默认公式时，默认公式必须为当前表的所有字段定义取值公式
		/// 4。当使用条件公式或参数配置时，每一个公式或参数集合要满足第2条规定，同时各个几何的并集必须为当前表的所有字段
		/// </summary>
		/// <returns></returns>
		public bool Validate()
		{
			// Columns are matched to fields by Desc, and a col_name that matches no field is
			// skipped without failing.
			DSExtBatchModi.CommonItemRow[] items=EPBM.GetCommonItemRows();
			DSExtBatchModi.FormulaRow[] formulas=EPBM.GetFormulaRows();
			DSExtBatchModi.ParameterRow[] parameters=EPBM.GetParameterRows();
			// 检查默认公式
			bool[] passed=new bool[table.Fields.Count];
			for(int i=0;i<passed.Length;i++)
			{
				passed[i]=false;
			}
			for(int i=0;i<items.Length;i++)
			{
				for(int j=0;j<table.Fields.Count;j++)
				{
					if (table.Fields[j].Desc==items[i].col_name)
					{						
						// 检查此列是否已经被定义过
						if (passed[j])
						{
							return false;
						}
						passed[j]=true;
						break;
					}
				}
			}

			// 检查条件公式
			for(int i=0;i<formulas.Length;i++)
			{
				// 复制一个全新的passed
				bool[] tp=new bool[table.Fields.Count];
				// Each formula starts from a copy of the default marks, so it must set exactly the
				// fields the defaults leave open. For example, with fields A, B and C and a
				// default for A, a formula must set B and C; setting A again, or leaving out C,
				// fails.
				for(int j=0;j<table.Fields.Count;j++)
				{
					tp[j]=passed[j];
				}

				// 检查此条件的公式的所有项目
				DSExtBatchModi.FormulaItemRow[] fd=formulas[i].GetFormulaItemRows();
				for(int j=0;j<fd.Length;j++)
				{
					
					for(int k=0;k<table.Fields.Count;k++)
					{
						if (table.Fields[k].Desc==fd[j].col_name)
						{						
							// 检查此列是否已经被定义过
							if (tp[k])
							{
								return false;
							}
							tp[k]=true;
							break;
						}
					}
				}

				// 检查是否所有列获得了公式定义
				for(int j=0;j<table.Fields.Count;j++)
				{
					if (tp[j]==false)
					{
						return false;
					}
				}
			}

			// 检查参数配置
			for(int i=0;i<parameters.Length;i++)
			{
				// 复制一个全新的passed
				bool[] tp=new bool[table.Fields.Count];
				int j;
				// Parameter conditions follow the same rule as formulas: each one, joined with the
				// defaults, must cover every field exactly once.
				for(j=0;j<table.Fields.Count;j++)
				{
					tp[j]=passed[j];
				}

				// 检查此条件的参数的所有项目
				DSExtBatchModi.ParameterItemRow[] pm=parameters[i].GetParameterItemRows();
				for(j=0;j<pm.Length;j++)
				{
					
					for(int k=0;k<table.Fields.Count;k++)
					{
						if (table.Fields[k].Desc==pm[j].col_name)
						{						
							// 检查此列是否已经被定义过
							if (tp[k])
							{
								return false;
							}
							tp[k]=true;
							break;
						}
					}
				}

				// 检查是否所有列获得了公式定义
				for(j=0;j<table.Fields.Count;j++)
				{
					if (tp[j]==false)
					{
						return false;
					}
				}
			}
			// 如果没有任何特例公式存在的话那么所有字段都必须被默认公式配置
			if (parameters.Length==0 && formulas.Length==0)
			{
				// Defaults may be partial when formulas or parameters exist, because each of those
				// completes the field set. With neither present, the defaults alone must cover
				// every field.
				for(int i=0;i<passed.Length;i++)
				{
					if (passed[i]==false)
					{
						return false;
					}
				}
			}
			
			return true;
		}
		#endregion
		#region 持久化操作
		private void Load()
		{
			if (this.item_name!="")
			{
				// The path is relative to the resource folder: folder name, then table name, then
				// item name with .xml. An empty result from the lookup means no file was found,
				// and a fresh batch row is created with an empty condition and etype "*0".
				string fileName="扩展属性批量修改\\"+this.table.TableName+"\\"+this.item_name+".xml";
				string fullName=ApplicationConfiguration.FindResourceFile("",fileName);
				if (fullName!="")
				{
					ds.ReadXml(fullName);
				}
				else
				{
					ds.EPBM.AddEPBMRow(table.TableName,item_name,"","*0","");
				}
			}
		}



		private void Load(Context context)
		{
			if (this.item_name!="")
			{
				string fileName="扩展属性批量修改\\"+this.table.TableName+"\\"+this.item_name+".xml";
				string fullName=ApplicationConfiguration.FindResourceFile(context.Logon.LoginName,fileName);
				if (fullName!="")
				{
					ds.ReadXml(fullName);
				}
				else
				{
					ds.EPBM.AddEPBMRow(table.TableName,item_name,"","*0","");
				}
			}
		}

		/// <summary>
		/// 保存设定
		/// </summary>
		public void Save()
		{
			// A name that is blank after trimming writes nothing.
			if (item_name.Trim()!="")
			{
				string fileName="扩展属性批量修改\\"+this.table.TableName+"\\"+this.item_name+".xml";
				string fullName=ApplicationConfiguration.GetResourceFileName(fileName);
				ds.WriteXml(fullName);
			}
		}

		/// <summary>
		/// 保存设定
		/// </summary>
		public void Save(Context context)
		{
			if (item_name.Trim()!="")
			{
				string fileName="扩展属性批量修改\\"+this.table.TableName+"\\"+this.item_name+".xml";
				string fullName=ApplicationConfiguration.GetResourceFileName(context.Logon.LoginName,fileName);
				ds.WriteXml(fullName);
			}
		}

		/// <summary>
		/// 改变当前批量修改项目的名称
		/// </summary>
		/// <param name="name"></param>
		public void ReName(string name)
		{
			// The old file is deleted from the application path, then the name is changed in both
			// the field and the batch row, and Save writes the file under the new name.
			string fileName=ApplicationConfiguration.ApplicationFilePath+"\\扩展属性批量修改\\"+this.table.TableName+"\\";
			if (System.IO.Directory.Exists(fileName)==false)
			{
				System.IO.Directory.CreateDirectory(fileName);
			}
			if (System.IO.File.Exists(fileName+this.item_name+".xml"))
			{
				File.Delete(fileName+this.item_name+".xml");
			}
			this.item_name=name;
			EPBM.batch_name=name;
			Save();
		}
		#endregion
		#region 扩充方法

		/// <summary>
		/// 设置当前批量修改的过滤条件
		/// </summary>
		/// <param name="condition"></param>
		public void SetCondition(string condition)
		{
			EPBM.batch_condition=condition;
		}

		/// <summary>
		/// 设置人员范围
		/// </summary>
		/// <param name="es"></param>
		public void SetEtype(EtypeSelection es)
		{
			EPBM.batch_etype=es.ToString();
		}

		#region 默认取值列表
		/// <summary>
		/// 删除全部默认取值设置
		/// </summary>
		public void ClearCommonItems()
		{
			// Rows are deleted from the last to the first.
			DSExtBatchModi.CommonItemRow[] items=this.EPBM.GetCommonItemRows();
			for(int i=items.Length-1;i>=0;i--)
			{
				items[i].Delete();
			}
		}

		/// <summary>
		/// 设置默认取值
		/// </summary>
		/// <param name="item_name"></param>
		/// <param name="item_value"></param>
		public void SetCommonItem(string item_name,string item_value)
		{
			// 检查当前列是否为合法的扩展属性列
			if (!IsValidExtColumn(item_name))
			{
				return;
			}
			DSExtBatchModi.CommonItemRow[] items=this.EPBM.GetCommonItemRows();
			for(int i=0;i<items.Length;i++)
			{
				// An existing default for the same column is overwritten, so each column has at
				// most one default.
				if (items[i].col_name==item_name)
				{
					items[i].col_value=item_value;
					return;
				}
			}
			this.ds.CommonItem.AddCommonItemRow(item_name,item_value,EPBM);	
		}

		/// <summary>
		/// 删除某一个补默认值
		/// </summary>
		/// <param name="item_name"></param>
		public void DelCommonItem(string item_name)
		{
			DSExtBatchModi.CommonItemRow[] items=this.EPBM.GetCommonItemRows();
			for(int i=0;i<items.Length;i++)
			{
				if (items[i].col_name==item_name)
				{
					this.ds.CommonItem.RemoveCommonItemRow(items[i]);
                    return;
				}
			}

		}
		#endregion

		#region 参数批量修改定义
		/// <summary>
		/// 清除所有批量修改参数条件
		/// </summary>
		public void ClearParameterItems()
		{
			// Deleting a parameter row also removes its item rows, through the cascading
			// constraint of the nested relation.
			DSExtBatchModi.ParameterRow[] rows=this.EPBM.GetParameterRows();
			for(int i=rows.Length-1;i>=0;i--)
			{
				rows[i].Delete();
			}
		}


		/// <summary>
		/// 删除一般定义
		/// </summary>
		/// <param name="condition"></param>
		public void DelParameter(string condition)
		{
			DSExtBatchModi.ParameterRow[] rows=this.EPBM.GetParameterRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					ds.Parameter.RemoveParameterRow(rows[i]);
					return;
				}
			}
		}



		/// <summary>
		/// 设置参数修改
		/// </summary>
		/// <param name="param_id"></param>
		/// <param name="condition"></param>
		/// <param name="div1"></param>
		/// <param name="div2"></param>
		/// <param name="div3"></param>
		/// <param name="div4"></param>
		/// <param name="desc"></param>
		public void SetParameter(int param_id,string condition,string div1,string div2,string div3,string div4,string desc)
		{
			// The condition string is the key: a matching row has all its values replaced, and
			// otherwise a new row is added under the batch.
			DSExtBatchModi.ParameterRow[] rows=this.EPBM.GetParameterRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					rows[i].param_id=param_id;
					rows[i].condition=condition;
					rows[i].decsription=desc;
					rows[i].div1=div1;
					rows[i].div2=div2;
					rows[i].div3=div3;
					rows[i].div4=div4;
					return;
				}
			}
			ds.Parameter.AddParameterRow(param_id,condition,div1,div2,div3,div4,desc,EPBM);

		}


		/// <summary>
		/// 改变某个参数批量修改定义的参数
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="new_id"></param>
		public void ChangeParameter(string condition,int new_id)
		{
			DSExtBatchModi.ParameterRow[] rows=this.EPBM.GetParameterRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					rows[i].param_id=new_id;
					return;
				}
			}

		}


		/// <summary>
		/// 设置参数修改项目的取值
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="item_name"></param>
		/// <param name="item_value"></param>
		public void SetParameterItem(string condition,string item_name,string item_value)
		{
			// 检查当前列是否为合法的扩展属性列
			if (!IsValidExtColumn(item_name))
			{
				return;
			}
			// If no parameter has this condition nothing is stored, whereas SetFormulaItem creates
			// the missing formula row.
			DSExtBatchModi.ParameterRow[] rows=this.EPBM.GetParameterRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					DSExtBatchModi.ParameterItemRow[] items=rows[i].GetParameterItemRows();
					for(int j=0;j<items.Length;j++)
					{
						if (items[j].col_name==item_name)
						{
							items[j].col_value=item_value;
							return;
						}
					}
					ds.ParameterItem.AddParameterItemRow(item_name,item_value,rows[i]);
					return;
				}
			}
		}


		/// <summary>
		/// 删除某个参数修改的特例项目
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="item_name"></param>
		public void DelParameterItem(string condition,string item_name)
		{
			DSExtBatchModi.ParameterRow[] rows=this.EPBM.GetParameterRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					DSExtBatchModi.ParameterItemRow[] items=rows[i].GetParameterItemRows();
					for(int j=0;j<items.Length;j++)
					{
						if (items[j].col_name==item_name)
						{
							this.ds.ParameterItem.RemoveParameterItemRow(items[j]);
							return;
						}
					}
				}
			}
		}
		#endregion

		#region 带等式的批量修改定义
		/// <summary>
		/// 清除所有带等式的批量修改定义
		/// </summary>
		public void ClearFormulaItems()
		{
			DSExtBatchModi.FormulaRow[] rows=this.EPBM.GetFormulaRows();
			for(int i=rows.Length-1;i>=0;i--)
			{
				rows[i].Delete();
			}
		}


		/// <summary>
		/// 删除某个带等式的批量定义
		/// </summary>
		/// <param name="condition"></param>
		public void DelFormula(string condition)
		{
			DSExtBatchModi.FormulaRow[] rows=this.EPBM.GetFormulaRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					ds.Formula.RemoveFormulaRow(rows[i]);
					return ;
				}
			}
		}

		/// <summary>
		/// 更改或添加带公式的批量定义
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="desc"></param>
		public void AddFormula(string condition,string desc)
		{
			DSExtBatchModi.FormulaRow[] rows=this.EPBM.GetFormulaRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					rows[i].decsription=desc;
					return;
				}
			}
			this.ds.Formula.AddFormulaRow(condition,desc,this.EPBM);
		}


		/// <summary>
		/// 改变带公式的批量修改定义的名称
		/// </summary>
		/// <param name="oldC"></param>
		/// <param name="newC"></param>
		public void ChangeFormula(string oldC,string newC)
		{
			DSExtBatchModi.FormulaRow[] rows=EPBM.GetFormulaRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==oldC)
				{
					rows[i].condition=newC;
					return;
				}
			}
		}

		/// <summary>
		/// 设置带有公式的批量修改定义
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="item_name"></param>
		/// <param name="item_value"></param>
		public void SetFormulaItem(string condition,string item_name,string item_value)
		{
			// 检查当前列是否为合法的扩展属性列
			if (!IsValidExtColumn(item_name))
			{
				return;
			}
			DSExtBatchModi.FormulaRow[] rows=this.EPBM.GetFormulaRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					DSExtBatchModi.FormulaItemRow[] items=rows[i].GetFormulaItemRows();
					for(int j=0;j<items.Length;j++)
					{
						if (items[j].col_name==item_name)
						{
							items[j].col_value=item_value;
							return;
						}
					}
					ds.FormulaItem.AddFormulaItemRow(item_name,item_value,rows[i]);
					return;
				}
			}
			// No formula with this condition exists yet, so one is created with an empty
			// description and gets this item as its first entry.
			DSExtBatchModi.FormulaRow aa=ds.Formula.AddFormulaRow(condition,"",EPBM);
			ds.FormulaItem.AddFormulaItemRow(item_name,item_value,aa);
		}

		/// <summary>
		/// 删除一个带有公式的批量修改定义的取值
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="item_name"></param>
		public void DelFormulaItem(string condition,string item_name)
		{
			DSExtBatchModi.FormulaRow[] rows=this.EPBM.GetFormulaRows();
			for(int i=0;i<rows.Length;i++)
			{
				if (rows[i].condition==condition)
				{
					DSExtBatchModi.FormulaItemRow[] items=rows[i].GetFormulaItemRows();
					for(int j=0;j<items.Length;j++)
					{
						if (items[j].col_name==item_name)
						{
							this.ds.FormulaItem.RemoveFormulaItemRow(items[j]);
							return;
						}
					}
					// Only the first formula with the matching condition is searched.
					return;
				}
			}
		}
		#endregion


		#endregion
		#region ICommandCaller 成员

		/// <summary>
		/// 获取调用者的错误信息
		/// </summary>
		public string[] ErrorMessage
		{
			get
			{
				return (string[])errMsg.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// 批量修改定义
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public bool Execute(RuntimeInfo info, Context context)
		{
			
			// An invalid definition stops the run before any query, leaving one message in
			// ErrorMessage.
			if (!Validate())
			{
				errMsg.Add("定义错误");
				return false;
			}
			ArrayList al=new ArrayList();

			// The employee-type restriction and the changes below are applied to the clone, not to
			// the caller's info.
			RuntimeInfo ci=(RuntimeInfo)info.Clone();
			ci.EC=ci.EC.And(this.ES.AllEtypes);

			// A department filter is replaced by the explicit, distinct employee ids taken from
			// the first column of QuickIDs. For example, rows [5,..], [5,..] and [7,..] give
			// EmpIDs {5, 7}.
			if (ci.DeptID!=0 || ci.DeptIDs.Length>0)
			{
				int [][] vals=ci.QuickIDs(DataTable.EmployeeFix,context);
				ArrayList t1=new ArrayList();
				for(int i=0;i<vals.Length;i++)
				{
					if (!t1.Contains(vals[i][0]))
					{
						t1.Add(vals[i][0]);
					}
				}
				ci.EmpIDs=(int[])t1.ToArray(typeof(int));
				ci.DeptID=0;
				ci.DeptIDs=new int[0];
			}

			WhereBuilder wb=new WhereBuilder();
			wb.AddAnd(ci.Clause(context));
			// The text t keeps the base condition, the runtime clause ANDed with the batch
			// condition, so each formula and parameter query can restart from it.
			wb.AddAnd(new Salary.Common.Expression.Expression(this.EPBM.batch_condition).ToSql(context));
			DSExtBatchModi.CommonItemRow[] items=this.EPBM.GetCommonItemRows();
			DSExtBatchModi.FormulaRow[] formulas=this.EPBM.GetFormulaRows();
			DSExtBatchModi.ParameterRow[] parameters=this.EPBM.GetParameterRows();
			string t=wb.ToString();
			//
			// 执行默认值导入
			string default_line="distinct emp_id";
			// The select list always begins with emp_id at reader column 0, then one aliased
			// default expression per item at columns 1 to items.Length.
			for(int i=0;i<items.Length;i++)
			{
				Expression ex=new Salary.Common.Expression.Expression(items[i].col_value);
				default_line+=","+ex.ToSql(context)+" as "+items[i].col_name+" ";
			}
			if (formulas.Length>0)
			{
				for(int i=0;i<formulas.Length;i++)
				{
					string tp=default_line;
					// The where builder is reset to the base condition plus this formula's own
					// condition for every formula.
					wb.Clear();
					wb.AddAnd(t);
					wb.AddAnd(new Expression(formulas[i].condition).ToSql(context));
					DSExtBatchModi.FormulaItemRow[] t1=formulas[i].GetFormulaItemRows();
					for(int j=0;j<t1.Length;j++)
					{
						Expression ex=new Salary.Common.Expression.Expression(t1[j].col_value);
						tp+=","+ex.ToSql(context)+" as "+t1[j].col_name+" ";
					}
					// The clause is built from the where text and the select list, and its
					// relation, time and version conditions are ANDed in before the FROM text is
					// produced.
					TableClause tc=new TableClause();
					tc.AddTable(wb.ToString());
					tc.AddTable(tp);
					wb.AddAnd(tc.BuildRelationSql());
					wb.AddAnd(tc.BuildTimeSql(ci.Time,context));
					wb.AddAnd(tc.BuildVersionSql(ci.Time,context));
					string sql=tc.AttachFieldPrefix("select "+tp+" from "+tc.FromTableString(ci.Time,context)+wb.EndString());			
					context.ExecuteReader(sql);
					while(context.Reader.Read())
					{
						ListDictionary ld=new ListDictionary();
						ld["emp_id"]=context.Reader.GetInt32(0);
						for(int j=0;j<items.Length;j++)
						{
							ld[items[j].col_name]=context.Reader.GetValue(j+1);
						}
						for(int j=0;j<t1.Length;j++)
						{
							// Formula items follow the defaults in the select list. With 2
							// defaults, formula item j is read from column j+3.
							ld[t1[j].col_name]=context.Reader.GetValue(j+items.Length+1);
						}
						al.Add(ld);
					}
					context.Reader.Close();
				}
			}

			if (parameters.Length>0)
			{
				for(int i=0;i<parameters.Length;i++)
				{
					// A parameter is skipped when it is not found or has no instance for the
					// context's time scope. Otherwise its first instance supplies the table.
					Parameter param=ParameterDataAccess.SearchByID(parameters[i].param_id,context);
					ParameterInstance paramins=null;
					if (param!=null)
					{
						ParameterInstance [] pis=ParameterInstanceDataAccess.SearchByParameter(param,new TimeScope(context),context);
						if (pis.Length>0)
						{
							paramins=pis[0];
						}
					}
					if (paramins!=null)
					{
						string tp=default_line;
						wb.Clear();
						wb.AddAnd(t);
						wb.AddAnd(new Expression(parameters[i].condition).ToSql(context));
						// The div filters are nested, so a later one applies only when every
						// earlier one is set. For example, div1 "3", div2 "" and div3 "9" give
						// only div_1=3.
						if (parameters[i].div1!="")
						{
							wb.AddAnd("div_1="+parameters[i].div1);
							if (parameters[i].div2!="")
							{
								wb.AddAnd("div_2="+parameters[i].div2);
								if (parameters[i].div3!="")
								{
									wb.AddAnd("div_3="+parameters[i].div3);
									if (parameters[i].div4!="")
									{
										wb.AddAnd("div_4="+parameters[i].div4);
									}
								}
							}
						}
						DSExtBatchModi.ParameterItemRow[] pis=parameters[i].GetParameterItemRows();
						for(int j=0;j<pis.Length;j++)
						{
							string val_column="";
							// The item's col_value names one of the parameter's values, and
							// position k maps it to column val_(k+1). A match at k = 1 gives
							// val_2, and an item whose value name matches nothing is left out of
							// the select.
							for(int k=0;k<param.Vals.Count;k++)
							{
								if (param.Vals[k].Name==pis[j].col_value)
								{
									val_column="val_"+(k+1);
									break;
								}
							}
							if (val_column!="")
							{
								tp+=","+val_column+" as "+pis[j].col_name+" ";
							}
						}

						TableClause tc=new TableClause();
						tc.AddTable(wb.ToString());
						tc.AddTable(tp);
						wb.AddAnd(tc.BuildRelationSql());
						wb.AddAnd(tc.BuildTimeSql(ci.Time,context));
						wb.AddAnd(tc.BuildVersionSql(ci.Time,context));
						// The parameter instance's table is appended to the FROM list so that its
						// val_ and div_ columns resolve.
						string sql=tc.AttachFieldPrefix("select "+tp+" from "+tc.FromTableString(ci.Time,context)+","+paramins.TblName+wb.EndString());			
						context.ExecuteReader(sql);
						while(context.Reader.Read())
						{
							ListDictionary ld=new ListDictionary();
							ld["emp_id"]=context.Reader.GetInt32(0);
							for(int j=0;j<items.Length;j++)
							{
								ld[items[j].col_name]=context.Reader.GetValue(j+1);
							}
							// Parameter items are read by their column aliases, since unmatched
							// items were dropped and the positions cannot be assumed.
							for(int j=items.Length+1;j<context.Reader.FieldCount;j++)
							{
								ld[context.Reader.GetName(j)]=context.Reader.GetValue(j);
							}
							al.Add(ld);
						}
						context.Reader.Close();
					}
				}
			}
			//
			// 执行什么都没有定义的情况
			if (parameters.Length==0 && formulas.Length==0)
			{
				// With neither formulas nor parameters, wb still holds the base condition, and
				// only the defaults are selected.
				string tp=default_line;
				TableClause tc=new TableClause();
				tc.AddTable(wb.ToString());
				tc.AddTable(tp);
				wb.AddAnd(tc.BuildRelationSql());
				wb.AddAnd(tc.BuildTimeSql(ci.Time,context));
				wb.AddAnd(tc.BuildVersionSql(ci.Time,context));
				string sql=tc.AttachFieldPrefix("select "+tp+" from "+tc.FromTableString(ci.Time,context)+wb.EndString());			
				context.ExecuteReader(sql);
				while(context.Reader.Read())
				{
					ListDictionary ld=new ListDictionary();
					ld["emp_id"]=context.Reader.GetInt32(0);
					for(int j=0;j<items.Length;j++)
					{
						ld[items[j].col_name]=context.Reader.GetValue(j+1);
					}
					al.Add(ld);
				}
				context.Reader.Close();
			}

			//
			// 保存
			for(int i=0;i<al.Count;i++)
			{
				ListDictionary ld=(ListDictionary)al[i];
				ExtProperties ep=new ExtProperties((int)ld["emp_id"],context);
				ExtProperty ex=new ExtProperty(ep,this.table,context);
				if (ExeInfoContainer!=null)
				{
					ex.SetExeInfo(ExeInfoContainer);
				}
				// When a record with the same sort index exists, every field missing from the
				// dictionary, checked by both Name and Desc, is copied from it so the saved record
				// keeps those values.
				int sindex=ex.getSortIndex(ld);
				if (ex.Select("sort_index ="+sindex)>0)
				{
					ex.First();
					for(int j=0;j<ex.ExtTable.Fields.Count;j++)
					{
						if (!ld.Contains(ex.ExtTable.Fields[j].Name) && !ld.Contains(ex.ExtTable.Fields[j].Desc))
						{
							ld[ex.ExtTable.Fields[j].Name]=ex[ex.ExtTable.Fields[j].Name];
						}
					}
				}
				// SupplementMode, true by default, chooses which of the two accept calls receives
				// the dictionary.
				if (this.SupplementMode)
				{
					// 输出赋值
					ex.AcceptSingleListDictionaryIfNotExist(ld,context);
				}
				else
				{
					// 输出赋值
					ex.AcceptSingleListDictionary(ld,context);
				}
					
				ex.SaveDirect(context);
			}

			// True is returned even when no rows matched.
			return true;
		}

		#endregion

		#region 子函数
		/// <summary>
		/// 检查某一列是否属于合法的扩展属性列
		/// </summary>
		/// <param name="item_name">字段名称</param>
		/// <returns></returns>
		private bool IsValidExtColumn(string item_name)
		{
			// Names are compared with the field Desc, exactly and case-sensitively.
			for(int i=0;i<table.Fields.Count;i++)
			{
				if (table.Fields[i].Desc==item_name)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		public ICommandCallerStyle CallerStyle
		{
			get
			{
				return ICommandCallerStyle.提供利用输出内容来改变数据;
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
		/// The container is excluded from serialization, so it is null again after the object is
		/// deserialized.
		/// </summary>
		[NonSerialized]
		private XmlElement exeInfoContainer = null;

		public XmlElement ExeInfoContainer
		{
			get { return exeInfoContainer; }
			set { exeInfoContainer = value; }
		}
	}
	#endregion
}
