/*
 * Stand-in for SQL Server, which does not run here. Hands every command on to SQLite
 * (Microsoft.Data.Sqlite) and supplies the SQL Server functions that the given SQL calls
 * (getdate(), newid()). Values come back in the .NET types that SQL Server's columns give: int,
 * decimal and datetime columns as int, decimal and DateTime, and a whole number that fits an int as
 * int (SQLite hands back long and text). SQLite already accepts [bracketed] names and matches table
 * names without regard to case; the stand-in drops SQL Server's CLUSTERED and puts the comma that
 * SQLite needs before a table constraint. Production hands Fetch.DatabaseAccess.Database the real
 * provider instead.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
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

		class StandInConnection : SqliteConnection
		{
			public override void Open()
			{
				base.Open();
				// getdate here returns text in local time to the second, while SQL Server's
				// GETDATE returns a datetime value with fractions of a second.
				CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				// newid here returns the GUID as text, while SQL Server's NEWID returns a
				// uniqueidentifier.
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
			private void Translate()
			{
				string sql = Regex.Replace(CommandText, @"\s+(NON)?CLUSTERED\b", "", RegexOptions.IgnoreCase);
				CommandText = Regex.Replace(sql, @"(?<![,(\s])(\s+CONSTRAINT\s)", ",$1", RegexOptions.IgnoreCase);
			}

			public override object ExecuteScalar()
			{
				Translate();
				return StandInReader.ToSqlServer(base.ExecuteScalar(), null);
			}

			public override int ExecuteNonQuery()
			{
				Translate();
				return base.ExecuteNonQuery();
			}

			protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
			{
				Translate();
				return new StandInReader((SqliteDataReader)base.ExecuteDbDataReader(behavior));
			}
		}

		class StandInReader : DbDataReader
		{
			private SqliteDataReader _Reader;

			public StandInReader(SqliteDataReader reader)
			{
				_Reader = reader;
			}

			internal static object ToSqlServer(object value, string declaredType)
			{
				string type = declaredType == null ? "" : declaredType.ToLower();
				if (value == null || value is DBNull) return value;
				if (type.StartsWith("decimal") || type.StartsWith("numeric")) return Convert.ToDecimal(value);
				if (type.StartsWith("datetime")) return Convert.ToDateTime(value);
				// A long that fits an int becomes an int whatever the declared type, so a bigint
				// column gives int here, where SQL Server gives long. ExecuteScalar passes no
				// declared type, so its decimal and datetime results stay as SQLite returns them.
				if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue) return (int)(long)value;
				return value;
			}

			public override Type GetFieldType(int i)
			{
				string type = _Reader.GetDataTypeName(i).ToLower();
				if (type.StartsWith("decimal") || type.StartsWith("numeric")) return typeof(decimal);
				if (type.StartsWith("datetime")) return typeof(DateTime);
				if (type.StartsWith("int")) return typeof(int);
				return _Reader.GetFieldType(i);
			}

			public override object GetValue(int i) { return ToSqlServer(_Reader.GetValue(i), _Reader.GetDataTypeName(i)); }
			public override int GetValues(object[] values)
			{
				int n = Math.Min(values.Length, FieldCount);
				for (int i = 0; i < n; i++) values[i] = GetValue(i);
				return n;
			}
			public override object this[int i] { get { return GetValue(i); } }
			public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
			public override int Depth { get { return _Reader.Depth; } }
			public override int FieldCount { get { return _Reader.FieldCount; } }
			public override bool HasRows { get { return _Reader.HasRows; } }
			public override bool IsClosed { get { return _Reader.IsClosed; } }
			public override int RecordsAffected { get { return _Reader.RecordsAffected; } }
			public override bool GetBoolean(int i) { return _Reader.GetBoolean(i); }
			public override byte GetByte(int i) { return _Reader.GetByte(i); }
			public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) { return _Reader.GetBytes(i, offset, buffer, bufferOffset, length); }
			public override char GetChar(int i) { return _Reader.GetChar(i); }
			public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) { return _Reader.GetChars(i, offset, buffer, bufferOffset, length); }
			public override string GetDataTypeName(int i) { return _Reader.GetDataTypeName(i); }
			public override DateTime GetDateTime(int i) { return _Reader.GetDateTime(i); }
			public override decimal GetDecimal(int i) { return _Reader.GetDecimal(i); }
			public override double GetDouble(int i) { return _Reader.GetDouble(i); }
			public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
			public override float GetFloat(int i) { return _Reader.GetFloat(i); }
			public override Guid GetGuid(int i) { return _Reader.GetGuid(i); }
			public override short GetInt16(int i) { return _Reader.GetInt16(i); }
			public override int GetInt32(int i) { return _Reader.GetInt32(i); }
			public override long GetInt64(int i) { return _Reader.GetInt64(i); }
			public override string GetName(int i) { return _Reader.GetName(i); }
			public override int GetOrdinal(string name) { return _Reader.GetOrdinal(name); }
			public override string GetString(int i) { return _Reader.GetString(i); }
			public override bool IsDBNull(int i) { return _Reader.IsDBNull(i); }
			public override bool NextResult() { return _Reader.NextResult(); }
			public override bool Read() { return _Reader.Read(); }
			public override void Close() { _Reader.Close(); }
			public override DataTable GetSchemaTable()
			{
				DataTable schema = _Reader.GetSchemaTable();
				for (int i = 0; i < schema.Rows.Count; i++)
					schema.Rows[i]["DataType"] = GetFieldType(i);
				return schema;
			}
		}
	}
}
