/*
 * Holds one calculation rule: its ID, name, description, numeric type, optional agent rule, run
 * mode with year and month list, purview type and last-modified date. It also carries the members
 * that the purview framework reads through IPurviewObject. RuleRunMonth and SetRunMonth convert
 * the month array to and from the comma-separated text that RuleDataAccess writes to and reads
 * from the database. Name and description are normalised so their getters never return null. The
 * purview members map a rule to the rule_id key and its tables, and they pass lookups to
 * RuleDataAccess and its shared cache.
 */
using System;
using System.Collections;
using System.Data;
using Salary.Common.Context;
using Salary.Purview;
using Salary.Common.Etype;
using Fetch.Common;

namespace Salary.Rule
{
	/// <summary>
	/// Summary description for RuleData.
	/// </summary>
	[Serializable]
	public class RuleData : IEtypeObject, IPurviewObject
	{
        /// <summary>
        /// 规则执行方式
        /// </summary>
        public enum RulePurviewTypeEnum
        {
            /// <summary>
            /// RuleDataAccess stores these as integers in rule_purview_type, so the numeric values
            /// must not change.
            /// </summary>
            Auto = 0,
            BySet = 1
        }

        /// <summary>
        /// 运行模式
        /// </summary>
        public enum RuleRunTimeModeEnum
        {
            /// <summary>
            /// 月度
            /// </summary>
            PerMonth = 1,
            /// <summary>
            /// 期间
            /// </summary>
            Period = 2,
            /// <summary>
            /// 任意时间
            /// </summary>
            AnyMonment = 3
        }

        /// <summary>
        /// 规则执行方式
        /// </summary>
        private RulePurviewTypeEnum _RulePurviewType = RulePurviewTypeEnum.Auto;
        /// <summary>
        /// 规则执行方式
        /// </summary>
        public RulePurviewTypeEnum RulePurviewType
        {
            get { return _RulePurviewType; }
            set { _RulePurviewType = value; }
        }


        /// <summary>
        /// 运行模式
        /// </summary>
        private RuleRunTimeModeEnum _RuleRunTimeMode = RuleRunTimeModeEnum.PerMonth;
        /// <summary>
        /// 运行模式
        /// </summary>
        public RuleRunTimeModeEnum RuleRunTimeMode
        {
            get { return _RuleRunTimeMode; }
            set { _RuleRunTimeMode = value; }
        }

        /// <summary>
        /// 当运行规则类型为期间时，指定的年度
        /// </summary>
        private int _RunYear = 0;
        /// <summary>
        /// 当运行规则类型为期间时，指定的年度
        /// </summary>
        public int RunYear
        {
            get { return _RunYear; }
            set { _RunYear = value; }
        }

        /// <summary>
        /// 运行所适应的月份
        /// </summary>
        private int[] _RunMonth = null;
        /// <summary>
        /// 运行所适应的月份
        /// </summary>
        public int[] RunMonth
        {
            get { return _RunMonth; }
            set { _RunMonth = value; }
        }

        /// <summary>
        /// 生成逗号分割的月份字符串
        /// </summary>
        public string RuleRunMonth
        {
            get
            {
                // A null or empty month array gives "", which SetRunMonth reads back as an empty
                // array.
                if (RunMonth != null && RunMonth.Length > 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < RunMonth.Length; i++)
                    {
                        // A comma follows every month except the last. For example, {1, 3, 12}
                        // gives "1,3,12".
                        if (i < RunMonth.Length - 1)
                            sb.Append(RunMonth[i] + ",");
                        else
                            sb.Append(RunMonth[i]);
                    }
                    return sb.ToString();
                }
                else return "";
            }
        }

        /// <summary>
        /// 运行所适应的月份
        /// </summary>
        /// <param name="value">月份字符串</param>
        public void SetRunMonth(string value)
        {
            ArrayList runmonths = new ArrayList();
            // Only the whole string is trimmed, so each token is checked as it stands between the
            // commas.
            string[] sarr = value.Trim().Split(',');
            for(int i=0;i<sarr.Length;i++)
            {
                // Tokens that PowerTools.IsInteger rejects are skipped. Accepted values outside
                // 1..12 are dropped too. For example, if 1, 3 and 13 all pass that check, "1,3,13"
                // gives {1, 3}.
                if(PowerTools.IsInteger(sarr[i]))
                {
                    int iM = int.Parse(sarr[i]);
                    if(iM >=1 && iM <=12)
                        runmonths.Add(iM);
                }
            }
            // The parsed array always replaces the previous one, and it may be empty but is never
            // null.
            this._RunMonth = (int[])runmonths.ToArray(typeof(int));
        }

        /// <summary>
        /// 标识符
        /// </summary>
        private Guid _ID = Guid.Empty;
        /// <summary>
        /// 计算方法标识符
        /// </summary>
        public Guid ID
		{
			get { return _ID; }
			set { _ID = value; }
		}


        /// <summary>
        /// 计算方法名称
        /// </summary>
        private string _RuleName;
        /// <summary>
        /// 计算方法名称
        /// </summary>
        public string RuleName
		{
			get 
			{ 
				// An unset name is turned into "" the first time it is read.
				if (_RuleName ==  null)
					_RuleName = "";
				return _RuleName; 
			}
			set 
			{ 
				// Assigning null stores "", so the name is never null.
				if (value == null)
					value ="";
				_RuleName = value; 
			}
		}

        /// <summary>
        /// 计算方法说明
        /// </summary>
        private string _RuleDesc;
        /// <summary>
        /// 计算方法说明
        /// </summary>
        public string RuleDesc
		{
			get 
			{ 
				// Same rule as RuleName: a missing description reads as "".
				if (_RuleDesc == null)
					_RuleDesc = "";
				return _RuleDesc; 
			}
			set 
			{ 
				if (value == null)
					value="";
				
				_RuleDesc = value; 
			}
		}



        /// <summary>
        /// 计算方法类型
        /// </summary>
        private int _RuleType = (int)RuleTypeEnum.Formula;
        /// <summary>
        /// 计算方法类型
        /// </summary>
        public int RuleType
		{
			get { return _RuleType;	}
			set 
			{
				if(value <0 && value>6) value =(int)RuleTypeEnum.Formula;
				_RuleType = value;
			}
		}

        /// <summary>
        /// 最后一次修改的时间
        /// </summary>
        private DateTime _rule_modi_time = DateTime.Now.Date;
        /// <summary>
        /// 最后一次修改的时间
        /// </summary>
        public DateTime Rule_Modi_Time
        {
            get { return this._rule_modi_time; }
            set { _rule_modi_time = value; }
        }

        /// <summary>
        /// 返回计算方法类型字符串
        /// </summary>
        public string RuleTypeString
		{
			// This is the type's numeric value as text, not its description.
			get { return _RuleType.ToString(); }
		}

        /// <summary>
        /// 返回计算方法类型说明
        /// </summary>
        public string RuleTypeDesc
		{
			get
			{
				// Maps each known type to its Chinese label; any other value gives "".
				switch(_RuleType)
				{
					case(int)RuleTypeEnum.Agent: return "代理";
					case(int)RuleTypeEnum.Code: return "代码";
					case(int)RuleTypeEnum.Formula: return "公式";
					case(int)RuleTypeEnum.Parameter:  return "参数表";
					case(int)RuleTypeEnum.Line: return "队列";
                    case(int)RuleTypeEnum.Query: return "查询引入";
                    case(int)RuleTypeEnum.ExtProperty: return "扩展属性引用";
                    case (int)RuleTypeEnum.Complex: return "复合参数";
					default: return "";
				}

			}
		}

		/// <summary>
		/// The agent rule. When loaded from the database it starts as an ID-only placeholder until
		/// RuleDataAccess links it.
		/// </summary>
		private RuleData _RuleAgent = null;

        /// <summary>
        /// 模块初始化
        /// </summary>
        /// <param name="id"></param>
        public RuleData(Guid id)
		{
			// Only the ID is set; the other fields keep their defaults until they are filled from
			// a row or by the caller.
			_ID = id;
		}

        /// <summary>
        /// 模块初始化
        /// </summary>
        public RuleData()
		{
		}

        /// <summary>
        /// 关联的规则，如果是代理类型，保留关联的规则
        /// </summary>
        public RuleData RuleAgent
		{
			get { return _RuleAgent; }
			set { _RuleAgent = value; }
		}

        /// <summary>
        /// 关联的规则编号
        /// </summary>
        public Guid RuleAgentID
        {
            get 
            { 
                // Returns Guid.Empty when there is no agent.
                if(_RuleAgent!=null)
                    return _RuleAgent.ID;
                else
                    return Guid.Empty;
            }
        }
        /// <summary>
        /// 关联规则的名称
        /// </summary>
        public string RuleAgentName
        {
            get 
            { 
                // A placeholder agent has no name set, so this returns "" until the agent is
                // linked to its full instance.
                if(_RuleAgent!=null)
                    return _RuleAgent.RuleName;
                else
                    return "";
            }
        }
        /// <summary>
        /// 复制指定的计算方法参数到本计算方法参数
        /// </summary>
        /// <param name="fromRule"></param>
        /// <param name="toRule"></param>
        public static void Copy(RuleData fromRule, RuleData toRule)
        {
            // Copies the agent reference, name, description, type, run mode, year and month array.
            // ID, purview type, modification time and ES are not copied.
            toRule.RuleAgent = fromRule.RuleAgent;
            toRule.RuleName = fromRule.RuleName;
            toRule.RuleDesc = fromRule.RuleDesc;
            toRule.RuleType = fromRule.RuleType;

            toRule.RuleRunTimeMode = fromRule.RuleRunTimeMode;

            toRule.RunYear = fromRule.RunYear;

            // The array reference is shared, not cloned, so changing a month in one rule's array
            // also changes it in the other rule.
            toRule.RunMonth = fromRule.RunMonth;

        }

        /// <summary>
        /// This is static, so a single attribute set is built once and shared by every RuleData
        /// instance.
        /// </summary>
        private static Fetch.Common.NameValueCollection _PurviewAttribute;

        #region 附属宏参数实现
        /// <summary>
        /// 执行计算方法的员工集
        /// </summary>
        private EtypeSelection _es;

        public EtypeSelection ES
        {
            get
            {
                // Created on first read if none was assigned, so reading ES never returns null.
                if (_es == null)
                    _es = new EtypeSelection(this, "*0");

                return _es;
            }
            set { _es = value; }
        }

        #endregion



        #region "权限对象接口 - IPurviewObject"
        /// <summary>
        /// 返回对象的ID标识符
        /// </summary>
        public object KeyValue
        {
            // Returns the Guid ID boxed as an object.
            get { return this.ID; }
        }

        /// <summary>
        /// 返回对象的ID字段名称
        /// </summary>
        public string KeyFieldName
        {
            get { return "rule_id"; }
        }

        /// <summary>
        /// 返回对象定义权限的数据表名。
        /// </summary>
        public string TableName
        {
            get { return "RuleEtype"; }
        }

        public string PurviewObjectTypeInZH
        {
            get { return "计算方法"; }
        }

        public bool PurviewScopeEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// 返回记录对象权限的数据表名
        /// </summary>
        public string PurviewTableName
        {
            get { return "RulePurview"; }
        }

        /// <summary>
        /// 返回对象可授予权限的属性集合
        /// </summary>
        public NameValueCollection PurviewAttribute
        {
            get
            {
                // Built lazily on first access with a single "execute_purview" attribute, and
                // reused afterwards.
                if (_PurviewAttribute == null)
                {
                    _PurviewAttribute = new NameValueCollection();
                    NameValue purv = new NameValue("执行", "execute_purview");
                    _PurviewAttribute.Add(purv);
                }

                return _PurviewAttribute;
            }
        }

        /// <summary>
        /// 返回对象的描述字符串
        /// </summary>
        public string PurviewObjectDisp
        {
            // This joins name and description with a colon. For example, an empty description
            // gives "name:".
            get { return this.RuleName + ":" + this.RuleDesc; }
        }

        /// <summary>
        /// 返回对象的唯一标识
        /// </summary>
        public object PurviewObjectID
        {
            get { return this.ID; }
        }

        /// <summary>
        /// 返回对象的唯一标识字段名
        /// </summary>
        public string PurviewObjectIDField
        {
            get { return "rule_id"; }
        }

        /// <summary>
        /// 根据对象的标识创建一个指定的权限对象
        /// </summary>
        public IPurviewObject CreatePurviewObject(object id)
        {
            // The cast requires id to be a boxed Guid; any other type throws InvalidCastException.
            // The returned rule carries only the ID.
            return new RuleData((Guid)id);
        }

        /// <summary>
        /// 取得权限对象的详细资料
        /// </summary>
        public bool GetPurviewObjectDetail(Context context)
        {
            // This only checks whether the ID exists in the rule cache. It does not copy any
            // loaded values into this object.
            return Common.RuleDataAccess.GetRuleDataByID(this.ID, context) != null;
        }

        /// <summary>
        /// 创建权限对象的授权分配容器
        /// </summary>
        public ObjectPurview CreateObjectPurview()
        {
            return new RulePurview(this);
        }

        /// <summary>
        /// 返回满足条件的全部对象集合
        /// </summary>
        public IPurviewObject[] AllObject(Context context)
        {
            // Returns the cached, shared array. Array covariance lets the RuleData[] pass as
            // IPurviewObject[], but storing a non-RuleData element into it would throw
            // ArrayTypeMismatchException.
            return Common.RuleDataAccess.RuleDatas(context);
        }


        #endregion

    }
}
