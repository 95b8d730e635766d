/*
 * Holds one batch-modification definition as a typed DataSet of six tables: a batch row with child
 * formula, parameter and default-item rows, plus item rows under each formula and parameter. Each
 * table gets a hidden auto-numbered key column, and each child table gets a hidden column holding
 * its parent's key. A nested relation links each child to its parent, so the XML output nests
 * child elements inside their parent. Rows are added through the per-table Add methods, which put
 * values into columns by position and copy the parent's key. Rows are read back through the typed
 * row properties and the Get...Rows child lookups.
 */
using System;
using System.Data;

namespace Salary.DataModi.ExtPropertyBatchModi
{
	/// <summary>
	/// 扩展属性批量修改的定义：批次(EPBM)，其默认取值(CommonItem)、带条件的公式(Formula/FormulaItem)
	/// 和参数表取值(Parameter/ParameterItem)。以嵌套的 XML 保存。
	/// </summary>
	[Serializable]
	public class DSExtBatchModi : DataSet
	{
		/// <summary>
		/// Each table object is created once per DataSet and is exposed read-only, so callers
		/// always reach the same instances that the relations below connect.
		/// </summary>
		public readonly EPBMDataTable EPBM = new EPBMDataTable();
		public readonly FormulaDataTable Formula = new FormulaDataTable();
		public readonly FormulaItemDataTable FormulaItem = new FormulaItemDataTable();
		public readonly ParameterDataTable Parameter = new ParameterDataTable();
		public readonly ParameterItemDataTable ParameterItem = new ParameterItemDataTable();
		public readonly CommonItemDataTable CommonItem = new CommonItemDataTable();

		public DSExtBatchModi()
		{
			DataSetName = "DSExtBatchModi";
			// The tables are added before any relation is created, because a relation can only
			// join tables that already belong to this DataSet.
			Tables.AddRange(new DataTable[] { EPBM, Formula, FormulaItem, Parameter, ParameterItem, CommonItem });
			Relate(EPBM, Formula);
			Relate(Formula, FormulaItem);
			Relate(EPBM, Parameter);
			Relate(Parameter, ParameterItem);
			Relate(EPBM, CommonItem);
		}

		// 子表以隐藏的父表编号列关联，XML 中子行嵌套在父行内
		private void Relate(DataTable parent, DataTable child)
		{
			// This is the parent's auto-numbered key column, created first by the Table
			// constructor.
			DataColumn id = parent.Columns[parent.TableName + "_Id"];
			DataColumn parentId = child.Columns.Add(parent.TableName + "_Id", typeof(int));
			parentId.ColumnMapping = MappingType.Hidden;
			// The relation is named parent_child, for example "EPBM_Formula", and Row.Children
			// builds the same name to find child rows. The default constraint it creates cascades
			// deletes from a parent row to its children.
			Relations.Add(parent.TableName + "_" + child.TableName, id, parentId).Nested = true;
		}

		/// <summary>
		/// 有编号列和字符串列的表，行的类型为 TRow
		/// </summary>
		public class Table<TRow> : DataTable where TRow : DataRow
		{
			public Table(string name, params string[] columns) : base(name)
			{
				// The key column is created first, so it is column 0, and the named columns start
				// at index 1. AddRow relies on this when it writes by position.
				DataColumn id = Columns.Add(name + "_Id", typeof(int));
				id.AutoIncrement = true;
				id.ColumnMapping = MappingType.Hidden;
				foreach (string column in columns)
					Columns.Add(column, column == "param_id" ? typeof(int) : typeof(string));
			}

			public TRow this[int index]
			{
				get { return (TRow)Rows[index]; }
			}

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				// Every row type must have a public constructor taking a DataRowBuilder, because
				// the rows are created here by reflection.
				return (TRow)Activator.CreateInstance(typeof(TRow), builder);
			}

			// 最后一个值为父行时填入它的编号
			protected TRow AddRow(params object[] values)
			{
				// Plain values fill columns 1, 2, 3 and so on in order, and a DataRow argument
				// instead supplies that row's key to the matching parent-key column. For example,
				// AddFormulaRow("c","d",epbm) writes "c" to column 1 and "d" to column 2, then
				// sets EPBM_Id from epbm.
				TRow row = (TRow)NewRow();
				int i = 0;
				foreach (object value in values)
				{
					if (value is DataRow)
						row[((DataRow)value).Table.TableName + "_Id"] = ((DataRow)value)[((DataRow)value).Table.TableName + "_Id"];
					else
						row[++i] = value;
				}
				Rows.Add(row);
				return row;
			}
		}

		public class Row : DataRow
		{
			public Row(DataRowBuilder builder) : base(builder)
			{
			}

			protected string Get(string column)
			{
				// A null cell reads as an empty string, so the string properties never return
				// null.
				return IsNull(column) ? "" : (string)this[column];
			}

			protected T[] Children<T>(string child)
			{
				// The relation name is rebuilt from this row's table name, so the child argument
				// must be the child table's name.
				DataRow[] rows = GetChildRows(Table.TableName + "_" + child);
				T[] typed = new T[rows.Length];
				Array.Copy(rows, typed, rows.Length);
				return typed;
			}
		}

		public class EPBMDataTable : Table<EPBMRow>
		{
			public EPBMDataTable() : base("EPBM", "table_name", "batch_name", "batch_condition", "batch_etype", "description") { }
			public EPBMRow AddEPBMRow(string table_name, string batch_name, string batch_condition, string batch_etype, string description) { return AddRow(table_name, batch_name, batch_condition, batch_etype, description); }
		}

		public class EPBMRow : Row
		{
			public EPBMRow(DataRowBuilder builder) : base(builder) { }
			public string batch_name { get { return Get("batch_name"); } set { this["batch_name"] = value; } }
			public string batch_condition { get { return Get("batch_condition"); } set { this["batch_condition"] = value; } }
			public string batch_etype { get { return Get("batch_etype"); } set { this["batch_etype"] = value; } }
			public string description { get { return Get("description"); } set { this["description"] = value; } }
			public FormulaRow[] GetFormulaRows() { return Children<FormulaRow>("Formula"); }
			public ParameterRow[] GetParameterRows() { return Children<ParameterRow>("Parameter"); }
			public CommonItemRow[] GetCommonItemRows() { return Children<CommonItemRow>("CommonItem"); }
		}

		public class FormulaDataTable : Table<FormulaRow>
		{
			public FormulaDataTable() : base("Formula", "condition", "decsription") { }
			public FormulaRow AddFormulaRow(string condition, string decsription, EPBMRow parent) { return AddRow(condition, decsription, parent); }
			public void RemoveFormulaRow(FormulaRow row) { Rows.Remove(row); }
		}

		public class FormulaRow : Row
		{
			public FormulaRow(DataRowBuilder builder) : base(builder) { }
			public string condition { get { return Get("condition"); } set { this["condition"] = value; } }
			public string decsription { get { return Get("decsription"); } set { this["decsription"] = value; } }
			public FormulaItemRow[] GetFormulaItemRows() { return Children<FormulaItemRow>("FormulaItem"); }
		}

		public class ParameterDataTable : Table<ParameterRow>
		{
			public ParameterDataTable() : base("Parameter", "param_id", "condition", "div1", "div2", "div3", "div4", "decsription") { }
			public ParameterRow AddParameterRow(int param_id, string condition, string div1, string div2, string div3, string div4, string decsription, EPBMRow parent) { return AddRow(param_id, condition, div1, div2, div3, div4, decsription, parent); }
			public void RemoveParameterRow(ParameterRow row) { Rows.Remove(row); }
		}

		public class ParameterRow : Row
		{
			public ParameterRow(DataRowBuilder builder) : base(builder) { }
			public int param_id { get { return (int)this["param_id"]; } set { this["param_id"] = value; } }
			public string condition { get { return Get("condition"); } set { this["condition"] = value; } }
			public string div1 { get { return Get("div1"); } set { this["div1"] = value; } }
			public string div2 { get { return Get("div2"); } set { this["div2"] = value; } }
			public string div3 { get { return Get("div3"); } set { this["div3"] = value; } }
			public string div4 { get { return Get("div4"); } set { this["div4"] = value; } }
			public string decsription { get { return Get("decsription"); } set { this["decsription"] = value; } }
			public ParameterItemRow[] GetParameterItemRows() { return Children<ParameterItemRow>("ParameterItem"); }
		}

		/// <summary>
		/// This base serves all three item tables, whose rows differ only in their parent.
		/// </summary>
		public class ItemRow : Row
		{
			public ItemRow(DataRowBuilder builder) : base(builder) { }
			public string col_name { get { return Get("col_name"); } set { this["col_name"] = value; } }
			public string col_value { get { return Get("col_value"); } set { this["col_value"] = value; } }
		}

		public class FormulaItemRow : ItemRow { public FormulaItemRow(DataRowBuilder builder) : base(builder) { } }
		public class ParameterItemRow : ItemRow { public ParameterItemRow(DataRowBuilder builder) : base(builder) { } }
		public class CommonItemRow : ItemRow { public CommonItemRow(DataRowBuilder builder) : base(builder) { } }

		public class FormulaItemDataTable : Table<FormulaItemRow>
		{
			public FormulaItemDataTable() : base("FormulaItem", "col_name", "col_value") { }
			public FormulaItemRow AddFormulaItemRow(string col_name, string col_value, FormulaRow parent) { return AddRow(col_name, col_value, parent); }
			public void RemoveFormulaItemRow(FormulaItemRow row) { Rows.Remove(row); }
		}

		public class ParameterItemDataTable : Table<ParameterItemRow>
		{
			public ParameterItemDataTable() : base("ParameterItem", "col_name", "col_value") { }
			public ParameterItemRow AddParameterItemRow(string col_name, string col_value, ParameterRow parent) { return AddRow(col_name, col_value, parent); }
			public void RemoveParameterItemRow(ParameterItemRow row) { Rows.Remove(row); }
		}

		public class CommonItemDataTable : Table<CommonItemRow>
		{
			public CommonItemDataTable() : base("CommonItem", "col_name", "col_value") { }
			public CommonItemRow AddCommonItemRow(string col_name, string col_value, EPBMRow parent) { return AddRow(col_name, col_value, parent); }
			public void RemoveCommonItemRow(CommonItemRow row) { Rows.Remove(row); }
		}
	}
}
