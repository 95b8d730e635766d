using Salary.Rule;
using Salary.Common  ;
using Salary.Common.Error ;
using Salary.Common.Data .DataTrans ;
using Salary.Common.Context ; 
using Salary.Common.Expression;
namespace Salary.DataModi.Batch
{
    /// <summary>
    /// 批量处理单元
    /// </summary>
    public class BatchExecutor
    {
        /// <summary>
        /// Both members have empty bodies; Run performs no update.
        /// </summary>
        public void PrepareUpdateStatements()
        {
        }
        public void Run()
        {
        }
    }
}
