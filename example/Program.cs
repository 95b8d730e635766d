using System;
using Salary.Rule;

namespace Salary.Example
{
	// Plays the host's part: starts each job of the salary system on small input and prints the results.
	public class Program
	{
		public static int Main(string[] args)
		{
			Console.WriteLine("Rule types: " + string.Join(", ", Enum.GetNames(typeof(RuleTypeEnum))));
			return 0;
		}
	}
}
