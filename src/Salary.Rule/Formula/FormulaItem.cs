/*
 * Models one formula step, which is an expression to assign, the condition under which it applies
 * and a description. FormulaItemList keeps the steps unique by Condition.
 */
using System;
using Salary.Common.Expression;
using System.Collections;

namespace Salary.Rule.Formula 
{
	/// <summary>
	/// FormulaItem 的摘要说明。
	/// </summary>
	[Serializable]
	public class FormulaItem
	{
		internal FormulaRule Formula;
		private Expression _Exp;
		private Expression _Condition;

		public Expression Exp
		{
			get{return _Exp;}
			set{_Exp = value;}
		}
		public string Description
		{
			get{return _Description;}
			set{_Description = value;}
		}
		public Expression Condition
		{
			get{return _Condition;}
			set{_Condition = value;}
		}
		private string _Description=string.Empty;
		/// <summary>
		/// Exp and Condition start as empty expressions, so reading them never yields null.
		/// </summary>
		public FormulaItem(FormulaRule formula)
		{
			Formula = formula;
			_Exp = new Expression();
			_Condition = new Expression();
		}
	}
	
	[Serializable]
	public class FormulaItemList:CollectionBase
	{
		public FormulaItem this[int index] 
		{
			get{return (FormulaItem)List[index];}
			// The assignment is silently ignored if any item, including the one at index, already
			// has an equal Condition.
			set
			{
				for(int i=0;i<Count;i++)
				{
					if(this[i].Condition==value.Condition)
						return ;
				}
				List[index]=value;
			}
		}
		/// <summary>
		/// Returns -1 for a non-FormulaItem or a duplicate Condition, and the list is left
		/// unchanged.
		/// </summary>
		public int Add(object value)
		{
			if( value is FormulaItem)
			{
				for(int i=0;i<Count;i++)
				{
					if(this[i].Condition==((FormulaItem)value).Condition)
						return -1;
				}
				return List.Add(value);
			}
			else
				return -1;
		}
		public void Insert(int index, object value)
		{
			if( value is FormulaItem)
			{
				for(int i=0;i<Count;i++)
				{
					if(this[i].Condition==((FormulaItem)value).Condition)
						return ;
				}
				List.Insert(index,value);
			}
		}
		/// <summary>
		/// Removes the first item whose Condition equals the given item's, which need not be the
		/// same object.
		/// </summary>
		public void Remove(object obj)
		{		
			if(! (obj is FormulaItem))
				return ; 
			for(int i=0;i<Count;i++)
			{
				if(this[i].Condition==((FormulaItem)obj).Condition)
				{
					List.RemoveAt(i);
					break;
				}
			}
		}

	} 
}
