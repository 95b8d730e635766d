/*
 * Stand-in for SQL Server, which does not run here. Hands every command on to SQLite
 * (Microsoft.Data.Sqlite) and supplies the SQL Server functions that the given SQL calls
 * (getdate(), newid()). A whole number that fits an int comes back as int, as SQL Server's int
 * columns do (SQLite hands back long). SQLite already accepts [bracketed] names and matches table names without
 * regard to case. Production hands Fetch.DatabaseAccess.Database the real provider instead.
 */
using System;
using System.Data;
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

			protected override DbCommand CreateDbCommand()
			{
				StandInCommand cmd = new StandInCommand();
				cmd.Connection = this;
				return cmd;
			}
		}

		class StandInCommand : SqliteCommand
		{
			public override object ExecuteScalar()
			{
				object value = base.ExecuteScalar();
				if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
					return (int)(long)value;
				return value;
			}
		}
	}
}
