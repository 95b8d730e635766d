using System.Data;
using System.Text;
using System.Xml;
using Salary.DataAccess;
using Salary.DataConfig.Field;
using Salary.Common;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Expression;
using Salary.Common.Context;
using Salary.Common.ExecuteInfo;
using DataTable = Salary.Common.Field.DataTable;
using Salary.Rule;
using Fetch.Common;
using Fetch.DatabaseAccess;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// Loads the rows a form edits for the working period and hands them to a matrix command that
	/// applies the entered changes.
	/// </summary>
	public class FormNormalExecutor:FormExecutorBase
	{
		public FormNormalExecutor(Form form,RuntimeInfo info,TimeScope workingDate,Context context):base(form,info,workingDate,context)
		{
		}
		protected override DataSet _PrepareData()
		{
			DataField[] flds = DataTable.GetKeyFieldsByCategory(_Form.Target);
			StringBuilder bufIds = new StringBuilder("Select distinct ");
			for(int i=0;i<_Form.Items.Count;i++)
			{
				if(i>0)
					bufIds.Append(",");
				bufIds.Append(_Form.Items[i].ItemField.FieldName);
			}
			WhereBuilder wb = new WhereBuilder();
			#region 构造连接条件
			StringBuilder connectBuf = new StringBuilder();
			// Joins each of the target table's key fields to the same field of the ID subquery
			// aliased p, which limits the rows to those IDs.
			for(int i=0;i<flds.Length;i++)
			{
				if(i>0)
					connectBuf.Append(" AND ");
				connectBuf.Append(flds[i].FieldName);
				connectBuf.Append("=p.");
				connectBuf.Append(flds[i].FieldName);
			}
			wb.AddAnd(connectBuf.ToString());
			#endregion
			Salary.Common.DataSqlHelper.TableClause tc = new Salary.Common.DataSqlHelper.TableClause();
			// The table clause takes both the select list and the join text, so it can pick out
			// which tables and field prefixes the query needs.
			tc.AddTable(bufIds.ToString());
			tc.AddTable(connectBuf.ToString());

			bufIds.Append(" FROM ").Append(tc.FromTableString(_WorkingDate,_context));
			bufIds.Append(",(").Append(_Info.QuickIDsSQL(DataTable.GetFixTableByCategory(_Form.Target),_context,false)).Append(") as p ");

			wb.AddAnd(tc.BuildRelationSql());
			wb.AddAnd(tc.BuildTimeSql(_WorkingDate,_context));
			wb.AddAnd(tc.BuildVersionSql(_WorkingDate,_context));
			
			bufIds.Append(wb.EndString());

			IDbCommand cmd = _context.GetCommand();
			cmd.CommandText = tc.AttachFieldPrefix(bufIds.ToString());
			DataSet ds = new DataSet();
			int rs = _context.db.Fill(cmd,ds);

			// Returns null when no rows match, rather than an empty set.
			if(rs==0)
			{
				return null;
			}
			return ds;
		}
		protected override bool _AcceptData(DataSet ds,Update update)
		{
			DataTableToIMatrix ds2ms = new DataTableToIMatrix(ds.Tables[0]);
			MatrixCommand commander = new MatrixCommand(ds2ms,_Form.Items.ToArray(),_Info,this,update,_ExeInfo);
			long cnt = commander.Execute();
			// Logs how many items the command changed.
			exeInfo.Normal(cnt);
			return true;
		}
		private FormExeInfo exeInfo
		{
			get
			{
				return (FormExeInfo)_ExeInfo;
			}
		}
		protected override ExecuteInfoBase GetExeInfo(XmlElement exeInfoContainer)
		{
			return new FormExeInfo(exeInfoContainer,_Form,_WorkingDate);
		}
	}
}
