/*
 * Defines rules of each kind in a database opened through Host as admin, saves their dated
 * versions, and checks what the data-access classes read back. Four of the five tests follow one
 * pattern: begin a transaction, create a rule header with NewRule, attach a version stamped by
 * SetDates, save it, commit, then search and load details. The complex-rule test works only in
 * memory and needs no context.
 */
using System;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Example;
using Salary.Rule;
using Salary.Rule.Common;
using Salary.Rule.Formula;
using Salary.Rule.Line;
using Salary.Rule.Code;
using Salary.Rule.Query;
using Salary.Rule.Complex;
using Salary.Common.Field;
using Xunit;

namespace Salary.Tests
{
	public class RuleDefinitionTests
	{
		/// <summary>
		/// Creates a rule header and stores it at once through RuleDataAccess.AddRule, so the
		/// caller must already have begun a transaction on the context. RuleTests expects AddRule
		/// to throw ArgumentException when no transaction is open.
		/// </summary>
		static RuleData NewRule(string name, RuleTypeEnum type, RuleData agent, Context context)
		{
			RuleData rule = new RuleData();
			rule.RuleName = name;
			rule.RuleType = (int)type;
			rule.RuleAgent = agent;
			RuleDataAccess.AddRule(rule, context);
			return rule;
		}

		/// <summary>
		/// Gives a version its validity range from `from` to `to`, marks it implemented today, and
		/// sets its disable date to TimeController.MaxDate().
		/// </summary>
		static void SetDates(ITime version, DateTime from, DateTime to)
		{
			version.Bgn_Date = from;
			version.End_Date = to;
			version.Implement_Date = DateTime.Today;
			version.Disable_Date = TimeController.MaxDate();
		}

		[Fact]
		public void FormulaVersionsAreFoundByMonthWithTheirStepsInOrder()
		{
			Context context = Host.Open("admin");
			context.BeginTransaction();
			RuleData rule = NewRule("岗位工资", RuleTypeEnum.Formula, null, context);
			string[] steps = { "3000", "2000" };
			// Saves two yearly versions of the same rule, 2025 and 2026. Each one has the steps
			// "3000" then "2000", and each step's condition is post_level equal to that step.
			for (int year = 2025; year <= 2026; year++)
			{
				FormulaRule formula = new FormulaRule(rule);
				formula.Name = "岗位工资" + year;
				SetDates(formula, new DateTime(year, 1, 1), new DateTime(year, 12, 31));
				foreach (string step in steps)
				{
					FormulaItem item = new FormulaItem(formula);
					item.Exp = new Expression(step);
					item.Condition = new Expression("post_level=" + step);
					formula.Items.Add(item);
				}
				formula.SaveAsNew(context);
			}
			context.Commit();
			// 5 March 2026 falls only inside the 2026 version (1 Jan to 31 Dec 2026), so exactly
			// one version is found. 1 January 2027 lies after both ranges, so the last search
			// finds none.
			FormulaRule[] found = FormulaDataAccess.SearchByRule(rule, new TimeScope(new DateTime(2026, 3, 5), context), context);
			Assert.Single(found);
			Assert.Equal("岗位工资2026", found[0].Name);
			// Steps are read only after LoadDetail, and the test expects them back in the order
			// they were added.
			FormulaDataAccess.LoadDetail(found[0], context);
			Assert.Equal(new[] { "3000", "2000" }, new[] { found[0][0].Exp.Exp, found[0][1].Exp.Exp });
			Assert.Empty(FormulaDataAccess.SearchByRule(rule, new TimeScope(new DateTime(2027, 1, 1), context), context));
		}

		[Fact]
		public void LineAndProxyRulesListTheirRules()
		{
			Context context = Host.Open("admin");
			context.BeginTransaction();
			RuleData proxy = NewRule("月末计算", RuleTypeEnum.Agent, null, context);
			RuleData first = NewRule("岗位工资", RuleTypeEnum.Formula, proxy, context);
			RuleData lineRule = NewRule("顺序计算", RuleTypeEnum.Line, proxy, context);
			LineRule line = new LineRule();
			line.Rule = lineRule;
			SetDates(line, new DateTime(2026, 1, 1), TimeController.MaxDate());
			// The line lists the formula rule and then the proxy. Both of those, and the line rule
			// itself, have the proxy as their agent.
			line.Items.Add(first);
			line.Items.Add(proxy);
			line.SaveAsNew(context);
			context.Commit();
			context.BeginTransaction();
			// Deletes the formula rule after the line was saved. The reloaded line is then
			// expected to hold only the proxy, so a deleted rule drops out of line items.
			RuleDataAccess.DeleteRule(first, context);
			context.Commit();
			LineRule loaded = LineRuleDataAccess.SearchByID(line.ID, context);
			LineRuleDataAccess.LoadDetail(loaded, context);
			Assert.Single(loaded.Items);
			Assert.Equal("月末计算", loaded[0].RuleName);
			// The proxy lists the rules whose agent it is; the test expects the line rule first.
			ProxyRule proxyRule = new ProxyRule(proxy.ID);
			proxyRule.LoadDetail(context);
			Assert.Equal("顺序计算", proxyRule[0].RuleName);
			// Setting Rule on the already saved line is expected to throw.
			Assert.Throws<Exception>(() => line.Rule = first);
		}
	
		[Fact]
		public void CodeRuleKeepsItsFieldsAndParametersAcrossUpdates()
		{
			Context context = Host.Open("admin");
			context.BeginTransaction();
			Salary.Rule.Code.CodeRule code = new Salary.Rule.Code.CodeRule();
			code.Rule = NewRule("个人所得税", RuleTypeEnum.Code, null, context);
			// The segment "bad" has no '='. The stored string comes back without it, so segments
			// lacking a value are dropped.
			code.ParametersString = "threshold=5000&bad&rate=0.03";
			code.ReadFields.Add(new DataField("gross_pay", ""));
			code.WriteFields.Add(new DataField("tax", ""));
			SetDates(code, new DateTime(2026, 1, 1), TimeController.MaxDate());
			code.SaveAsNew(context);
			// These changes reach the database through SaveAsOld, which updates the same version
			// instead of adding one.
			code.ReadFields.Add(new DataField("deduction", ""));
			code.RefRules.Add(NewRule("应发工资", RuleTypeEnum.Formula, null, context));
			code.SaveAsOld(context);
			context.Commit();
			Salary.Rule.Code.CodeRule loaded = CodeRuleDataAccess.SearchByID(code.ID, context);
			CodeRuleDataAccess.LoadDetail(loaded, context);
			// LoadDetail runs twice, yet the counts below stay at 2 read fields and 1 referenced
			// rule, so loading details again does not duplicate the lists.
			CodeRuleDataAccess.LoadDetail(loaded, context);
			Assert.Equal("threshold=5000&rate=0.03", loaded.ParametersString);
			Assert.Equal(2, loaded.ReadFields.Count);
			Assert.Equal("tax", loaded.WriteFields[0].FieldName);
			Assert.Single(loaded.RefRules);
			// A second SaveAsNew on the already saved code rule, made after the commit, is
			// expected to throw ArgumentException.
			Assert.Throws<ArgumentException>(() => code.SaveAsNew(context));
			context.BeginTransaction();
			CodeRuleDataAccess.Delete(loaded, context);
			context.Commit();
			// The count covers the whole CodeRefRule table, so deleting the only code rule must
			// remove all of its reference rows.
			Assert.Equal(0L, Convert.ToInt64(context.ExecuteScalar("select count(*) from CodeRefRule")));
		}

		[Fact]
		public void ComplexVersionsDifferByWhereClauseAndAccessModeAndKeepOneSettingAField()
		{
			ComplexRule version = new ComplexRule();
			ComplexRule other = new ComplexRule();
			// Two fresh complex rules compare equal; changing only WhereClause or only AccessMode
			// is enough to make them differ.
			Assert.True(version.SameWith(other));
			other.WhereClause = new Expression("etype_id=1");
			Assert.False(version.SameWith(other));
			other = new ComplexRule();
			other.AccessMode = 2;
			Assert.False(version.SameWith(other));

			SetItem gross = new SetItem();
			gross.Field = new DataField("gross_pay", "");
			gross.Exp = new Expression("post_pay");
			version.ValueSettings.Add(gross);
			SetItem changed = new SetItem();
			changed.Field = gross.Field;
			changed.Exp = new Expression("post_pay+base_pay");
			// Inserting a second setting for the same field still leaves one entry, so the
			// collection holds at most one setting per field.
			version.ValueSettings.Insert(0, changed);
			Assert.Single(version.ValueSettings);
			version.ValueSettings[0] = changed;
			Assert.Same(changed, version.ValueSettings[0]);
		}

		[Fact]
		public void QueryRuleColumnsRoundTripAndDeleteRemovesIt()
		{
			Context context = Host.Open("admin");
			context.BeginTransaction();
			QueryRule query = new QueryRule();
			query.Rule = NewRule("调整基本工资", RuleTypeEnum.Query, null, context);
			// The test expects three columns back: the first is a key, and the second is not a key
			// and has type Decimal.
			query.Items = new QueryRuleItemCollection("IDS", "1", "emp_id|base_pay");
			SetDates(query, new DateTime(2026, 1, 1), TimeController.MaxDate());
			query.SaveAsNew(context);
			context.Commit();
			QueryRule loaded = QueryRuleDataAccess.SearchByID(query.ID, context);
			Assert.Equal(3, loaded.Items.Count);
			Assert.True(loaded.Items[0].IsKey);
			Assert.False(loaded.Items[1].IsKey);
			Assert.Equal(SupportedType.Decimal, loaded.Items[1].DataType);
			// Delete runs here without an open transaction, and SearchByID returns null
			// afterwards.
			QueryRuleDataAccess.Delete(loaded, context);
			Assert.Null(QueryRuleDataAccess.SearchByID(query.ID, context));
		}
	}
}
