/*
 * Represents one date-bounded version of a parameter table, whose data lives in its own database
 * table TblName. That table has columns div_1..div_n for the dimension keys and val_1..val_m for
 * the value fields. Implementing ITime lets TimeController list, save, clone and compare versions.
 * GenerateMatrix reads the whole table into a grid shaped by the parent's BlankMatrix, while
 * GetValue, GetValueEx, JiuGao and JiuDi query the table directly with SQL built from the keys.
 * The parent Parameter must be attached, through _Parameter or LoadDetail, before Divs, Vals or
 * any lookup is used, because they all read through it.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;
using Salary.Common;
using Salary.Common.Time;
using Fetch.Common;

namespace Salary.Rule.Parameter
{
    /// <summary>
    /// 标准表实例。用来和时间控制器合作。
    /// 可以存储在数据库参数表中。
    /// 数据作为动态生成的表格存储在数据库中。
    /// </summary>
    [Serializable]
    public partial class ParameterInstance : ITime
    {
        public string Name
        {
            get
            {
                // A null name is normalized on read, so callers always get a string.
                if (_Name == null) _Name = "";
                return _Name;
            }
            set { _Name = value; }
        }
        public Parameter _Parameter
        {
            get
            {
                return __Parameter;
            }
            set
            {
                // Keeps ParameterID in step with the attached parent. Assigning null leaves the
                // previous ParameterID in place.
                __Parameter = value;
                if (value != null) ParameterID = value.ID;
            }
        }
        /// <summary>
        /// Divs and Vals pass straight through to the parent and fail if none is attached.
        /// </summary>
        public ParamDivCollection Divs { get { return __Parameter.Divs; } }
        public Salary.Common.Field.UnSchemedFieldCollection Vals { get { return __Parameter.Vals; } }
        public string Display
        {
            get { return Name + "(" + TimeController.Display(this) + ")"; }
        }
        public object TimeKeyValue
        {
            get
            {
                // Versions are keyed by the database ID, which is 0 until first insert.
                return ID;
            }
        }

        public DateTime Bgn_Date
        {
            get { return _bgn_date; }
            set { _bgn_date = value; }
        }
        public DateTime End_Date
        {
            get
            {
                return _end_date;
            }
            set { _end_date = value; }
        }
        public DateTime Implement_Date
        {
            get
            {
                return _implement_date;
            }
            set
            {
                _implement_date = value;
            }
        }
        public DateTime Disable_Date
        {
            get
            {
                return _disable_date;
            }
            set
            {
                _disable_date = value;
            }
        }
        public ITime[] GetSerial(Salary.Common.Context.Context context)
        {
            // Lists every stored version that belongs to the same parent.
            return ParameterInstanceDataAccess.SearchByParameter(__Parameter, context);
        }

        public bool SaveAsOld(Salary.Common.Context.Context context)
        {
            // The row update runs before the matrix is saved, so it has already happened when
            // SaveMatrix reports false.
            ParameterInstanceDataAccess.Update(this, context);
            if (!SaveMatrix(context)) return false;
            return true;
        }

        public bool SaveAsNew(Salary.Common.Context.Context context)
        {
            ParameterInstanceDataAccess.Insert(this, context);
            if (!SaveMatrix(context)) return false;
            return true;
        }
        public ITime CloneAsNew(Salary.Common.Context.Context context)
        {
            // Returns this same object rather than a copy, after resetting ID to 0, so the
            // caller's instance itself becomes an unsaved new version.
            ID = 0;
            return this;   
        }

        public bool SameWith(ITime obj)
        {
            // Compares table name, parent id, ID and the four dates. Name and matrix contents do
            // not take part.
            if (obj is ParameterInstance)
            {
                if (((ParameterInstance)obj).TblName != TblName) return false;
                if (((ParameterInstance)obj).ParameterID != ParameterID) return false;
                if (((ParameterInstance)obj).ID != ID) return false;
                if (((ParameterInstance)obj).Bgn_Date != Bgn_Date) return false;
                if (((ParameterInstance)obj).End_Date != End_Date) return false;
                if (((ParameterInstance)obj).Implement_Date != Implement_Date) return false;
                if (((ParameterInstance)obj).Disable_Date != Disable_Date) return false;
                return true;
            }
            return false;
        }

        public ITime Raw(Salary.Common.Context.Context context)
        {
            // Reloads the stored copy by ID, returns null for a never-saved instance, and gives
            // the reloaded copy this instance's parent.
            if (ID == 0) return null;
            ParameterInstance p = ParameterInstanceDataAccess.SearchByID(ID, context);
            p.__Parameter = __Parameter;
            return p;
        }

        public bool Delete(Salary.Common.Context.Context context)
        {
            ParameterInstanceDataAccess.Delete(this, context);
            return true;
        }
        /// <summary>
        /// 生成标准表实例的矩阵：先生成空白矩阵，再从数据表中填写数据。
        /// </summary>
        public Fetch.Common.Matrix GenerateMatrix(Salary.Common.Context.Context context)
        {
            // Row and column positions come from the scale lists, so any dimension without scales
            // is loaded before the grid is built.
            for (int k = 0; k < Divs.Count; k++)
                if (Divs[k].scales.Count == 0)
                    Divs[k].LoadDetailFromDB(context);

            // The grid layout comes from the parent. A null means there is nothing to fill.
            matrix = __Parameter.BlankMatrix();
            if (matrix == null) return null;

            // Without a data table the blank grid is the result.
            if (TblName == "")
                return matrix;

            //填写数据
            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = "select * from " + TblName;
            IDataReader dr;
            try
            {
                dr = cmd.ExecuteReader();
                // A column count that differs from Divs plus Vals means the table no longer fits
                // the definition. The blank grid is returned, and any failure opening the reader
                // does the same.
                if (dr.FieldCount != (Divs.Count + Vals.Count))
                {
                    dr.Close();
                    return matrix;
                }
            }
            catch
            {
                return matrix;
            }
            try
            {
                while (dr.Read())
                {
                    // With two or more dimensions, the second dimension spreads across columns in
                    // blocks of Vals.Count, and the others combine into the row index in mixed
                    // radix. Example with scale counts 2, 3, 4, two values and scale indexes (1,
                    // 2, 3): col starts at 2, row becomes 1, col becomes 2+2*2=6, row becomes
                    // 1*4+3=7. After the +1 shift the values land at [8,7] and [8,8].
                    int col = -1;
                    if (this.Divs.Count >= 2)
                        col = Divs.Count - 1; //表头
                    else col = Divs.Count;  //表头

                    int row = 0;
                    for (int k = 0; k < Divs.Count; k++)
                    {
                        ParamDiv divk = Divs[k];
                        object obj = dr.GetValue(k);
                        int m;
                        for (m = 0; m < divk.scales.Count; m++)
                        {
                            // Matching compares the cell's trimmed text with the scale's Value
                            // exactly, so 5 and 5.0 are different scales.
                            string scali = divk.scales[m].Value;

                            string scalobj = obj.ToString().Trim();
                            if (scali == scalobj)
                                break;
                        }
                        // A cell value found in no scale marks the row as unplaceable.
                        if (m == divk.scales.Count)
                        {
                            col = -1;
                            row = -1;
                            break;
                        } 
                        if (k == 1) col += m * Vals.Count;
                        if (k != 1)
                        {
                            row *= divk.scales.Count;
                            row += m;
                        }
                    }
                    // The first unplaceable row stops the whole fill. The grid is returned with
                    // only the rows read before it.
                    if (col == -1 || row == -1)
                    {
                        break;
                    }
                    else
                    {
                        // Shifts past the header row and header column into the data area.
                        col += 1;
                        row += 1;
                        // Values are copied as trimmed strings into adjacent columns, in
                        // val_1..val_m order.
                        for (int k = 0; k < Vals.Count; k++)
                        {
                            string s = dr[Divs.Count + k].ToString().Trim();
                            matrix[row, col + k] = s;
                        }
                    }
                }
            }
            catch
            {
                // Any error while filling returns null rather than a partial grid. The finally
                // block still closes the reader.
                return null;
            }
            finally
            {
                dr.Close();
            }
            return matrix;
        }

        public bool SetMatrix(Fetch.Common.Matrix m, Salary.Common.Context.Context context)
        {
            // Stores the grid and flags it as changed before handing persistence to
            // TimeController.
            matrix = m;
            MatrixChanged = true;
            return TimeController.Save(this, context);
        }
        private bool DropDataTable(Salary.Common.Context.Context context)
        {
            // Having no data table counts as success.
            if (TblName == "") return true;
            context.ExecuteNonQuery("Drop Table " + TblName);
            return true;
        }

        public bool CreateDataTable(Salary.Common.Context.Context context)
        {
            // Returns false when there is no table name to create.
            if (TblName == "") return false;
            StringBuilder sb = new StringBuilder();
            sb.Append("Create Table ");
            sb.Append(TblName);
            sb.Append("(");
            // Only String and Int dimensions get type text from CreateTableString.
            for (int k = 0; k < Divs.Count; k++)
            {
                sb.Append("div_");
                sb.Append(k + 1);
                sb.Append(" ");
                if (Divs[k].DataType == Salary.Common.Field.SupportedType.String)
                    sb.Append(Divs[k].DataType.CreateTableString("", false, context));
                if (Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                    sb.Append(Divs[k].DataType.CreateTableString("", false, context));
                sb.Append(",");
            }
            // Each value column takes its SQL type from its own field's BuildSql. For example, two
            // dimensions and one value produce div_1, div_2 and val_1, keyed by the constraint
            // below.
            for (int k = 0; k < Vals.Count; k++)
            {
                sb.Append("val_");
                sb.Append(k + 1);
                sb.Append(" ");
                sb.Append(Vals[k].BuildSql(context));
                if (k < Vals.Count - 1) sb.Append(",");
            }
            sb.Append(" CONSTRAINT PK_");
            sb.Append(TblName);
            sb.Append(" PRIMARY KEY CLUSTERED (");
            // The clustered primary key spans every div column, so each key combination can hold
            // only one row.
            for (int k = 0; k < Divs.Count; k++)
            {
                sb.Append("div_");
                sb.Append(k + 1);
                if (k < Divs.Count - 1) sb.Append(",");
            }
            sb.Append(")");
            sb.Append(")");
            context.ExecuteNonQuery(sb.ToString());
            return true;
        }
        private DataSet CheckTable(Salary.Common.Context.Context context)
        {
            // Reads the whole table into a DataSet and checks the column count, then the names
            // div_1.. and val_1.. in order, then each column's type against the matching dimension
            // or value field.
            IDbCommand cmd = context.GetCommand();
            DataSet ds = new DataSet();
            cmd.CommandText = "select * from " + TblName;
            try
            {
                context.db.Fill(cmd, ds, TblName);
                if (ds.Tables[0].Columns.Count != Divs.Count + Vals.Count) 
                    throw (new Exception("表结构错误"));
                for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                {
                    if (k < Divs.Count)
                    {
                        if (ds.Tables[0].Columns[k].Caption != "div_" + (k + 1).ToString()) throw (new Exception("表结构错误"));
                        if (Divs[k].DataType != new Salary.Common.Field.SupportedType(ds.Tables[0].Columns[k].DataType)) throw (new Exception("表结构错误"));
                    }
                    if (k >= Divs.Count)
                    {
                        if (ds.Tables[0].Columns[k].Caption != "val_" + (k + 1 - Divs.Count).ToString()) throw (new Exception("表结构错误"));
                        if (Vals[k - Divs.Count].DataType != new Salary.Common.Field.SupportedType(ds.Tables[0].Columns[k].DataType)) throw (new Exception("表结构错误"));
                    }
                }
            }
            catch (Exception err)
            {
                // Only a structural mismatch drops the table, and the drop must run while TblName
                // is still set. Any failure, including a missing table, clears TblName and returns
                // null.
                if (err.Message == "表结构错误")
                    DropDataTable(context);
                TblName = "";
                return null;
            }
            return ds;
        }
        public void LoadDetail(Salary.Common.Context.Context context)
        {
            // Skips the reload when the right parent is already attached, for example after the
            // _Parameter setter ran.
            if (__Parameter != null && __Parameter.ID == ParameterID)
                return;
            // Assigning through the _Parameter setter keeps ParameterID in step with the loaded
            // parent.
            Parameter p = ParameterDataAccess.SearchByID(ParameterID, context);
            p.LoadDetail(context);
            _Parameter = p;
            return;
        }
        public object GetValue(string[] keys,string valueName, Salary.Common.Context.Context context)
        {
            // Needs exactly one key per dimension, in dimension order.
            if (keys.Length != _Parameter.Divs.Count) throw new Exception("访问参数表标题个数不足");
            string col_val="";
            int k;
            // The first value field whose name matches decides the column. A value field at index
            // 1 gives val_2.
            for (k = 0; k < _Parameter.Vals.Count; k++)
                if (_Parameter.Vals[k].Name == valueName)
                {
                    col_val = "val_" + (k+1);
                    break;
                }
            if (col_val == "") throw new Exception("参数表" + _Parameter.Name + ":没有指定的列:" + valueName);
            string sql = "select " + col_val + " from " + TblName + " where ";
            // The WHERE template is built once per instance from the dimension types and reused by
            // later GetValue and GetValueEx calls. Dimensions [Int, String] give div_1={0} and
            // div_2='{1}'.
            if (sqlwhere_getvalue == null)
            {
                k = 0;
                for (; k < keys.Length; k++)
                {
                    if (k > 0) sqlwhere_getvalue += " and ";
                    if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                        sqlwhere_getvalue += "div_" + (1 + k) + "={" + k + "}";
                    else
                        sqlwhere_getvalue += "div_" + (1 + k) + "='{" + k + "}'";
                }
            }
            sql += sqlwhere_getvalue;
            // SqlKeys fills the template with converted keys. Keys ("3", "A'B") become div_1=3 and
            // div_2='A''B'. The scalar result is returned without a null check.
            object val =context.ExecuteScalar(string.Format(sql, SqlKeys(keys)));
            return val;
        }
        public object GetValueEx(string[] keys, string valueName, Salary.Common.Context.Context context)
        {
            if (keys.Length != _Parameter.Divs.Count) throw new Exception("访问参数表标题个数不足");
            string col_val = "";
            int k;
            // Looks up the value column the same way as GetValue, taking the first matching name.
            for (k = 0; k < _Parameter.Vals.Count; k++)
                if (_Parameter.Vals[k].Name == valueName)
                {
                    col_val = "val_" + (k+1);
                    break;
                }
            if (col_val == "") throw new Exception("参数表" + _Parameter.Name + ":没有指定的列:" + valueName);
            string sql = "select " + col_val + " from " + TblName + " where ";
            // Each dimension with a non-empty match expression maps its input key to a stored
            // scale first. In the expression, {0} becomes the scale table name and {1} the key,
            // either as a number or as a quoted string depending on InputParamDataType.
            for (k = 0; k < keys.Length; k++)
            {
                if (_Parameter.Divs[k].MatchExpression != null && _Parameter.Divs[k].MatchExpression.Exp != "")
                {
                    string sqltmp = "select ";
                    string exp = _Parameter.Divs[k].MatchExpression.Exp;
                    if (_Parameter.Divs[k].InputParamDataType == Salary.Common.Field.SupportedType.Int)
                        exp = string.Format(exp, "ParamDivScale", NumericKey(keys[k]));
                    else
                        exp = string.Format(exp, "ParamDivScale", "'" + EscapeKey(keys[k]) + "'");
                    if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                        sqltmp += "scale_N ";
                    else
                        sqltmp += "scale_C ";
                    // The query selects scale_N or scale_C according to the dimension's own
                    // DataType and is limited to this dimension's scales by param_div_id.
                    sqltmp += " from ParamDivScale where " + exp + " and param_div_id=" + _Parameter.Divs[k].ID;
                    object keytmp = context.ExecuteScalar(sqltmp);
                    // The mapped scale overwrites the caller's key in place. With no result the
                    // original key is kept.
                    if (keytmp != null) keys[k] = keytmp.ToString();
                }
            }
            if (sqlwhere_getvalue == null)
            {
                for (k = 0; k < keys.Length; k++)
                {
                    if (k > 0) sqlwhere_getvalue += " and ";
                    if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                        sqlwhere_getvalue += "div_" + (1 + k) + "={" + k + "}";
                    else
                        sqlwhere_getvalue += "div_" + (1 + k) + "='{" + k + "}'";
                }
            }
            sql += sqlwhere_getvalue;
            object val = context.ExecuteScalar(string.Format(sql, SqlKeys(keys)));
            // Unlike GetValue, a missing value throws, and the message shows the mapped keys.
            if (val == null) throw new Exception("查标准表" + __Parameter.Name + "出错，入口参数为："+string.Join(",", keys));
            return val;
        }

        public object JiuGao(string[] keys, string valueName, object value, Salary.Common.Context.Context context)
        {
            if (keys.Length != _Parameter.Divs.Count) throw new Exception("访问参数表标题个数不足");
            string col_val = "";
            int k;
            // Without a break, the last value field with a matching name wins, unlike in GetValue.
            for (k = 0; k < _Parameter.Vals.Count; k++)
                if (_Parameter.Vals[k].Name == valueName)
                    col_val = "val_" + (k+1);
            if (col_val == "") throw new Exception("参数表" + _Parameter.Name + ":没有指定的列:" + valueName);
            // Requires at least two dimensions, because div_2 is what gets returned.
            string sql = "select div_2," + col_val + " from " + TblName + " where ";
            // Every key except the second is matched exactly after optional match-expression
            // mapping. The second dimension is the one being searched.
            for (k = 0; k < keys.Length; k++)
                if (k != 1)
                {
                    if (_Parameter.Divs[k].MatchExpression != null && _Parameter.Divs[k].MatchExpression.Exp != "")
                    {
                        string sqltmp = "select ";
                        string exp = _Parameter.Divs[k].MatchExpression.Exp;
                        if (_Parameter.Divs[k].InputParamDataType == Salary.Common.Field.SupportedType.Int)
                            exp = string.Format(exp, "ParamDivScale", NumericKey(keys[k]));
                        else
                            exp = string.Format(exp, "ParamDivScale", "'" + EscapeKey(keys[k]) + "'");
                        if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                            sqltmp += "scale_N ";
                        else
                            sqltmp += "scale_C ";
                        sqltmp += " from ParamDivScale where " + exp + " and param_div_id=" + _Parameter.Divs[k].ID;
                        object keytmp = context.ExecuteScalar(sqltmp);
                        if (keytmp != null) keys[k] = keytmp.ToString();
                    }
                    if (k > 0) sql += " and ";
                    if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                        sql += "div_" + (1 + k) + "=" + NumericKey(keys[k]);
                    else
                        sql += "div_" + (1 + k) + "='" + EscapeKey(keys[k]) + "'";
                }
            
            // Picks the row with the smallest value strictly above the given one. With div_2 rows
            // A, B, C holding 10, 20, 30, a value of 15 returns B.
            string sql1=sql+" and "+col_val+">"+context.db.DBString(value)+" order by "+col_val;
            context.ExecuteReader(sql1);
            if (context.Reader.Read())
            {
                object val = context.Reader.GetValue(0);
                context.Reader.Close();
                return val;
            }
            else
            {
                context.Reader.Close();

                // If no value is higher, the row with the largest value is used instead, so a
                // value of 30 returns C. A null result means no row matched the other keys.
                string sql2 = sql + " order by " + col_val+" desc";
                context.ExecuteReader(sql2);
                if (context.Reader.Read())
                {
                    object val = context.Reader.GetValue(0);
                    context.Reader.Close();
                    return val;
                }
                else
                {
                    context.Reader.Close();
                    return null;
                }
            }
        }
        public object JiuDi(string[] keys, string valueName, object value, Salary.Common.Context.Context context)
        {
            if (keys.Length != _Parameter.Divs.Count) throw new Exception("访问参数表标题个数不足");
            string col_val = "";
            int k;
            // As in JiuGao, the last value field with a matching name decides the column.
            for (k = 0; k < _Parameter.Vals.Count; k++)
                if (_Parameter.Vals[k].Name == valueName)
                    col_val = "val_" + (k+1);
            if (col_val == "") throw new Exception("参数表" + _Parameter.Name + ":没有指定的列:" + valueName);
            string sql = "select div_2," + col_val + " from " + TblName + " where ";
            for (k = 0; k < keys.Length; k++)
                if (k != 1)
                {
                    if (_Parameter.Divs[k].MatchExpression!=null && _Parameter.Divs[k].MatchExpression.Exp!="")
                    {
                        string sqltmp = "select ";
                        string exp = _Parameter.Divs[k].MatchExpression.Exp;
                        if (_Parameter.Divs[k].InputParamDataType == Salary.Common.Field.SupportedType.Int)
                            exp = string.Format(exp, "ParamDivScale", NumericKey(keys[k]));
                        else
                            exp = string.Format(exp, "ParamDivScale", "'" + EscapeKey(keys[k]) + "'");
                        if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                            sqltmp += "scale_N ";
                        else
                            sqltmp += "scale_C ";
                        sqltmp +=" from ParamDivScale where " + exp +" and param_div_id=" + _Parameter.Divs[k].ID;
                        object keytmp = context.ExecuteScalar(sqltmp);
                        if (keytmp != null) keys[k] = keytmp.ToString();
                    }
                    if (k > 0) sql += " and ";
                    if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                        sql += "div_" + (1 + k) + "=" + NumericKey(keys[k]);
                    else
                        sql += "div_" + (1 + k) + "='" + EscapeKey(keys[k]) + "'";
                }
            
            // Picks the row with the largest value at or below the given one. With rows A, B, C
            // holding 10, 20, 30, a value of 25 returns B.
            string sql1 = sql + " and " + col_val + "<=" + context.db.DBString(value) + " order by " + col_val+" desc";
            context.ExecuteReader(sql1);
            if (context.Reader.Read())
            {
                object val = context.Reader.GetValue(0);
                context.Reader.Close();
                return val;
            }
            else
            {
                context.Reader.Close();

                // If nothing is at or below the given value, the smallest is used instead, so a
                // value of 5 returns A.
                string sql2 = sql + " order by " + col_val;
                context.ExecuteReader(sql2);

                if (context.Reader.Read())
                {
                    object val = context.Reader.GetValue(0);
                    context.Reader.Close();
                    return val;
                }
                else
                {
                    context.Reader.Close();
                    return null;
                }
            }
        }

        private static string EscapeKey(string key)
        {
            // Doubles single quotes so the key can sit inside a quoted SQL literal. A null key
            // passes through.
            if (key == null) return null;
            return key.Replace("'", "''");
        }

        private static string[] EscapeKeys(string[] keys)
        {
            // Builds a new array and leaves the caller's keys untouched.
            string[] ret = new string[keys.Length];
            for (int k = 0; k < keys.Length; k++)
                ret[k] = EscapeKey(keys[k]);
            return ret;
        }

        private static string NumericKey(string key)
        {
            decimal d;
            // Parses with the invariant culture, allowing sign, thousands separators and
            // surrounding spaces. A missing or unparsable key throws FormatException.
            if (key == null || !decimal.TryParse(key.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                throw new FormatException("标准表键值不是数字:" + key);
            // Gives the canonical invariant form, so "1,250.50" becomes "1250.50".
            return d.ToString(CultureInfo.InvariantCulture);
        }

        private string[] SqlKeys(string[] keys)
        {
            // All keys are escaped first, and then Int dimensions are replaced by their numeric
            // form. Positions line up with the {k} placeholders in the WHERE template.
            string[] ret = EscapeKeys(keys);
            for (int k = 0; k < keys.Length; k++)
                if (_Parameter.Divs[k].DataType == Salary.Common.Field.SupportedType.Int)
                    ret[k] = NumericKey(keys[k]);
            return ret;
        }

        private DateTime _bgn_date;
        private DateTime _end_date;
        private DateTime _implement_date;
        private DateTime _disable_date;

        /// <summary>
        /// Serialized even though the parent reference is not, so LoadDetail can re-attach the
        /// parent by id after deserialization.
        /// </summary>
        public int ParameterID = 0;
        [NonSerialized]
        private Parameter __Parameter;
        /// <summary>
        /// Set by SetMatrix to mark the grid as changed.
        /// </summary>
        private bool MatrixChanged = false;
        /// <summary>
        /// Not serialized, so after deserialization the grid must be rebuilt with GenerateMatrix.
        /// </summary>
        [NonSerialized]
        private Fetch.Common.Matrix matrix;
        /// <summary>
        /// An empty value means the version has no data table. CheckTable clears it when the table
        /// is unusable.
        /// </summary>
        public string TblName = "";
        private string _Name;
        private int _ID = 0;
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        /// <summary>
        /// Holds the WHERE template shared by GetValue and GetValueEx. It stays null until first
        /// use and is never rebuilt afterwards.
        /// </summary>
        private string sqlwhere_getvalue = null;
    }
}
