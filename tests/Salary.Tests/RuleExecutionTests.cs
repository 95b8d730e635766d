/*
 * Runs the example's payroll rules for March 2026 and checks the values they leave in
 * EmployeeUnFix. Each test starts from Prepared, runs rules by name through Program.Run or
 * directly through RuleExecutor, and reads one column per employee with Column. Run results are
 * compared with the counts the tests expect for each rule. Failures reach the test as an Exception
 * whose InnerException carries the cause, such as a missing purview, a bad table setting or a
 * TimeOverlapException.
 */
using System;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Example;
using Salary.Rule;
using Salary.Rule.Common;
using Salary.Rule.Formula;
using Salary.Rule.Parameter;
using Xunit;

namespace Salary.Tests
{
	public class RuleExecutionTests
	{
		// The rules of the example's definition job and its employees of March 2026.
		static Context Prepared()
		{
			Context context = Host.Open("admin");
			Program.RuleDefinitionJob(context);
			Program.InsertEmployees(context);
			return context;
		}

		/// <summary>
		/// The run date used by most tests; formula versions are chosen by the month it falls in.
		/// </summary>
		static readonly DateTime March = new DateTime(2026, 3, 1);

		/// <summary>
		/// Reads one EmployeeUnFix column ordered by emp_id, so index i is the i-th employee by id
		/// and empty cells come back as DBNull.Value. The field name is concatenated into the SQL
		/// text, so callers pass fixed column names.
		/// </summary>
		internal static object[] Column(Context context, string field)
		{
			System.Data.DataSet ds = new System.Data.DataSet();
			context.db.Fill(context.GetCommand("select " + field + " from EmployeeUnFix order by emp_id"), ds);
			object[] values = new object[ds.Tables[0].Rows.Count];
			for (int i = 0; i < values.Length; i++) values[i] = ds.Tables[0].Rows[i][0];
			return values;
		}

		[Fact]
		public void FormulaRuleSetsEachStepOnTheRowsOfItsConditionAndEmployeeType()
		{
			Context context = Prepared();
			// The expected count of 2 matches the two employees that receive a post_pay. The third
			// keeps DBNull.
			Assert.Equal(2, Program.Run("岗位工资", March, context));
			Assert.Equal(new object[] { 3000m, 2000m, DBNull.Value }, Column(context, "post_pay"));
		}

		[Fact]
		public void RuleRunsInARuntimeOfAllEmployeeTypes()
		{
			Context context = Prepared();
			RuleData rule = Program.Grant("岗位工资", context);
			// A runtime whose employee-type collection is set to all still changes the same two
			// rows as Program.Run. No log element is passed.
			Salary.DataAccess.RuntimeInfo all = Host.Runtime(context, 2);
			all.EC = Salary.Common.Etype.EtypeCollection.All;
			Assert.Equal(2, new RuleExecutor(rule, March, all, context, (XmlElement)null).Execute());
			Assert.Equal(new object[] { 3000m, 2000m, DBNull.Value }, Column(context, "post_pay"));
		}

		[Fact]
		public void CodeRuleRunsTheAddInWithItsParameters()
		{
			Context context = Prepared();
			Assert.Equal(3, Program.Run("个人所得税", March, context));
			// Tax values per employee, in emp_id order.
			Assert.Equal(new object[] { 90m, 0m, 30m }, Column(context, "tax"));
		}

		[Fact]
		public void LineRuleRunsItsRulesInTurn()
		{
			Context context = Prepared();
			// 5 equals the 2 from the post-pay formula plus the 3 from the tax rule. Both columns
			// end up as they would after those rules ran on their own.
			Assert.Equal(5, Program.Run("顺序计算", March, context));
			Assert.Equal(new object[] { 3000m, 2000m, DBNull.Value }, Column(context, "post_pay"));
			Assert.Equal(new object[] { 90m, 0m, 30m }, Column(context, "tax"));
		}

		[Fact]
		public void ProxyRuleAddsUpWhatItsRulesChanged()
		{
			Context context = Prepared();
			Assert.Equal(7, Program.Run("月末计算", March, context));
			Assert.Equal(new object[] { 90m, 0m, 30m }, Column(context, "tax"));
		}

		[Fact]
		public void ExtPropertyRuleTakesTheRowWithTheHighestKeyAndClearsTheOthers()
		{
			Context context = Prepared();
			// Employee 3 starts with degree_level 9 and degree_pay 900. The rule is expected to
			// reset it to 0 and 0, while employees 1 and 2 get levels 4 and 2 with pays 500 and
			// 200.
			context.ExecuteNonQuery("update EmployeeUnFix set degree_level=9, degree_pay=900 where emp_id=3");
			Program.Run("学历津贴", March, context);
			Assert.Equal(new object[] { 4, 2, 0 }, Column(context, "degree_level"));
			Assert.Equal(new object[] { 500m, 200m, 0m }, Column(context, "degree_pay"));
		}

		[Fact]
		public void ParameterRuleLooksUpTheStandardTable()
		{
			Context context = Prepared();
			Assert.True(Program.DefineTableRules(context));
			Assert.Equal(3, Program.Run("基本工资标准", March, context));
			Assert.Equal(new object[] { 5000m, 4000m, 5000m }, Column(context, "base_pay"));
			// A parameter rule with no value column fails. Its message is found in the
			// InnerException.
			Exception e = Assert.Throws<Exception>(() => Program.Run("无值列标准", March, context));
			Assert.Equal("参数表计算方法设置错误，至少应设置一个值列。", e.InnerException.Message);
		}

		[Fact]
		public void ParameterRuleWithoutAnInputSumsTheTableAndOverlappingTablesStopTheRun()
		{
			Context context = Prepared();
			Program.DefineTableRules(context);
			ParameterDataAccess.Categorys(context);
			// Categorys is expected to leave the context's shared reader closed.
			Assert.True(context.Reader.IsClosed);
			context.BeginTransaction();
			ParamDiv level = new ParamDiv();
			level.LoadFromDB(1, context);
			level.LoadDetailFromDB(context);
			// Changes the match expression of the first table division before it is saved again.
			level.MatchExpression = new Expression("{0}.param_expression_value1<{1}");
			level.SaveDiv(context);
			ParamRule rule = ParamRuleDataAccess.SearchFirstByRule(Program.Find("基本工资标准", context), context);
			// Empties the rule's first division, so the rule has no input. Every employee then
			// gets the same value, 9000, which the test name calls the table's sum.
			rule.Divs[0] = new Expression("");
			rule.SaveAsOld(context);
			Assert.True(ParamRuleDataAccess.SearchByID(rule.ID, context).SaveAsOld(context));
			context.Commit();
			Assert.Equal(3, Program.Run("基本工资标准", March, context));
			Assert.Equal(new object[] { 9000m, 9000m, 9000m }, Column(context, "base_pay"));

			Parameter table = ParameterDataAccess.List(context)[0];
			// Inserting a copy of the table's first instance makes two instances cover the same
			// time. Both rules that use the table must then stop with TimeOverlapException.
			ParameterInstanceDataAccess.Insert(ParameterInstanceDataAccess.SearchFirstByParameter(table, context), context);
			foreach (string name in new[] { "基本工资标准", "应发工资" })
				Assert.IsType<TimeOverlapException>(Assert.Throws<Exception>(() => Program.Run(name, March, context)).InnerException);
		}

		[Fact]
		public void ComplexRuleJoinsTheStandardTableForItsEmployeeType()
		{
			Context context = Prepared();
			Program.DefineTableRules(context);
			// The prerequisite rules run first so that 应发工资 has the tax, degree and base pay
			// values it reads. The run reports 2.
			Program.Run("月末计算", March, context);
			Program.Run("学历津贴", March, context);
			Program.Run("基本工资标准", March, context);
			Assert.Equal(2, Program.Run("应发工资", March, context));
			Assert.Equal(new object[] { 9000m, 6600m, 6000m }, Column(context, "gross_pay"));
		}

		[Fact]
		public void SavedQueryRuleChangesTheRowsThatItsTextSelects()
		{
			Context context = Prepared();
			Program.DefineTableRules(context);
			Program.Run("基本工资标准", March, context);
			Assert.Equal(2, Program.Run("调整基本工资", March, context));
			// Employees 1 and 3 go from 5000 to 5300, a rise of 300. Employee 2 stays at 4000
			// because the rule's text does not select it.
			Assert.Equal(new object[] { 5300m, 4000m, 5300m }, Column(context, "base_pay"));
		}

		[Fact]
		public void RunStopsWithoutPurviewOrOutsideItsMonthsAndRecordsWhy()
		{
			Context context = Prepared();
			RuleData tax = Program.Find("个人所得税", context);
			XmlElement log = new XmlDocument().CreateElement("Log");
			// Host.Runtime(context, 2) without Grant lacks purview for the tax rule. The log's
			// first child records the state 无权限, and the translator adds a TranslatedMessage made
			// from the rule name and the error message.
			Exception e = Assert.Throws<Exception>(() => new RuleExecutor(tax, March, Host.Runtime(context, 2), context, log).Execute());
			Assert.Contains("缺少权限", e.InnerException.Message);
			Assert.Equal("无权限", ((XmlElement)log.FirstChild).GetAttribute("State"));
			new RuleExeInfoTranslator((XmlElement)log.FirstChild).Translate(context);
			Assert.Equal("执行计算方法：个人所得税，" + e.InnerException.Message, ((XmlElement)log.FirstChild).GetAttribute("TranslatedMessage"));

			// Run with December 2025, 岗位工资 changes no rows.
			Assert.Equal(0, Program.Run("岗位工资", new DateTime(2025, 12, 1), context));
			// Switches the rule to periodic mode in January and July only. Even after Grant, March
			// then yields 0 with the state 时间不符, and tax stays empty.
			tax.RuleRunTimeMode = RuleData.RuleRunTimeModeEnum.Period;
			tax.SetRunMonth("1,7");
			log = new XmlDocument().CreateElement("Log");
			Program.Grant("个人所得税", context);
			Assert.Equal(0, new RuleExecutor(tax, March, Host.Runtime(context, 2), context, log).Execute());
			Assert.Equal("时间不符", ((XmlElement)log.FirstChild).GetAttribute("State"));
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value }, Column(context, "tax"));
		}

		[Fact]
		public void FailedStepRollsBackTheStepsBeforeItAndOverlappingVersionsStopTheRun()
		{
			Context context = Prepared();
			RuleData rule = Program.Find("岗位工资", context);
			context.BeginTransaction();
			FormulaRule formula = FormulaDataAccess.SearchByRule(rule, new TimeScope(March, context), context)[0];
			FormulaDataAccess.LoadDetail(formula, context);
			// Breaks only the second step. After the failed run, post_pay is empty for every
			// employee, so the first step's changes are rolled back too.
			formula.Items[1].Exp = new Expression("no_such_field");
			formula.SaveAsOld(context);
			context.Commit();
			Exception e = Assert.Throws<Exception>(() => Program.Run("岗位工资", March, context));
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value }, Column(context, "post_pay"));

			context.BeginTransaction();
			// Saving the same formula again as a new version gives two versions covering March,
			// and the run stops with TimeOverlapException.
			formula.SaveAsNew(context);
			context.Commit();
			e = Assert.Throws<Exception>(() => Program.Run("岗位工资", March, context));
			Assert.IsType<TimeOverlapException>(e.InnerException);
		}
	}
}
