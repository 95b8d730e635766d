/*
 * Builds and runs one UPDATE ... SET ... FROM ... WHERE statement against the table of the first
 * field set. Set queues field and expression pairs in order; callers assign Where and add extra
 * FROM tables before Execute. The where clause gets the caller's condition, the employee type
 * filter on employee tables, and the TableClause relation, time and version conditions. The
 * affected count is returned and logged under the caller's ExeInfoContainer.
 */
using System;
using System.Collections;
using System.Xml;
using Salary.Common.DataSqlHelper;
using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.DataAccess
{
	/// <summary>
	/// 修改一个数据表的字段：update 表 set 字段=表达式 from 用到的表和附加表 where 条件。
	/// 只修改本次修改（Update）可以修改的人员类别、在时间范围内有效的当前版本的记录。
	/// 执行的结果记在调用者的 ExeInfoContainer 下。
	/// </summary>
	public class UpdateCommand
	{
		private ICommandCaller _Caller;
		private string _Description;
		private TimeScope _Scope;
		private Update _Update;
		/// <summary>
		/// _Fields and _Values are parallel lists: index i of each forms one set item.
		/// </summary>
		private ArrayList _Fields = new ArrayList();
		private ArrayList _Values = new ArrayList();
		private ArrayList _ExtTables = new ArrayList();
		public Salary.Common.Expression.Expression Where = new Salary.Common.Expression.Expression("");
		public Guid BackgroundTaskID = Guid.Empty;

		public UpdateCommand(ICommandCaller caller, string description, TimeScope scope, Update update)
		{
			_Caller = caller;
			_Description = description;
			_Scope = scope;
			_Update = update;
		}

		public void Set(DataField field, Salary.Common.Expression.Expression value)
		{
			_Fields.Add(field);
			_Values.Add(value);
		}

		/// <summary>
		/// 加入 from 中的表或子查询
		/// </summary>
		public void AddExtTable(string table, string alias)
		{
			_ExtTables.Add(table + " as " + alias);
		}

		public void AddExtTable(string table)
		{
			_ExtTables.Add(table);
		}

		/// <summary>
		/// 返回修改的记录数
		/// </summary>
		public long Execute()
		{
			Salary.Common.Context.Context context = _Update.Context;
			// The first field alone decides the target table; every field is still placed in its
			// SET list.
			DataTable target = ((DataField)_Fields[0]).Table;
			if (target == null)
				throw new Exception("字段" + ((DataField)_Fields[0]).FieldName + "不在数据字典中");
			TableClause tc = new TableClause();
			tc.AddTable(target.KeyFields[0]);
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			where.AddAnd(Where.Exp);
			// The type filter is added only when the Update does not allow all types and the
			// target is an employee table.
			if (!_Update.EC.IsAll && target.IsEmployee)
				where.AddAnd("etype_id in (" + _Update.EC + ")");
			string sets = "";
			for (int i = 0; i < _Fields.Count; i++)
			{
				string value = ((Salary.Common.Expression.Expression)_Values[i]).ToSql(context);
				// Each value is converted to SQL and given to tc before the prefixes are attached.
				tc.AddTable(value);
				// Each value is wrapped in parentheses; fields a and b give "a=(x),b=(y)".
				sets += (i > 0 ? "," : "") + ((DataField)_Fields[i]).FieldName + "=(" + tc.AttachFieldPrefix(value) + ")";
			}
			tc.AddTable(where.ToString());
			where.AddAnd(tc.BuildRelationSql());
			where.AddAnd(tc.BuildTimeSql(_Scope, context));
			where.AddAnd(tc.BuildVersionSql(_Scope, context));
			string from = tc.FromTableString(target);
			foreach (string t in _ExtTables)
				from += (from != "" ? "," : "") + t;
			string sql = "update " + target.TableName + " set " + sets + (from != "" ? " from " + from : "") + tc.AttachFieldPrefix(where.EndString());
			long count = context.ExecuteNonQuery(sql);
			// A log element is added only when both the caller and its container exist.
			if (_Caller != null && _Caller.ExeInfoContainer != null)
			{
				XmlElement info = _Caller.ExeInfoContainer.OwnerDocument.CreateElement("UpdateCommand");
				info.SetAttribute("Description", _Description);
				info.SetAttribute("Affected", count.ToString());
				_Caller.ExeInfoContainer.AppendChild(info);
			}
			return count;
		}
	}
}
