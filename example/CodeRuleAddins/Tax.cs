using System;
using System.Globalization;
using Salary.Common.Expression;
using Salary.DataAccess;
using Salary.Rule.Code;

namespace Salary.CodeRule
{
	/// <summary>
	/// A code rule written by the user: the tax on the part of the read field above the threshold,
	/// at the rate, written to the write field. Parameters: threshold, rate.
	/// </summary>
	public class Tax : CodeEntry
	{
		public override long Execute()
		{
			decimal threshold = decimal.Parse(_CodeRule.Parameters["threshold"], CultureInfo.InvariantCulture);
			decimal rate = decimal.Parse(_CodeRule.Parameters["rate"], CultureInfo.InvariantCulture);
			string income = _CodeRule.ReadFields[0].FieldName;
			UpdateCommand command = new UpdateCommand(CommandCaller, "个税", _workingDate, _Update);
			command.Set(_CodeRule.WriteFields[0], new Expression(string.Format(CultureInfo.InvariantCulture,
				"case when {0}>{1} then ({0}-{1})*{2} else 0 end", income, threshold, rate)));
			command.Where = _RuntimeInfo.AdditionalCondition;
			return command.Execute();
		}
	}
}
