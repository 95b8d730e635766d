/*
 * Represents one dated version of a formula rule: header fields, the four ITime dates and an
 * ordered FormulaItemList of steps. Its ITime members pass loading, saving and deleting to
 * FormulaDataAccess, so it carries no SQL of its own. The ID set to the empty-Guid string marks an
 * unsaved version.
 */
using System;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Context;

namespace Salary.Rule.Formula 
{
	/// <summary>
	/// FormulaRule 的摘要说明。
	/// </summary>
	[Serializable]
	public class FormulaRule :ITime
	{
		private string _ID;
		private string _Name;
		private Expression _Condition;
		private DataField _Field;
		private Guid _RuleID;
		private RuleData _Rule;
		private System.DateTime _bgn_date;
		private System.DateTime _end_date;
		private System.DateTime _implement_date;
		private System.DateTime _disable_date;
		private FormulaItemList items;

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
		public Expression Condition
		{
			get{return _Condition;}
			set{_Condition = value;}
		}
		public DataField Field
		{
			get{return _Field;}
			set{_Field = value;}
		}
		public Guid RuleID
		{
			get{return _RuleID;}
			set{_RuleID = value;}
		}
		/// <summary>
		/// With neither a RuleID nor a rule set, the getter creates and keeps a placeholder
		/// RuleData with Guid.Empty and the Formula type. The setter accepts only Formula-type
		/// rules and throws for others. Setting null clears _Rule but keeps _RuleID.
		/// </summary>
		public RuleData Rule
		{
			get
			{
				if(_RuleID == System.Guid.Empty && _Rule == null)
				{
					_Rule = new RuleData(Guid.Empty);
					_Rule.RuleType=(int)RuleTypeEnum.Formula;
				}
				return _Rule ;
			}
			set
			{
				if(value != null)
					if((RuleTypeEnum)value.RuleType == RuleTypeEnum.Formula)
						_RuleID = value.ID;
					else
						throw new Exception("错误的计算方法类型");
				_Rule = value;
			}
		}

		public FormulaItem this[int index] 
		{
			get{return Items[index];}
			set{Items[index]=value;}
		}
		public FormulaItemList Items
		{
			get{return items;}
		}

		/// <summary>
		/// The rule passed here is stored without copying its ID into RuleID.
		/// </summary>
		public FormulaRule(RuleData rule)
		{
			ID = Guid.Empty.ToString();
			Name = "";
			_Condition = new Expression();
			_RuleID = Guid.Empty;
			items = new FormulaItemList();
			_Rule = rule;
			Field = new DataField();
		}

		/// <summary>
		/// 构造一个并马上根据当前的ID装入公式，如果ID无效（Guid.Empty.ToString()），则以上相同，不会装入公式
		/// </summary>
		/// <param name="rule"></param>
		/// <param name="context"></param>
		public FormulaRule(RuleData rule,Context context)
		{
			ID = Guid.Empty.ToString();
			Name = "";
			_Condition = new Expression();
			_RuleID = Guid.Empty;
			items = new FormulaItemList();
			_Rule = rule;
			Field = new DataField();

			items = new FormulaItemList();
			if(ID != Guid.Empty.ToString())
				FormulaDataAccess.LoadDetail(this,context);
		}
		
		#region ITime接口成员

		public object TimeKeyValue
		{
			get
			{
				return this.ID;
			}
		}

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

		/// <summary>
		/// 显示当前计算规则的名称,包括对应的版本名称
		/// </summary>
		public string Display
		{
			get
			{
				// Name followed by the version text from TimeController in parentheses.
				return this.Name+"("+TimeController.Display(this)+")";
			}
		}

		public ITime[] GetSerial(Context context)
		{
			// All stored versions of the same rule, with no time filter and no items loaded.
			return FormulaDataAccess.SearchByRule(this.Rule, context);
		}

		public bool SaveAsOld(Context context)
		{
			return FormulaDataAccess.Update(this,context);
		}

		public bool SaveAsNew(Context context)
		{
			return FormulaDataAccess.Insert(this,context);
		}

		public ITime CloneAsNew(Context context)
		{
			// Resets the ID in place and returns this same object, not a copy, so a following
			// SaveAsNew inserts it under a new Guid.
			ID = Guid.Empty.ToString();
			return this;
		}

		/// <summary>
		/// Compares ID, RuleID, condition text, item count, each item's expression and condition
		/// text pairwise in list order, and the four dates. Name, Field and item descriptions are
		/// not compared.
		/// </summary>
		public bool SameWith(ITime obj)
		{
			if(obj is FormulaRule)
			{
				if(((FormulaRule)obj).ID != this.ID)
					return false;
				if(((FormulaRule)obj).RuleID != this.RuleID)
					return false;
				if(((FormulaRule)obj).Items.Count != this.Items.Count)
					return false;
				if(((FormulaRule)obj).Condition.Exp != this.Condition.Exp)
					return false;
				for(int i = 0 ; i < this.Items.Count;i++)
				{
 					if(((FormulaRule)obj).Items[i].Exp.Exp != this.Items[i].Exp.Exp)
						return false;
					if(((FormulaRule)obj).Items[i].Condition.Exp != this.Items[i].Condition.Exp)
						return false;
				}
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
			// Rereads the header from the database. It returns null if the row is gone, and Items
			// are not loaded.
			return FormulaDataAccess.SearchByID(this.ID,context);
		}

		public bool Delete(Context context)
		{
			return FormulaDataAccess.Delete(this,context);
		}

		#endregion
	}
}
