/*
 * Stores and reads back the plain records behind rules: rule headers with their agent and run
 * months, keywords linked to rules, and files searched by text. Each is saved, searched and
 * deleted through its data-access class on a context opened as admin.
 */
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
			// "x" is not a number and 13 is not a month. The stored value is expected as "3,5", so
			// both are dropped.
			proxy.SetRunMonth("3,x,13,5");
			// AddRule with no open transaction throws ArgumentException; the same call succeeds
			// once BeginTransaction has run.
			Assert.Throws<ArgumentException>(() => RuleDataAccess.AddRule(basic, context));

			context.BeginTransaction();
			RuleDataAccess.AddRule(basic, context);
			RuleDataAccess.AddRule(proxy, context);
			context.Commit();
			RuleData loaded = RuleDataAccess.GetRuleDataByID(proxy.ID, context);
			Assert.Equal("月度计算", loaded.RuleName);
			// The loaded agent is the same instance that GetRuleDataByID returns for its id, so
			// loaded rules are shared by id.
			Assert.Same(RuleDataAccess.GetRuleDataByID(basic.ID, context), loaded.RuleAgent);
			Assert.Equal("3,5", loaded.RuleRunMonth);
			Assert.True(loaded.GetPurviewObjectDetail(context));

			context.BeginTransaction();
			RuleDataAccess.DeleteRule(proxy, context);
			context.Commit();
			Assert.Null(RuleDataAccess.GetRuleDataByID(proxy.ID, context));
			// Deleting the proxy leaves only the basic rule.
			Assert.Single(RuleDataAccess.RuleDatas(context));
		}

		[Fact]
		public void KeywordsAreNumberedAndLinkedToRules()
		{
			Context context = Host.Open("admin");
			RuleData rule = new RuleData();
			rule.RuleName = "基本工资";
			context.BeginTransaction();
			RuleDataAccess.AddRule(rule, context);
			context.Commit();
			Keyword tax = new Keyword(0, "个税", "");
			Keyword bonus = new Keyword(0, "奖金", "");
			Assert.True(KeywordDataAccess.SaveToDb(tax, context));
			Assert.True(KeywordDataAccess.SaveToDb(bonus, context));
			// Keywords are created with ID 0, and the test expects the second one saved to get ID
			// 2.
			Assert.Equal(2, bonus.ID);
			// Before any link exists, the only rule is listed as not related to the keyword.
			Assert.Equal(rule.RuleName, ((RuleData)Assert.Single(KeywordDataAccess.NotRelateRules(bonus, context))).RuleName);
			KeywordDataAccess.AddRelatRule(bonus, rule, context);
			Assert.Empty(KeywordDataAccess.NotRelateRules(bonus, context));
			Assert.Equal("奖金", KeywordDataAccess.RelateKeywords(rule, context)[0].Key);
			Assert.Equal(rule.RuleName, ((RuleData)KeywordDataAccess.RelateRules(bonus, context)[0]).RuleName);
			KeywordDataAccess.AddRelatRule(tax, rule, context);
			// With both keywords linked, DelRelatRule removes every keyword link of the rule, not
			// just one.
			Assert.True(KeywordDataAccess.DelRelatRule(rule, context));
			Assert.Empty(KeywordDataAccess.RelateKeywords(rule, context));
			Assert.True(KeywordDataAccess.Delete(tax, context));
			// After the tax keyword is deleted, only the bonus keyword is loaded.
			Assert.Single(KeywordDataAccess.LoadFromDb(context));
		}

		[Fact]
		public void FilesAreStoredSearchedAndDeleted()
		{
			Context context = Host.Open("admin");
			File notice = new File();
			notice.FileName = "调资通知";
			notice.FileDate = "2026-01-15";
			File other = new File();
			other.FileName = "奖金办法";
			other.KeyWord = "调资";
			other.FileDate = "2026-02-01";
			context.BeginTransaction();
			FileDataAccess.AddFile(notice, context);
			FileDataAccess.AddFile(other, context);
			context.Commit();
			// The search text matches one file by its name and the other by its KeyWord, and both
			// are returned.
			Assert.Equal(2, FileDataAccess.FileDatas("调资", context).Length);
			Assert.Equal("调资通知", FileDataAccess.GetFileDataByID(notice.ID, context).FileName);

			context.BeginTransaction();
			FileDataAccess.DeleteFile(notice, context);
			context.Commit();
			Assert.Null(FileDataAccess.GetFileDataByID(notice.ID, context));
			// After the notice is deleted, FileDatas without search text returns only the other
			// file.
			Assert.Single(FileDataAccess.FileDatas(context));
		}
	}
}
