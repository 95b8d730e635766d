/*
 * Loads, filters and saves rows of the [Rule] table as RuleData objects, and caches the complete
 * list in a static Hashtable keyed by the Context's DbConnectString. GetRuleData turns each row
 * into a RuleData whose RuleAgent is a bare placeholder holding only the agent's ID. FindRuleData
 * then replaces each placeholder with the matching instance from the same result array. Only
 * RuleDatas(context) fills the cache: the name/type and type overloads query the database each
 * time, while GetRuleDataByID and the agent overload work from the cache. AddRule, UpdateRule and
 * DeleteRule need a Context with a Transaction, and after writing they call ReLoad, which clears
 * the cache for all connection strings.
 */
using System;
using Salary.Common.Context;
using Salary.Common.Etype;
using System.Collections;
using System.Data;

namespace Salary.Rule.Common
{
    /// <summary>
    /// RuleDataAccess 的摘要说明。
    /// </summary>
    public class RuleDataAccess
    {
        #region 变量定义
        /// <summary>
        /// Maps a DbConnectString to the linked RuleData[] loaded for it, shared process-wide.
        /// </summary>
        private static Hashtable htRuleDatas = new Hashtable();
        #endregion

        #region 模块初始化
        public RuleDataAccess()
        {
        }
        #endregion

        #region 本类自定义

        /// <summary>
        /// 更新所有的规则到哈希表中。
        /// </summary>
        /// <remarks>
        /// 当数据库中信息修改时，调用此函数。
        /// </remarks>
        /// <returns>输出所有规则列表</returns>
        public static RuleData[] ReLoad(Context context)
        {
            // Clearing removes the entries for every connection string. Only the current context's
            // list is reloaded immediately.
            htRuleDatas.Clear();
            return RuleDatas(context);
        }

        /// <summary>
        /// 得到数据中文规则列表。
        /// </summary>
        /// <param name="context">数据库连接</param>
        /// <returns>规则列表。</returns>
        public static RuleData[] RuleDatas(Context context)
        {
            // A hit returns the stored array itself, so all callers share the same RuleData
            // objects and the links between them.
            if (htRuleDatas.ContainsKey(context.db.DbConnectString))
            {
                return (RuleData[])htRuleDatas[context.db.DbConnectString];
            }
            else
            {
                ArrayList _lst = new ArrayList();
                // The sort keys fix the order of the returned array, and therefore the order in
                // which GetRuleDataByID finds a match.
                context.ExecuteReader("select * from [Rule] order by rule_name,rule_type,rule_agent,rule_id");

                RuleData r;
                while (context.Reader.Read())
                {
                    r = GetRuleData(context.Reader);
                    _lst.Add(r);
                }
                context.Reader.Close();

                RuleData[] _rds = (RuleData[])_lst.ToArray(Type.GetType("Salary.Rule.RuleData"));

                // Linking runs before caching, so cached rules point at their agent's full
                // instance rather than at an ID-only placeholder.
                FindRuleData(_rds);

                htRuleDatas[context.db.DbConnectString] = _rds;

                return _rds;
            }

        }

        /// <summary>
        /// Filters by name substring and/or type, depending on which arguments are usable. The
        /// result is not cached.
        /// </summary>
        public static RuleData[] RuleDatas(string _rulename,int _ruletype,Context context)
        {
            string strsql;
            // A type between 0 and 7 together with a non-empty name applies both filters. A type
            // in range with an empty name filters by type only. A type outside 0..7 filters by
            // name only; for example, ("", -1) gives like '%%', which matches every rule with a
            // non-null name.
            if (_rulename != ""  &&  _ruletype >= 0 && _ruletype <= 7)
                strsql = string.Format("select * from [Rule] where rule_type={0} and rule_name like {1} order by rule_name,rule_type,rule_agent,rule_id", context.db.DBString(_ruletype), context.db.DBString("%" + _rulename + "%"));
            else if(_ruletype >= 0 && _ruletype <= 7)
                strsql = string.Format("select * from [Rule] where rule_type={0}  order by rule_name,rule_type,rule_agent,rule_id", context.db.DBString(_ruletype));
            else
               strsql = string.Format("select * from [Rule] where  rule_name like {0} order by rule_name, rule_type,rule_agent,rule_id", context.db.DBString("%" + _rulename + "%"));
            
             ArrayList _lst = new ArrayList();
                context.ExecuteReader(strsql);

                RuleData r;
                while (context.Reader.Read())
                {
                    r = GetRuleData(context.Reader);
                    _lst.Add(r);
                }
                context.Reader.Close();

                RuleData[] _rds = (RuleData[])_lst.ToArray(Type.GetType("Salary.Rule.RuleData"));

                // Agents are linked only against rules in this filtered result. An agent outside
                // the filter stays a placeholder with only its ID, so its RuleAgentName is "".
                FindRuleData(_rds);
                return _rds;
        }

        /// <summary>
        /// Returns every rule of one type, queried fresh each time. As in the overload above,
        /// agents outside the result keep only their ID.
        /// </summary>
        public static RuleData[] RuleDatas(RuleTypeEnum _ruletype, Context context)
        {
            string strsql;
            
            // The enum is passed as its integer value, which is the form stored in rule_type.
            strsql = string.Format("select * from [Rule] where rule_type={0} order by rule_name,rule_type,rule_agent,rule_id", 
                                       context.db.DBString((int)_ruletype));

            ArrayList _lst = new ArrayList();
            context.ExecuteReader(strsql);

            RuleData r;
            while (context.Reader.Read())
            {
                r = GetRuleData(context.Reader);
                _lst.Add(r);
            }
            context.Reader.Close();

            RuleData[] _rds = (RuleData[])_lst.ToArray(Type.GetType("Salary.Rule.RuleData"));

            FindRuleData(_rds);
            return _rds;
        }


        /// <summary>
        /// Returns the cached rules whose agent is the given rule, matched by ID. For example, if
        /// rules A and C both name B as agent, passing B yields [A, C] in cache order.
        /// </summary>
        public static RuleData[] RuleDatas(RuleData _ruledata, Context context)
        {
            ArrayList _lst = new ArrayList();
            // Works from the cached list, so the returned elements are the cached instances, not
            // copies.
            RuleData[] orlds = RuleDatas(context);
            for (int i = 0; i < orlds.Length; i++)
            {
                // Rules without an agent are skipped before the ID comparison, so their null
                // RuleAgent is never dereferenced.
                if(orlds[i].RuleAgent!=null && _ruledata.ID==orlds[i].RuleAgent.ID)
                    _lst.Add(orlds[i]);
            }

            orlds = (RuleData[])_lst.ToArray(Type.GetType("Salary.Rule.RuleData"));

            // Relinking touches only agents that are inside this filtered array, and it assigns
            // cached instances, so the cache's links stay pointing at the same objects.
            FindRuleData(orlds);

            return orlds;
    
        }


        /// <summary>
        /// 通过标识符查找指定的规则。
        /// </summary>
        /// <param name="id">规则标识符</param>
        /// <param name="context">数据库连接</param>
        /// <returns>返回指定的规则或为空对象。</returns>
        public static RuleData GetRuleDataByID(Guid id, Context context)
        {
            // An empty Guid returns null without loading anything.
            if (id == Guid.Empty)
                return null;

            // On a cache miss this loads and links the whole table.
            RuleData[] allrds = RuleDatas(context);

            RuleData rd = null;
            // This is a linear scan that takes the first rule with a matching ID; rd stays null if
            // there is none.
            for (int i = 0; i < allrds.Length; i++)
            {
                if (allrds[i].ID == id)
                {
                    rd = allrds[i];
                    break;
                }
            }

            // 创建数据集合
            new EtypeSelection(rd, context);

            // rd is null when no cached rule has the ID. The EtypeSelection above is constructed
            // in that case too, and the constructed instance is not kept.
            return rd;
        }


        /// <summary>
        /// 得到数据库中当前记录的规则。
        /// </summary>
        /// <param name="reader">数据集</param>
        /// <returns>规则。</returns>
        private static RuleData GetRuleData(IDataReader reader)
        {
            // Column 0 must hold GUID text; other text makes the Guid constructor throw.
            RuleData ruledata = new RuleData(new Guid(reader.GetString(0)));

            if (reader.IsDBNull(1))
                ruledata.RuleName = "";
            else
                ruledata.RuleName = reader.GetString(1);

            if (reader.IsDBNull(2))
                ruledata.RuleDesc = "";
            else
                ruledata.RuleDesc = reader.GetString(2);

            // A NULL type leaves the default RuleType, which is Formula.
            if (!reader.IsDBNull(3))
                ruledata.RuleType = reader.GetInt32(3);

            // Only the agent's ID is known at this point, so a placeholder RuleData is created.
            // FindRuleData later swaps it for the full instance when that instance is in the same
            // result.
            if (reader.IsDBNull(4))
                ruledata.RuleAgent = null;
            else
                ruledata.RuleAgent = new RuleData(new Guid(reader.GetString(4)));

            // Column 5 is not read, and no column sets Rule_Modi_Time, so loaded rules keep that
            // property's default of the construction date.
            if (!reader.IsDBNull(6))
                ruledata.RuleRunTimeMode = (RuleData.RuleRunTimeModeEnum)reader.GetInt32(6);

            if (!reader.IsDBNull(7))
                ruledata.RunYear = reader.GetInt32(7);

            // The month text is parsed by SetRunMonth. If the column is NULL, RunMonth stays null
            // instead of becoming an empty array.
            if (!reader.IsDBNull(8))
                ruledata.SetRunMonth(reader.GetString(8));
            
            if(!reader.IsDBNull(9))
                ruledata.RulePurviewType = (RuleData.RulePurviewTypeEnum)reader.GetInt32(9);
            return ruledata;

        }

        /// <summary>
        /// 对规则参照对象进行检索
        /// </summary>
        private static void FindRuleData(RuleData[] source)
        {
            // For each rule, this scans the whole array for the agent's ID, so the cost grows with
            // the square of the row count. If no element matches, the placeholder is left as it
            // is.
            for (int i = 0; i < source.Length; i++)
            {
                RuleData rdn = source[i].RuleAgent;
                if (rdn == null)
                {
                    continue;
                }
                else
                {
                    // Example: if A.RuleAgent is a placeholder carrying B's ID and B is in source,
                    // A.RuleAgent becomes that B instance, and A.RuleAgentName then returns B's
                    // name. No break follows a match, so with duplicate IDs the last one wins.
                    for (int r = 0; r < source.Length; r++)
                        if (rdn.ID == source[r].ID)
                            source[i].RuleAgent = source[r];
                }
            }
        }

        /// <summary>
        /// 删除记录。
        /// </summary>
        /// <param name="_ruledata">规则数据</param>
        /// <param name="context">连接数据库的事务</param>
        public static void DeleteRule(RuleData _ruledata, Context context)
        {
            // The transaction check comes first, so a context without a Transaction throws even
            // for a null rule.
            if (context.Transaction == null)
                throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");

            // A null rule or one with an empty ID is ignored silently.
            if (_ruledata == null || _ruledata.ID == Guid.Empty)
                return;

            context.ExecuteNonQuery(string.Format("delete from [Rule] where rule_id={0}",
                context.db.DBString(_ruledata.ID)));

            // Rebuilds the cache so the deleted rule disappears from later lookups.
            ReLoad(context);
            
        }

        /// <summary>
        /// 增加规则表中的记录。
        /// </summary>
        /// <param name="_ruledata">规则数据</param>
        /// <param name="context">连接数据库的事务</param>
        public static void AddRule(RuleData _ruledata, Context context)
        {
            if (context.Transaction == null)
                throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");

            if (_ruledata == null) return;
            // A new ID always overwrites the caller's ID before the insert, so the object carries
            // its database key afterwards.
            _ruledata.ID = Guid.NewGuid();

            // Two statements are needed because rule_agent is included only when there is an
            // agent. Without one, the column is left out and the table supplies its value.
            if (_ruledata.RuleAgent != null)
            {
                context.ExecuteNonQuery(string.Format("insert into [Rule](rule_id,rule_name,rule_desc,rule_type,rule_agent,rule_modi_date,rule_run_mode,rule_run_year,rule_run_month,rule_purview_type) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
                                    context.db.DBString(_ruledata.ID), context.db.DBString(_ruledata.RuleName), context.db.DBString(_ruledata.RuleDesc), 
                                    context.db.DBString(_ruledata.RuleType), context.db.DBString(_ruledata.RuleAgent.ID),
                                    context.db.DBString(_ruledata.Rule_Modi_Time),
                                    context.db.DBString((int)_ruledata.RuleRunTimeMode),
                                    context.db.DBString(_ruledata.RunYear),
                                    context.db.DBString(_ruledata.RuleRunMonth), context.db.DBString((int)_ruledata.RulePurviewType)));
            }
            else
            {
                // This is the same insert without rule_agent. The enum fields are written as
                // integers so that GetRuleData can cast them back.
                context.ExecuteNonQuery(string.Format("insert into [Rule](rule_id,rule_name,rule_desc,rule_type,rule_modi_date,rule_run_mode,rule_run_year,rule_run_month,rule_purview_type) values({0},{1},{2},{3},{4},{5},{6},{7},{8})",
                                   context.db.DBString(_ruledata.ID), context.db.DBString(_ruledata.RuleName), context.db.DBString(_ruledata.RuleDesc), context.db.DBString(_ruledata.RuleType),
                                   context.db.DBString(_ruledata.Rule_Modi_Time),
                                   context.db.DBString((int)_ruledata.RuleRunTimeMode),
                                   context.db.DBString(_ruledata.RunYear),
                                   context.db.DBString(_ruledata.RuleRunMonth), context.db.DBString((int)_ruledata.RulePurviewType)));
            }

            // 附属宏参数
            _ruledata.ES.SaveToDB(_ruledata, context);


            // Runs after the insert and after the ES.SaveToDB call, so the rebuilt cache includes
            // the new rule.
            ReLoad(context);
        }

        /// <summary>
        /// 修改规则记录。
        /// </summary>
        /// <param name="_ruledata">规则数据</param>
        /// <param name="context">连接数据库的事务</param>
        public static void UpdateRule(RuleData _ruledata, Context context)
        {
            // A null rule or an empty name returns before the transaction check, so these cases
            // never throw, even without a transaction.
            if (_ruledata == null || _ruledata.RuleName == "")
                return;
            if (context.Transaction == null)
                throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");

            // A rule with no ID yet is inserted through AddRule, which assigns an ID, saves
            // through ES and reloads the cache itself.
            if (_ruledata.ID == Guid.Empty)
                AddRule(_ruledata, context);
            else
            {
                // With an agent, rule_agent is updated as well. Without one, the statement below
                // leaves the stored rule_agent unchanged.
                if (_ruledata.RuleAgent != null)
                {

                    context.ExecuteNonQuery(string.Format("update [Rule] set rule_name={0},rule_desc={1},rule_type={2},rule_agent={3},rule_modi_date={4},rule_run_mode={5},rule_run_year={6},rule_run_month={7},rule_purview_type={8} where rule_id={9}",
                        context.db.DBString(_ruledata.RuleName), context.db.DBString(_ruledata.RuleDesc), context.db.DBString(_ruledata.RuleType),
                        context.db.DBString(_ruledata.RuleAgent.ID), context.db.DBString(_ruledata.Rule_Modi_Time),
                        context.db.DBString((int)_ruledata.RuleRunTimeMode), context.db.DBString(_ruledata.RunYear), context.db.DBString(_ruledata.RuleRunMonth), context.db.DBString((int)_ruledata.RulePurviewType),context.db.DBString(_ruledata.ID)));
                }
                else
                {
                    // The ID fills {8} in the WHERE clause; if no row has that ID, nothing
                    // changes, and no error is raised here.
                    context.ExecuteNonQuery(string.Format("update [Rule] set rule_name={0},rule_desc={1},rule_type={2},rule_modi_date={3},rule_run_mode={4},rule_run_year={5},rule_run_month={6},rule_purview_type={7} where rule_id={8}",
                        context.db.DBString(_ruledata.RuleName), context.db.DBString(_ruledata.RuleDesc), context.db.DBString(_ruledata.RuleType),
                         context.db.DBString(_ruledata.Rule_Modi_Time),
                        context.db.DBString((int)_ruledata.RuleRunTimeMode), context.db.DBString(_ruledata.RunYear), context.db.DBString(_ruledata.RuleRunMonth),  context.db.DBString((int)_ruledata.RulePurviewType),context.db.DBString(_ruledata.ID)));
                }

                // 附属宏参数
                _ruledata.ES.SaveToDB(_ruledata, context);

                // ReLoad is called only on this branch, because the AddRule branch already
                // reloads.
                ReLoad(context);
            }
        }

        #endregion
    }
}
