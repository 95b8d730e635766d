/*
 * Holds one time-versioned parameter rule: a condition expression, division expressions (Divs) and
 * value fields (Vals) sized to a Parameter, a call type and four validity dates. It exposes these
 * through ITime so TimeController can list, compare and save its versions. Persistence goes to
 * ParamRuleDataAccess, which fills ID, ParamID and RuleID from a row; LoadDetail then attaches the
 * Rule and Param objects. The Rule and Param setters keep RuleID and ParamID in step with the
 * attached objects, and the Param setter also reshapes Divs and Vals to the parameter.
 */
using System;
using System.Data;

using Fetch.DatabaseAccess;

using Salary.Common ;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.Expression;

using Salary.DataAccess;

using Salary.Rule.Common;
using Salary.Common.Field;

namespace Salary.Rule.Parameter
{
    [System.Serializable]
    public class ParamRule : ITime
    {
        /// <summary>
        /// String form of a Guid. The empty-Guid string marks an unsaved record:
        /// ParamRuleDataAccess.Update refuses it and Insert replaces it with a new Guid.
        /// </summary>
        private string _ID;
        private Guid _RuleID;
        private RuleData _Rule;
        private Expression _Condition;

        /// <summary>
        /// 0 means no parameter. While this is above 0, the Param getter demands a loaded Parameter
        /// with the same ID.
        /// </summary>
        private int _ParamID;
        public Parameter _Param;
        /// <summary>
        /// One expression per division. LoadFromReader reads at most four, and Update and Insert
        /// write one param_divN column per entry.
        /// </summary>
        public Expression[] Divs;
        /// <summary>
        /// Value fields in position order. Entries may be null, and they are stored as their
        /// FieldNames joined by '|'.
        /// </summary>
        public DataField[] Vals;

        private ParamCallType _CallType;

        private System.DateTime _bgn_date;
        private System.DateTime _end_date;
        private System.DateTime _implement_date;
        private System.DateTime _disable_date;

        #region properties

        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        public Guid RuleID
        {
            get
            {
                return _RuleID;
            }
            set
            {
                _RuleID = value;
            }
        }
        public RuleData Rule
        {
            get
            {
                // Supplies a placeholder Parameter-type rule only when neither an ID nor a rule is
                // set. With a RuleID but no loaded rule, this returns null until LoadDetail runs.
                if (_RuleID == Guid.Empty && _Rule == null)
                {
                    _Rule = new RuleData(Guid.Empty);
                    _Rule.RuleType = (int)RuleTypeEnum.Parameter;
                }
                return _Rule;
            }
            set
            {
                // A null value clears the rule but leaves _RuleID as it was. A non-null rule must
                // be of the Parameter type or the setter throws, and its ID becomes RuleID.
                if (value != null)
                    if (value.RuleType == (int)RuleTypeEnum.Parameter)
                        _RuleID = value.ID;
                    else
                        throw new Exception("错误的计算方法类型");

                _Rule = value;
            }
        }
        public Expression Condition
        {
            get
            {
                return _Condition;
            }
            set
            {
                _Condition = value;
            }
        }
        public int ParamID
        {
            get
            {
                return _ParamID;
            }
            set
            {
                _ParamID = value;
            }
        }
        public Parameter Param
        {
            get
            {
                // A nonzero ParamID with a missing or mismatched parameter object throws. Rows
                // read by ParamRuleDataAccess therefore need LoadDetail before Param is read.
                if (_ParamID > 0)
                    if (_Param == null || _Param.ID != _ParamID)
                        throw new Exception("");
                return _Param;
            }
            set
            {
                // A null parameter, or one with ID 0, is stored without touching ParamID, Divs or
                // Vals.
                if (value != null && value.ID != 0)
                {
                    _ParamID = value.ID;
                    // Divs is resized only when the count differs, and existing entries keep their
                    // index. Example: 2 divisions set against a parameter with 4 keep the old two
                    // and add two empty expressions; 4 against 2 keep the first two.
                    if (Divs.Length != value.Divs.Count)
                    {
                        Expression[] divs = Divs;
                        Divs = new Expression[value.Divs.Count];
                        for (int i = 0; i < value.Divs.Count && i < divs.Length; i++)
                            Divs[i] = divs[i];
                        for (int i = divs.Length; i < value.Divs.Count; i++)
                            Divs[i] = new Expression("");
                    }
                    // Vals is always rebuilt to the parameter's value count. Each non-null old
                    // field is reused at the same index; other positions get a new field of the
                    // parameter's declared data type.
                    DataField[] vals = new DataField[value.Vals.Count];
                    for (int i = 0; i < vals.Length; i++)
                        if (i < Vals.Length && Vals[i] != null)
                            vals[i] = Vals[i];
                        else
                            vals[i] = new DataField(value.Vals[i].DataType);
                    Vals = vals;
                }
                _Param = value;
            }
        }

        public int DivCount
        {
            get
            {
                return Divs.Length;
            }
        }
        public int ValCount
        {
            get
            {
                return Vals.Length;
            }
        }

        public ParamCallType CallType
        {
            get
            {
                return _CallType;
            }
            set
            {
                _CallType = value;
            }
        }
       #endregion
        #region construct
        public ParamRule()
        {
            _ID = Guid.Empty.ToString();
            _RuleID = Guid.Empty;
            _Condition = new Expression();
            _ParamID = 0;
            _CallType = ParamCallType.Query;
            // Divs and Vals must be non-null before the Param assignment below, because the Param
            // setter reads their lengths.
            Divs = new Expression[0];
            Vals = new DataField[0];
            RuleData rule = new RuleData(Guid.Empty);
            rule.RuleType = (int)RuleTypeEnum.Parameter;
            // Assigned through the setter so RuleID is taken from the new rule.
            Rule = rule;
            Param = new Parameter();
        }
        #endregion
        #region ITime 接口

        public object TimeKeyValue
        {
            get
            {
                return ID;
            }
        }

        public string Display
        {
            get
            {
                return TimeController.Display(this);
            }
        }

        public DateTime Bgn_Date
        {
            get
            {
                return _bgn_date;
            }
            set
            {
                _bgn_date = value;
            }
        }

        public DateTime End_Date
        {
            get
            {
                return _end_date;
            }
            set
            {
                _end_date = value;
            }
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

        /// <summary>
        /// Returns every stored version sharing this rule, newest disable date first. Returns null
        /// when no rule object is attached.
        /// </summary>
        public ITime[] GetSerial(Context context)
        {
            return ParamRuleDataAccess.SearchByRule(Rule, context);
        }

        public bool SaveAsOld(Context context)
        {
            return ParamRuleDataAccess.Update(this, context);
        }

        public bool SaveAsNew(Context context)
        {
            return ParamRuleDataAccess.Insert(this, context);
        }

        public ITime CloneAsNew(Context context)
        {
            // Only the ID is reset. Afterwards Update refuses this object, and Insert gives it a
            // fresh Guid.
            ID = Guid.Empty.ToString();
            return null;
        }

        public bool SameWith(ITime obj)
        {
            // The checks run in an order that ensures DivCount and ValCount are equal before the
            // arrays are indexed element by element. The four dates must match exactly.
            if (!(obj is ParamRule))
                return false;
            else if (RuleID != ((ParamRule)obj).RuleID)
                return false;
            else if (ParamID != ((ParamRule)obj).ParamID)
                return false;
            else if (CallType != ((ParamRule)obj).CallType)
                return false;
            else if (DivCount != ((ParamRule)obj).DivCount)
                return false;
            else if (Condition.Exp != ((ParamRule)obj).Condition.Exp)
                return false;
            else
            {
                // Exp is read directly; LoadFromReader gives a blank division an empty expression.
                for (int i = 0; i < DivCount; i++)
                    if (Divs[i].Exp != ((ParamRule)obj).Divs[i].Exp)
                        return false;
                if (ValCount != ((ParamRule)obj).ValCount)
                    return false;
                else
                {
                    for (int i = 0; i < ValCount; i++)
                        if (Vals[i].FieldName != ((ParamRule)obj).Vals[i].FieldName)
                            return false;
                    if (obj.Bgn_Date != Bgn_Date) return false;
                    if (obj.End_Date != End_Date) return false;
                    if (obj.Implement_Date != Implement_Date) return false;
                    if (obj.Disable_Date != Disable_Date) return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// Rereads the stored row by ID into a new object without LoadDetail applied. Returns null
        /// when no row exists.
        /// </summary>
        public ITime Raw(Context context)
        {
            return ParamRuleDataAccess.SearchByID(ID, context);
        }
        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an ITime reference.
        /// </summary>
        bool ITime.Delete(Context context)
        {
            return ParamRuleDataAccess.Delete(this, context);
        }

        #endregion
    }
}
