/*
 * Maps rows of the Parameter table to Parameter objects and writes them back using SQL text built
 * from the object's fields. The read methods run a query on the context, consume the shared
 * context.Reader and close it before returning, so two reads on one context must not overlap.
 * LoadFromReader expects this column order: id, name, up to four dimension ids, the serialized
 * value fields, then the category. Insert and Update throw unless the context carries a
 * transaction, and Insert draws its new id from MAXID first; Delete does neither.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace Salary.Rule.Parameter
{
    public class ParameterDataAccess
    {
        /// <summary>
        /// The next id is the current maximum plus one, so a maximum of 41 gives 42. An empty table
        /// makes max() return DBNull, which gives 1. Any other scalar is unboxed directly as an
        /// int.
        /// </summary>
        static private int MAXID(Salary.Common.Context.Context context)
        {
            int id;
            object temp = context.ExecuteScalar("select max(Param_id) from Parameter");
            if (temp is DBNull) 
                return 1;
            else
            {
                id = (int)temp;
                return (id += 1);
            }
        }

        /// <summary>
        /// Columns 2 to 5 are read in order and reading stops at the first DBNull. Dimension ids
        /// (7, 9, null, 12) therefore load only 7 and 9. Vals is replaced only when column 6 is
        /// non-null; otherwise it keeps what the Parameter constructor gave it. A null name or
        /// category becomes an empty string.
        /// </summary>
        static private void LoadFromReader(Parameter parameter, IDataReader idr)
        {
            parameter.ID = (int)idr.GetValue(0);
            if (idr.IsDBNull(1)) parameter.Name = ""; else parameter.Name = idr.GetString(1).Trim();
            object value;
            for (int k = 0; k < 4; k++)
            {
                value = idr.GetValue(2 + k);
                if (!(value is DBNull))
                {
                    ParamDiv pd = new ParamDiv((int)value);
                    parameter.Divs.Add(pd);
                }
                else break;
            }
            value = idr.GetValue(6);
            if (!(value is DBNull))
            {
                parameter.Vals = new Salary.Common.Field.UnSchemedFieldCollection();
                parameter.Vals.FromString(((string)value).Trim());
            }
            if (idr.IsDBNull(7)) parameter.Category = "";
            else
                parameter.Category = idr.GetString(7).Trim();
        }

        /// <summary>
        /// Returns null when no row matches. The reader is closed on both paths, which frees
        /// context.Reader for the next call.
        /// </summary>
        static public Parameter SearchByID(int id, Salary.Common.Context.Context context)
        {
            Parameter parameter = new Parameter();
            context.ExecuteReader("select * from Parameter where param_id=" + id.ToString());
            IDataReader idr = context.Reader;
            if (idr.Read())
            {
                LoadFromReader(parameter, idr);
                idr.Close();
                return parameter;
            }
            else
            {
                idr.Close();
                return null;
            }
        }

        /// <summary>
        /// Loads every parameter and then filters in memory on an exact, case-sensitive match
        /// against the trimmed category. The special category string returns the full list
        /// unfiltered. Category must not be null.
        /// </summary>
        static public Parameter[] ListByCategory(string Category, Salary.Common.Context.Context context)
        {
            Parameter[] ps = List(context);
            if (Category.Equals("全部")) return ps;
            else
            {
                System.Collections.ArrayList aRet = new System.Collections.ArrayList();
                for (int k = 0; k < ps.Length; k++)
                    if(ps[k].Category.Equals(Category)) aRet.Add(ps[k]);
                ps = (Parameter[])aRet.ToArray(System.Type.GetType("Salary.Rule.Parameter.Parameter"));
                return ps;
            }
        }
        /// <summary>
        /// Yields each distinct non-null category, trimmed, in the order the database returns them.
        /// Values that differ only by trailing spaces can therefore appear twice.
        /// </summary>
        static public string[] Categorys(Salary.Common.Context.Context context)
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList();
            context.ExecuteReader("select distinct param_category from Parameter");             
            while ( context.Reader.Read())
                if (context.Reader.IsDBNull(0)) continue;
                else
                {
                    string ct = context.Reader.GetString(0).Trim();
                    ret.Add(ct);
                }
            context.Reader.Close();
            return (string[])ret.ToArray(typeof(string));
        }
        static public Parameter[] List(Salary.Common.Context.Context context)
        {
            context.ExecuteReader("select * from Parameter order by param_name");
            IDataReader idr = context.Reader;
            System.Collections.ArrayList aRet = new System.Collections.ArrayList();
            // Read runs first. The body creates a fresh Parameter, and the iterator part then
            // fills it and adds it before the next Read, giving one object per row ordered by
            // param_name.
            for (Parameter p; idr.Read(); LoadFromReader(p,idr), aRet.Add(p))
                p = new Parameter();
            
            idr.Close();
            return (Parameter[])aRet.ToArray(System.Type.GetType("Salary.Rule.Parameter.Parameter"));
        }

        /// <summary>
        /// Returns false without touching the database when ID is 0, meaning the object was never
        /// inserted. Vals must be non-null because it is serialized with ToString.
        /// </summary>
        static public bool Update(Parameter parameter, Salary.Common.Context.Context context)
        {
            if (context.Transaction == null) throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");
            if (parameter.ID == 0) return false;
            StringBuilder str = new StringBuilder("update parameter set param_name=");
            str.Append(context.db.DBString(parameter.Name));
            str.Append(",");
            // The first min(Count, 4) dimensions get their ids. With two dimensions the result is
            // param_dim1=a, param_dim2=b, and the next loop nulls dim3 and dim4.
            for (int k = 0; k < parameter.Divs.Count && k < 4; k++)
            {
                int dim_k = k + 1;
                str.Append("param_dim");
                str.Append(dim_k);
                str.Append("=");
                str.Append(parameter.Divs[k].ID);
                str.Append(",");
            }
            // Clears the slots that no longer have a dimension. This loop does not run when Count
            // is 4 or more.
            for (int k = parameter.Divs.Count; k < 4; k++)
            {
                int dim_k = k + 1;
                str.Append("param_dim");
                str.Append(dim_k);
                str.Append("=null");
                str.Append(",");
            }
            str.Append("param_value=");
            str.Append(context.db.DBString(parameter.Vals.ToString()));
            str.Append(",");
            str.Append("param_category=");
            str.Append(context.db.DBString(parameter.Category));
            str.Append(" where param_id=");
            str.Append(parameter.ID);
            context.ExecuteNonQuery(str.ToString());
            return true;
        }

        /// <summary>
        /// The new ID is written into the caller's object before the insert runs, so the object
        /// keeps it even if the statement later fails.
        /// </summary>
        static public bool Insert(Parameter parameter, Salary.Common.Context.Context context)
        {
            if (context.Transaction == null) throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");
            parameter.ID = MAXID(context);


            StringBuilder str = new StringBuilder("Insert into Parameter(param_id,Param_name");
            // Only the slots for present dimensions are listed. Three dimensions give
            // (param_id,Param_name,param_dim1,param_dim2,param_dim3,param_value,param_category),
            // and the value loop below must emit values in the same count and order.
            for (int k = 0; k < parameter.Divs.Count && k<4; k++)
            {
                int dim_k = k + 1;
                str.Append(",");
                str.Append("param_dim");
                str.Append(dim_k);
            }
            str.Append(",param_value,param_category");
            str.Append(")values(");
            str.Append(context.db.DBString(parameter.ID));
            str.Append(",");
            str.Append(context.db.DBString(parameter.Name));
            for (int k = 0; k < parameter.Divs.Count && k < 4; k++)
            {
                str.Append(",");
                str.Append(context.db.DBString(parameter.Divs[k].ID));
            }
            str.Append(",");
            str.Append(context.db.DBString(parameter.Vals.ToString()));
            str.Append(",");
            str.Append(context.db.DBString(parameter.Category));
            str.Append(")");
            context.ExecuteNonQuery(str.ToString());
            return true;
        }

        /// <summary>
        /// Runs on a plain command from the context, without the transaction check that Insert and
        /// Update make, and returns true whatever the number of affected rows.
        /// </summary>
        static public bool Delete(Parameter parameter, Salary.Common.Context.Context context)
        {
            IDbCommand idc = context.GetCommand();
            idc.CommandText = "Delete from Parameter where param_id=" + parameter.ID.ToString();
            idc.ExecuteNonQuery();
            return true;
        }
    }
}
