/*
 * Stand-in for SQL Server, which does not run here. Hands every command on to SQLite
 * (Microsoft.Data.Sqlite) and supplies the SQL Server functions that the given SQL calls
 * (getdate(), newid()). SQLite already accepts [bracketed] names and matches table names without
 * regard to case. Production hands Fetch.DatabaseAccess.Database the real provider instead.
 */
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Salary.Stubs
{
	public class SqlServerStandIn : DbProviderFactory
	{
		public static readonly SqlServerStandIn Instance = new SqlServerStandIn();

		public override DbConnection CreateConnection()
		{
			return new StandInConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SqliteCommand();
		}

		class StandInConnection : SqliteConnection
		{
			public override void Open()
			{
				base.Open();
				CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				CreateFunction("newid", () => Guid.NewGuid().ToString());
			}
		}
	}
}
