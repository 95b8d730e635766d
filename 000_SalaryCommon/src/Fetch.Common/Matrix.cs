/*
 * Two-dimensional tables addressed from row 1 and column 1, with row 0 holding column names so
 * cells can also be reached by name. Matrix keeps its own array; DataTableToIMatrix reads and
 * writes through an existing DataTable.
 */
using System;

namespace Fetch.Common
{
	/// <summary>
	/// 二维表格数据，行列从 1 开始；第 0 行是列名，列也可以按列名访问，没有该列时读出 null
	/// </summary>
	public interface IMatrix
	{
		int RowCount { get; }
		int ColCount { get; }
		object this[int row, int col] { get; set; }
		object this[int row, string colName] { get; set; }
	}

	[Serializable]
	public class Matrix : IMatrix
	{
		private object[,] _Cells;

		public Matrix(int colCount, int rowCount)
		{
			// The column count is the first argument. One extra row is kept for the names in row
			// 0, and negative counts become 0.
			_Cells = new object[Math.Max(rowCount, 0) + 1, Math.Max(colCount, 0)];
		}

		public int RowCount
		{
			get { return _Cells.GetLength(0) - 1; }
		}

		public int ColCount
		{
			get { return _Cells.GetLength(1); }
		}

		public object this[int row, int col]
		{
			// Rows are used as given because row 0 is a real stored row; only columns shift by
			// one.
			get { return _Cells[row, col - 1]; }
			set { _Cells[row, col - 1] = value; }
		}

		public object this[int row, string colName]
		{
			// A name not found in row 0 reads as null instead of indexing column 0.
			get { return Column(colName) == 0 ? null : this[row, Column(colName)]; }
			set { this[row, Column(colName)] = value; }
		}

		// 第 0 行中名为 colName 的列，没有时为 0
		private int Column(string colName)
		{
			// Compares the text of each header cell exactly; with duplicate names the leftmost
			// column wins.
			for (int col = 1; col <= ColCount; col++)
				if (Convert.ToString(this[0, col]) == colName) return col;
			return 0;
		}
	}

	/// <summary>
	/// 以 System.Data.DataTable 的行和列为矩阵，从 1 开始编号，列名即表的列名
	/// </summary>
	public class DataTableToIMatrix : IMatrix
	{
		private System.Data.DataTable _Table;

		public DataTableToIMatrix(System.Data.DataTable table)
		{
			_Table = table;
		}

		public int RowCount
		{
			get { return _Table.Rows.Count; }
		}

		public int ColCount
		{
			get { return _Table.Columns.Count; }
		}

		public object this[int row, int col]
		{
			// Row 0 reads the table's column name, so the header row needs no storage here.
			get { return row == 0 ? _Table.Columns[col - 1].ColumnName : _Table.Rows[row - 1][col - 1]; }
			set { _Table.Rows[row - 1][col - 1] = value; }
		}

		public object this[int row, string colName]
		{
			get { return _Table.Columns.Contains(colName) ? _Table.Rows[row - 1][colName] : null; }
			set { _Table.Rows[row - 1][colName] = value; }
		}
	}
}
