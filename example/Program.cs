using System;
using Salari.Login;
using Salary.Common.Context;
using Salary.Menu;
using Salary.Rule;
using Salary.Rule.Common;

namespace Salary.Example
{
	// Plays the host's part: starts each job of the salary system on small input and prints the results.
	public class Program
	{
		public static int Main(string[] args)
		{
			Context context = Host.Open("admin");
			RuleManagementJob(context);
			KeywordJob(context);
			FileJob(context);
			MenuJob(context.Logon);
			return 0;
		}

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
			proxy.RuleAgent = basic;
			proxy.RuleRunTimeMode = RuleData.RuleRunTimeModeEnum.Period;
			proxy.SetRunMonth("1,x,7,13");
			try
			{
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
			Console.WriteLine("loaded by id: {0}, agent {1}", loaded.RuleName, loaded.RuleAgentName);

			context.BeginTransaction();
			basic.RuleDesc = "按标准表计算（修改）";
			RuleDataAccess.UpdateRule(basic, context);
			RuleDataAccess.DeleteRule(proxy, context);
			context.Commit();
			Print("after update and delete:", RuleDataAccess.RuleDatas(context));
		}

		/// <summary>
		/// Keywords: define two, link one to the rules, list, delete.
		/// </summary>
		public static void KeywordJob(Context context)
		{
			Console.WriteLine("== Keywords");
			Keyword tax = new Keyword(0, "个税", "个人所得税");
			Keyword bonus = new Keyword(0, "奖金", "");
			KeywordDataAccess.SaveToDb(tax, context);
			KeywordDataAccess.SaveToDb(bonus, context);
			foreach (RuleData rule in RuleDataAccess.RuleDatas(context))
				KeywordDataAccess.AddRelatRule(tax, rule, context);
			foreach (Keyword k in KeywordDataAccess.LoadFromDb(context))
				Console.WriteLine("  {0} {1} {2}: {3} rule(s)", k.ID, k.Key, k.KeyDesc, KeywordDataAccess.RelateRules(k, context).Count);
			Console.WriteLine("  delete of a keyword that does not exist: " + KeywordDataAccess.Delete(new Keyword(99, "无", ""), context));
			Console.WriteLine("  delete 奖金: " + KeywordDataAccess.Delete(bonus, context) + ", left: " + KeywordDataAccess.LoadFromDb(context).Count);
		}

		/// <summary>
		/// Files: store two documents, search, change one, delete one.
		/// </summary>
		public static void FileJob(Context context)
		{
			Console.WriteLine("== Files");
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
			Console.WriteLine("  unknown id: " + (FileDataAccess.GetFileDataByID(Guid.NewGuid(), context) == null ? "not found" : "found"));
			context.BeginTransaction();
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
			Tree tree = new RecentMenq(logon).Cu3tomMenU();
			foreach (TreeNode node in tree.Nodes)
				Console.WriteLine("  node {0}: {1}", node.ID, node.Branch == null ? "leaf" : "submenu of " + node.Branch.ParentID + " with " + node.Branch.Nodes.Count + " node(s)");
			Console.WriteLine("  second call gives the cached tree: " + (new RecentMenq(logon).Cu3tomMenU() == tree));
		}
	}
}
