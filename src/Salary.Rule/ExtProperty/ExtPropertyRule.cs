/*
 * Defines ExtPropertyRule, a time-versioned extended property rule, and a collection that keeps
 * such rules unique by ID. The rule implements ITime through its four dates and TimeKeyValue.
 * GetSerial, Raw, SaveAsOld, SaveAsNew and Delete pass the work to ExtPropertyDataAccess. The Rule
 * setter keeps Rule and RuleID in step and rejects a RuleData of the wrong type.
 */
using System;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Time;

using Salary.DataConfig.Field;

using Salary.Rule.Common;

namespace Salary.Rule.ExtProperty
{
	/// <summary>
	/// 扩展属性计算规则
	/// </summary>
    [Serializable]
    public class ExtPropertyRule:ITime
	{
		private string _Name;
		private string _ID;
		private Expression _Condition;
        private Expression _Filter;
        private ExtTable extProperty;
        private SetItemCollection valueSettings;
        private Guid _RuleID;
        private RuleData _Rule;
        private int access_mode;
        /// <summary>
        /// The setter stores the value only when PowerTools.IsInteger accepts its text; otherwise
        /// the old mode stays.
        /// </summary>
        public int AccessMode
        {
            get
            {
                return access_mode;
            }
            set
            {
                if (Fetch.Common.PowerTools.IsInteger(value.ToString()))
                    access_mode = value;
            }
        }

        public SetItemCollection ValueSettings
        {
            get
            {
                return this.valueSettings;
            }
        }


        public Expression Filter
        {
            get
            {
                return _Filter;
            }
            set
            {
                _Filter = value;
            }
        }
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
		public string Name
		{
			get
			{
				return _Name;
			}
            set
            {
                _Name = value;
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


        public Guid RuleID
        {
            set
            {
                _RuleID = value;
            }
            get
            {
                return _RuleID;
            }
        }
        /// <summary>
        /// With no RuleID and no cached rule, the getter creates and caches an empty-ID RuleData
        /// typed ExtProperty. When a RuleID is set but no RuleData was assigned, it returns null.
        /// </summary>
        public RuleData Rule
        {
            get
            {
                if (_RuleID == Guid.Empty && _Rule == null)
                {
                    _Rule = new RuleData(Guid.Empty);
                    _Rule.RuleType = (int)RuleTypeEnum.ExtProperty; 
                }
                return _Rule;
            }
            set
            {
                // A non-null value must be an ExtProperty rule, or an exception is thrown before
                // anything changes. A null value clears the cached rule but keeps RuleID.
                if (value != null)
                    if (value.RuleType == (int)RuleTypeEnum.ExtProperty)
                        this._RuleID = value.ID;
                    else
                        throw new Exception("错误的计算方法类型");
                _Rule = value; 
            }
        }

        public Salary.DataConfig.Field.ExtTable ExtProperty
        {
            get { return extProperty; }
            set
            {
                extProperty = value;
            }
        }

		/// <summary>
		/// Both constructors set the same defaults: empty-Guid ID, empty expressions, a new
		/// ExtTable, an empty value list and the Add access mode. Only this one stores a rule.
		/// </summary>
		public ExtPropertyRule(RuleData rule)
		{
            _Name = "";
            _ID = Guid.Empty.ToString();
            _Condition = new Expression();
            _Filter = new Expression();
            extProperty = new ExtTable();
            valueSettings = new SetItemCollection();
            _RuleID = Guid.Empty;
            access_mode = (int)AccessModeEnum.Add;
            _Rule = rule;
		}
		public ExtPropertyRule()
		{
            _Name = "";
            _ID = Guid.Empty.ToString();
            _Condition = new Expression();
            _Filter = new Expression();
            extProperty = new ExtTable();
            valueSettings = new SetItemCollection();
            _RuleID = Guid.Empty;
            access_mode = (int)AccessModeEnum.Add;
        }
        #region ITime 成员
        /// <summary>
        /// The rule's ID serves as the time key.
        /// </summary>
        public object TimeKeyValue
        {
            get
            {
                return this.ID;
            }
        }
        private DateTime _bgn_date;

        public DateTime Bgn_Date
        {
            get { return _bgn_date; }
            set { _bgn_date = value; }
        }
        private DateTime _end_date;

        public DateTime End_Date
        {
            get { return _end_date; }
            set { _end_date = value; }
        }
        private DateTime _implement_date;

        public DateTime Implement_Date
        {
            get { return _implement_date; }
            set { _implement_date = value; }
        }
        private DateTime _disable_date;

        public DateTime Disable_Date
        {
            get { return _disable_date; }
            set { _disable_date = value; }
        }

        #endregion

        public string Display
        {
            get
            {
                return this.Name + "(" + TimeController.Display(this) + ")";
            }
        }

        /// <summary>
        /// Returns every rule stored under the same RuleData as this one.
        /// </summary>
        public ITime[] GetSerial(Context context)
        {
            return ExtPropertyDataAccess.SearchByRule(this.Rule, context);
        }

        #region ITime 成员

        public bool SaveAsOld(Context context)
        {
            return ExtPropertyDataAccess.Update(this,context);
        }


        public bool SaveAsNew(Context context)
        {
            return ExtPropertyDataAccess.Insert(this,context);
        }

        /// <summary>
        /// Resets the ID of this same instance and returns it, without making a copy.
        /// </summary>
        public ITime CloneAsNew(Context context)
        {
            ID = Guid.Empty.ToString();
            return this;
        }

        /// <summary>
        /// Rules match only when both are ExtPropertyRule and their ID, RuleID, condition text,
        /// ExtProperty, four dates and value settings agree. Value settings are compared pairwise
        /// in order. Name and Filter are not compared.
        /// </summary>
        public bool SameWith(ITime obj)
        {
            if (obj is ExtPropertyRule)
            {
                if (((ExtPropertyRule)obj).ID != this.ID)
                    return false;
                if (((ExtPropertyRule)obj).RuleID != this.RuleID)
                    return false;
                if (((ExtPropertyRule)obj).Condition.Exp != this.Condition.Exp)
                    return false;
                // ExtProperty, and each value setting's Field and Exp below, are compared with !=.
                if (((ExtPropertyRule)obj).ExtProperty != this.ExtProperty)
                    return false;
                if (obj.Bgn_Date != this.Bgn_Date)
                    return false;
                if (obj.End_Date != this.End_Date)
                    return false;
                if (obj.Implement_Date != this.Implement_Date)
                    return false;
                if (obj.Disable_Date != this.Disable_Date)
                    return false;
                if (this.ValueSettings.Count != ((ExtPropertyRule)obj).ValueSettings.Count)
                    return false;
                for (int i = 0; i < this.valueSettings.Count; ++i)
                {
                    if (((ExtPropertyRule)obj).valueSettings[i].Field != this.valueSettings[i].Field)
                        return false;
                    if (((ExtPropertyRule)obj).valueSettings[i].Exp != this.valueSettings[i].Exp)
                        return false;
                }
 
            }
            else
                return false;
            return true;
        }

        public ITime Raw(Context context)
        {
            return ExtPropertyDataAccess.SearchByID(this.ID,context);
        }

        public bool Delete(Context context)
        {
            return ExtPropertyDataAccess.Delete(this,context);
        }

        #endregion
    }
	/// <summary>
	/// Keeps rules unique by ID. Duplicates and objects of any other type are turned away without
	/// an exception.
	/// </summary>
	public class ExtPropertyRuleCollection : System.Collections.CollectionBase
	{
		public ExtPropertyRule this[int index]
		{
			get
			{
				return (ExtPropertyRule)(List[index]);
			}
            set
            {
                // If another entry already has the new value's ID, the assignment is silently
                // skipped.
                for(int i = 0;i < List.Count;++i)
                    if(i != index && this[i].ID == value.ID)
                        return;

                List[index] = value;
            }
		}
		/// <summary>
		/// Returns -1 when the value is not an ExtPropertyRule or its ID is already present;
		/// otherwise returns the new index.
		/// </summary>
		public int Add(object value)
		{
            if (value is ExtPropertyRule)
            {
                for (int i = 0; i < List.Count;++i )
                    if (this[i].ID == ((ExtPropertyRule)value).ID)
                        return -1;
                
                return (List.Add(value));
            }
            else
                return -1;
		}
		/// <summary>
		/// Does nothing when the value is not an ExtPropertyRule or its ID is already in the list.
		/// </summary>
		public void Insert(int index, object value)
		{
            if (value is ExtPropertyRule)
            {
                for (int i = 0; i < List.Count;++i)
                    if (this[i].ID == ((ExtPropertyRule)value).ID)
                        return;

                List.Insert(index, value);
            }
		}
		/// <summary>
		/// Removes only the first entry with the same ID, which by the collection's rule is the
		/// only one.
		/// </summary>
		public void Remove(object obj)
		{
            if (!(obj is ExtPropertyRule))
                return;

			for (int i = 0; i < List.Count; i++)
                if (this[i].ID == ((ExtPropertyRule)obj).ID)
            {
				List.RemoveAt(i);
                break;
			}
		}
	}
}
