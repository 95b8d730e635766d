using System;

namespace Fetch.Common
{
	/// <summary>
	/// 二维表格数据，行列从 1 开始
	/// </summary>
	public interface IMatrix
	{
		int RowCount { get; }
		int ColCount { get; }
		object this[int row, int col] { get; set; }
	}

	[Serializable]
	public class Matrix : IMatrix
	{
		private object[,] _Cells;

		public Matrix(int colCount, int rowCount)
		{
			_Cells = new object[Math.Max(rowCount, 0), Math.Max(colCount, 0)];
		}

		public int RowCount
		{
			get { return _Cells.GetLength(0); }
		}

		public int ColCount
		{
			get { return _Cells.GetLength(1); }
		}

		public object this[int row, int col]
		{
			get { return _Cells[row - 1, col - 1]; }
			set { _Cells[row - 1, col - 1] = value; }
		}
	}
}

namespace Fetch.Common
{
	/// <summary>
	/// 以 System.Data.DataTable 的行和列为矩阵，从 1 开始编号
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
			get { return _Table.Rows[row - 1][col - 1]; }
			set { _Table.Rows[row - 1][col - 1] = value; }
		}
	}
}
