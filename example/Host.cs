using System;
using System.IO;
using Fetch.DatabaseAccess;
using Salari.Login;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.DataAccess;
using Salary.Purview;
using Salary.Stubs;

namespace Salary.Example
{
	/// <summary>
	/// Does what the host program does before it calls the salary system: opens the database (here
	/// the SQL Server stand-in), creates its tables, reads the data dictionary and makes the Context of a login.
	/// </summary>
	public class Host
	{
		public static Context Open(string loginName)
		{
			Database db = new Database(SqlServerStandIn.Instance, "Data Source=salary-" + Guid.NewGuid() + ";Mode=Memory");
			Context context = new Context(db, new Logon(loginName));
			string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "schema.sql"));
			foreach (string statement in schema.Split(';'))
				if (statement.Trim() != "")
					context.ExecuteNonQuery(statement);
			Salary.Common.Field.DataTable.LoadDictionary(context);
			EtypeHelper.Load(context);
			return context;
		}

		/// <summary>
		/// The month that the user works in: the example runs its jobs for March 2026.
		/// </summary>
		public static readonly DateTime Month = new DateTime(2026, 3, 1);

		/// <summary>
		/// The runtime of a login in the month that it works in: its purview scope, with the first
		/// etypeCount employee types.
		/// </summary>
		public static RuntimeInfo Runtime(Context context, int etypeCount)
		{
			int[] etypes = new int[etypeCount];
			for (int i = 0; i < etypeCount; i++) etypes[i] = i + 1;
			return new RuntimeInfo(new Scope(1, "全公司"), new EtypeCollection(etypes), new Salary.Common.Time.TimeScope(Month, context));
		}
	}
}
