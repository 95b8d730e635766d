/*
 * Holds one time-versioned complex rule setting: a condition, a where clause, a list of parameter
 * tables and a list of field assignments, tied to a parent RuleData of the complex type. Through
 * ITime it exposes four dates and passes loading, saving and deleting to ComplexDataAccess, with
 * the ID string as the version key. SameWith compares two versions item by item, and
 * ComplexRuleCollection keeps versions unique by ID.
 */
using System;


using Salary.Common;
using Salary.Common.Expression;

using Salary.DataConfig;
using Salary.Common.Time;
using Salary.Common.Field;


using Salary.Common.Etype;
using Salary.Common.ExecuteInfo;
using Salary.Common.Context;
using Fetch.Common;
using Salary.Purview;

namespace Salary.Rule.Complex
{
	[Serializable]
	public class ComplexRule : ITime
	{
		string _Name;
		/// <summary>
		/// Version key; it starts as the empty-Guid string until a stored version supplies one.
		/// </summary>
		string _ID;
		Expression _Condition;
		Expression _WhereClause;
		ComplexRuleParameterTableCollection tables;
		Salary.Rule.Common.SetItemCollection valueSettings;

		/// <summary>
		/// The Rule setter keeps _RuleID and _Rule in step; the constructor that takes a rule sets
		/// _Rule alone and leaves _RuleID empty.
		/// </summary>
		Guid _RuleID;
		RuleData _Rule;
		private int access_mode;
		public ComplexRuleParameterTableCollection Tables
		{
			get
			{
				return tables;
			}
		}
		public int AccessMode
		{
			get
			{
				return this.access_mode;

			}
			set
			{
				if( PowerTools.IsInteger(value.ToString()) )
					this.access_mode=value;
			}
		}
		public Salary.Rule.Common.SetItemCollection ValueSettings
		{
			get
			{
				return valueSettings;
			}
		}
		public Expression WhereClause
		{
			get
			{
				return _WhereClause;
			}
			set
			{
				_WhereClause=value;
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
				_ID=value;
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
				_Name=value;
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
				_Condition=value;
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
				_RuleID=value;
			}
		}
		
		public RuleData Rule
		{
			get
			{
				// With no rule ID and no rule yet, a blank RuleData with an empty ID and RuleType
				// 7 is created once and cached. If _RuleID is set while _Rule is null, the getter
				// returns null.
				if(_RuleID==Guid.Empty&&_Rule==null)
				{
					_Rule=new RuleData(Guid.Empty);
					_Rule.RuleType=7;
				
				}
				return _Rule;
			}
			set
			{
				// Only a complex-type rule is accepted, and its ID is copied into RuleID; any
				// other type throws before anything changes. Null is stored as given and leaves
				// RuleID untouched.
				if(value!=null)
				{
					if(value.RuleType==(int)RuleTypeEnum.Complex)
						_RuleID=value.ID;
					else
						throw new Exception("错误的计算方法类型");
				}
				_Rule=value;
			}
		}
		public ComplexRule(RuleData rule)
		{
			_Name="";
            Guid g = Guid.Empty;
            _ID = g.ToString();
			_Condition=new Expression();
			_WhereClause=new Expression();
			tables=new ComplexRuleParameterTableCollection();
			valueSettings=new Salary.Rule.Common.SetItemCollection();
			_RuleID=Guid.Empty;
			this.access_mode=1;
			_Rule=rule;
		}
		public ComplexRule()
		{
			_Name="";
            Guid g = Guid.Empty;
            _ID = g.ToString();
			_Condition=new Expression();
			_WhereClause=new Expression();
			tables=new ComplexRuleParameterTableCollection();
			valueSettings=new Salary.Rule.Common.SetItemCollection();
			_RuleID=Guid.Empty;
			this.access_mode=1;
		}

		#region ITime Members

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
			get
			{
				return this._bgn_date;
			}
			set
			{
				this._bgn_date=value;
			}
		}


		private DateTime _end_date;
		public DateTime End_Date
		{
			get
			{
				return this._end_date;
			}
			set
			{
				this._end_date=value;
			}

		}

		private DateTime _implement_date;
		public DateTime Implement_Date
		{
			get
			{
				return this._implement_date;
			}
			set
			{
				this._implement_date=value;
			}

		}

		private DateTime _disable_date;
		public DateTime Disable_Date
		{
			get
			{

				return this._disable_date;
			}
			set
			{
				this._disable_date=value;
			}

		}

		public string Display
		{
			get
			{
				// Name followed by TimeController's text for the time span, in parentheses.
				return this.Name+"("+TimeController.Display(this)+")";
			}
		}

		public ITime[] GetSerial(Context context)
		{
			// Reading Rule here may first create the blank placeholder rule.
			return ComplexDataAccess.SearchByRule(this.Rule,context);
		}

		public bool SaveAsOld(Context context)
		{
			return ComplexDataAccess.Update(this,context);
		}

		public bool SaveAsNew(Context context)
		{
			return ComplexDataAccess.Insert(this,context);
		}

		public ITime CloneAsNew(Context context)
		{
			// Resets this instance's ID to the empty-Guid string and returns the same object.
			Guid g=Guid.Empty;
			this.ID=g.ToString();
			return this;
		}

		/// <summary>
		/// Two versions are the same only if every item matches. That covers the ID, rule,
		/// condition, where clause, access mode, all four dates, the tables in order (with the alias compared
		/// case-insensitively) and the value settings in order.
		/// </summary>
		public bool SameWith(ITime obj)
		{
			if(obj is ComplexRule)
			{
				if(((ComplexRule)obj).ID!=this.ID)
					return false;
				if(((ComplexRule)obj).RuleID!=this.RuleID)
					return false;
				// Expressions are compared by their Exp members, not as objects.
				if(((ComplexRule)obj).Condition.Exp!=this.Condition.Exp)
					return false;
				if(((ComplexRule)obj).WhereClause.Exp!=this.WhereClause.Exp)
					return false;
				if(((ComplexRule)obj).AccessMode!=this.AccessMode)
					return false;

				if(obj.Bgn_Date!=this.Bgn_Date)
					return false;
				if(obj.End_Date!=this.End_Date)
					return false;
				if(obj.Implement_Date!=this.Implement_Date)
					return false;
				if(obj.Disable_Date!=this.Disable_Date)
					return false;
				if(this.Tables.Count!=((ComplexRule)obj).Tables.Count)
					return false;
				for(int i=0;i<this.Tables.Count;i++)
				{
					// Order matters: table i is compared only with table i, and the alias ignores
					// case.
					if(string.Compare(((ComplexRule)obj).Tables[i].Alias,this.Tables[i].Alias,true)!=0)
						return false;
					if(((ComplexRule)obj).Tables[i].Table!=this.Tables[i].Table)
						return false;
					if(((ComplexRule)obj).Tables[i].Relation!=this.Tables[i].Relation)
						return false;
				}
				if(this.ValueSettings.Count!=((ComplexRule)obj).ValueSettings.Count)
					return false;
				// Value settings are also compared position by position, both field and
				// expression.
				for(int i=0;i<this.valueSettings.Count;i++)
				{
					if(((ComplexRule)obj).valueSettings[i].Field!=this.valueSettings[i].Field)
						return false;
					if(((ComplexRule)obj).valueSettings[i].Exp!=this.valueSettings[i].Exp)
						return false;
				}

			}
			else
				return false;
			return true;
		}

		public ITime Raw(Context context)
		{
			return ComplexDataAccess.SearchByID(this.ID,context);
		}

		public bool Delete(Context context)
		{
			return ComplexDataAccess.Delete(this,context);
		}

		#endregion
	}

	/// <summary>
	/// Keeps complex rule versions unique by ID string. Add returns -1 for a non-ComplexRule or a
	/// duplicate ID, Insert ignores both, and Remove deletes the first entry with the same ID.
	/// </summary>
	public class ComplexRuleCollection : System.Collections.CollectionBase
	{
		public ComplexRule this[int index]
		{
			get
			{
				return (ComplexRule)(base.List[index]);
			}
			set
			{
				// The indexer setter skips the assignment when another entry has the same ID.
				for(int i=0;i<base.List.Count;i++)
				{
					if(i!=index && this[i].ID==value.ID)
						return;
				}				
				base.List[index]=value;
			}
		}
		public int Add(Object value)
		{
			if(value is ComplexRule)
			{
				for(int i=0;i<base.List.Count;i++)
				{
					if(this[i].ID==((ComplexRule)value).ID)
						return -1;
				}
				return List.Add(value);
			}
			else
				return -1;
		}
		public void Insert(int index,Object value)
		{			
			if(value is ComplexRule)
			{
				for(int i=0;i<base.List.Count;i++)
				{
					if(this[i].ID==((ComplexRule)value).ID)
						return;
				}				
				List.Insert(index,value);
			}
		}
		public void Remove(Object obj)
		{
			if(!(obj is ComplexRule))
				return;
			for(int i=0;i<base.List.Count;i++)
			{
				if(this[i].ID==((ComplexRule)obj).ID)
				{
					List.RemoveAt(i);
					break;
				}
			}
		}
	}
}
