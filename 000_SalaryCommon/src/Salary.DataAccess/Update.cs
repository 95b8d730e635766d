/*
 * Defines who calls a write command and how writes are grouped. Update counts nested
 * BeginUpdate/EndUpdate pairs and starts a transaction at the outermost level only when the
 * context has none. It commits or rolls back only a transaction it started itself.
 */
using System;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Etype;

namespace Salary.DataAccess
{
	/// <summary>
	/// 调用修改命令的对象的类别
	/// </summary>
	public enum ICommandCallerStyle
	{
		/// <summary>
		/// Some names share values: Import and DataImporter are both 7, and DataModiForm and
		/// FormNormalExecutor are both 8; no member has 4.
		/// </summary>
		None = 0,
		CodeRule = 1,
		ParamRule = 2,
		FormulaRule = 3,
		QueryRule = 5,
		Low = 6,
		Import = 7,
		DataImporter = 7,
		DataModiForm = 8,
		FormNormalExecutor = 8
	}

	/// <summary>
	/// 调用修改命令的对象，命令的执行信息记在它的 ExeInfoContainer 下。
	/// </summary>
	public interface ICommandCaller
	{
		string CallerDescription { get; }
		ICommandCallerStyle CallerStyle { get; }
		XmlElement ExeInfoContainer { get; }
	}

	/// <summary>
	/// 一次数据修改：限定可以修改的人员类别，BeginUpdate/EndUpdate 可以嵌套，
	/// 最外层在没有事务时开始事务并在结束时提交，CancelUpdate 回滚。
	/// </summary>
	public class Update
	{
		private Context _Context;
		private EtypeCollection _EC;
		private int _Depth;
		private bool _OwnTransaction;

		public Update(Context context, EtypeCollection ec)
		{
			_Context = context;
			_EC = ec;
		}

		public Context Context
		{
			get { return _Context; }
		}

		public EtypeCollection EC
		{
			get { return _EC; }
		}

		public void BeginUpdate()
		{
			// Post-increment tests the old depth, so only the outermost BeginUpdate can start a
			// transaction; an existing transaction is left to its owner.
			if (_Depth++ == 0 && _Context.Transaction == null)
			{
				_Context.BeginTransaction();
				_OwnTransaction = true;
			}
		}

		public void EndUpdate()
		{
			// Begin, Begin, End, End commits on the second End.
			if (--_Depth == 0 && _OwnTransaction)
			{
				_OwnTransaction = false;
				_Context.Commit();
			}
		}

		public void CancelUpdate()
		{
			// The depth drops by one, but the rollback happens at once; later EndUpdate calls then
			// find no owned transaction and commit nothing.
			if (_Depth > 0) _Depth--;
			if (_OwnTransaction)
			{
				_OwnTransaction = false;
				_Context.Rollback();
			}
		}
	}
}
