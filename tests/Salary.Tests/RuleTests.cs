using System;
using Salary.Common.Context;
using Salary.Example;
using Salary.Rule;
using Salary.Rule.Common;
using Xunit;

namespace Salary.Tests
{
	public class RuleTests
	{
		[Fact]
		public void RuleIsSavedLoadedAndDeleted()
		{
			Context context = Host.Open("admin");
			RuleData basic = new RuleData();
			basic.RuleName = "基本工资";
			RuleData proxy = new RuleData();
			proxy.RuleName = "月度计算";
			proxy.RuleAgent = basic;
			proxy.SetRunMonth("3,x,13,5");
			Assert.Throws<ArgumentException>(() => RuleDataAccess.AddRule(basic, context));

			context.BeginTransaction();
			RuleDataAccess.AddRule(basic, context);
			RuleDataAccess.AddRule(proxy, context);
			context.Commit();
			RuleData loaded = RuleDataAccess.GetRuleDataByID(proxy.ID, context);
			Assert.Equal("月度计算", loaded.RuleName);
			Assert.Same(RuleDataAccess.GetRuleDataByID(basic.ID, context), loaded.RuleAgent);
			Assert.Equal("3,5", loaded.RuleRunMonth);

			context.BeginTransaction();
			RuleDataAccess.DeleteRule(proxy, context);
			context.Commit();
			Assert.Null(RuleDataAccess.GetRuleDataByID(proxy.ID, context));
			Assert.Single(RuleDataAccess.RuleDatas(context));
		}
	}
}
