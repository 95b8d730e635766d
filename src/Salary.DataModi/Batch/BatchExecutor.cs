/*
 * Runs a batch: PrepareUpdateStatements builds one update that sets each item's field to its
 * expression on the rows that the batch's where-condition and the runtime condition select, and Run
 * executes it inside an Update limited to the employee types of both the runtime and the batch.
 */
namespace Salary.DataModi.Batch
{
	using Salary.Common.Expression;
	using Salary.Common.Etype;
	using Salary.Common.Context;
	using Salary.DataAccess;

	/// <summary>
	/// BatchExecutor 的摘要说明。
	/// </summary>
	public class BatchExecutor
	{
		private Batch _Batch;
		private RuntimeInfo _Info;
		private Update _Update;
		private UpdateCommand _Command;
		/// <summary>
		/// Run 修改的记录数
		/// </summary>
		public long Affected;

		public BatchExecutor(Batch batch, RuntimeInfo info, Context context)
		{
			_Batch = batch;
			_Info = info;
			_Update = new Update(context, info.EC.And(new EtypeSelection(batch, context).AllEtypes));
		}

		public void PrepareUpdateStatements()
		{
			_Command = new UpdateCommand(null, _Batch.Name, _Info.Time, _Update);
			Fetch.Common.WhereBuilder where = new Fetch.Common.WhereBuilder();
			where.AddAnd(_Info.Clause(_Update.Context));
			where.AddAnd(_Batch.Where.Exp);
			_Command.Where = new Expression(where.ToString());
			for (int i = 0; i < _Batch.ModiItems.Count; i++)
				_Command.Set(_Batch.ModiItems[i].ItemField, _Batch.ModiItems[i].ItemExpression);
		}

		public void Run()
		{
			if (_Command == null)
				PrepareUpdateStatements();
			Affected = 0;
			if (_Batch.ModiItems.Count == 0)
				return;
			_Update.BeginUpdate();
			try
			{
				Affected = _Command.Execute();
				_Update.EndUpdate();
			}
			catch
			{
				_Update.CancelUpdate();
				throw;
			}
		}
	}
}
