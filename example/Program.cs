/*
 * Runs the salary system's jobs one after another on one Context, opened by Host.Open for the
 * login admin, and prints what each job saves, loads and changes. The jobs share that Context's
 * data, so their order in Main matters: RuleExecutionJob runs rules that RuleDefinitionJob saved,
 * and it inserts the employees, degrees, departments and sections that the batch, created-object,
 * extended-property, form and import jobs read later. Most saves through the rule, file, batch and
 * form classes run between BeginTransaction and Commit. Run and Grant add an execute-purview row
 * for scope 1, the scope that Host.Runtime builds, before a rule is executed.
 */
using System;
using Salari.Login;
using Salary.Common.Context;
using Salary.Menu;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Rule.Formula;
using Salary.Rule.Line;
using Salary.Rule.Code;
using Salary.Rule.Query;
using Salary.Rule.ExtProperty;
using Salary.Rule.Parameter;
using Salary.Rule.Complex;
using Salary.DataModi;
using Salary.DataModi.Batch;
using Salary.DataModi.ExtPropertyBatchModi;
using Salary.DataModi.Form;
using Salary.DataModi.Import;
using Salary.DataConfig.Field;
using Salary.Common.Field;
using Salary.DataAccess;
using Salary.Rule;
using Salary.Rule.Common;

namespace Salary.Example
{
	// Plays the host's part: starts each job of the salary system on small input and prints the results.
	public class Program
	{
		/// <summary>
		/// Returns 0 after every job has run; an exception that a job does not catch ends the
		/// program before the jobs after it.
		/// </summary>
		public static int Main(string[] args)
		{
			Context context = Host.Open("admin");
			RuleManagementJob(context);
			// KeywordJob links its keywords to whatever rules are saved at this point, which are
			// those RuleManagementJob left.
			KeywordJob(context);
			FileJob(context);
			MenuJob(context.Logon);
			RuleDefinitionJob(context);
			// RuleExecutionJob finds its rules by the names that RuleDefinitionJob saved, so it
			// must come after it.
			RuleExecutionJob(context);
			// From here on the jobs read the employees, degrees and departments that
			// RuleExecutionJob inserted.
			BatchJob(context);
			CreateObjectInfoJob(context);
			ExtPropertyBatchJob(context);
			FormJob(context);
			ImportJob(context);
			return 0;
		}

		/// <summary>
		/// Prints one indented line per rule: name, description, type, agent name and run months.
		/// </summary>
		static void Print(string title, RuleData[] rules)
		{
			Console.WriteLine(title);
			foreach (RuleData r in rules)
				Console.WriteLine("  {0} {1} ({2}) agent={3} months={4}", r.RuleName, r.RuleDesc, r.RuleTypeDesc, r.RuleAgentName, r.RuleRunMonth);
		}

		/// <summary>
		/// Rule management: save two rules (one the agent of the other), load, change, delete.
		/// </summary>
		public static void RuleManagementJob(Context context)
		{
			Console.WriteLine("== Rule management");
			RuleData basic = new RuleData();
			basic.RuleName = "基本工资";
			basic.RuleDesc = "按标准表计算";
			basic.RuleType = (int)RuleTypeEnum.Parameter;
			RuleData proxy = new RuleData();
			proxy.RuleName = "月度计算";
			proxy.RuleType = (int)RuleTypeEnum.Agent;
			// proxy names basic as its agent, so basic is added first, and both AddRule calls
			// below run in that order inside one transaction.
			proxy.RuleAgent = basic;
			proxy.RuleRunTimeMode = RuleData.RuleRunTimeModeEnum.Period;
			// The list holds an entry that is not a number and one above 12; the printed months
			// show what SetRunMonth keeps of it.
			proxy.SetRunMonth("1,x,7,13");
			try
			{
				// This AddRule runs with no transaction open; an ArgumentException from it is only
				// printed, and basic is then added again inside a transaction.
				RuleDataAccess.AddRule(basic, context);
			}
			catch (ArgumentException e)
			{
				Console.WriteLine("  without a transaction: " + e.Message);
			}
			context.BeginTransaction();
			RuleDataAccess.AddRule(basic, context);
			RuleDataAccess.AddRule(proxy, context);
			context.Commit();
			Print("saved:", RuleDataAccess.RuleDatas(context));

			RuleData loaded = RuleDataAccess.GetRuleDataByID(proxy.ID, context);
			// The rule is read back by the ID that proxy holds after AddRule, and its agent name
			// is printed to show that the link to basic was stored.
			Console.WriteLine("loaded by id: {0}, agent {1}, details found: {2}", loaded.RuleName, loaded.RuleAgentName, loaded.GetPurviewObjectDetail(context));

			context.BeginTransaction();
			basic.RuleDesc = "按标准表计算（修改）";
			// UpdateRule and DeleteRule share one transaction, so the next listing shows both
			// changes together after Commit.
			RuleDataAccess.UpdateRule(basic, context);
			RuleDataAccess.DeleteRule(proxy, context);
			context.Commit();
			Print("after update and delete:", RuleDataAccess.RuleDatas(context));
		}

		/// <summary>
		/// Keywords: define two, link both to the rules, list, unlink, delete.
		/// </summary>
		public static void KeywordJob(Context context)
		{
			Console.WriteLine("== Keywords");
			// Keywords start with ID 0; the listing below prints the ID each has after SaveToDb.
			Keyword tax = new Keyword(0, "个税", "个人所得税");
			Keyword bonus = new Keyword(0, "奖金", "");
			KeywordDataAccess.SaveToDb(tax, context);
			KeywordDataAccess.SaveToDb(bonus, context);
			RuleData[] rules = RuleDataAccess.RuleDatas(context);
			// Every saved rule is linked to both keywords, so RelateRules gives each keyword as
			// many rules as RuleDatas returned.
			foreach (RuleData rule in rules)
			{
				KeywordDataAccess.AddRelatRule(tax, rule, context);
				KeywordDataAccess.AddRelatRule(bonus, rule, context);
			}
			foreach (Keyword k in KeywordDataAccess.LoadFromDb(context))
				Console.WriteLine("  {0} {1} {2}: {3} rule(s)", k.ID, k.Key, k.KeyDesc, KeywordDataAccess.RelateRules(k, context).Count);
			foreach (RuleData rule in rules)
				Console.WriteLine("  remove the 2 links of {0}: {1}", rule.RuleName, KeywordDataAccess.DelRelatRule(rule, context));
			// ID 99 was never saved, so this shows what Delete returns when there is nothing to
			// remove.
			Console.WriteLine("  delete of a keyword that does not exist: " + KeywordDataAccess.Delete(new Keyword(99, "无", ""), context));
			Console.WriteLine("  delete 奖金: " + KeywordDataAccess.Delete(bonus, context) + ", left: " + KeywordDataAccess.LoadFromDb(context).Count);
		}

		/// <summary>
		/// Files: store two documents, search, change one, delete one.
		/// </summary>
		public static void FileJob(Context context)
		{
			Console.WriteLine("== Files");
			// Only notice has the keyword 调资, and its name also contains the word, while the
			// second file has neither; the search below is checked against this pair.
			File notice = new File();
			notice.FileName = "调资通知";
			notice.FileNum = "2026-01";
			notice.FileDept = "人事部";
			notice.FileDate = "2026-01-15";
			notice.KeyWord = "调资";
			File rule = new File();
			rule.FileName = "奖金办法";
			rule.FileNum = "2026-02";
			rule.FileDept = "财务部";
			rule.FileDate = "2026-02-01";
			context.BeginTransaction();
			FileDataAccess.AddFile(notice, context);
			FileDataAccess.AddFile(rule, context);
			context.Commit();
			foreach (File f in FileDataAccess.FileDatas(context))
				Console.WriteLine("  {0} {1} {2} {3}", f.FileNum, f.FileName, f.FileDept, f.FileDate);
			Console.WriteLine("  search 调资: " + FileDataAccess.FileDatas("调资", context).Length + " found");
			// A fresh Guid matches no stored file, so the lookup is expected to give null.
			Console.WriteLine("  unknown id: " + (FileDataAccess.GetFileDataByID(Guid.NewGuid(), context) == null ? "not found" : "found"));
			context.BeginTransaction();
			// FileAccepter is set only now, so the last listing shows it on the one file that is
			// left after notice is deleted in the same transaction.
			rule.FileAccepter = "全体员工";
			FileDataAccess.UpdateFile(rule, context);
			FileDataAccess.DeleteFile(notice, context);
			context.Commit();
			foreach (File f in FileDataAccess.FileDatas(context))
				Console.WriteLine("  left: {0} {1} to {2}", f.FileNum, f.FileName, f.FileAccepter);
		}

		/// <summary>
		/// The recent menu of a login: built once, then taken from the logon.
		/// </summary>
		public static void MenuJob(Logon logon)
		{
			Console.WriteLine("== Recent menu of " + logon.LoginName);
			Tree tree = new RecentMenu(logon).CustomMenu();
			foreach (TreeNode node in tree.Nodes)
				Console.WriteLine("  node {0}: {1}", node.ID, node.Branch == null ? "leaf" : "submenu of " + node.Branch.ParentID + " with " + node.Branch.Nodes.Count + " node(s)");
			// A new RecentMenu on the same Logon is asked again and its tree compared with the
			// first one by ==.
			Console.WriteLine("  second call gives the cached tree: " + (new RecentMenu(logon).CustomMenu() == tree));
		}
	
		/// <summary>
		/// Saves the rule at once with AddRule, so callers open a transaction before calling it;
		/// agent is null for a rule that has none.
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
		/// Every version gets the same span: valid from the first day of the year to MaxDate,
		/// implemented from the current date and not disabled before MaxDate.
		/// </summary>
		static void SetDates(ITime version, Context context)
		{
			version.Bgn_Date = new DateTime(2026, 1, 1);
			version.End_Date = TimeController.MaxDate();
			version.Implement_Date = TimeController.CurrentDate(context);
			version.Disable_Date = TimeController.MaxDate();
		}

		/// <summary>
		/// Rule definitions: a formula rule with two steps, a line rule that runs two rules in turn,
		/// and a proxy rule whose items are the rules that name it as their agent.
		/// </summary>
		public static void RuleDefinitionJob(Context context)
		{
			Console.WriteLine("== Rule definitions");
			context.BeginTransaction();
			// The agent 月末计算 is saved first because the formula and line rules below name it as
			// their agent.
			RuleData proxy = NewRule("月末计算", RuleTypeEnum.Agent, null, context);
			RuleData formulaRule = NewRule("岗位工资", RuleTypeEnum.Formula, proxy, context);
			RuleData lineRule = NewRule("顺序计算", RuleTypeEnum.Line, proxy, context);
			RuleData taxRule = NewRule("个人所得税", RuleTypeEnum.Code, null, context);
			FormulaRule formula = new FormulaRule(formulaRule);
			formula.Name = "岗位工资2026";
			formula.Field.FieldName = "post_pay";
			formula.Condition = new Expression("etype_id=1");
			SetDates(formula, context);
			// Each row is condition, expression and description of one step: post_level=1 is
			// paired with 3000 and post_level=2 with 2000.
			string[,] steps = { { "post_level=1", "3000", "一级" }, { "post_level=2", "2000", "二级" } };
			for (int i = 0; i < steps.GetLength(0); i++)
			{
				FormulaItem item = new FormulaItem(formula);
				item.Condition = new Expression(steps[i, 0]);
				item.Exp = new Expression(steps[i, 1]);
				item.Description = steps[i, 2];
				formula.Items.Add(item);
			}
			formula.SaveAsNew(context);
			LineRule line = new LineRule();
			line.Name = "先岗位后合计";
			line.Rule = lineRule;
			SetDates(line, context);
			// Items are kept in the order added, so the line runs the formula rule before the tax
			// rule.
			line.Items.Add(formulaRule);
			line.Items.Add(taxRule);
			line.SaveAsNew(context);
			context.Commit();

			TimeScope month = new TimeScope(new DateTime(2026, 3, 1), context);
			foreach (FormulaRule f in FormulaDataAccess.SearchByRule(formulaRule, month, context))
			{
				// Each found version gets its items through LoadDetail before they are printed.
				FormulaDataAccess.LoadDetail(f, context);
				Console.WriteLine("  formula {0} sets {1} where {2}:", f.Display, f.Field.FieldName, f.Condition.Exp);
				foreach (FormulaItem item in f.Items)
					Console.WriteLine("    {0}: {1} when {2}", item.Description, item.Exp.Exp, item.Condition.Exp);
			}
			// An earlier December falls before the start that SetDates gives every version, so the
			// count shows whether the formula has a version in that month.
			Console.WriteLine("  formulas in 2025-12: " + FormulaDataAccess.SearchByRule(formulaRule, new TimeScope(new DateTime(2025, 12, 1), context), context).Length);
			LineRule loaded = LineRuleDataAccess.SearchByID(line.ID, context);
			LineRuleDataAccess.LoadDetail(loaded, context);
			Console.Write("  line {0} runs:", loaded.Name);
			foreach (RuleData r in loaded.Items)
				Console.Write(" " + r.RuleName);
			Console.WriteLine();
			ProxyRule proxyRule = new ProxyRule(proxy.ID);
			proxyRule.LoadDetail(context);
			Console.Write("  proxy {0} has:", proxy.RuleName);
			foreach (RuleData r in proxyRule.Items)
				Console.Write(" " + r.RuleName);
			Console.WriteLine();
			// A second transaction holds the code, query and extended-property rules and the
			// ExtTable row they need.
			context.BeginTransaction();
			Salary.Rule.Code.CodeRule code = new Salary.Rule.Code.CodeRule();
			code.Name = "个税";
			code.Rule = taxRule;
			// The class is Tax from the code-rule add-ins: it reads threshold and rate from
			// ParametersString, gross_pay as its read field and tax as its write field, so
			// gross_pay 8000 gives (8000-5000)*0.03 = 90 and 4000 gives 0.
			code.ClassName = "Salary.CodeRule.Tax";
			code.ParametersString = "threshold=5000&rate=0.03";
			code.ReadFields.Add(new DataField("gross_pay", ""));
			code.WriteFields.Add(new DataField("tax", ""));
			SetDates(code, context);
			code.SaveAsNew(context);
			QueryRule query = null;
			// The second query selects no_such_pay; RuleExecutionJob runs its rule 错误查询 inside a
			// try and prints the exception.
			string[,] queries = { { "基本工资修改", "调整基本工资", "select emp_id,base_pay+300 from EmployeeUnFix where post_level=1" }, { "错误查询", "错误查询", "select emp_id,no_such_pay from EmployeeUnFix" } };
			// Saved last to first, so that query is 基本工资修改, which is loaded and printed below.
			for (int i = queries.GetLength(0) - 1; i >= 0; i--)
			{
				query = new QueryRule();
				query.Name = queries[i, 0];
				query.Rule = NewRule(queries[i, 1], RuleTypeEnum.Query, null, context);
				query.Items = new QueryRuleItemCollection("ID", "1", "emp_id|base_pay");
				query.QuerySQL = queries[i, 2];
				SetDates(query, context);
				query.SaveAsNew(context);
			}
			// Registers 学历 with physical table EmpDegree and key edu_degree_level; EmpDegree
			// itself is created only later, by InsertEmployees, before the rule runs.
			context.GetCommand("insert into ExtTable(table_name,phy_table_name,key_field) values(@p0,@p1,@p2)", "学历", "EmpDegree", "edu_degree_level").ExecuteNonQuery();
			ExtPropertyRule ext = new ExtPropertyRule();
			ext.Name = "最高学历";
			ext.Rule = NewRule("学历津贴", RuleTypeEnum.ExtProperty, null, context);
			ext.ExtProperty.TableName = "学历";
			// Stored as an int, 2 for Max, and cast back to AccessModeEnum when printed.
			ext.AccessMode = (int)AccessModeEnum.Max;
			ext.Filter = new Expression("edu_degree_level>0");
			foreach (string name in new string[] { "degree_level", "degree_pay" })
			{
				SetItem item = new SetItem();
				item.Field = new DataField(name, "");
				// Each target field is filled from the column of the same name with edu_ in front:
				// degree_level from edu_degree_level and degree_pay from edu_degree_pay.
				item.Exp = new Expression("edu_" + name);
				ext.ValueSettings.Add(item);
			}
			SetDates(ext, context);
			ext.SaveAsNew(context);
			context.Commit();
			// The rules are read back after Commit, so the printed values are those that were
			// stored.
			Salary.Rule.Code.CodeRule loadedCode = CodeRuleDataAccess.SearchByID(code.ID, context);
			CodeRuleDataAccess.LoadDetail(loadedCode, context);
			Console.WriteLine("  code {0}: {1} reads {2}, writes {3}, {4}", loadedCode.Name, loadedCode.ClassName, loadedCode.ReadFields[0].FieldName, loadedCode.WriteFields[0].FieldName, loadedCode.ParametersString);
			QueryRule loadedQuery = QueryRuleDataAccess.SearchByID(query.ID, context);
			for (int i = 0; i < loadedQuery.Items.Count; i++)
				Console.WriteLine("  query column {0}: {1} {2}{3}", i, loadedQuery.Items[i].Field.FieldName, loadedQuery.Items[i].DataType.ShortName, loadedQuery.Items[i].IsKey ? " key" : "");
			Console.WriteLine("  query text: " + loadedQuery.QuerySQL);
			ExtPropertyRule loadedExt = ExtPropertyDataAccess.SearchByID(ext.ID, context);
			Console.WriteLine("  extended property {0} from {1}, {2} of {3}: {4}={5}, {6}={7}", loadedExt.Name, loadedExt.ExtProperty.TableName, (AccessModeEnum)loadedExt.AccessMode, loadedExt.ExtProperty.KeyField,
				loadedExt.ValueSettings[0].Field.FieldName, loadedExt.ValueSettings[0].Exp.Exp, loadedExt.ValueSettings[1].Field.FieldName, loadedExt.ValueSettings[1].Exp.Exp);
			try
			{
				// Gives a line rule a formula rule as its own rule; any exception this raises is
				// printed and the job ends normally.
				line.Rule = formulaRule;
			}
			catch (Exception e)
			{
				Console.WriteLine("  a formula rule given to a line: " + e.Message);
			}
		}

		/// <summary>
		/// Linear scan of all saved rules; the first rule with that exact name wins, and null means
		/// no rule has it.
		/// </summary>
		public static RuleData Find(string name, Context context)
		{
			foreach (RuleData rule in RuleDataAccess.RuleDatas(context))
				if (rule.RuleName == name) return rule;
			return null;
		}

		/// <summary>
		/// The rule of that name, with execute purview granted to the scope of the login.
		/// </summary>
		public static RuleData Grant(string name, Context context)
		{
			RuleData rule = Find(name, context);
			// Inserts a new RulePurview row on every call, granting execute to scope 1, the scope
			// Host.Runtime builds; name must match a saved rule, because rule.ID is read from
			// Find's result.
			context.GetCommand("insert into RulePurview(rule_id,scope_id,execute_purview) values(@p0,1,1)", rule.ID.ToString()).ExecuteNonQuery();
			return rule;
		}

		/// <summary>
		/// Runs a rule as the host runs it: for a month, in the runtime of the login, with execute
		/// purview granted to its scope.
		/// </summary>
		public static long Run(string name, DateTime month, Context context)
		{
			RuleData rule = Grant(name, context);
			// The runtime covers employee types 1 and 2, and the null XmlElement means no
			// execution record is kept.
			return new RuleExecutor(rule, month, Host.Runtime(context, 2), context, (System.Xml.XmlElement)null).Execute();
		}

		/// <summary>
		/// The salary data of March 2026: three employees, the second one of type 1, the third of type 2,
		/// and the degrees that they hold.
		/// </summary>
		public static void InsertEmployees(Context context)
		{
			// The same four values fill bgn_date, end_date, implement_date and disable_date of
			// every time-versioned row below.
			string dates = "'2026-01-01','9999-12-31','2026-01-01','9999-12-31'";
			// Employees 1 and 2 are of type 1 and employee 3 of type 2; the department and section
			// ids used here recur in the created-object records and the import sheets.
			context.ExecuteNonQuery("insert into EmployeeFix(emp_id,emp_name,etype_id,dept_id,sec_id) values(1,'张三',1,10,100),(2,'李四',1,10,100),(3,'王五',2,20,200)");
			// Per employee: 1 has post_level 1 and gross_pay 8000, 2 has post_level 2 and 4000, 3
			// has post_level 1 and 6000.
			context.ExecuteNonQuery("insert into EmployeeUnFix(emp_id,bgn_date,end_date,implement_date,disable_date,post_level,gross_pay) values(1," + dates + ",1,8000),(2," + dates + ",2,4000),(3," + dates + ",1,6000)");
			context.ExecuteNonQuery("insert into DepartmentFix(dept_id,dept_name,super_department) values(10,'人事部',0),(20,'财务部',0)");
			context.ExecuteNonQuery("insert into Section(sec_id,sec_name,dept_id,super_section,bgn_date,end_date,implement_date,disable_date) values(100,'薪资科',10,0," + dates + "),(200,'核算科',20,0," + dates + ")");
			// The columns match the ExtTable registration of 学历: key edu_degree_level and the edu_
			// columns that the extended-property rule reads.
			context.ExecuteNonQuery("create table EmpDegree(emp_id int,sort_index int,edu_degree_level int,edu_degree_pay decimal(18,2),implement_date datetime,disable_date datetime)");
			// Employee 1 has two degree rows (levels 3 and 4, pays 300 and 500), employee 2 has
			// one and employee 3 none, so 学历津贴 meets the cases of several, one and no rows.
			context.ExecuteNonQuery("insert into EmpDegree values(1,1,3,300,'2026-01-01','9999-12-31'),(1,2,4,500,'2026-01-01','9999-12-31'),(2,1,2,200,'2026-01-01','9999-12-31')");
			// These rows give ExtTable("学历").Fields its two fields, and their descriptions are the
			// titles that ExtPropertyBatchJob names its items by.
			context.ExecuteNonQuery("insert into FieldDictionary(field_name,table_name,field_type,field_desc) values('edu_degree_level','EmpDegree','I','学历等级'),('edu_degree_pay','EmpDegree','D','学历津贴')");
		}

		public static string Employees(Context context)
		{
			string text = "";
			// One line per employee, ordered by emp_id; every line ends in a newline, so callers
			// print the text with Console.Write.
			using (System.Data.IDataReader dr = context.GetCommand("select f.emp_name,u.post_level,u.post_pay,u.base_pay,u.degree_level,u.degree_pay,u.gross_pay,u.tax from EmployeeFix f, EmployeeUnFix u where f.emp_id=u.emp_id order by f.emp_id").ExecuteReader())
				while (dr.Read())
					text += string.Format("    {0}: post {1}, post_pay={2} base_pay={3} degree={4}/{5} gross_pay={6} tax={7}\n", dr[0], dr[1], dr[2], dr[3], dr[4], dr[5], dr[6], dr[7]);
			return text;
		}

		/// <summary>
		/// The parameter-table rule 基本工资标准 (base_pay by post_level from a standard table) and the
		/// complex rule 应发工资 (gross_pay from the paid items and the same table, for type 1); returns whether 基本工资标准 was saved as new.
		/// </summary>
		public static bool DefineTableRules(Context context)
		{
			context.BeginTransaction();
			ParamDiv level = new ParamDiv();
			level.Name = "岗位级别";
			level.DataType = SupportedType.Int;
			// The division has two scales, values 1 and 2, shown as 1级 and 2级.
			for (int i = 1; i <= 2; i++)
			{
				ParamDivScale scale = new ParamDivScale(SupportedType.Int);
				scale.Value = i.ToString();
				scale.Disp = i + "级";
				level.AddScale(scale);
			}
			level.SaveDiv(context);
			Parameter table = new Parameter();
			table.Name = "基本工资标准";
			table.SetDiv(1, level);
			table.SetVal(1, "基本工资", SupportedType.Decimal, "");
			table.Save(context);
			ParameterInstance instance = new ParameterInstance();
			instance._Parameter = table;
			instance.Name = "2026";
			SetDates(instance, context);
			Fetch.Common.Matrix matrix = table.BlankMatrix();
			// Two cells of the blank matrix are filled, [1,2] with 5000 and [2,2] with 4000, then
			// stored for the 2026 instance.
			matrix[1, 2] = "5000";
			matrix[2, 2] = "4000";
			instance.SetMatrix(matrix, context);
			ParamRule basePay = new ParamRule();
			basePay.Rule = NewRule("基本工资标准", RuleTypeEnum.Parameter, null, context);
			basePay.Param = table;
			// The division is looked up by each employee's post_level and the table's first value
			// goes to base_pay.
			basePay.Divs[0] = new Expression("post_level");
			basePay.Vals[0] = new DataField("base_pay", "");
			SetDates(basePay, context);
			bool saved = basePay.SaveAsNew(context);
			ParamRule noValue = new ParamRule();
			noValue.Rule = NewRule("无值列标准", RuleTypeEnum.Parameter, null, context);
			noValue.Param = table;
			noValue.Divs[0] = new Expression("post_level");
			// This rule gets no value field; RuleExecutionJob runs it only inside a try.
			noValue.Vals[0] = null;
			SetDates(noValue, context);
			noValue.SaveAsNew(context);
			ComplexRule gross = new ComplexRule(NewRule("应发工资", RuleTypeEnum.Complex, null, context));
			gross.Name = "应发工资";
			gross.WhereClause = new Expression("etype_id=1");
			ComplexRuleParameterTable standard = new ComplexRuleParameterTable();
			standard.Table = table;
			standard.Alias = "std";
			// std joins the standard table to each employee by matching div_1 with post_level.
			standard.Relation = new Expression("std.div_1=post_level");
			gross.Tables.Add(standard);
			SetItem sum = new SetItem();
			sum.Field = new DataField("gross_pay", "");
			// For example, post_pay 3000, base_pay 5000, degree_pay 500 and std.val_1 5000 give
			// gross_pay 3000+5000+500+500 = 9000.
			sum.Exp = new Expression("post_pay+base_pay+degree_pay+std.val_1/10");
			gross.ValueSettings.Add(sum);
			SetDates(gross, context);
			gross.SaveAsNew(context);
			context.Commit();
			// Returns the SaveAsNew result of 基本工资标准 only; the other saves' results are not kept.
			return saved;
		}

		/// <summary>
		/// Rule execution: each rule type runs through RuleExecutor on the employees of March 2026, and
		/// the rows are printed after the run.
		/// </summary>
		public static void RuleExecutionJob(Context context)
		{
			Console.WriteLine("== Rule execution");
			InsertEmployees(context);
			Console.WriteLine("  基本工资标准 saved as new: " + DefineTableRules(context));
			DateTime march = new DateTime(2026, 3, 1);
			// The order matters: 应发工资 adds up post_pay, base_pay and degree_pay, which the three
			// rules before it fill, and 调整基本工资 then changes base_pay again after the sum.
			foreach (string name in new string[] { "月末计算", "学历津贴", "基本工资标准", "应发工资", "调整基本工资" })
			{
				Console.WriteLine("  {0}: {1} row(s)", name, Run(name, march, context));
				Console.Write(Employees(context));
			}
			// A month before every version's start, so the printed count shows what a run gives
			// when the formula has no version.
			Console.WriteLine("  岗位工资 in 2025-12 (no formula version then): {0} row(s)", Run("岗位工资", new DateTime(2025, 12, 1), context));
			try
			{
				Run("无值列标准", march, context);
			}
			catch (Exception e)
			{
				Console.WriteLine("  无值列标准: " + e.InnerException.Message);
			}
			System.Xml.XmlElement queryLog = new System.Xml.XmlDocument().CreateElement("Log");
			// The purview is granted separately because this run passes queryLog instead of going
			// through Run.
			RuleData wrongQuery = Grant("错误查询", context);
			try
			{
				new RuleExecutor(wrongQuery, march, Host.Runtime(context, 2), context, queryLog).Execute();
			}
			catch (Exception e)
			{
				// The first record in queryLog is translated, and only the first line of its
				// TranslatedMessage is printed beside the base exception's message.
				new RuleExeInfoTranslator((System.Xml.XmlElement)queryLog.FirstChild).Translate(context);
				Console.WriteLine("  错误查询: {0}\n    record: {1}", e.GetBaseException().Message, ((System.Xml.XmlElement)queryLog.FirstChild).GetAttribute("TranslatedMessage").Split('\n')[0]);
			}

			// Inside a data modification that holds its own Update, with the execution records in XML.
			System.Xml.XmlElement log = new System.Xml.XmlDocument().CreateElement("Log");
			Update update = new Update(context, Salary.Common.Etype.EtypeCollection.All);
			update.BeginUpdate();
			// BeginUpdate and EndUpdate bracket the run; this overload takes the Update in place
			// of the Context and writes its records into log.
			long changed = new RuleExecutor(update, Find("月末计算", context), march, Host.Runtime(context, 2), log).Execute();
			update.EndUpdate();
			Console.WriteLine("  月末计算 within an Update: {0} row(s), records:", changed);
			foreach (System.Xml.XmlElement record in log.SelectNodes("//Rule"))
			{
				new RuleExeInfoTranslator(record).Translate(context);
				Console.WriteLine("    " + record.GetAttribute("TranslatedMessage"));
			}

			// As a background task: Run reports the end to the task container instead of throwing, and
			// the execution records go to their file.
			string logFile = System.IO.Path.Combine(AppContext.BaseDirectory, "rule-execution.xml");
			RuleExecutor task = new RuleExecutor(Find("应发工资", context), march, Host.Runtime(context, 2), context, new Salary.Common.ExecuteInfo.ExecuteInformation(logFile));
			// The ID is set before Run, and BackgroundTaskContainer's percent and message are read
			// back by the same ID.
			task.BackgroundTaskID = Guid.NewGuid();
			task.Run();
			// 应发工资 only covers etype_id=1, and at this point only employees 1 and 2 have that
			// type, so the check looks for Affected="2" in the record file.
			Console.WriteLine("  应发工资 as a background task: {0}%, {1}; records in {2}: {3}", Fetch.Common.BackgroundTaskContainer.GetPercent(task.BackgroundTaskID),
				Fetch.Common.BackgroundTaskContainer.GetMessage(task.BackgroundTaskID), System.IO.Path.GetFileName(logFile), System.IO.File.ReadAllText(logFile).Contains("Affected=\"2\""));

			// In a runtime of every employee type, with the complex rule's execution record.
			RuntimeInfo all = Host.Runtime(context, 2);
			// Host.Runtime built types 1 and 2; EC is then replaced by EtypeCollection.All.
			all.EC = Salary.Common.Etype.EtypeCollection.All;
			log = new System.Xml.XmlDocument().CreateElement("Log");
			Console.WriteLine("  应发工资 in a runtime of all employee types ({0}): {1} row(s)", all.EC, new RuleExecutor(Find("应发工资", context), march, all, context, log).Execute());
			new RuleExeInfoTranslator((System.Xml.XmlElement)log.FirstChild).Translate(context);
			Console.WriteLine("    record: " + ((System.Xml.XmlElement)log.FirstChild).GetAttribute("TranslatedMessage"));
			try
			{
				// 个人所得税 never went through Grant, so scope 1 has no RulePurview row for it; the
				// inner exception's message is printed.
				new RuleExecutor(Find("个人所得税", context), march, Host.Runtime(context, 2), context, (System.Xml.XmlElement)null).Execute();
			}
			catch (Exception e)
			{
				Console.WriteLine("  个人所得税 without purview: " + e.InnerException.Message);
			}
		}

		/// <summary>
		/// Batch modification: define a batch of two items for the employees of post level 1, save,
		/// list, load, run it in March 2026, delete it.
		/// </summary>
		public static void BatchJob(Context context)
		{
			Console.WriteLine("== Batch modification");
			Batch batch = new Batch();
			batch.Name = "一级岗位调资";
			batch.Where = new Expression("post_level=1");
			// Each row is a target field and its new expression: post_pay 3000 would become 3300,
			// and base_pay 5000 would become 5100.
			string[,] items = { { "post_pay", "post_pay*1.1" }, { "base_pay", "base_pay+100" } };
			for (int i = 0; i < items.GetLength(0); i++)
			{
				BatchItem item = new BatchItem(batch);
				item.ItemField = new DataField(items[i, 0], "");
				item.ItemExpression = new Expression(items[i, 1]);
				batch.ModiItems.Add(item);
			}
			context.BeginTransaction();
			batch.SaveAsNew(context);
			context.Commit();
			foreach (Batch b in BatchDataAccess.GetAllBatch(context))
				Console.WriteLine("  saved: " + b.Name);
			// A fresh Guid matches no stored batch, so the lookup is expected to give null.
			Console.WriteLine("  a batch that does not exist: " + (BatchDataAccess.SearchByID(Guid.NewGuid(), context) == null ? "not found" : "found"));
			Batch loaded = BatchDataAccess.SearchByID(batch.ID, context);
			Console.Write("  before:\n" + Employees(context));
			// The executor runs the copy loaded from the database, not the batch object built
			// above; Affected is read after Run.
			BatchExecutor executor = new BatchExecutor(loaded, Host.Runtime(context, 2), context);
			executor.Run();
			Console.Write("  {0} where {1}: {2} row(s)\n{3}", loaded.Name, loaded.Where.Exp, executor.Affected, Employees(context));
			context.BeginTransaction();
			// Delete runs in its own transaction, and the count is read after Commit.
			loaded.Delete(context);
			context.Commit();
			Console.WriteLine("  after delete: {0} batch(es)", BatchDataAccess.GetAllBatch(context).Count);
		}

		/// <summary>
		/// Records of created objects: an employee and a section, translated to their names.
		/// </summary>
		public static void CreateObjectInfoJob(Context context)
		{
			Console.WriteLine("== Created-object records");
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// The IDs match rows that InsertEmployees added: 人员 1 is employee 1, 部门 with ID1 20
			// and ID2 200 is department 20 and its section 200, and 单位 10 is department 10.
			doc.LoadXml("<CreateObject Type=\"人员\" Target=\"2026-03\" Affected=\"2\"><CreateObjectItem Type=\"人员\" ID1=\"1\" ID2=\"0\" Date=\"2026-03\"/><CreateObjectItem Type=\"部门\" ID1=\"20\" ID2=\"200\" Date=\"2026-03\"/><CreateObjectItem Type=\"单位\" ID1=\"10\" ID2=\"0\" Date=\"2026-03\"/></CreateObject>");
			// The root record and each item record are translated separately, each into its own
			// TranslatedMessage attribute.
			new CreateObjectInfoTranslator(doc.DocumentElement).Translate(context);
			Console.WriteLine("  " + doc.DocumentElement.GetAttribute("TranslatedMessage"));
			foreach (System.Xml.XmlElement item in doc.DocumentElement.ChildNodes)
			{
				new CreateObjectItemTranslator(item).Translate(context);
				Console.WriteLine("    " + item.GetAttribute("TranslatedMessage"));
			}
		}

		/// <summary>
		/// One line per degree row, ordered by employee and then by sort_index, so the before and
		/// after listings line up.
		/// </summary>
		public static string Degrees(Context context)
		{
			string text = "";
			using (System.Data.IDataReader dr = context.GetCommand("select emp_id,sort_index,edu_degree_level,edu_degree_pay from EmpDegree order by emp_id,sort_index").ExecuteReader())
				while (dr.Read())
					text += string.Format("    emp {0} #{1}: level {2}, pay {3}\n", dr[0], dr[1], dr[2], dr[3]);
			return text;
		}

		/// <summary>
		/// Extended-property batch modification: every employee of type 1 gets a degree of level 2
		/// where he has none, its pay by post level; saved to its file, loaded back and run on the degrees of the
		/// employees.
		/// </summary>
		public static void ExtPropertyBatchJob(Context context)
		{
			Console.WriteLine("== Extended-property batch modification");
			// RuleDefinitionJob already inserted the 学历 row; the not-exists guard keeps a second
			// one from being added.
			context.GetCommand("insert into ExtTable(table_name,phy_table_name,key_field) select @p0,@p1,@p2 where not exists(select * from ExtTable where table_name=@p0)", "学历", "EmpDegree", "edu_degree_level").ExecuteNonQuery();
			// Reads the physical table EmpDegree and its key, and loads the two edu_ fields that
			// InsertEmployees registered in FieldDictionary.
			ExtTable degree = new ExtTable("学历", context);
			ExtPropBatchModi modi = new ExtPropBatchModi(degree, "补录学历", context);
			modi.Description = "正式员工没有二级学历的补录";
			modi.SetEtype(new Salary.Common.Etype.EtypeSelection("1"));
			// Items are named by field title, matching the field_desc values 学历等级 and 学历津贴 in
			// FieldDictionary.
			modi.SetCommonItem("学历等级", "2");
			// The pay depends on the post: post_level 1 gives 300 and post_level 2 gives 200.
			modi.SetFormulaItem("post_level=1", "学历津贴", "300");
			modi.SetFormulaItem("post_level=2", "学历津贴", "200");
			modi.Save(context);
			// A new object loaded by the same name, so the printed items and the run come from
			// what Save stored.
			ExtPropBatchModi loaded = new ExtPropBatchModi(degree, "补录学历", context);
			Console.WriteLine("  {0} ({1}): {2} default item(s)", loaded.item_name, loaded.Description, loaded.CommonItems.Length);
			foreach (DSExtBatchModi.FormulaRow formula in loaded.Formulas)
				Console.WriteLine("    when {0}: {1}={2}", formula.condition, formula.GetFormulaItemRows()[0].col_name, formula.GetFormulaItemRows()[0].col_value);
			Console.Write("  before:\n" + Degrees(context));
			Console.WriteLine("  executed: " + loaded.Execute(Host.Runtime(context, 2), context));
			Console.Write(Degrees(context));
			// This batch is never saved and sets only 学历等级; its result is printed together with
			// ErrorMessage.
			ExtPropBatchModi partial = new ExtPropBatchModi(degree, "只有等级", context);
			partial.SetCommonItem("学历等级", "1");
			Console.WriteLine("  without a value for every field: {0} {1}", partial.Execute(Host.Runtime(context, 2), context), string.Join(",", partial.ErrorMessage));
		}

		/// <summary>
		/// A form of the items named: "name:title" with "*" at the end for a key and "!" for read-only.
		/// </summary>
		public static Form NewForm(string name, params string[] items)
		{
			Form form = new Form();
			form.Name = name;
			form.Driver = "标准";
			foreach (string definition in items)
			{
				FormItem item = new FormItem(form);
				// "emp_id*:人员编号" gives field emp_id and title 人员编号; the * and ! marks are trimmed
				// from the field part only.
				item.ItemField = new Field(definition.Split(':')[0].TrimEnd('*', '!'), "");
				item.ItemTitle = definition.Split(':')[1];
				// The check runs on the whole definition, so a * in the title also makes the item
				// a key.
				item.ItemIsKey = definition.Contains("*");
				// A key item is always read-only, whether or not it carries !.
				item.ItemReadOnly = definition.Contains("!") || item.ItemIsKey;
				form.Items.Add(item);
			}
			SetDates(form, null);
			return form;
		}

		/// <summary>
		/// Forms: define an editing form and a form that adds employees, save, list, load; add an
		/// employee through the one and change the posts of March 2026 through the other.
		/// </summary>
		public static void FormJob(Context context)
		{
			Console.WriteLine("== Forms");
			// Scope 1 gets w on every field in FieldDictionary except post_pay, which gets only r,
			// so PurviewManager.CanRead passes for post_pay and CanWrite lists it.
			context.ExecuteNonQuery("insert into FieldPurview(scope_id,field_name,purview) select 1,field_name,'w' from FieldDictionary where field_name<>'post_pay'");
			context.ExecuteNonQuery("insert into FieldPurview(scope_id,field_name,purview) values(1,'post_pay','r')");
			context.BeginTransaction();
			Form posts = NewForm("岗位调整", "emp_id*:人员编号", "emp_name!:姓名", "post_level:岗位级别", "post_pay:岗位工资");
			posts.SaveAsNew(context);
			Form create = NewForm("新进人员", "emp_id*:人员编号", "emp_name:姓名", "dept_id:单位", "sec_id:部门", "etype_id:人员类型", "post_level:岗位级别");
			create.SaveAsNew(context);
			string aliasError;
			// The alias 调资 is what the search by alias below looks for; aliasError is not printed.
			posts.SaveAlias(new string[] { "调资" }, context, out aliasError);
			context.Commit();
			foreach (Form f in FormDataAccess.SearchFormByEtypesAndAlias(new Salary.Common.Etype.EtypeCollection(new int[] { 2 }), "调资", context))
				Console.WriteLine("  found by employee type 2 and alias 调资: {0}", f.Name);
			foreach (Form f in FormDataAccess.SearchByID(create.ID, context))
				Console.WriteLine("  saved: {0} ({1})", f.Name, f.Display);
			Form loaded = FormDataAccess.SearchByInstanceID(create.InstanceId, context);
			FormDataAccess.LoadDetail(loaded, context);
			loaded.Driver = "标准";
			RuntimeInfo runtime = Host.Runtime(context, 2);
			System.Xml.XmlElement log = new System.Xml.XmlDocument().CreateElement("Log");
			FormCreateExecutor creator = loaded.BuildCreateExecutor(runtime, runtime.Time, context);
			// PrepareData gives a blank row that is filled with name, unit, section and post;
			// emp_id is printed after AcceptData has run.
			System.Data.DataSet blank = creator.PrepareData();
			System.Data.DataRow row = blank.Tables[0].Rows[0];
			row["emp_name"] = "赵六";
			row["dept_id"] = 20;
			row["sec_id"] = 200;
			row["post_level"] = 2;
			Console.WriteLine("  {0} adds 赵六: {1}, new emp_id {2}", loaded.Name, creator.AcceptData(blank, log), row["emp_id"]);
			// A second blank row is left without a name, and the executor's ErrorMessages are
			// printed with the result.
			Console.WriteLine("  {0} adds a row without a name: {1} {2}", loaded.Name, creator.AcceptData(creator.PrepareData(), log), string.Join(",", creator.ErrorMessages));

			Console.Write("  before:\n" + Employees(context));
			Form edit = FormDataAccess.SearchByInstanceID(posts.InstanceId, context);
			FormDataAccess.LoadDetail(edit, context);
			edit.Driver = "标准";
			FormNormalExecutor editor = edit.BuildNormalExecutor(runtime, runtime.Time, context);
			System.Data.DataSet data = editor.PrepareData();
			// Every row gets post_level 1 and post_pay 9999, although scope 1 holds only r on
			// post_pay.
			foreach (System.Data.DataRow r in data.Tables[0].Rows)
			{
				r["post_level"] = 1;
				r["post_pay"] = 9999;
			}
			Console.WriteLine("  {0} sets every post level to 1 (post_pay is read-only for this scope): {1}", edit.Name, editor.AcceptData(data, log));
			Console.Write(Employees(context));
			foreach (System.Xml.XmlElement record in log.ChildNodes)
			{
				// Created-object records need their own translator; every other record here is a
				// form record.
				if (record.Name == "CreateObject") new CreateObjectInfoTranslator(record).Translate(context);
				else new FormExeInfoTranslator(record).Translate(context);
				Console.WriteLine("  record: " + record.GetAttribute("TranslatedMessage"));
			}
			// This form is never saved, and its ErrorMessages are read straight after
			// BuildNormalExecutor.
			Form mixed = NewForm("混合", "emp_id*:人员编号", "post_level:岗位级别", "dept_name:单位名称");
			FormNormalExecutor wrong = mixed.BuildNormalExecutor(runtime, runtime.Time, context);
			Console.WriteLine("  a form of employee and department fields: {0}", string.Join(",", wrong.ErrorMessages));
		}

		/// <summary>
		/// An import of the columns named: "column:field" with "*" at the end for a key.
		/// </summary>
		public static Import NewImport(string name, params string[] items)
		{
			Import import = new Import();
			import.Name = name;
			foreach (string definition in items)
			{
				ImportItem item = new ImportItem();
				// "姓名:emp_name*" gives column 姓名, target emp_name and a key; unlike NewForm, the *
				// here closes the whole definition.
				item.ColName = definition.Split(':')[0];
				item.Target = new Field(definition.Split(':')[1].TrimEnd('*'), "");
				item.IsKey = definition.EndsWith("*");
				import.Items.Add(item);
			}
			return import;
		}

		/// <summary>
		/// A sheet of source rows: the titles, then the rows.
		/// </summary>
		public static Fetch.Common.Matrix Sheet(string[] titles, params object[][] rows)
		{
			// Row 0 holds the titles and rows 1 to n the data, both indexed from column 1: titles
			// {姓名, 基本工资} with one row {x, 4200} fill [0,1], [0,2], [1,1] and [1,2]=4200.
			Fetch.Common.Matrix sheet = new Fetch.Common.Matrix(titles.Length, rows.Length);
			for (int col = 1; col <= titles.Length; col++)
			{
				sheet[0, col] = titles[col - 1];
				for (int row = 1; row <= rows.Length; row++)
					sheet[row, col] = rows[row - 1][col - 1];
			}
			return sheet;
		}

		/// <summary>
		/// Imports: define an import of new employees and one of base pays, save, list, load; import
		/// two employees, then the base pays of March 2026.
		/// </summary>
		public static void ImportJob(Context context)
		{
			Console.WriteLine("== Imports");
			// Both imports key on emp_name, so rows are matched to employees by name.
			Import employees = NewImport("新进人员导入", "姓名:emp_name*", "单位:dept_id", "部门:sec_id", "类型:etype_id", "岗位:post_level");
			Import pays = NewImport("基本工资导入", "姓名:emp_name*", "基本工资:base_pay");
			ImportDataAccess.Insert(employees, context);
			ImportDataAccess.Insert(pays, context);
			foreach (Import i in ImportDataAccess.List(context))
				Console.WriteLine("  saved: {0} {1}", i.Name, i.Items);
			RuntimeInfo runtime = Host.Runtime(context, 2);
			TimeScope march = new TimeScope(new DateTime(2026, 3, 1), context);
			System.Xml.XmlElement log = new System.Xml.XmlDocument().CreateElement("Log");

			// Unit, section and type are given by name, not by id, while 岗位 holds the post level
			// as a number.
			Fetch.Common.Matrix people = Sheet(new[] { "姓名", "单位", "部门", "类型", "岗位" },
				new object[] { "孙七", "人事部", "薪资科", "正式员工", 1 }, new object[] { "周八", "财务部", "核算科", "合同工", 2 });
			ImportCreateExecutor creator = new ImportCreateExecutor(ImportDataAccess.SearchByID(employees.ID, context), runtime, march, people, log, context);
			Console.WriteLine("  {0}: {1} {2}", employees.Name, creator.Execute(), string.Join(",", creator.ErrorMessages));
			// A new executor imports the same sheet a second time, and its result and errors are
			// printed.
			creator = new ImportCreateExecutor(ImportDataAccess.SearchByID(employees.ID, context), runtime, march, people, log, context);
			Console.WriteLine("  the same people again: {0} {1}", creator.Execute(), string.Join(",", creator.ErrorMessages));

			// The sheet names the two people just imported and one employee from InsertEmployees.
			Fetch.Common.Matrix basePays = Sheet(new[] { "姓名", "基本工资" }, new object[] { "孙七", 4200 }, new object[] { "周八", 3900 }, new object[] { "张三", 5300 });
			ImportNormalExecutor importer = new ImportNormalExecutor(ImportDataAccess.SearchByID(pays.ID, context), runtime, march, basePays, log, context);
			Console.WriteLine("  {0}: {1} {2}", pays.Name, importer.Execute(), string.Join(",", importer.ErrorMessages));
			Console.Write(Employees(context));
			// One name matches an employee and one does not.
			Fetch.Common.Matrix unknown = Sheet(new[] { "姓名", "基本工资" }, new object[] { "张三", 5400 }, new object[] { "无名氏", 1 });
			importer = new ImportNormalExecutor(ImportDataAccess.SearchByID(pays.ID, context), runtime, march, unknown, log, context);
			Console.WriteLine("  a sheet with a name that is not in the system: {0} {1}", importer.Execute(), string.Join(",", importer.ErrorMessages));
			// The sheet lacks the 类型 column; ErrorMessages are read without calling Execute.
			Fetch.Common.Matrix noType = Sheet(new[] { "姓名", "单位", "部门", "岗位" }, new object[] { "吴九", "人事部", "薪资科", 1 });
			creator = new ImportCreateExecutor(ImportDataAccess.SearchByID(employees.ID, context), runtime, march, noType, log, context);
			Console.WriteLine("  a sheet without the column 类型: {0}", string.Join(",", creator.ErrorMessages));
			foreach (System.Xml.XmlElement record in log.ChildNodes)
			{
				if (record.Name == "CreateObject") new CreateObjectInfoTranslator(record).Translate(context);
				else new ImportExeInfoTranslator(record).Translate(context);
				Console.WriteLine("  record: " + record.GetAttribute("TranslatedMessage"));
			}
			// Only the employee import is deleted, so the count after it still includes the
			// base-pay import.
			ImportDataAccess.Delete(employees, context);
			Console.WriteLine("  after delete: {0} import(s)", ImportDataAccess.List(context).Length);
		}
	}
}
