/*
 * Holds one parameter table joined into a complex rule: the parameter, its SQL alias, its join
 * condition, and PhyTableName, which the rule executor fills with the physical table of the
 * instance valid at run time.
 */
using System;

using Salary.Common.Expression;

namespace Salary.Rule.Complex
{
	[Serializable()]
	public class ComplexRuleParameterTable
	{
		private Parameter.Parameter _Table;
		private string _Alias;
		private Expression _Relation;
        public string PhyTableName;
		public ComplexRuleParameterTable()
		{
		}
		public Parameter.Parameter Table
		{
			get
			{
				return _Table;
			}
			set
			{
				_Table = value;
			}
		}
		public string Alias
		{
			get
			{
				return _Alias;
			}
			set
			{
				_Alias = value;
			}
		}
		public Expression Relation
		{
			get
			{
				return _Relation;
			}
			set
			{
				_Relation = value;
			}
		}
	}
}
