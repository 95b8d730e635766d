/*
 * Declares PrepareUpdateStatements and Run, and both have empty bodies, so calling them has no
 * effect.
 */
namespace Salary.DataModi.Batch
{
	using Salary.Common.Expression;
	using Salary.Common.Exception;
	using Salary.Common.Field;
	using Salary.Common.Target;
	using Salary.Common.Node;
	using Salary.Common.DataFlag;
	using Salary.Common.Purview;
	using Salary.Common.Transaction;
	using Salary.Common.Context;
	using Salary.Common.CommandText;

	/// <summary>
	/// BatchExecutor 的摘要说明。
	/// </summary>
	public class BatchExecutor
	{
		public void PrepareUpdateStatements()
		{}
		public void Run()
		{}
	}
}
