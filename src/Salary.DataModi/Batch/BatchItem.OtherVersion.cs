/*
 * Models one batch modification item and BatchItemList, the list that holds a batch's items. An
 * item pairs a target field with the expression applied to it and keeps a reference to its owning
 * Batch. Add, Insert, Remove and Contains all compare ItemField.FieldName, so the list holds at
 * most one item per field name. Duplicates are ignored without any signal to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Salary.Common;
using Salary.Common.Error;
using Salary.Common.Data;
using Salary.Common.Data.DataTrans;
using Salary.Common.Field ;
namespace Salary.DataModi.Batch
{
    [Serializable]
    public  class BatchItem
    {
        Batch batch ;  
        DataField fldItemField ; 
        Salary.Common.Expression.Expression expItemExpression; 
        /// <summary>
        /// 将被操作的目标。
        /// </summary>
        public DataField Target;
        /// <summary>
        /// 给目标赋的值。注意：当目标是Reference、Dictionary、Date、Time等类型时，Set为null或多种情况的实现
        /// </summary>
        public Salary.Common.Expression.Expression SetValue;



        public Batch Batch
        {
            get { return batch; }
            set { batch = value; }
        }
        public DataField ItemField
        {
            get { return fldItemField; }
            set { fldItemField = value; }
        }
        /// <summary>
        /// 执行目标(目标由ItemField决定)操作的表达式，一般来说，为设置值
        /// </summary>
        public Salary.Common.Expression.Expression ItemExpression
        {
            get { return expItemExpression; }
            set { expItemExpression = value; }
        }
        //构造函数
        public BatchItem(Batch _batch)
        {
            // Starts with an empty Expression and a DataField built from two empty strings. This
            // lets ItemExpression.Exp and ItemField.FieldName be read at once, which the list's
            // name comparisons and the save code rely on.
            batch = _batch ;
            //构造ItemExpression
            expItemExpression= new Salary.Common.Expression.Expression();
            fldItemField = new DataField("", "");
        }
    }
    /// <summary>
    /// 批处理项目列表
    /// </summary>
    [Serializable()]
    public class BatchItemList:CollectionBase
    {
        public BatchItemList()
        {
        }
        public BatchItem this[int i]
        {
            get{return (BatchItem)List[i];}
            set{List[i]=value;}
        }
        /// <summary>
        /// 向批处理列表添加元素
        /// </summary>
        /// <param name="batchItem">要添加的批处理项目</param>
        public void Add(BatchItem batchItem)
        {
            // An item whose field name is already listed is silently not added, so the caller
            // cannot tell whether it was stored.
            for (int i = 0; i < Count; i ++) if (this[i].ItemField.FieldName  == batchItem.ItemField.FieldName ) return ; //如果有重名，则跳出。
            List.Add (batchItem) ;
        }
        /// <summary>
        /// 按某种条件，删除
        /// </summary>
        /// <param name="batchItem"></param>
        public void Remove(BatchItem batchItem)
        {
            // Removes the first item with the same field name, which may be a different instance
            // from the one passed.
            for (int i = 0; i < List.Count; i ++)
            {
                if (this[i].ItemField.FieldName == batchItem.ItemField.FieldName)
                {
                    List.RemoveAt(i);
                    break;
                }
            }
        }
        /// <summary>
        /// 插入元素
        /// </summary>
        /// <param name="index"></param>
        /// <param name="batchItem"></param>
        public void Insert(int index, BatchItem batchItem)
        {
            // Clamps the position into range: with Count 3, an index of -2 becomes 0 and an index
            // of 7 becomes 3, which appends the item.
            int i = 0 ;
            if(index <= 0) i = 0;
            else i = index ;
            if(index >= Count) i = Count;

            // The duplicate check runs after clamping, so a duplicate field name returns without
            // inserting at any position.
            for (int j = 0; j < Count; j ++) if (this[j].ItemField.FieldName == batchItem.ItemField.FieldName) return ; //如果有重名，则跳出。
            List.Insert(i, batchItem) ;
        }
        /// <summary>
        /// 检测重复元素
        /// </summary>
        /// <param name="batchItem"></param>
        /// <returns></returns>
        public bool Contains(BatchItem batchItem)
        {
            // Matches by field name alone, not by instance or expression.
            for (int i = 0; i < Count; i ++) if (this[i].ItemField.FieldName  == batchItem.ItemField.FieldName ) return true ; //如果有重名，则跳出。
            return false ;
        }

    }
}
