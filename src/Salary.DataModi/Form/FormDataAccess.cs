using System;
using System.Collections;
using System.Text;
using System.Data;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Expression;
using Salary.Common.Etype;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.DataConfig.Field;
using Fetch.Common;
using Fetch.DatabaseAccess;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// Persists form definitions across the Form, FormInstance, FormItem, FormAlias and
	/// FormEtypeDetail tables. Every method runs on the single reader held by the context, so each
	/// reader must be closed before the next query starts.
	/// </summary>
	public class FormDataAccess
	{
		public FormDataAccess()
		{
		}
		/// <summary>
		/// Column order must match the select in LoadDetail: 1 name, 2 format, 3 length, 4
		/// readonly, 5 expression, 6 title, 7 iskey. A null length, readonly or iskey leaves the
		/// item's default of 0 or false.
		/// </summary>
		private static void LoadDetailFromReader(FormItem item,IDataReader idr)
		{			
			item.ItemField = new Salary.DataConfig.Field.Field();
			// The name column is read without a null check, so a null item_name throws here.
			item.ItemField.FieldName = idr.GetString(1).Trim();
			if(!idr.IsDBNull(2))
				item.ItemFormat = idr.GetString(2).Trim();
			else
				item.ItemFormat = "";
			if(!idr.IsDBNull(3))
				item.ItemLength = idr.GetInt32(3);
			if(!idr.IsDBNull(4))
				item.ItemReadOnly = idr.GetBoolean(4);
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
		/// Replaces the form's items with the stored rows. Sorting by item_inorder restores the
		/// order that Update and Insert write as the loop index.
		/// </summary>
		public static void LoadDetail(Form form,Context context)
		{
			form.Items.Clear();
			context.ExecuteReader("select item_form_id,item_name,item_format,item_length,item_readonly,item_expression,item_title,item_iskey,item_inorder from FormItem where item_form_id=" + context.db.DBString(form.InstanceId) + " order by item_inorder");
			IDataReader reader = context.Reader;
			while(reader.Read())
			{
				FormItem fi = new FormItem(form);
				LoadDetailFromReader(fi,reader);
				form.Items.Add(fi);
			}
			reader.Close();
		}
		/// <summary>
		/// Expects the nine-column layout shared by every form select: instance id, name, form id,
		/// desc, target, then the four dates.
		/// </summary>
		private static void LoadMainFromReader(Form form,IDataReader idr,Context context)
		{
			form.InstanceId = (string)idr.GetValue(0);
			if(idr.IsDBNull(1))
				form.Name = "";
			else
				form.Name = idr.GetString(1).Trim();
			// form_id is parsed as a Guid string, so a null or malformed value throws.
			form.ID = new Guid(idr.GetString(2));
			if(idr.IsDBNull(3))
				form.Desc = "";
			else
				form.Desc = idr.GetString(3).Trim();
			if(idr.IsDBNull(4))
				form.Target = DataTableCategoryEnum.None;
			else
				form.Target = (DataTableCategoryEnum)idr.GetInt32(4);
			// A missing begin or implement date becomes the context's current date, and a missing
			// end or disable date becomes the maximum date, so a null bound never excludes a form.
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
		/// Returns null when no instance matches. The reader is closed before AliasToForm and
		/// EtypeSelection run, because they issue their own queries through the same context.
		/// </summary>
		public static Form SearchByInstanceID(string id,Context context)
		{
			Form f = new Form();
			context.ExecuteReader(@"select form_instance_id,form_name,FormInstance.form_id,form_desc,form_target ,bgn_date,end_date,implement_date,disable_date 
						from Form,FormInstance 
						where FormInstance.form_id = Form.form_id  and FormInstance.form_instance_id=" + context.db.DBString(id.ToString()) + " order by bgn_date desc,implement_date desc");
			IDataReader idr = context.Reader;
			if(idr.Read())
			{
				LoadMainFromReader(f,idr,context);
				idr.Close();
				AliasToForm(f,context);
				new EtypeSelection(f,context);
				return f;
			}
			else
			{
				idr.Close();
				return null;
			}
		}
		/// <summary>
		/// Keeps an instance only when its begin/end range overlaps the requested range and the
		/// view point lies within its implement/disable range. For example, with range
		/// 2020-03..2020-05 and view point 2020-04-15, an instance running 2020-01..2020-02 is
		/// dropped.
		/// </summary>
		public static Form[] SearchByID(Guid id,Context context,TimeScope time)
		{
			ArrayList lst = new ArrayList();
			context.ExecuteReader(@"select form_instance_id,form_name,FormInstance.form_id,form_desc,form_target ,bgn_date,end_date,implement_date,disable_date 
						from Form,FormInstance 
						where FormInstance.form_id = Form.form_id  and FormInstance.form_id=" + context.db.DBString(id.ToString()) + @" and Form.form_id=" + context.db.DBString(id.ToString()) + @" order by bgn_date desc,implement_date desc");
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				Form form = new Form();
				LoadMainFromReader(form,idr,context);
				if(form.Bgn_Date > time.ToDate || form.End_Date < time.FromDate)
				{
				}
				else if(form.Implement_Date > time.ViewPoint || form.Disable_Date < time.ViewPoint)
				{
				}
				else
					lst.Add(form);
			}
			// Aliases and etype scopes are loaded only after the reader is closed, for the same
			// single-reader reason.
			idr.Close();
			if(lst.Count > 0)
			{
				for(int i=0;i<lst.Count;i++)
				{
					new EtypeSelection((Form)(lst[i]),context);
					AliasToForm((Form)(lst[i]),context);
				}
			}
			return (Form[])lst.ToArray(typeof(Form));
		}

		public static Form[] SearchByID(Guid id,Context context)
		{
			ArrayList lst = new ArrayList();
			context.ExecuteReader(@"select form_instance_id,form_name,FormInstance.form_id,form_desc,form_target ,bgn_date,end_date,implement_date,disable_date 
						from Form,FormInstance 
						where FormInstance.form_id = Form.form_id  and FormInstance.form_id=" + context.db.DBString(id.ToString()) + @" and Form.form_id=" + context.db.DBString(id.ToString()) + @" order by bgn_date desc,implement_date desc");
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				Form form = new Form();
				LoadMainFromReader(form,idr,context);
				lst.Add(form);
			}
			idr.Close();
			if(lst.Count > 0)
			{
				for(int i=0;i<lst.Count;i++)
				{
					AliasToForm((Form)(lst[i]),context);
					new EtypeSelection((Form)(lst[i]),context);
				}
			}
			return (Form[])lst.ToArray(typeof(Form));
		}

		/// <summary>
		/// Refuses a form with an empty instance id or form id, so an unsaved form must go through
		/// Insert. Items are rewritten by deleting them all and inserting them again, with
		/// item_inorder set to the list position.
		/// </summary>
		public static bool Update(Form form,Context context)
		{
			if(form.InstanceId == Guid.Empty.ToString() || form.ID == Guid.Empty)
				return false;
			string sql = "update FormInstance set bgn_date={0},end_date={1},implement_date={2},disable_date={3} where form_instance_id={4}";
			sql = string.Format(sql,context.db.DBString(form.Bgn_Date),context.db.DBString(form.End_Date),context.db.DBString(form.Implement_Date),context.db.DBString(form.Disable_Date),context.db.DBString(form.InstanceId));
			context.ExecuteNonQuery(sql);
			sql = string.Format("update Form set form_name={0},form_desc={1} where form_id={2}",context.db.DBString(form.Name),context.db.DBString(form.Desc),context.db.DBString(form.ID));
			context.ExecuteNonQuery(sql);
			sql = "delete from FormItem where item_form_id=" + context.db.DBString(form.InstanceId);
			context.ExecuteNonQuery(sql);
			sql = "insert into FormItem(item_form_id,item_name,item_format,item_inorder,item_readonly,item_expression,item_title,item_iskey,item_length)" + "values({0},{1},{2},{3},{4},{5},{6},{7},{8})";
			for(int i = 0 ; i<form.Items.Count ; i++)
			{
				string sqlTemp = string.Format(sql,context.db.DBString(form.InstanceId),context.db.DBString(form[i].ItemField.FieldName),context.db.DBString(form[i].ItemFormat),context.db.DBString(i),context.db.DBString(form[i].ItemReadOnly),context.db.DBString(form[i].ItemExpression.ToSql(context)),context.db.DBString(form[i].ItemTitle),context.db.DBString(form[i].ItemIsKey),context.db.DBString(form[i].ItemLength));
				context.ExecuteNonQuery(sqlTemp);
			}
			form.ES.SaveToDB(form,context);
			SaveEtypeDetail(form,context);

			return true;
		}
		/// <summary>
		/// Always creates a new instance id. A new Form row is created only when the form has no id
		/// yet, so an existing id adds another dated instance of the same form.
		/// </summary>
		public static bool Insert(Form form,Context context)
		{
			form.InstanceId = Guid.NewGuid().ToString();
			string sql;
			if(form.ID == Guid.Empty)
			{
				form.ID = Guid.NewGuid();
				sql = string.Format("insert into Form (form_id,form_name,form_desc)values({0},{1},{2})",context.db.DBString(form.ID),context.db.DBString(form.Name),context.db.DBString(form.Desc));
				context.ExecuteNonQuery(sql);
			}
			sql = "insert into FormInstance (form_instance_id,form_id,bgn_date,end_date,implement_date,disable_date) values({0},{1},{2},{3},{4},{5})";
			sql = string.Format(sql,context.db.DBString(form.InstanceId),context.db.DBString(form.ID),context.db.DBString(form.Bgn_Date),context.db.DBString(form.End_Date),context.db.DBString(form.Implement_Date),context.db.DBString(form.Disable_Date));
			context.ExecuteNonQuery(sql);

			// The instance id was just generated, so this delete normally removes nothing. It is
			// kept to match the Update sequence.
			sql = "delete from FormItem where item_form_id=" + context.db.DBString(form.InstanceId);
			context.ExecuteNonQuery(sql);

			sql = "insert into FormItem(item_form_id,item_name,item_format,item_inorder,item_readonly,item_expression,item_title,item_iskey,item_length)" + "values({0},{1},{2},{3},{4},{5},{6},{7},{8})";
			for(int i = 0 ; i<form.Items.Count ; i++)
			{
				string sqlTemp = string.Format(sql,context.db.DBString(form.InstanceId),context.db.DBString(form[i].ItemField.FieldName),context.db.DBString(form[i].ItemFormat),context.db.DBString(i),context.db.DBString(form[i].ItemReadOnly),context.db.DBString(form[i].ItemExpression.ToSql(context)),context.db.DBString(form[i].ItemTitle),context.db.DBString(form[i].ItemIsKey),context.db.DBString(form[i].ItemLength));
				context.ExecuteNonQuery(sqlTemp);
			}
			form.ES.SaveToDB(form,context);
			SaveEtypeDetail(form,context);
			return true;
		}
		/// <summary>
		/// FormEtypeDetail holds the employee types of the form's selection, one to a row.
		/// </summary>
		private static void SaveEtypeDetail(Form form,Context context)
		{
			context.GetCommand("delete from FormEtypeDetail where form_id=@p0", form.ID.ToString()).ExecuteNonQuery();
			foreach(int id in form.ES.AllEtypes.IDs)
				context.GetCommand("insert into FormEtypeDetail(form_id,etype_id) values(@p0,@p1)", form.ID.ToString(), id).ExecuteNonQuery();
		}
		/// <summary>
		/// The shared Form row is removed only when this is its last remaining instance. The
		/// instance row is always deleted.
		/// </summary>
		public static bool Delete(Form form,Context context)
		{
			Form[] fms = SearchByID(form.ID,context);
			if(fms.Length==1 && fms[0].InstanceId == form.InstanceId)
				context.ExecuteNonQuery("Delete from Form where form_id=" + context.db.DBString(form.ID.ToString()));
			context.ExecuteNonQuery("Delete from FormInstance where form_instance_id=" + context.db.DBString(form.InstanceId));
			return true;
		}
		public static Matrix GetDataMatrix(Form form,string scope,Context context)
		{
			Matrix mx = new Matrix(5,3);
			for(int i=0;i<mx.ColCount;i++)
			{
				for(int j=0;j<mx.RowCount;j++)
					mx[j,i] = (i+j).ToString();
			}
			return mx;
		}
		public static Matrix GetTitleMatrix(Form form,string scope,Context context)
		{
			Matrix mx = new Matrix(5,3);
			for(int i=0;i<mx.ColCount;i++)
			{
				for(int j=0;j<mx.RowCount;j++)
					mx[j,i] = "C" + (i+j).ToString();
			}
			return mx;
		}
		/// <summary>
		/// Does nothing for a form with no id yet. Otherwise it removes every alias of the form,
		/// and SaveFormAliasToDB re-adds them afterwards.
		/// </summary>
		public static void ClearFormAliasByForm(Form form,Context context)
		{
			if(form.ID == Guid.Empty)
				return;
			string sql = "delete from FormAlias where form_id=" + context.db.DBString(form.ID.ToString());
			context.ExecuteNonQuery(sql);
		}
		public static Form[] SearchFormByAlias(string alias,Context context)
		{
			context.ExecuteReader(@"select form_instance_id,form_name,form.form_id,form_desc,form_target ,
				bgn_date,end_date,implement_date,disable_date,form_alias 
				from FormInstance,Form ,FormAlias where form.form_id=formInstance.form_id 
				and form.form_id=formalias.form_id and formalias.form_id=formInstance.form_id 
				and form_alias=" + context.db.DBString(alias));
			ArrayList lst = new ArrayList();
			while(context.Reader.Read())
			{
				Form form = new Form();
				LoadMainFromReader(form,context.Reader,context);
				lst.Add(form);
			}
			context.Reader.Close();
			return (Form[])lst.ToArray(Type.GetType("Salary.DataModi.Form.Form"));
		}
		/// <summary>
		/// Returns false without writing anything when the form has no id or no aliases. Each alias
		/// becomes one row, and duplicates are not filtered.
		/// </summary>
		public static bool SaveFormAliasToDB(Form form,Context context)
		{
			string[] aliaslst = form.FormAlias;
			if(form.ID == Guid.Empty)
				return false;
			if(aliaslst.Length <= 0)
				return false;
			for(int i=0;i<aliaslst.Length;i++)
			{
				string sql;
				sql = "insert into FormAlias values(" + context.db.DBString(form.ID.ToString()) + "," + context.db.DBString(aliaslst[i]) + ")";
				context.ExecuteNonQuery(sql);
			}
			return true;
		}
		/// <summary>
		/// Appends to the existing alias list without clearing it, so loading twice gives duplicate
		/// aliases.
		/// </summary>
		public static void AliasToForm(Form form,Context context)
		{
			string sql = "select form_alias from FormAlias where form_id=" + context.db.DBString(form.ID.ToString());
		    context.ExecuteReader(sql);
			IDataReader dr = context.Reader;
			while(dr.Read())
				form._formAlias.Add(dr.GetString(0).Trim());
			dr.Close();
		}
		public static string[] AliasList(Context context)
		{
			context.ExecuteReader("select distinct form_alias from FormAlias order by form_alias");
			IDataReader dr = context.Reader;
			ArrayList lst = new ArrayList();
			while(dr.Read())
				lst.Add(dr.GetString(0));
			dr.Close();
			return (string[])lst.ToArray(typeof(string));
		}
		/// <summary>
		/// An empty alias ignores aliases entirely, "*" requires at least one alias, and any other
		/// value must match exactly. ec.ToString() is placed directly inside the IN list.
		/// </summary>
		public static Form[] SearchFormByEtypesAndAlias(EtypeCollection ec,string alias,Context context)
		{
			ArrayList lst = new ArrayList();
			string sql="";
			if(alias == "")
				sql = @"SELECT distinct form_instance_id,form_name,FormInstance.form_id,form_desc,form_target , 
					bgn_date,end_date,implement_date,disable_date 
					FROM Form ,FormEtypeDetail,FormInstance where Form.form_id = FormEtypeDetail.form_id and 
					Form.form_id = FormInstance.form_id and FormEtypeDetail.etype_id in (" + ec.ToString() + ")";
			else
			{
				if(alias == "*")
					sql = @"SELECT distinct form_instance_id,form_name,FormInstance.form_id,form_desc,form_target , 
					bgn_date,end_date,implement_date,disable_date 
					FROM Form INNER JOIN 
					FormAlias ON Form.form_id = FormAlias.form_id INNER JOIN 
					FormEtypeDetail ON Form.form_id = FormEtypeDetail.form_id INNER JOIN 
					FormInstance ON Form.form_id = FormInstance.form_id and FormEtypeDetail.etype_id in (" + ec.ToString() + ")";
				else
					sql = @"SELECT distinct form_instance_id,form_name,FormInstance.form_id,form_desc,form_target , 
					bgn_date,end_date,implement_date,disable_date 
					FROM Form INNER JOIN 
					FormAlias ON Form.form_id = FormAlias.form_id INNER JOIN 
					FormEtypeDetail ON Form.form_id = FormEtypeDetail.form_id INNER JOIN 
					FormInstance ON Form.form_id = FormInstance.form_id and FormEtypeDetail.etype_id in (" + ec.ToString() + ") and form_alias=" + context.db.DBString(alias);
			}
			context.ExecuteReader(sql);
			IDataReader dr = context.Reader;
			while(dr.Read())
			{
				Form form = new Form();
				LoadMainFromReader(form,dr,context);
				lst.Add(form);
			}
			dr.Close();
			return (Form[])lst.ToArray(typeof(Form));
		}
	}
}
