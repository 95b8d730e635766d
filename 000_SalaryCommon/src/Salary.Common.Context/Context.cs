/*
 * Bundles one Database with the logged-on user and tracks the open transaction and the last reader
 * opened through this object. Commands come from GetCommand, which enlists them in whatever
 * transaction is current at that moment. BeginTransaction must therefore come before the commands
 * that should join it.
 */
using System;
using System.Data;
using Fetch.DatabaseAccess;
using Salari.Login;

namespace Salary.Common.Context
{
	/// <summary>
	/// 一次登录的数据库上下文：连接、当前事务、当前读取器和登录者。
	/// </summary>
	public class Context
	{
		public Database db;
		private Logon _Logon;
		private IDbTransaction _Transaction;
		private IDataReader _Reader;

		public Context(Database db, Logon logon)
		{
			this.db = db;
			this._Logon = logon;
		}

		public Logon Logon
		{
			get { return _Logon; }
		}

		public IDbTransaction Transaction
		{
			get { return _Transaction; }
		}

		/// <summary>
		/// 最近一次 ExecuteReader 打开的读取器
		/// </summary>
		public IDataReader Reader
		{
			get { return _Reader; }
		}

		public void BeginTransaction()
		{
			_Transaction = db.Connection.BeginTransaction();
		}

		/// <summary>
		/// 提交当前事务；没有事务时什么也不做
		/// </summary>
		public void Commit()
		{
			if (_Transaction == null) return;
			_Transaction.Commit();
			// Cleared so later commands run outside any transaction until BeginTransaction is
			// called again.
			_Transaction = null;
		}

		public void Rollback()
		{
			// Closes the reader first, so nothing is still reading on the connection while it
			// rolls back.
			if (_Reader != null && !_Reader.IsClosed) _Reader.Close();
			if (_Transaction == null) return;
			_Transaction.Rollback();
			_Transaction = null;
		}

		public IDbCommand GetCommand()
		{
			IDbCommand cmd = db.Connection.CreateCommand();
			cmd.Transaction = _Transaction;
			return cmd;
		}

		/// <summary>
		/// 命令文本中的 @p0、@p1 ... 依次取 values 的值。
		/// </summary>
		public IDbCommand GetCommand(string sql, params object[] values)
		{
			IDbCommand cmd = GetCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < values.Length; i++)
			{
				IDbDataParameter p = cmd.CreateParameter();
				p.ParameterName = "@p" + i;
				// Null arguments are sent as DBNull: GetCommand("... a=@p0 and b=@p1", 5, null)
				// binds @p0 to 5 and @p1 to DBNull.
				p.Value = values[i] == null ? DBNull.Value : values[i];
				cmd.Parameters.Add(p);
			}
			return cmd;
		}

		public IDataReader ExecuteReader(string sql)
		{
			// Only one reader opened here stays open, because a new call closes the previous one.
			if (_Reader != null && !_Reader.IsClosed) _Reader.Close();
			_Reader = GetCommand(sql).ExecuteReader();
			return _Reader;
		}

		public int ExecuteNonQuery(string sql)
		{
			return GetCommand(sql).ExecuteNonQuery();
		}

		public object ExecuteScalar(string sql)
		{
			return GetCommand(sql).ExecuteScalar();
		}
	}
}
