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
