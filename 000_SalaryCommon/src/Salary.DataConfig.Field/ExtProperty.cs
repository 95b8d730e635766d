/*
 * ExtProperties only holds an employee ID. ExtProperty loads that employee's rows from one
 * extension table, ordered by sort_index, into memory. Callers select rows, read the current one,
 * and merge dictionaries of values into rows found through the table's key field. Changes stay in
 * memory until SaveDirect deletes the employee's rows and inserts all rows held in memory.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Time;

namespace Salary.DataConfig.Field
{
	/// <summary>
	/// 一个人员的扩展属性
	/// </summary>
	public class ExtProperties
	{
		private int _EmpID;

		/// <summary>
		/// The context is not kept.
		/// </summary>
		public ExtProperties(int empID, Context context)
		{
			_EmpID = empID;
		}

		public int EmpID
		{
			get { return _EmpID; }
		}
	}

	/// <summary>
	/// 一个人员在一个扩展属性表中的记录，以 sort_index 区分；Select/First 选出当前记录。
	/// 取值字典的键可以是字段名或显示名称。SaveDirect 写回该人员的全部记录。
	/// </summary>
	public class ExtProperty
	{
		private ExtProperties _Owner;
		private ExtTable _ExtTable;
		private DataTable _Rows;
		/// <summary>
		/// Empty until Select runs, so First before Select leaves no current row.
		/// </summary>
		private DataRow[] _Selected = new DataRow[0];
		private DataRow _Current;
		private XmlElement _ExeInfo;

		public ExtProperty(ExtProperties owner, ExtTable table, Context context)
		{
			_Owner = owner;
			_ExtTable = table;
			DataSet ds = new DataSet();
			context.db.Fill(context.GetCommand("select * from " + table.PhyTableName + " where emp_id=@p0 order by sort_index", owner.EmpID), ds);
			_Rows = ds.Tables[0];
		}

		public ExtTable ExtTable
		{
			get { return _ExtTable; }
		}

		/// <summary>
		/// 保存时在此元素下记录修改的人员
		/// </summary>
		public void SetExeInfo(XmlElement container)
		{
			_ExeInfo = container;
		}

		public int Select(string filter)
		{
			// The filter uses DataTable.Select expression syntax.
			_Selected = _Rows.Select(filter);
			return _Selected.Length;
		}

		public void First()
		{
			// With no selected rows, _Current becomes null and the indexer below then throws.
			_Current = _Selected.Length > 0 ? _Selected[0] : null;
		}

		public object this[string name]
		{
			get { return _Current[name]; }
		}

		// 字段名或显示名称对应的字段名
		private string Column(string key)
		{
			// The first field whose Name or Desc equals the key wins; null means the key is
			// ignored by AcceptSingleListDictionary.
			for (int i = 0; i < _ExtTable.Fields.Count; i++)
				if (_ExtTable.Fields[i].Name == key || _ExtTable.Fields[i].Desc == key)
					return _ExtTable.Fields[i].Name;
			return null;
		}

		/// <summary>
		/// 主键字段取值与字典相同的记录的序号；没有这样的记录时为新记录的序号
		/// </summary>
		public int getSortIndex(ListDictionary values)
		{
			int max = 0;
			foreach (DataRow row in _Rows.Rows)
			{
				foreach (object key in values.Keys)
					if (Column(key.ToString()) == _ExtTable.KeyField && Convert.ToString(row[_ExtTable.KeyField]) == Convert.ToString(values[key]))
						return Convert.ToInt32(row["sort_index"]);
				max = Math.Max(max, Convert.ToInt32(row["sort_index"]));
			}
			// With no matching row the result is max plus one: rows 1, 2 and 5 give 6, and no rows
			// give 1.
			return max + 1;
		}

		/// <summary>
		/// 把字典的值写入其序号的记录，没有该记录时增加
		/// </summary>
		public void AcceptSingleListDictionary(ListDictionary values, Context context)
		{
			int index = getSortIndex(values);
			DataRow[] rows = _Rows.Select("sort_index=" + index);
			DataRow row = rows.Length > 0 ? rows[0] : _Rows.NewRow();
			foreach (object key in values.Keys)
			{
				string column = Column(key.ToString());
				if (column != null)
					row[column] = values[key] == null ? DBNull.Value : values[key];
			}
			// On a new row, emp_id, sort_index and the version dates are set after the dictionary
			// values, so these overwrite any dictionary entries for the same columns.
			if (rows.Length == 0)
			{
				row["emp_id"] = _Owner.EmpID;
				row["sort_index"] = index;
				row["implement_date"] = TimeController.CurrentDate(context);
				row["disable_date"] = TimeController.MaxDate();
				_Rows.Rows.Add(row);
			}
		}

		/// <summary>
		/// 只增加还没有的记录，已有的记录不变
		/// </summary>
		public void AcceptSingleListDictionaryIfNotExist(ListDictionary values, Context context)
		{
			// Rows are not changed in between, so AcceptSingleListDictionary computes the same
			// sort index again.
			if (_Rows.Select("sort_index=" + getSortIndex(values)).Length == 0)
				AcceptSingleListDictionary(values, context);
		}

		/// <summary>
		/// 以内存中的记录替换该人员在表中的记录
		/// </summary>
		public void SaveDirect(Context context)
		{
			// Every row of the employee is deleted and reinserted, unchanged rows included.
			context.GetCommand("delete from " + _ExtTable.PhyTableName + " where emp_id=@p0", _Owner.EmpID).ExecuteNonQuery();
			string[] names = new string[_Rows.Columns.Count];
			string[] values = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = _Rows.Columns[i].ColumnName;
				values[i] = "@p" + i;
			}
			foreach (DataRow row in _Rows.Rows)
				context.GetCommand("insert into " + _ExtTable.PhyTableName + "(" + string.Join(",", names) + ") values(" + string.Join(",", values) + ")", row.ItemArray).ExecuteNonQuery();
			if (_ExeInfo != null)
			{
				XmlElement info = _ExeInfo.OwnerDocument.CreateElement("ExtProperty");
				info.SetAttribute("EmpID", _Owner.EmpID.ToString());
				// The log records the logical TableName, while the SQL uses PhyTableName.
				info.SetAttribute("Table", _ExtTable.TableName);
				_ExeInfo.AppendChild(info);
			}
		}
	}
}
