/*
 * Builds a readable caption for a logged create-object entry by querying names from the database.
 * The entry's Type picks one of three branches, and each branch registers tables, select fields
 * and an ID condition on ID1, plus ID2 for the third type. The tables then supply the FROM clause
 * and the month-based time, version and relation conditions, and the first row's trimmed names
 * become the caption.
 */
using System;
using System.Text;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Common.ExecuteInfo;
using Salary.Common.DataSqlHelper;
using Fetch.Common;

namespace Salary.DataModi
{
	public class CreateObjectItemTranslator : ExecuteInfoTranslator
	{
		public CreateObjectItemTranslator(XmlElement xml):base(xml){}
		
		public override void Translate(Context context)
		{
			// If the entry already has a translated message, the method returns at once and
			// base.Translate is not called.
			if(Get("TranslatedMessage") != string.Empty)
				return;
			
			StringBuilder objectCaption = new StringBuilder();
			// Both IDs are parsed before Type is checked, so a non-numeric ID2 makes int.Parse
			// throw even for types that never use it.
			int objectID11 = int.Parse(Get("ID1"));
			int objectID22 = int.Parse(Get("ID2"));
			string type = Get("Type");
			
			// Only the year and month of Date are used, and the time scope built from them feeds
			// the time and version conditions below.
			DateTime tempDate = DateFormat.Format(Get("Date"),"yyyy-MM");
			TimeScope timeScope = new TimeScope(tempDate,context);
			
			TableClause table = new TableClause();
			StringBuilder sb = new StringBuilder("Select ");
			WhereBuilder where = new WhereBuilder();
			
			if(type == "人员")
			{
				table.AddTable(DataField.EmpName);
				table.AddTable(DataField.DeptName);
				
				sb.Append(DataField.EmpName.FieldName).Append(",");
				sb.Append(DataField.DeptName.FieldName);
				
				where.AddAnd(string.Format("{0}={1}",DataField.EmpID.FieldName,objectID11));
			}
			
			if(type == "单位")
			{
				table.AddTable(DataField.DeptName);
				
				sb.Append(DataField.DeptName.FieldName);
				
				where.AddAnd(string.Format("{0}={1}",DataField.DeptID.FieldName,objectID11));
			}
			
			if(type == "部门")
			{
				table.AddTable(DataField.DeptName);
				table.AddTable(DataField.SecName);
				
				sb.Append(DataField.DeptName.FieldName).Append(",");
				sb.Append(DataField.SecName.FieldName);
				
				where.AddAnd(string.Format("{0}={1} and {2}={3}","DepartmentFix."+DataField.DeptID.FieldName,objectID11.ToString(),
					"[Section]."+DataField.SecID.FieldName,objectID22.ToString()));
			}
			
			
			// The FROM clause and the added conditions come from the tables registered in the
			// chosen branch, so that branch must run first.
			sb.Append(" From ").Append(table.FromTableString(timeScope,context));
			where.AddAnd(table.BuildTimeSql(timeScope,context));
			where.AddAnd(table.BuildVersionSql(timeScope,context));
			where.AddAnd(table.BuildRelationSql());
			sb.Append(where.EndString());
			
			string sqlString = table.AttachFieldPrefix(sb.ToString());
			context.ExecuteReader(sqlString);
			// Only the first row is read. With no row the caption is not set, but the reader is
			// still closed and base.Translate still runs.
			if(context.Reader.Read())
			{
				objectCaption.Length = 0;
				
				if(type == "人员")
				{
					objectCaption.Append(((string)context.Reader[DataField.EmpName.FieldName]).Trim());
					objectCaption.Append(" ");
					objectCaption.Append(((string)context.Reader[DataField.DeptName.FieldName]).Trim());
				}
				
				if(type == "单位")
				{
					objectCaption.Append(((string)context.Reader[DataField.DeptName.FieldName]).Trim());
				}
				
				if(type == "部门")
				{
					objectCaption.Append(((string)context.Reader[DataField.DeptName.FieldName]).Trim());
					objectCaption.Append(" ");
					objectCaption.Append(((string)context.Reader[DataField.SecName.FieldName]).Trim());
				}
				
				
				Set(objectCaption.ToString());
			}
			context.Reader.Close();
			
			base.Translate(context);
		}
	}
}
