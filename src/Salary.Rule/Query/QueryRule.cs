/*
 * Holds one dated version of a query rule's settings: the owning rule, a condition, the query SQL
 * text, its column items, and begin/end and implement/disable dates. It implements ITime so
 * versioned editing code can list, compare, save, reload and delete versions. Those members
 * delegate to QueryRuleDataAccess. DataTypeString, KeyString and FieldString flatten Items into
 * the three strings stored with the row. The loader passes those strings back to
 * QueryRuleItemCollection to rebuild Items.
 */
using System;
using System.Text;
using Salary.Common;
using Salary.Common.Expression;
using Salary.Common.Context;
using Salary.Common.Field;

namespace Salary.Rule.Query
{
    [Serializable]
	public class QueryRule: Salary.Common.Time.ITime
	{

		#region	公共数据成员
		private string		_ID;
		private string 		_Name;
		private Guid 	_RuleID;
		private RuleData 	_Rule;
		private Expression	_Condition;
		#endregion

		#region	公共数据成员属性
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
		/// <summary>
		/// With no RuleID and no loaded rule, the getter creates and keeps a query-type placeholder
		/// with an empty ID. Otherwise it returns _Rule as stored, which is null when only RuleID
		/// was set.
		/// </summary>
		public RuleData Rule
		{
			get
			{ 
				if(_RuleID == Guid.Empty && _Rule ==null)
				{
					_Rule = new RuleData(Guid.Empty);
					_Rule.RuleType = (int)RuleTypeEnum.Query;
				}
					return _Rule;
			}
			// A rule of any other type throws. A query rule also copies its ID into RuleID, while
			// null clears _Rule but leaves RuleID unchanged.
			set
			{ 
				if(value != null)
					if(value.RuleType != (int)RuleTypeEnum.Query)
						throw new Exception("错误的计算方法类型");
					else
						_RuleID = value.ID; //赋ID的值
				_Rule = value;	//赋对象的值
			}
		}
		public Expression Condition
		{
			get { return _Condition; }
			set { _Condition = value; }
		}
		#endregion

		#region	公共函数成员
		/// <summary>
		/// Items stays null until it is loaded or assigned, so members that read Items need it set
		/// first.
		/// </summary>
		public QueryRule() //构造函数
		{
			this._ID = Guid.Empty.ToString();
			this._Name = "";
			this._RuleID = Guid.Empty;
			this._Condition = new Expression();
			this.QuerySQL = "";
		}
		#endregion

        #region All Methods of ITime
        
        #region 公共属性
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
                return this.Name + "(" + Salary.Common.Time.TimeController.Display(this) + ")";
            }
        }

        public Salary.Common.Time.ITime[] GetSerial(Salary.Common.Context.Context context)
        {
            return QueryRuleDataAccess.SearchByRule(this.Rule, context);
        }

        public bool SaveAsOld(Salary.Common.Context.Context context)
        {
            return QueryRuleDataAccess.Update(this, context);
        }
        public bool SaveAsNew(Salary.Common.Context.Context context)
        {
            return QueryRuleDataAccess.Insert(this, context);
        }
        /// <summary>
        /// Resets ID on this same instance rather than on a copy. Insert assigns a fresh ID and
        /// QueryID when the object is saved as new.
        /// </summary>
        public Salary.Common.Time.ITime CloneAsNew(Salary.Common.Context.Context context)
        {
            this.ID = Guid.Empty.ToString();
            return this;
        }
        /// <summary>
        /// Compares ID, RuleID, condition text, item count, each item's Field and then the four
        /// dates. Any object that is not a QueryRule is unequal.
        /// </summary>
        public bool SameWith(Salary.Common.Time.ITime obj)
        {
            if (obj is QueryRule)
            {
                if (((QueryRule)obj).ID != this.ID)
                    return false;
                if (((QueryRule)obj).RuleID != this.RuleID)
                    return false;
                if (((QueryRule)obj).Condition.Exp != this.Condition.Exp)
                    return false;

                if (((QueryRule)obj).Items.Count != this.Items.Count)
                    return false;

                for (int i = 0; i < this.Items.Count; i++)
                    if(((QueryRule)obj).Items[i].Field!=this.Items[i].Field)
                    return false;

                if (obj.Bgn_Date != this.Bgn_Date)
                    return false;
                if (obj.End_Date != this.End_Date)
                    return false;
                if (obj.Implement_Date != this.Implement_Date)
                    return false;
                if (obj.Disable_Date != this.Disable_Date)
                    return false;
            }
            else
                return false;
            return true;
        }

        public Salary.Common.Time.ITime Raw(Salary.Common.Context.Context context)
        {
            return Salary.Rule.Query.QueryRuleDataAccess.SearchByID(this.ID, context);
            
        }

        public bool Delete(Salary.Common.Context.Context context)
        {
            return QueryRuleDataAccess.Delete(this, context);
        }
        #endregion

        #region 计算方法实现
        /// <summary>
        /// QueryID links this row to the QueryItem row that stores QuerySQL.
        /// </summary>
        public int QueryID;
        public string QuerySQL;
        public QueryRuleItemCollection Items;
 
        internal string DataTypeString
        {
            get
            {
                StringBuilder b = new StringBuilder();
                for (int i = 0; i < this.Items.Count; i++)
                    b.Append(Items[i].DataType.ShortName);
                return (b.ToString());
            }
        }
        internal string KeyString
        {
            get
            {
                // One character per item, '1' for a key and '0' otherwise; items key, non-key, key
                // give "101".
                StringBuilder b = new StringBuilder();
                for (int i = 0; i < this.Items.Count; i++)
                    if (Items[i].IsKey)
                        b.Append('1');
                    else
                        b.Append('0');
                return (b.ToString());
            }
        }
        internal string FieldString
        {
            get
            {
                // Field names are joined by '|', and an item without a Field leaves an empty slot.
                // For example, A, none, B give "A||B".
                StringBuilder b = new StringBuilder();
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (Items[i].Field != null)
                        b.Append(Items[i].Field.FieldName);
                    if (i < this.Items.Count - 1)
                        b.Append('|');
                }
                return (b.ToString());
            }
        }
        #endregion

	}
}
