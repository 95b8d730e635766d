/*
 * Inserts a new employee, department or section. Callers store values by DataField; the values
 * live in one hashtable keyed by field name, which the constructor seeds with the key IDs.
 * EndUpdate fills a zero or missing first key with a new number, then writes one insert into the
 * fixed table and one into the changing table, between the Update's BeginUpdate and EndUpdate.
 * SetEnv must be called before BeginUpdate and EndUpdate, since both use the Update and time scope
 * it stores. DeptFixDS and SecDS load ID and name lists once and search them in memory.
 */
using System;
using System.Collections;
using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.DataAccess
{
	/// <summary>
	/// 一个新建的人员、部门或科室：BeginUpdate 后按字段赋值，EndUpdate 时编号为 0 的主键取新编号，
	/// 值写入对象的固定信息表和自本时间范围起有效的变动信息表。字段属于哪个表由数据字典决定。
	/// </summary>
	public abstract class DataObject
	{
		/// <summary>
		/// Either table may be null; Section passes no fixed table.
		/// </summary>
		private DataTable _Fix;
		private DataTable _UnFix;
		private string[] _Keys;
		private Hashtable _Values = new Hashtable();
		private Update _Update;
		private TimeScope _Time;

		protected DataObject(DataTable fix, DataTable unFix, string[] keys, int[] ids)
		{
			_Fix = fix;
			_UnFix = unFix;
			_Keys = keys;
			// keys and ids are paired by position; an ids array shorter than keys throws.
			for (int i = 0; i < keys.Length; i++)
				_Values[keys[i]] = ids[i];
		}

		public void SetEnv(ICommandCaller caller, Update update, TimeScope time)
		{
			_Update = update;
			_Time = time;
		}

		public object this[DataField field]
		{
			// A field that was never set reads as null.
			get { return _Values[field.FieldName]; }
			set { _Values[field.FieldName] = value; }
		}

		/// <summary>
		/// 主键，第一个为对象自己的编号
		/// </summary>
		public int[] IDS
		{
			get
			{
				int[] ids = new int[_Keys.Length];
				// Convert.ToInt32 turns a missing entry into 0.
				for (int i = 0; i < ids.Length; i++) ids[i] = Convert.ToInt32(_Values[_Keys[i]]);
				return ids;
			}
		}

		public void BeginUpdate()
		{
			_Update.BeginUpdate();
		}

		public void EndUpdate()
		{
			Salary.Common.Context.Context context = _Update.Context;
			// The new number is taken from the fixed table when there is one, otherwise from the
			// changing table, as for Section.
			DataTable own = _Fix != null ? _Fix : _UnFix;
			// Only the first key is generated: for a Section, sec_id 0 gets a new number and
			// dept_id is kept as given.
			if (_Values[_Keys[0]] == null || _Values[_Keys[0]] is DBNull || Convert.ToInt32(_Values[_Keys[0]]) == 0)
			{
				// The new number is the table-wide max plus one; an existing max of 41 gives 42,
				// and an empty table gives 1.
				object max = context.ExecuteScalar("select max(" + _Keys[0] + ") from " + own.TableName);
				_Values[_Keys[0]] = max == null || max is DBNull ? 1 : Convert.ToInt32(max) + 1;
			}
			Insert(_Fix, context);
			Insert(_UnFix, context);
			_Update.EndUpdate();
		}

		private void Insert(DataTable table, Salary.Common.Context.Context context)
		{
			if (table == null) return;
			// Every table gets all keys first, in constructor order; other values follow if
			// DataTable.TableOfField places their field in this table.
			ArrayList names = new ArrayList(_Keys);
			foreach (string name in _Values.Keys)
				if (!names.Contains(name) && DataTable.TableOfField(name) == table)
					names.Add(name);
			ArrayList values = new ArrayList();
			foreach (string name in names) values.Add(_Values[name]);
			// Timed tables get a version valid from the scope's month start with an open end,
			// implemented today and never disabled.
			if (table.IsTimed)
			{
				names.AddRange(new string[] { "bgn_date", "end_date", "implement_date", "disable_date" });
				values.AddRange(new object[] { _Time.FromDate, TimeController.MaxDate(), TimeController.CurrentDate(context), TimeController.MaxDate() });
			}
			string[] parameters = new string[names.Count];
			// @p0..@pn pair with values by position in the array passed to GetCommand.
			for (int i = 0; i < parameters.Length; i++) parameters[i] = "@p" + i;
			context.GetCommand("insert into " + table.TableName + "(" + string.Join(",", (string[])names.ToArray(typeof(string))) + ") values(" + string.Join(",", parameters) + ")",
				values.ToArray()).ExecuteNonQuery();
		}
	}

	public class Employee : DataObject
	{
		public Employee(int empID) : base(DataTable.EmployeeFix, DataTable.EmployeeUnFix, new string[] { "emp_id" }, new int[] { empID })
		{
		}

		public int EmpID
		{
			get { return IDS[0]; }
		}
	}

	public class Department : DataObject
	{
		public Department(int deptID) : base(DataTable.DepartmentFix, DataTable.DepartmentUnFix, new string[] { "dept_id" }, new int[] { deptID })
		{
		}
	}

	public class Section : DataObject
	{
		/// <summary>
		/// 导入时按编号补建的部门
		/// </summary>
		public bool New;

		/// <summary>
		/// The constructor takes deptID first, but sec_id is the first key, so sec_id is the one
		/// generated.
		/// </summary>
		public Section(int deptID, int secID) : base(null, DataTable.Section, new string[] { "sec_id", "dept_id" }, new int[] { secID, deptID })
		{
		}
	}
}

namespace Salary.DataAccess
{
	/// <summary>
	/// 单位的编号和名称
	/// </summary>
	public class DeptFixDS
	{
		/// <summary>
		/// Filled once by the constructor; the lookups below scan it without querying again.
		/// </summary>
		protected System.Data.DataTable _Rows;

		protected DeptFixDS(Salary.Common.Context.Context context, string sql, params object[] values)
		{
			System.Data.DataSet ds = new System.Data.DataSet();
			context.db.Fill(context.GetCommand(sql, values), ds);
			_Rows = ds.Tables[0];
		}

		public static DeptFixDS GenerateDeptFixDS(Salary.Common.Context.Context context)
		{
			return new DeptFixDS(context, "select dept_id,dept_name from DepartmentFix");
		}

		/// <summary>
		/// 名称对应的编号，没有时为 0
		/// </summary>
		public int GetIDByName(string name)
		{
			foreach (System.Data.DataRow row in _Rows.Rows)
				if (Convert.ToString(row[1]).Trim() == name) return Convert.ToInt32(row[0]);
			return 0;
		}

		/// <summary>
		/// 编号对应的名称，没有时为空
		/// </summary>
		public string GetNameByID(int id)
		{
			foreach (System.Data.DataRow row in _Rows.Rows)
				if (Convert.ToInt32(row[0]) == id) return Convert.ToString(row[1]).Trim();
			return "";
		}
	}

	/// <summary>
	/// 一个单位中部门的编号和名称
	/// </summary>
	public class SecDS : DeptFixDS
	{
		private SecDS(Salary.Common.Context.Context context, int deptID)
			: base(context, "select distinct sec_id,sec_name from Section where dept_id=@p0", deptID)
		{
		}

		public static SecDS GenerateSecDS(int deptID, Salary.Common.Context.Context context)
		{
			return new SecDS(context, deptID);
		}
	}
}
