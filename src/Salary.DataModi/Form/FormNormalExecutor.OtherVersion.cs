/*
 * Fetches the current values of a form's columns for the target IDs and period, then writes the
 * edited data back and records how many values changed. _PrepareData builds one query from the
 * form's item fields, the key fields of its target category and the ID subquery from RuntimeInfo.
 * _AcceptData turns the edited table into a matrix for MatrixCommand and uses the items as column
 * descriptions. GetExeInfo creates the FormExeInfo that the exeInfo cast relies on.
 */
using System.Data;
using System.Text;
using System.Xml;

using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Common.ExecuteInfo;
using Fetch.Common;
using Salary.DataConfig.Field;




namespace Salary.DataModi.Form
{
	/// <summary>
	/// FormNormalExecutor 的摘要说明。
	/// </summary>
	/// 

	public class FormNormalExecutor : FormExecutorBase
	{
		public FormNormalExecutor(Salary.DataModi.Form.Form form,
			Salary.DataAccess.RuntimeInfo info,
			TimeScope workingDate,
			Context context) : base(form,info,workingDate,context){}

		protected override DataSet _PrepareData()
		{
			DataField[] keyFields = Salary.Common.Field.DataTable.GetKeyFieldsByCategory(_Form.Target);
			StringBuilder sql = new StringBuilder("Select distinct " );

			// 构造选择项
			int i;
			for(i=0;i<_Form.Items.Count;i++)
			{
				if(i>0)
					sql.Append(",");
				sql.Append(_Form.Items[i].ItemField.FieldName);
			}

			// 表之间的关系逻辑式.
			WhereBuilder where = new WhereBuilder();
			StringBuilder buf = new StringBuilder();
			int j;
			// Each key field of the target category is tied to the same column of the ID subquery
			// aliased p. For example, keys A and B give "A=p.A AND B=p.B".
			for(j=0;j<keyFields.Length;j++)
			{
				if(j>0)
					buf.Append(" AND ");

				buf.Append(keyFields[j].FieldName);
				buf.Append("=p.");
				buf.Append(keyFields[j].FieldName);
			}
			where.AddAnd(buf.ToString());

			// 表子句处理.
			Salary.Common.DataSqlHelper.TableClause table = new Salary.Common.DataSqlHelper.TableClause();
			// Both the column list and the key condition go to the table clause, which then yields
			// the FROM tables and the relation, time and version conditions.
			table.AddTable(sql.ToString());
			table.AddTable(buf.ToString());

			sql.Append(" FROM ").Append(table.FromTableString(this._WorkingDate,this._context) );
			sql.Append(",(").Append(this._Info.QuickIDsSQL(Salary.Common.Field.DataTable.GetFixTableByCategory(_Form.Target),this._context,false)).Append(") as p ");

			where.AddAnd(table.BuildRelationSql());
			where.AddAnd(table.BuildTimeSql(_WorkingDate,_context));
			where.AddAnd(table.BuildVersionSql(_WorkingDate,_context));

			sql.Append(where.EndString());


			IDbCommand cmd = this._context.GetCommand();
			// AttachFieldPrefix is applied to the finished statement, after all clauses are
			// joined.
			cmd.CommandText = table.AttachFieldPrefix(sql.ToString());

			DataSet res = new DataSet();
			int success = _context.db.Fill(cmd,res);
			// Returns null when Fill reports zero rows, so callers get either no data set or one
			// with rows.
			if(success == 0)
				return null;
			else
				return res;
		}

		protected override bool _AcceptData(DataSet ds,Update update)
		{
			DataTableToIMatrix transFormer = new DataTableToIMatrix(ds.Tables[0]);
			MatrixCommand cmd = new MatrixCommand(transFormer, 
				this._Form.Items.ToArray(), 
				this._Info, 
				this, 
				update, 
				(CommandExeInformation)(object)this._ExeInfo);
			// The affected count from MatrixCommand becomes the run message through Normal. The
			// method returns true whatever the count is.
			long res = cmd.Execute();

			this.exeInfo.Normal(res);

			return true;
		}

		private FormExeInfo exeInfo
		{
			get
			{
				return (FormExeInfo)(object)this._ExeInfo;
			}
		}

		protected override Salary.Common.ExecuteInfo.ExecuteInfoBase 
			GetExeInfo(XmlElement exeInfoContainer)
		{
			return new FormExeInfo(exeInfoContainer,this._Form,this._WorkingDate);
		}
	}
}
