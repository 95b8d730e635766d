/*
 * Holds one time-versioned record of a code calculation method: its ID, owning rule, condition,
 * add-in class and dll, read and write field lists, referenced rules, parameters, and four dates.
 * The ITime members hand persistence to CodeRuleDataAccess with the caller's context. Parameters
 * are stored as one string of key=value pairs joined by '&', converted through ParametersString.
 */
using System;
using System.Collections.Specialized;
using System.Collections;

using Salary.Common.Time;
using Salary.Common.Expression;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Rule.Common;
namespace Salary.Rule.Code
{
	/// <summary>
    /// 代码计算方法。
    /// 保存代码计算方法的基础信息。
	/// </summary>
    [Serializable]
    public class CodeRule : ITime
    {
        /// <summary>
        /// Kept as text; the constructor sets it to the empty-Guid string, which
        /// CodeRuleDataAccess.Update treats as not yet stored and refuses with false.
        /// </summary>
        private string _ID;//影响代码id
        private string _Name;
        private Guid _RuleID;

        private RuleData _Rule;
        private Expression _Condition;
        private ArrayList _RefRules;
        private DataFieldCollection _ReadFields;
        private DataFieldCollection _WriteFields;
        private string _ClassName;
        private string _DllFile;
        private NameValueCollection parameters;

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public Guid RuleID
        {
            get { return _RuleID; }
            set { _RuleID = value; }
        }

        public RuleData Rule
        {
            get
            {
                // With no RuleID and no assigned rule, a placeholder RuleData with RuleType 1 is
                // created once and cached; when RuleID is set but no rule was assigned, null is
                // returned until LoadDetail or SearchFirstByRule assigns one.
                if (_RuleID == Guid.Empty && _Rule == null)
                {
                    _Rule = new RuleData(Guid.Empty);
                    _Rule.RuleType = 1;
                }
                return _Rule;
            }
            set
            {
                // A non-null value must be of the Code rule type and its ID is copied into RuleID,
                // otherwise this throws; assigning null clears only _Rule and leaves RuleID
                // unchanged.
                if (value != null)
                    if (value.RuleType == (int)RuleTypeEnum.Code)
                        _RuleID = value.ID;
                    else
                        throw new Exception("错误的计算方法类型");
                _Rule = value;
            }
        }

        public Expression Condition
        {
            get { return _Condition; }
            set { _Condition = value; }
        }

        public ArrayList RefRules
        {
            get { return _RefRules; }
        }

        public DataFieldCollection ReadFields
        {
            get { return _ReadFields; }
        }

        public DataFieldCollection WriteFields
        {
            get { return _WriteFields; }
        }

        public string ClassName
        {
            get { return _ClassName; }
            set { _ClassName = value; }
        }

        public string DllFile
        {
            get { return _DllFile; }
            set { _DllFile = value; }
        }
        public CodeRule()
        {
            _ID = Guid.Empty.ToString();
            _Name = "";
            _RuleID = Guid.Empty;
            _Condition = new Expression();
            _RefRules = new ArrayList();
            _ReadFields = new DataFieldCollection();
            _WriteFields = new DataFieldCollection();
            parameters = new NameValueCollection();
        }

        public NameValueCollection Parameters
        {
            get
            {
                return parameters;
            }
        }
        public string ParametersString
        {
            get
            {
                // Keys are joined in collection order, e.g. a=1 and b=2 give "a=1&b=2"; an empty
                // collection gives "".
                string s1 = "";
                for (int i = 0; i < parameters.Keys.Count; i++)
                {
                    if (i > 0) s1 += "&";
                    s1 += parameters.Keys[i] + "=" + parameters[parameters.Keys[i]];
                }
                return s1;
            }
            set
            {
                // All existing entries are dropped first, and any segment that does not split into
                // exactly two parts on '=' is skipped, so "a=1&b&c=x=y" leaves only a=1.
                parameters.Clear();
                foreach (string s in value.Split(new char[] {'&'}))
                {
                    string[] s1 = s.Split(new char[]{'='});
                    if (s1.Length == 2)
                        parameters[s1[0]] = s1[1];
                }
            }
        }

        #region 时态要求


        private DateTime _bgn_date;
        private DateTime _end_date;
        private DateTime _implement_date;
        private DateTime _disable_date;

        /// <summary>
        /// The time key of each version is its own ID.
        /// </summary>
        public object TimeKeyValue
        {
            get { return ID; }
        }

        public DateTime Bgn_Date
        {
            get { return _bgn_date; }
            set { _bgn_date = value; }
        }

        public DateTime End_Date
        {
            get { return _end_date; }
            set { _end_date = value; }
        }

        public DateTime Implement_Date
        {
            get { return _implement_date; }
            set { _implement_date = value; }
        }

        public DateTime Disable_Date
        {
            get { return _disable_date; }
            set { _disable_date = value; }
        }

        public string Display
        {
            get
            {
                return Name + "(" + TimeController.Display(this) + ")";
            }
        }
        public ITime[] GetSerial(Context context)
        {
            return CodeRuleDataAccess.SearchByRule(this.Rule, context);
        }

        public bool SaveAsOld(Context context)
        {
            return CodeRuleDataAccess.Update(this, context);
        }

        public bool SaveAsNew(Context context)
        {
            return CodeRuleDataAccess.Insert(this, context);
        }

        /// <summary>
        /// Resets the ID on this same instance and returns it rather than a copy; Insert assigns a
        /// fresh ID anyway when it is saved.
        /// </summary>
        public ITime CloneAsNew(Context context)
        {
            this.ID = Guid.Empty.ToString();
            return this;
        }
        /// <summary>
        /// Compares ID, RuleID, condition text, class name, dll file and the four dates; name,
        /// parameters, field lists and referenced rules are not compared, and any object that is
        /// not a CodeRule gives false.
        /// </summary>
        public bool SameWith(ITime obj)
        {
            if (obj is CodeRule)
            {
                if (((CodeRule)obj).ID != this.ID)
                    return false;
                if (((CodeRule)obj).RuleID != this.RuleID) return false;
                if (((CodeRule)obj).Condition.Exp != this.Condition.Exp) return false;
                if (((CodeRule)obj).ClassName != this.ClassName) return false;
                if (((CodeRule)obj).DllFile != this.DllFile) return false;
                if (obj.Bgn_Date != this.Bgn_Date) return false;
                if (obj.End_Date != this.End_Date) return false;
                if (obj.Implement_Date != this.Implement_Date) return false;
                if (obj.Disable_Date != this.Disable_Date) return false;
            }
            else
                return false;
            return true;
        }
        public ITime Raw(Context context)
        {
            return CodeRuleDataAccess.SearchByID(this.ID, context);
        }
        #endregion




        public bool Delete(Context context)
        {
            return CodeRuleDataAccess.Delete(this, context);
        }
    }
}
