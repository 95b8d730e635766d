/*
 * Wraps a provider factory and a connection string. It opens one connection on demand and reuses
 * it, turns values into SQL literal text, and loads command results into a DataSet.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Fetch.DatabaseAccess
{
	/// <summary>
	/// 数据库访问：由提供程序工厂和连接字符串建立连接，并把值写成 SQL 文字。
	/// </summary>
	public class Database
	{
		private DbProviderFactory _Factory;
		private string _DbConnectString;
		private DbConnection _Connection;

		public Database(DbProviderFactory factory, string connectString)
		{
			_Factory = factory;
			_DbConnectString = connectString;
		}

		public string DbConnectString
		{
			get { return _DbConnectString; }
		}

		/// <summary>
		/// 打开的连接，首次使用时建立。
		/// </summary>
		public IDbConnection Connection
		{
			get
			{
				// The connection is created and opened once; every later call returns the same
				// open connection.
				if (_Connection == null)
				{
					_Connection = _Factory.CreateConnection();
					_Connection.ConnectionString = _DbConnectString;
					_Connection.Open();
				}
				return _Connection;
			}
		}

		public string DBString(object value)
		{
			if (value == null || value is DBNull)
				return "null";
			// Embedded quotes are doubled, so it's becomes 'it''s'.
			if (value is string)
				return "'" + ((string)value).Replace("'", "''") + "'";
			// Writes a fixed pattern that does not depend on culture.
			if (value is DateTime)
				return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
			if (value is bool)
				return (bool)value ? "1" : "0";
			// Guid and char are quoted as their text. An Enum becomes its int and is therefore
			// written unquoted, so a value of 3 gives 3.
			if (value is Guid || value is char || value is Enum)
				return DBString(value is Enum ? (object)Convert.ToInt32(value) : value.ToString());
			// Numbers use the invariant culture, so 1.5 is written with a dot.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 用命令的结果填充数据集，返回第一张表的行数。
		/// </summary>
		public int Fill(IDbCommand command, DataSet ds)
		{
			// When the DataSet has no tables, the new table is named "Table".
			return Fill(command, ds, ds.Tables.Count > 0 ? ds.Tables[0].TableName : "Table");
		}

		/// <summary>
		/// 用命令的结果填充数据集中名为 tableName 的表，返回它的行数。
		/// </summary>
		public int Fill(IDbCommand command, DataSet ds, string tableName)
		{
			using (IDataReader reader = command.ExecuteReader())
			{
				DataTable table = ds.Tables.Contains(tableName) ? ds.Tables[tableName] : ds.Tables.Add(tableName);
				table.Load(reader);
				// Counts every row of the table, including rows it held before this load.
				return table.Rows.Count;
			}
		}
	}
}
