/*
 * Rewrites the table of a parameter instance from its edited matrix, one row per combination of
 * scale values, with the division values first and then the value columns. Nothing happens unless
 * MatrixChanged is set, and the flag is cleared only after every insert has run.
 */
using System;
using System.Data;
using Salary.Common.Field;

namespace Salary.Rule.Parameter
{
    public partial class ParameterInstance
    {
        /// <summary>
        /// 把改过的矩阵写入实例的数据表：表不存在或结构不符时重建，表名为 ParamInstance_实例编号。
        /// 矩阵的格式与 GenerateMatrix 相同；值都为空的行不写入。
        /// </summary>
        private bool SaveMatrix(Salary.Common.Context.Context context)
        {
            if (!MatrixChanged) return true;
            for (int k = 0; k < Divs.Count; k++)
                if (Divs[k].scales.Count == 0)
                    Divs[k].LoadDetailFromDB(context);
            // A new name is stored through ParameterInstanceDataAccess before the table is made,
            // and an existing table is emptied, so each save writes every row again.
            if (TblName == "" || CheckTable(context) == null)
            {
                TblName = "ParamInstance_" + ID;
                ParameterInstanceDataAccess.Update(this, context);
                CreateDataTable(context);
            }
            else
                context.ExecuteNonQuery("delete from " + TblName);

            int rows = 1;
            for (int k = 0; k < Divs.Count; k++)
                if (k != 1) rows *= Divs[k].scales.Count;
            // Scale counts 2,3,4 give rows 2*4=8, blocks 3 from the second division, and head 2.
            int blocks = Divs.Count >= 2 ? Divs[1].scales.Count : 1;
            int head = Divs.Count >= 2 ? Divs.Count - 1 : Divs.Count;
            for (int row = 0; row < rows; row++)
                for (int block = 0; block < blocks; block++)
                {
                    object[] values = new object[Divs.Count + Vals.Count];
                    // 行号按刻度顺序以混合进制展开，第二个刻度决定列块
                    int rest = row;
                    // With those counts, row 5 takes index 1 of the last division (5%4) and index
                    // 1 of the first (1%2).
                    for (int k = Divs.Count - 1; k >= 0; k--)
                    {
                        int m = block;
                        if (k != 1)
                        {
                            m = rest % Divs[k].scales.Count;
                            rest /= Divs[k].scales.Count;
                        }
                        values[k] = Divs[k].scales[m].Value;
                    }
                    bool empty = true;
                    for (int v = 0; v < Vals.Count; v++)
                    {
                        // With head 2 and two values, block 2 value 1 reads matrix column 8.
                        object cell = matrix[row + 1, head + block * Vals.Count + v + 1];
                        values[Divs.Count + v] = cell == null || cell.ToString().Trim() == "" ? null : cell.ToString().Trim();
                        if (values[Divs.Count + v] != null) empty = false;
                    }
                    if (empty) continue;
                    string[] names = new string[values.Length];
                    for (int k = 0; k < values.Length; k++) names[k] = "@p" + k;
                    // Values go in by position, so the table's columns must follow this same
                    // order.
                    context.GetCommand("insert into " + TblName + " values(" + string.Join(",", names) + ")", values).ExecuteNonQuery();
                }
            MatrixChanged = false;
            return true;
        }
    }
}
