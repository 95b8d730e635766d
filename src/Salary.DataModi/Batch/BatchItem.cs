/*
 * Pairs one target field with the expression whose value is assigned to it, and keeps a reference
 * back to the Batch that owns it.
 */
namespace Salary.DataModi.Batch
{
    using System;

    using Salary.Common.Field;
    using Salary.Common.Expression;
    using Salary.Common.Context;

    /// <summary>
    /// BatchItem 的摘要说明。
    /// </summary>
    /// 

    [Serializable()]
    public class BatchItem
    {
        private Batch batch;
        private DataField fldItemField;
        private Expression expItemExpression;
        /// <summary>
        /// Target and SetValue are public fields kept apart from ItemField and ItemExpression;
        /// BatchDataAccess reads and writes only ItemField and ItemExpression.
        /// </summary>
        public DataField Target;
        public Expression SetValue;

        public Batch Batch
        {
            get { return batch; }
            set{ batch = value; }
        }
        public DataField ItemField
        {
            set { fldItemField = value; }
            get { return fldItemField; }
        }
        public Expression ItemExpression
        {
            set { expItemExpression = value; }
            get { return expItemExpression; }
        }

        /// <summary>
        /// Starts with an empty Expression and a DataField built from two empty strings, so
        /// ItemField and ItemExpression are never null after construction and LoadDetailFromReader
        /// can set Exp directly.
        /// </summary>
        public BatchItem(Batch _batch)
        {
            batch=_batch;
            expItemExpression = new Expression();
            fldItemField=new DataField("","");	
        }

    }
}
