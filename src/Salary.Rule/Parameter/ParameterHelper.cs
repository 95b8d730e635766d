/*
 * Caches Parameter definitions per helper instance and answers lookups against the version that is
 * valid on a given date. On a cache miss, GetParameterInstance loads the parameter, its details
 * and all its instances. Each public method then delegates to the matching ParameterInstance
 * method and throws if the result is null. The cache is never cleared, so one helper keeps seeing
 * the definitions it first loaded.
 */
using System;
using System.Collections.Specialized;


namespace Salary.Rule.Parameter
{
    public class ParameterHelper
    {
        /// <summary>
        /// Keyed by param_id. It holds Parameter objects whose details and instances are already
        /// loaded.
        /// </summary>
        private ListDictionary ld = new ListDictionary();

        /// <summary>
        /// The instance's GetValueEx may rewrite entries of keys in place through match
        /// expressions, so both the caller's array and the error text show the mapped keys.
        /// </summary>
        public object GetValueEx(int param_id, DateTime date, string[] keys, string val_name, Salary.Common.Context.Context context)
        {
            ParameterInstance pi = GetParameterInstance(param_id, date, context);
            if (pi == null) throw new Exception("指定有效时间的标准表不存在:ParamID="+param_id+",rq="+date);
            object obj = pi.GetValueEx(keys, val_name, context);
            if (obj == null) throw new Exception( "查询标准表{"+pi._Parameter.Name+"("+param_id.ToString()+")}出错，键值：{"+string.Join(",",keys)+"}");
            return obj;
        }

        /// <summary>
        /// Performs an exact key lookup with no match-expression mapping. A missing row surfaces
        /// here as an exception naming the table and keys.
        /// </summary>
        public object GetValue(int param_id, DateTime date, string[] keys, string val_name, Salary.Common.Context.Context context)
        {
            ParameterInstance pi = GetParameterInstance(param_id, date, context);
            object obj = pi.GetValue(keys, val_name, context);
            if (obj == null) throw new Exception("查询标准表{" + pi._Parameter.Name + "(" + param_id.ToString() + ")}出错，键值：{" + string.Join(",", keys) + "}");
            return obj;
        }

        /// <summary>
        /// The second key is ignored by the instance lookup, which returns a div_2 value chosen by
        /// comparing val against the named value column.
        /// </summary>
        public object JiuGao(int param_id, DateTime date, string[] keys, string val_name, object val, Salary.Common.Context.Context context)
        {
            ParameterInstance pi = GetParameterInstance(param_id, date, context);
            object obj = pi.JiuGao(keys, val_name, val, context);
            if (obj == null) throw new Exception("查询标准表{" + pi._Parameter.Name + "(" + param_id.ToString() + ")}出错，键值：{" + string.Join(",", keys) + "}");
            return obj;
        }
        /// <summary>
        /// Same as JiuGao except the instance picks the nearest value at or below val rather than
        /// above it.
        /// </summary>
        public object JiuDi(int param_id, DateTime date, string[] keys, string val_name, object val, Salary.Common.Context.Context context)
        {
            ParameterInstance pi = GetParameterInstance(param_id, date, context);
            object obj = pi.JiuDi(keys, val_name, val, context);
            if (obj == null) throw new Exception("查询标准表{" + pi._Parameter.Name + "(" + param_id.ToString() + ")}出错，键值：{" + string.Join(",", keys) + "}");
            return obj;
        }
        /// <summary>
        /// The chosen version is the first one, in _Instances order, whose inclusive
        /// Bgn_Date..End_Date range contains date. The time of day counts, so a date past midnight
        /// on End_Date does not match that version. When no version covers the date, this throws
        /// rather than returning null.
        /// </summary>
        private ParameterInstance GetParameterInstance(int param_id,DateTime date, Salary.Common.Context.Context context)
        {
            Parameter p;
            if (ld.Contains(param_id)) p = (Parameter)ld[param_id];
            else
            {
                p = ParameterDataAccess.SearchByID(param_id, context);
                if (p == null) throw new Exception("指定的标准表不存在:ParamID=" + param_id);
                p.LoadDetail(context);
                p.GetInstance(context);
                ld[param_id] = p;
            }
            for (int k=0; k<p._Instances.Length;k++)
                if (p._Instances[k].Bgn_Date<=date && p._Instances[k].End_Date>=date)
                    return p._Instances[k];
            throw new Exception("指定有效时间的标准表不存在:ParamID=" + param_id + ",rq=" + date);
        }
    }
}
