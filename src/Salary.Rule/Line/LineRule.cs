/*
 * Represents one dated version of a line rule: header fields, a condition, the four ITime dates
 * and an ArrayList of RuleData entries as its items. Its ITime members pass loading, saving and
 * deleting to LineRuleDataAccess. The ID set to the empty-Guid string marks an unsaved version.
 */
using System;
using System.Collections;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Common.Context;

namespace Salary.Rule.Line
{
	/// <summary>
	/// LineRule 的摘要说明。
	/// </summary>
	[Serializable]
	public class LineRule:ITime
	{
		private string _ID;
		private string _Name;
		private Guid _RuleID;
		private RuleData _Rule;
		private Expression _Condition;
		private ArrayList _Items;
		private System.DateTime _bgn_date;
		private System.DateTime _end_date;
		private System.DateTime _implement_date;
		private System.DateTime _disable_date;

		public System.DateTime Bgn_Date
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

		public System.DateTime End_Date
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

		public System.DateTime Implement_Date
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

		public System.DateTime Disable_Date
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

		public string ID
		{
			get{return _ID;}
			set{_ID = value;}
		}
		public string Name
		{
			get{return _Name;}
			set{_Name = value;}
		}
		public Guid RuleID
		{
			get{return _RuleID;}
			set{_RuleID = value;}
		}
		/// <summary>
		/// With neither a RuleID nor a rule set, the getter creates and keeps a placeholder
		/// RuleData with Guid.Empty and the Line type. The setter accepts only Line-type rules and
		/// throws for others. Setting null clears _Rule but keeps _RuleID.
		/// </summary>
		public RuleData Rule
		{
			get
			{
				if(_RuleID == System.Guid.Empty && _Rule == null)
				{
					_Rule = new RuleData(Guid.Empty);
					_Rule.RuleType=(int)RuleTypeEnum.Line;
				}
				return _Rule ;
			}
			set
			{
				if(value != null)
					if((RuleTypeEnum)value.RuleType == RuleTypeEnum.Line)
						_RuleID = value.ID;
					else
						throw new Exception("错误的计算方法类型");
				_Rule = value;
			}
		}
		public Expression Condition
		{
			get{return _Condition;}
			set{_Condition = value;}
		}
		public ArrayList Items
		{
			get{return _Items;}
			set{_Items = value;}
		}
		/// <summary>
		/// Casts on read, so any entry in Items that is not a RuleData throws InvalidCastException
		/// here.
		/// </summary>
		public RuleData this[int index]
		{
			get{return (RuleData)_Items[index];}
			set{_Items[index] = value;}
		}
		/// <summary>
		/// Starts unsaved, with an empty condition and no items. Rule stays null until it is set or
		/// first read.
		/// </summary>
		public LineRule()
		{
			ID = Guid.Empty.ToString();
			Name = "";
			RuleID = Guid.Empty;
			Condition = new Expression();
			Items = new ArrayList();
		}

		#region ITime接口成员

		public object TimeKeyValue
		{
			get
			{
				return this.ID;
			}
		}


		/// <summary>
		/// 显示当前计算规则的名称,包括对应的版本名称
		/// </summary>
		public string Display
		{
			get
			{
				return this.Name+"("+TimeController.Display(this)+")";
			}
		}

		public ITime[] GetSerial(Context context)
		{
			// All stored versions of the same rule, with no time filter.
			return LineRuleDataAccess.SearchByRule(this.Rule, context);
		}

		public bool SaveAsOld(Context context)
		{
			return LineRuleDataAccess.Update(this,context);
		}

		public bool SaveAsNew(Context context)
		{
			return LineRuleDataAccess.Insert(this,context);
		}

		public ITime CloneAsNew(Context context)
		{
			// Resets the ID in place and returns this same object, not a copy, so a following
			// SaveAsNew stores it as a new version.
			this.ID = Guid.Empty.ToString();
			return this;
		}

		/// <summary>
		/// Compares ID, RuleID, condition text, item count, each item's RuleData ID in list order,
		/// and the four dates. Name is not compared.
		/// </summary>
		public bool SameWith(ITime obj)
		{
			if(obj is LineRule)
			{
				if(((LineRule)obj).ID != this.ID)
					return false;
				if(((LineRule)obj).RuleID != this.RuleID)
					return false;
				if(((LineRule)obj).Condition.Exp != this.Condition.Exp)
					return false;
				if(((LineRule)obj).Items.Count != this.Items.Count)
					return false;
				for(int i = 0 ; i < this.Items.Count;i++)
					if(((LineRule)obj)[i].ID != this[i].ID)
						return false;
				if(obj.Bgn_Date != this.Bgn_Date)
					return false;
				if(obj.End_Date != this.End_Date)
					return false;
				if(obj.Implement_Date != this.Implement_Date)
					return false;
				if(obj.Disable_Date != this.Disable_Date)
					return false;
			}
			else
				return false;
				
			return true;
				
		}

		public ITime Raw(Context context)
		{
			// Rereads this version from the database by its ID.
			return LineRuleDataAccess.SearchByID(this.ID,context);
		}

		public bool Delete(Context context)
		{
			return LineRuleDataAccess.Delete(this,context);
		}

		#endregion
	}
}
