/*
 * Reads and writes form definitions kept in the Form, FormInstance, FormItem and FormAlias tables
 * through a shared Context. A form has one Form row (id, name, description) and one or more
 * FormInstance rows. Each instance has its own validity and implementation dates and its own
 * ordered FormItem rows. The search methods fill main fields with LoadMainFromReader and close the
 * context's reader before AliasToForm opens another one on the same context. LoadDetail fills the
 * item list separately. Update and Insert write items in list order, and LoadDetail restores that
 * order by sorting on item_inorder.
 */
using System;
using System.Data;
using System.Collections;

using Salary;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.DataAccess;
using Salary.DataConfig.Field;

using Fetch.Common;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// FormDataAccess 的摘要说明。
	/// 窗体形式存取
	/// </summary>
	public class FormDataAccess
	{
		#region 窗体明细对象装载

		/// <summary>
		/// Fills one FormItem from a row of LoadDetail's query, so positions must follow that
		/// select list: 1 name, 2 format, 3 length, 4 read-only, 5 expression, 6 title, 7 key flag.
		/// Positions 0 and 8 are not read. The name at position 1 is read without a null check. A
		/// null length, read-only or key flag leaves the FormItem field defaults (0 or false), and
		/// null text columns become empty strings.
		/// </summary>
		private static void LoadDetailFromReader(Salary.DataModi.Form.FormItem item,IDataReader idr)
		{
			item.ItemField=new Field();
			((DataField)item.ItemField).FieldName = idr.GetString(1).Trim();

			if(!idr.IsDBNull(2))
				item.ItemFormat=idr.GetString(2).Trim();
			else
				item.ItemFormat="";

			if(!idr.IsDBNull(3))
				item.ItemLength = idr.GetInt32(3);

			if(!idr.IsDBNull(4))
				item.ItemReadOnly = idr.GetBoolean(4);

			// The expression text is kept untrimmed, unlike the other text columns. ItemExpression
			// is not null here because the FormItem constructor creates it.
			if(!idr.IsDBNull(5))
				item.ItemExpression.Exp = idr.GetString(5);
			else
				item.ItemExpression.Exp = "";

			if(!idr.IsDBNull(6))
				item.ItemTitle = idr.GetString(6).Trim();
			else
				item.ItemTitle = "";		
		
			if(!idr.IsDBNull(7))
				item.ItemIsKey = idr.GetBoolean(7);
			
			
		}


		/// <summary>
		/// Replaces the form's items with the FormItem rows of its instance id, ordered by
		/// item_inorder. Clearing first keeps a second call from duplicating items. An instance
		/// with no rows ends with an empty list.
		/// </summary>
		public static void LoadDetail(
			Salary.DataModi.Form.Form form,
			Context context)
		{
			// 首先清空窗体数据。
			form.Items.Clear();

			context.ExecuteReader(
				"select "+
				"item_form_id,"+
				"item_name,"+
				"item_format,"+
				"item_length,"+
				"item_readonly,"+
				"item_expression,"+
				"item_title,"+
				"item_iskey,item_inorder "+
				"from FormItem "+
				"where item_form_id="+context.db.DBString(form.InstanceId)+" "+
				"order by item_inorder");

			IDataReader idr = context.Reader;
			while(idr.Read()) 
			{
				// Each item is bound to its owning form before it is filled and added.
				FormItem item = new FormItem(form);
				
				LoadDetailFromReader(item,idr);

				form.Items.Add(item);
			}

			idr.Close();
		}

		#endregion


		#region 窗体主记录装载

		/// <summary>
		/// Copies one main row into a form. Every query that calls this selects the same first nine
		/// columns in this order: instance id, name, form id, description, target category, then
		/// the begin, end, implement and disable dates. Missing begin and implement dates become
		/// the context's current date, and missing end and disable dates become
		/// TimeController.MaxDate, so a row with no dates runs from today with no end.
		/// </summary>
		private static void LoadMainFromReader(
			Salary.DataModi.Form.Form form,
			IDataReader idr,
			Context context) 
		{
			form.InstanceId = (string)idr.GetValue(0);

			if(idr.IsDBNull(1))
				form.Name = "";
			else
				form.Name = idr.GetString(1).Trim();
			// form_id is stored as text and parsed into a Guid. A null value fails at GetString,
			// and a malformed one fails at the Guid constructor.
			form.ID =new Guid(idr.GetString(2));

			if(idr.IsDBNull(3))
				form.Desc = "";
			else
				form.Desc = idr.GetString(3).Trim();

			if(idr.IsDBNull(4))
				form.Target = DataTableCategoryEnum.DTC_NONE;
			else
				form.Target = (DataTableCategoryEnum)idr.GetInt32(4);

			if(idr.IsDBNull(5))
				form.Bgn_Date = TimeController.CurrentDate(context);
			else
				form.Bgn_Date = idr.GetDateTime(5);

			if(idr.IsDBNull(6))
				form.End_Date = TimeController.MaxDate();
			else
				form.End_Date = idr.GetDateTime(6);

			if(idr.IsDBNull(7))
				form.Implement_Date = TimeController.CurrentDate(context);
			else
				form.Implement_Date = idr.GetDateTime(7);

			if(idr.IsDBNull(8))
				form.Disable_Date = TimeController.MaxDate();
			else
				form.Disable_Date = idr.GetDateTime(8);
		}

		/// <summary>
		/// Loads one instance by its instance id, with its aliases and EtypeSelection, or returns
		/// null when no row matches. Only the first row is read, and the ordering puts the latest
		/// begin date, then the latest implement date, first. Items are not loaded here; LoadDetail
		/// does that.
		/// </summary>
		public static Form SearchByInstanceID(string id ,Context context)
		{
			Form result = new Form();
			context.ExecuteReader(
				"select form_instance_id,form_name,FormInstance.form_id,form_desc,form_target " +
				",bgn_date,end_date,implement_date,disable_date "+
				"from Form,FormInstance "+
				"where FormInstance.form_id = Form.form_id "+
				" and FormInstance.form_instance_id="+
				context.db.DBString(id.ToString())+
				" order by bgn_date desc,implement_date desc");

			IDataReader idr = context.Reader;
			if(idr.Read())
			{
				LoadMainFromReader(result,idr,context);
				// The reader is closed before AliasToForm, which runs its own query and reader on
				// the same context.
				idr.Close();

				AliasToForm(result,context);
				new Salary.Common.Etype.EtypeSelection(result,context);

				return result;
			}

			idr.Close();
			return null;		
		}


		/// <summary>
		/// Returns the instances of a form id that fit the time scope, each with aliases and
		/// EtypeSelection loaded, or an empty array when none fit.
		/// </summary>
		public static Form[] SearchByID(Guid id ,Context context,TimeScope time)
		{
			ArrayList arr = new ArrayList();
			context.ExecuteReader(
				"select form_instance_id,form_name,FormInstance.form_id,form_desc,form_target " +
				",bgn_date,end_date,implement_date,disable_date "+
				"from Form,FormInstance "+
				"where FormInstance.form_id = Form.form_id "+
				" and FormInstance.form_id="+
				context.db.DBString(id.ToString())+
				" and Form.form_id="+
				context.db.DBString(id.ToString())+
				" order by bgn_date desc,implement_date desc");

			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				Form temp = new Form();
				LoadMainFromReader(temp,idr,context);
                
				// An instance is kept only when its begin-to-end range overlaps FromDate to ToDate
				// and the view point lies within its implement-to-disable range, with all bounds
				// inclusive. For example, an instance whose End_Date falls before FromDate, or
				// whose Implement_Date comes after ViewPoint, is skipped.
				if(temp.Bgn_Date > time.ToDate || 
					temp.End_Date < time.FromDate ||
					temp.Implement_Date > time.ViewPoint ||
					temp.Disable_Date < time.ViewPoint )
					continue;

				arr.Add(temp);
			}
			idr.Close();

			if(arr.Count > 0)
			{
				for(int i=0;i<arr.Count;i++)
				{
					// This extra loading runs only after the reader is closed, because AliasToForm
					// issues its own query on the context.
					new Salary.Common.Etype.EtypeSelection((Salary.DataModi.Form.Form)arr[i],context);
					AliasToForm((Salary.DataModi.Form.Form)arr[i],context);
				}
			}
			return (Salary.DataModi.Form.Form[])arr.ToArray(typeof(Form));	
		}

		/// <summary>
		/// Returns every instance of a form id regardless of dates, latest begin date first, each
		/// with aliases and EtypeSelection loaded. Delete uses it to count the remaining instances.
		/// </summary>
		public static Form[] SearchByID(Guid id ,Context context)
		{
			ArrayList arr = new ArrayList();
			context.ExecuteReader(
				"select form_instance_id,form_name,FormInstance.form_id,form_desc,form_target " +
				",bgn_date,end_date,implement_date,disable_date "+
				"from Form,FormInstance "+
				"where FormInstance.form_id = Form.form_id "+
				" and FormInstance.form_id="+
				context.db.DBString(id.ToString())+
				" and Form.form_id="+
				context.db.DBString(id.ToString())+
				" order by bgn_date desc,implement_date desc");

			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				Form temp = new Form();
				LoadMainFromReader(temp,idr,context);

				arr.Add(temp);
				
			}
			idr.Close();

			if(arr.Count > 0)
			{
				for(int i=0;i<arr.Count;i++)
				{
				
					AliasToForm((Salary.DataModi.Form.Form)arr[i],context);
					new Salary.Common.Etype.EtypeSelection((Salary.DataModi.Form.Form)arr[i],context);

				
				
				}
			}
			return (Salary.DataModi.Form.Form[])arr.ToArray(typeof(Form));	
		}

		#endregion


		#region 插入、更新、删除

		/// <summary>
		/// Saves an existing instance: its dates go to FormInstance, the name and description go to
		/// Form, then its item list is written. Nothing is written and false is returned when the
		/// instance id is the empty-Guid text or the form id is Guid.Empty; Insert assigns both.
		/// </summary>
		public static bool Update(Salary.DataModi.Form.Form form,Context context)
		{
			string sql;
			
			if( form.InstanceId == Guid.Empty.ToString() || form.ID == Guid.Empty)
			{
				return false;
			}

			sql = string.Format(
				"update FormInstance set "+
				"bgn_date={0},"+
				"end_date={1},"+
				"implement_date={2},"+
				"disable_date={3} "+
				"where form_instance_id={4}",
				context.db.DBString(form.Bgn_Date),
				context.db.DBString(form.End_Date),
				context.db.DBString(form.Implement_Date),
				context.db.DBString(form.Disable_Date),
				context.db.DBString(form.InstanceId));
			context.ExecuteNonQuery(sql);

			// The Form row is shared by every instance with this form id, so a name or description
			// change shows in all of them.
			sql = string.Format(
				"update Form set "+
				"form_name={0},"+
				"form_desc={1} "+
				"where form_id={2}",
				context.db.DBString(form.Name),
				context.db.DBString(form.Desc),
				context.db.DBString(form.ID));
			context.ExecuteNonQuery(sql);
			
			
			// Items are replaced, not merged. All rows of the instance are deleted and the current
			// list is inserted with item_inorder set to the list position i, so LoadDetail returns
			// the same order.
			sql = "delete from FormItem where item_form_id="+context.db.DBString(form.InstanceId);
			context.ExecuteNonQuery(sql);

			sql = "insert into FormItem("+
				"item_form_id,"+
				"item_name,"+
				"item_format,"+
				"item_inorder,"+
				"item_readonly,"+
				"item_expression,"+
				"item_title,"+
				"item_iskey,"+
				"item_length)"+
				"values({0},{1},{2},{3},{4},{5},{6},{7},{8})";
			for(int i=0;i<form.Items.Count;i++)
			{
				// The expression is stored as the text returned by ToSql, and the loader reads
				// that text back into Exp.
				string exeSql = string.Format(sql,
					context.db.DBString(form.InstanceId),
					context.db.DBString(((DataField)form[i].ItemField).FieldName),
					context.db.DBString(form[i].ItemFormat),
					context.db.DBString(i),
					context.db.DBString(form[i].ItemReadOnly),
					context.db.DBString(form[i].ItemExpression.ToSql(context)),
					context.db.DBString(form[i].ItemTitle),
					context.db.DBString(form[i].ItemIsKey),
					context.db.DBString(form[i].ItemLength));
				context.ExecuteNonQuery(exeSql);
			}


		
			// 保存附加的Etype 联系

			form.ES.SaveToDB(form,context);

		
			return true;
		}

		/// <summary>
		/// Creates a new instance with a fresh instance id on each call. A Form row is inserted
		/// only when form.ID is empty. With an existing ID, the call adds another dated instance to
		/// that form, which shares its name and description.
		/// </summary>
		public static bool Insert(Salary.DataModi.Form.Form form,Context context)
		{
			string sql;
			
			//窗体主记录
			form.InstanceId = System.Guid.NewGuid().ToString();
			
			if(form.ID == Guid.Empty)
			{
				form.ID = Guid.NewGuid();
				sql = string.Format("insert into Form "+
					"(form_id,"+
					"form_name,"+
					"form_desc)"+
					"values({0},{1},{2})",
					context.db.DBString(form.ID),
					context.db.DBString(form.Name),
					context.db.DBString(form.Desc));
				context.ExecuteNonQuery(sql);
			}

			sql = "insert into FormInstance "+
				"(form_instance_id,form_id,bgn_date,end_date,implement_date,disable_date) "+
				"values({0},{1},{2},{3},{4},{5})";
			sql = string.Format(
				sql,
				context.db.DBString(form.InstanceId),
				context.db.DBString(form.ID),
				context.db.DBString(form.Bgn_Date),
				context.db.DBString(form.End_Date),
				context.db.DBString(form.Implement_Date),
				context.db.DBString(form.Disable_Date));
			context.ExecuteNonQuery(sql);

			// 窗体附属细目

			sql = "delete from FormItem where item_form_id="+context.db.DBString(form.InstanceId);
			context.ExecuteNonQuery(sql);

			sql = "insert into FormItem("+
				"item_form_id,"+
				"item_name,"+
				"item_format,"+
				"item_inorder,"+
				"item_readonly,"+
				"item_expression,"+
				"item_title,"+
				"item_iskey,"+
				"item_length)"+
				"values({0},{1},{2},{3},{4},{5},{6},{7},{8})";
			// Items are written with item_inorder equal to their list position, as in Update.
			for(int i=0;i<form.Items.Count;i++)
			{
				string exeSql = string.Format(sql,
					context.db.DBString(form.InstanceId),
					context.db.DBString(((DataField)form[i].ItemField).FieldName),
					context.db.DBString(form[i].ItemFormat),
					context.db.DBString(i),
					context.db.DBString(form[i].ItemReadOnly),
					context.db.DBString(form[i].ItemExpression.ToSql(context)),
					context.db.DBString(form[i].ItemTitle),
					context.db.DBString(form[i].ItemIsKey),
					context.db.DBString(form[i].ItemLength));
				context.ExecuteNonQuery(exeSql);
			}

		
			// 保存附加的Etype 联系

			form.ES.SaveToDB(form,context);
		
			return true;
		}
		
		/// <summary>
		/// Removes one instance. The Form row is deleted too only when the form id has exactly one
		/// instance and it is this one, so other instances keep their shared Form row.
		/// </summary>
		public static bool Delete(Salary.DataModi.Form.Form form,Context context)
		{
			Form[] all = SearchByID(form.ID,context);
			if(all.Length == 1 && all[0].InstanceId == form.InstanceId)
				context.ExecuteNonQuery("Delete from Form where form_id="+
					context.db.DBString(form.ID.ToString()));

			context.ExecuteNonQuery("Delete from FormInstance where form_instance_id="+
				context.db.DBString(form.InstanceId));
			return true;
		}


		
		#endregion

		#region 窗体的数据表达形式

		public static Matrix GetDataMatrix(Salary.DataModi.Form.Form form,string scope,Context context)
		{
			Matrix res = new Matrix(5,3);
			for(int i=0;i<res.ColCount;i++)
				for(int j=0;j<res.RowCount;j++)
					res[j,i] = (i+j).ToString();

			return res;
		}

		public static Matrix GetTitleMatrix(Salary.DataModi.Form.Form form,string scope,Context context)
		{
			Matrix res = new Matrix(5,3);
			for(int i=0;i<res.ColCount;i++)
				for(int j=0;j<res.RowCount;j++)
					res[j,i] = "C"+(i+j).ToString();

			return res;

		}

		#endregion

		#region 窗体的别名操作


		/// <summary>
		/// 清除以某窗体为依据的所有窗体别名定义
		/// </summary>
		/// <param name="form"></param>
		/// <param name="context"></param>
		public static void ClearFormAliasByForm(Form form,Context context)
		{
			// Aliases belong to the form id, not to an instance, so this removes them for every
			// instance of the form. An empty id writes nothing.
			if(form.ID == System.Guid.Empty)
				return;

			string sql = "delete from FormAlias where form_id="+context.db.DBString(form.ID.ToString());
			context.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// 通过窗体别名检索窗体
		/// </summary>
		/// <param name="form"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static Form[] SearchFormByAlias(string alias,Context context)
		{
			// Returns one entry per matching instance of each form that has this alias, with main
			// fields only; aliases and EtypeSelection are not loaded. The tenth column,
			// form_alias, is selected but LoadMainFromReader does not read it.
			context.ExecuteReader(
				"select form_instance_id,form_name,form.form_id,form_desc,form_target," +
				"bgn_date,end_date,implement_date,disable_date,form_alias " +
				"from FormInstance,Form ,FormAlias where form.form_id=formInstance.form_id "+
				"and form.form_id=formalias.form_id and formalias.form_id=formInstance.form_id "+
				"and form_alias="+context.db.DBString(alias));

			ArrayList arr = new ArrayList();
			while(context.Reader.Read())
			{
				Form form = new Form();
				LoadMainFromReader(form,context.Reader,context);
				arr.Add(form);
			}
			context.Reader.Close();

			return (Form[])arr.ToArray(Type.GetType("Salary.DataModi.Form.Form"));
		}

		/// <summary>
		/// 保存窗体别名
		/// </summary>
		/// <param name="form"></param>
		/// <param name="context"></param>
		public static bool SaveFormAliasToDB(Form form,Context context)
		{
			string[] arr = form.FormAlias;
			// Returns false without writing when the form id is empty or the form has no aliases.
			if(form.ID == System.Guid.Empty)
				return false;
			if(arr.Length <= 0)
				return false;

			// Rows are only added, one per alias, and FormAlias is filled by column position (form
			// id, then alias). Existing rows stay, so ClearFormAliasByForm is what removes old
			// ones.
			for(int i=0;i<arr.Length;i++)
			{
				string sql;
				sql = "insert into FormAlias values(" + context.db.DBString(form.ID.ToString())+","+
					context.db.DBString(arr[i])+")";
				context.ExecuteNonQuery(sql);
			}

			return true;
		}

		/// <summary>
		/// Appends the stored aliases of the form id to _formAlias without clearing it first, so
		/// calling it twice on one form lists each alias twice.
		/// </summary>
		public static void AliasToForm(Form form,Context context)
		{
			string sql = "select form_alias from FormAlias where form_id="+context.db.DBString(form.ID.ToString());

			context.ExecuteReader(sql);

			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				form._formAlias.Add(idr.GetString(0).Trim());
			}

			idr.Close();


		}

		/// <summary>
		/// 窗体入口数组
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static string[] AliasList(Context context)
		{
			// Lists each alias once, sorted by alias text.
			context.ExecuteReader("select distinct form_alias from FormAlias order by form_alias");

			IDataReader idr = context.Reader;
			System.Collections.ArrayList ret = new System.Collections.ArrayList();

			while(idr.Read())
			{
				ret.Add(idr.GetString(0));
			}
			idr.Close();

			return (string[])ret.ToArray(typeof(string));
		}


		#endregion

		#region 通过操作员和入口来寻找窗体

		/// <summary>
		/// Finds instances of forms linked to any of the given Etypes, with main fields only and no
		/// date filtering. The alias picks the mode: an empty string ignores aliases, "*" keeps
		/// only forms that have at least one alias, and any other value keeps forms with that exact
		/// alias. distinct collapses the repeated rows that several alias or Etype links would
		/// otherwise produce.
		/// </summary>
		public static Form[] SearchFormByEtypesAndAlias(EtypeCollection ec,string alias,Context context)
		{
			ArrayList al = new ArrayList();
			string SQL = "";

			if(alias == "")
			{
				SQL = "SELECT distinct form_instance_id,form_name,FormInstance.form_id,form_desc,form_target , "+
					"bgn_date,end_date,implement_date,disable_date "+
					"FROM Form ,FormEtypeDetail,FormInstance where Form.form_id = FormEtypeDetail.form_id and "+
					"Form.form_id = FormInstance.form_id and FormEtypeDetail.etype_id in ("+ec.ToString()+")";
			}
			else if(alias == "*")
			{
				SQL = "SELECT distinct form_instance_id,form_name,FormInstance.form_id,form_desc,form_target , "+
					"bgn_date,end_date,implement_date,disable_date "+
					"FROM Form INNER JOIN "+
					"FormAlias ON Form.form_id = FormAlias.form_id INNER JOIN "+
					"FormEtypeDetail ON Form.form_id = FormEtypeDetail.form_id INNER JOIN "+
					"FormInstance ON Form.form_id = FormInstance.form_id and FormEtypeDetail.etype_id in ("+ec.ToString()+")";
			}
			else
			{
			
				SQL = "SELECT distinct form_instance_id,form_name,FormInstance.form_id,form_desc,form_target , "+
					"bgn_date,end_date,implement_date,disable_date "+
					"FROM Form INNER JOIN "+
					"FormAlias ON Form.form_id = FormAlias.form_id INNER JOIN "+
					"FormEtypeDetail ON Form.form_id = FormEtypeDetail.form_id INNER JOIN "+
					"FormInstance ON Form.form_id = FormInstance.form_id and FormEtypeDetail.etype_id in ("+ec.ToString()+") and form_alias="+context.db.DBString(alias);
			
			}
            
			context.ExecuteReader(SQL);
			IDataReader idr = context.Reader;

			while(idr.Read())
			{
				Form f = new Form();
				LoadMainFromReader(f,idr,context);
				al.Add(f);
			}

			idr.Close();

			return (Form[])al.ToArray(typeof(Form));

		}

		#endregion
			
			
	}
}
