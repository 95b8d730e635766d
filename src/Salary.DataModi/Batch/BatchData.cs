/*
 * Defines a salary batch modification record, a reference-based collection of batches, and the
 * static data access that maps batches to the Batch and BatchItems tables. A batch is a named
 * record with a condition expression and an ordered list of field-and-expression items. SearchByID
 * reads the main row and closes its reader, then LoadDetail appends the items in their stored sort
 * order. Update and Insert both require a transaction on the context. They write the main row,
 * write one item row per list entry using the list position as the sort value, and finally save
 * the batch's EtypeSelection. GetAllBatch builds lightweight batches carrying only ID and name.
 */
using System;
using System.Collections;
using Salary.Common;
using Salary.Common.Error;
using Salary.Common.Context;
using Salary.Common.Data;
using Salary.Common.Data.DataTrans ;
using Salary.Common.Etype;
using Salary.Rule;
namespace Salary.DataModi.Batch
{
    /// <summary>
    /// A batch's ID keys both its Batch row and its BatchItems rows, and ModiItems holds the items
    /// in the order they are saved and reloaded.
    /// </summary>
    [Serializable]
    public class Batch : CollectionBase, IEtypeObject
    {
        private System.Guid id = System.Guid.Empty ;
        private string  name = "";
        private Salary.Common.Expression.Expression where = new Salary.Common.Expression.Expression() ;
        private string _desc = "";
        private BatchItemList _items = new BatchItemList();
        private EtypeSelection _es;
        public Batch(){}
        public System.Guid ID
        {
            get{return id;}
            // The new value is stored only if its string form passes IsGuidString; otherwise the
            // previous ID is kept and no error is raised.
            set{if(Fetch.Common.PowerTools.IsGuidString(value .ToString ()) ) id = value;}
        }
        public string Name
        {
            get { return name; }
            set{name=value;}
        }
        public Salary.Common.Expression.Expression Where
        {
            get { return where; }
            set { where = value; }
        }
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }
        public BatchItemList ModiItems
        {
            get { return _items; }
            set { _items = value; }
        }
        public string  Display
        {
            get { return this.Name; }
        }
        //Save Update
        public bool SaveAsOld(Context context)
        {
            // Rewrites the existing rows under the current ID; see Update for the transaction
            // requirement and the item rewrite.
            return Salary.DataModi.Batch.BatchDataAccess.Update(this, context);
        }
        //Save Insert
        public bool SaveAsNew(Context context)
        {
            // Goes through Insert, which replaces this batch's ID with a freshly generated Guid
            // before writing.
            return Salary.DataModi.Batch.BatchDataAccess.Insert(this, context);
        }
        public Batch CloneAsNew(Context context)
        {
            // Clears the ID on this same instance and returns it rather than a copy, so a
            // following SaveAsNew stores it under a new Guid.
            ID = System.Guid.Empty;
            return this;
        }

        public bool Delete(Context context)
        {
            return Salary.DataModi.Batch.BatchDataAccess.Delete(this, context);
        }
        #region IEtypeObject成员

        public EtypeSelection ES
        {
            get
            {
                // Built lazily on first read and bound to this batch, so the getter never returns
                // null, even after ES has been set to null.
                if (_es == null)
                    _es = new EtypeSelection(this, "*0");
                return _es;
            }
            set
            {
                _es = value;
            }
        }

        /// <summary>
        /// KeyValue, KeyFieldName and TableName describe this batch to IEtypeObject consumers: the
        /// ID, the column name batch_id and the table name BatchEtype.
        /// </summary>
        public object KeyValue
        {
            get { return ID; }
        }

        public string KeyFieldName
        {
            get { return "batch_id"; }
        }

        public string TableName
        {
            get { return "BatchEtype"; }
        }
        public Salary.Common.Field.DataFieldCollection Targets
        {
            get { return null; }
        }

        public string Description
        {
            get { return null; }
        }
        #endregion
    }

    [Serializable]
    public class BatchCollection : CollectionBase
    {
        public BatchCollection(){}
        public Batch this[int index]
        {
            get{return(Batch)List[index];}
            set{List[index] = value;}
        }
        /// <summary>
        /// Only Batch instances are accepted. Matching uses ==, which is reference comparison
        /// because Batch defines no operator, so a second instance with the same ID is added. The
        /// same instance again, or a non-Batch, returns -1.
        /// </summary>
        public int Add(object  value)
        {
            if(value is Batch)
            {
                for(int i=0;i<Count;i++){if(this[i]==(Batch)value) return -1;}
                return List.Add(value);
            }
            return -1;
        }
        /// <summary>
        /// Removes only the first reference-equal entry; a non-Batch argument or an absent batch
        /// leaves the list unchanged.
        /// </summary>
        public void Remove(object  obj)
        {
            if(!(obj is Batch)) return;
            for(int i=0;i<List.Count ;i++)
            {
                if(this[i] == (Batch)obj)
                {
                    List.RemoveAt(i);
                    break;
                }
            }
        }
        public bool Contains(object  value)
        {
            if(value is Batch)
            {
                for(int i=0;i<Count;i++){if(this[i]==(Batch)value) return true;}
            }
            return false;
        }
    }

    /// <summary>
    /// 批量处理的数据处理组件
    /// </summary>
    public class BatchDataAccess
    {
        static BatchDataAccess()
        {
        }
        /// <summary>
        /// Column 0 holds the field name, which is trimmed and resolved through a new
        /// DataFieldManager; a null column leaves an empty DataField. Column 1 holds the expression
        /// text, and a null becomes an empty string.
        /// </summary>
        private static void LoadDetailFromReader(BatchItem item, System.Data.IDataReader idr, Context context)
        {
            if(!idr.IsDBNull(0)) item.ItemField = new Salary.Common.Field.DataFieldManager(context).GetFieldByName(idr.GetString(0).Trim());
            else item.ItemField = new Salary.Common.Field.DataField();
            if(!idr.IsDBNull(1)) item.ItemExpression.Exp =idr.GetString(1);
            else item.ItemExpression.Exp  = "";

        }
        /// <summary>
        /// 从数据读取源自batch的详细信息
        /// </summary>
        /// <param name="batch">要装载详细信息的batch</param>
        /// <returns></returns>
        public static void LoadDetail(Batch batch, Context context)
        {
            // Rows are ordered by batch_items_sort, which Update and Insert set to each item's
            // list index, so items reload in their saved order. Items are appended to whatever
            // ModiItems already holds, and its Add drops any item whose field name is already
            // present.
            context.ExecuteReader("select batch_items_fld,batch_items_expression from BatchItems where batch_id=" + context.db.DBString(batch.ID) + " order by batch_items_sort");
            System.Data.IDataReader idr = context.Reader ;
            while(idr.Read())
            {
                BatchItem item = new BatchItem(batch);
                LoadDetailFromReader(item,idr, context);
                batch.ModiItems.Add(item);
            }
            idr.Close() ;
        }
        private static void LoadMainFromReader(Batch batch, System.Data.IDataReader idr)
        {
            // The ID is set only when column 0 is non-null and passes IsGuidString; otherwise the
            // new batch keeps Guid.Empty.
            if(!idr.IsDBNull(0) && Fetch.Common.PowerTools.IsGuidString(idr.GetString(0) ) ) batch.ID = new Guid(idr.GetString(0));
            if(idr.IsDBNull(1)) batch.Name = "";
            else batch.Name = idr.GetString(1).Trim() ;
            // A null condition becomes an empty Expression, and non-null text is trimmed before
            // the Expression is built.
            if(idr.IsDBNull(2)) batch.Where = new Salary.Common.Expression.Expression("") ;
            else batch.Where = new Salary.Common.Expression.Expression(idr.GetString(2).Trim() );
        }
        public static Batch SearchByID(Guid id, Context context)
        {
            Batch batch = new Batch() ;
            context.ExecuteReader("select id,name,batch_where from Batch where id=" + context.db.DBString(id));
            System.Data.IDataReader idr =  context.Reader ;
            if(idr.Read())
            {
                LoadMainFromReader(batch, idr);
                // LoadDetail opens its own reader through the same context, so this reader is
                // closed first.
                idr.Close() ;
                LoadDetail(batch, context );
                EtypeSelection es = new EtypeSelection(batch, context);

                return batch;
            }
            else
            {
                idr.Close();
                // A missing row yields null rather than an empty batch, so callers must check the
                // result.
                return null;
            }
        }
        public static bool Update(Batch batch, Context context)
        {
            // Throws instead of writing when there is no transaction, so the delete and reinsert
            // of item rows below always run inside one.
            if(context.Transaction == null ) throw new System.ArgumentException("执行此命令必须提供支持事务的数据库联接");
            string sqlStatement ;
            // Returns false and writes nothing when the ID check fails.
            if(!Fetch.Common.PowerTools.IsGuidString(batch.ID.ToString()  )) return false;

            sqlStatement = string.Format("update Batch set id={0},name={1},batch_where={2} where id={0}",
                context.db.DBString(batch.ID) , context .db.DBString (batch.Name ), context.db.DBString (batch.Where.Exp ));
            context.ExecuteNonQuery(sqlStatement );

            // Every stored item row is deleted and then reinserted from ModiItems, so the table
            // ends up mirroring the list exactly. For three items the sort values become 0, 1 and
            // 2. An empty list leaves the batch with no item rows.
            sqlStatement ="delete from BatchItems where batch_id=" + context.db.DBString (batch.ID);
            context.ExecuteNonQuery(sqlStatement );

            if(batch.ModiItems.Count  > 0)
            {
                sqlStatement = "insert into BatchItems(batch_id,batch_items_fld,batch_items_expression,batch_items_sort)values({0},{1},{2},{3})";
                for(int i=0;i<batch.ModiItems.Count;i++)
                {
                    string sql = string.Format(sqlStatement, 
                        context.db.DBString (batch.ID) ,
                        context.db.DBString (batch.ModiItems[i].ItemField.FieldName),
                        context.db.DBString (batch.ModiItems[i].ItemExpression.Exp  ),
                        context.db.DBString (i)) ;
                    context.ExecuteNonQuery (sql );
                }
            }

            // The EtypeSelection is saved last, after the main row and the item rows have been
            // written.
            batch.ES.SaveToDB(batch, context );

            return true;
        }
        public static bool Insert(Batch batch, Context context)
        {
            if(context.Transaction == null ) throw new System.ArgumentException("执行此命令必须提供支持事务的数据库联接");
            string sqlStatement ;
            // This check uses the incoming ID, which is then overwritten just below.
            if(!Fetch.Common.PowerTools.IsGuidString(batch.ID.ToString()  )) return false;

            //为batch关联一个新的ID
            batch.ID  = System.Guid.NewGuid();

            sqlStatement = string.Format("insert into Batch (id,name,batch_where) values({0},{1},{2})",
                context.db.DBString(batch.ID) ,context .db.DBString (batch.Name ), context.db.DBString (batch.Where.Exp ));
            context.ExecuteNonQuery(sqlStatement );

            if(batch.ModiItems.Count  > 0)
            {
                sqlStatement = "insert into BatchItems(batch_id,batch_items_fld,batch_items_expression,batch_items_sort)values({0},{1},{2},{3})";
                for(int i=0;i<batch.ModiItems.Count;i++)
                {
                    string sql = string.Format(sqlStatement, 
                        context.db.DBString (batch.ID) ,
                        context.db.DBString (batch.ModiItems[i].ItemField.FieldName),
                        context.db.DBString (batch.ModiItems[i].ItemExpression.Exp  ),
                        context.db.DBString (i)) ;
                    context.ExecuteNonQuery (sql );
                }
            }

            batch.ES.SaveToDB(batch, context );



            return true;
        }

        public static bool Delete(Batch batch, Context context)
        {
            // An empty ID returns false without running any statement; otherwise only the Batch
            // row is deleted here.
            if(batch.ID == System.Guid.Empty)
            {
                return false ;
            }

            context .ExecuteNonQuery ("Delete from Batch where id=" + context.db.DBString (batch.ID));
            return true ;
        }
        /// <summary>
        /// Only Id and Name are read, so each returned batch has an empty condition and no items,
        /// and BatchList.Add skips any ID it already holds.
        /// </summary>
        public static BatchList GetAllBatch(Context context)
        {
            string strQuery ;
            strQuery = "select Id,Name from batch";
            context.ExecuteReader(strQuery);
            BatchList list = new BatchList() ;
            while(context.Reader .Read())
            {
                list.Add( GetBatch(context.Reader ) );
            }
            context.Reader .Close() ;
            return list ;
        }
        static private Batch GetBatch(System.Data.IDataReader idr)
        {
            Batch batch = new Batch();
            // Name is read only when the ID column is non-null. new Guid throws FormatException on
            // malformed text, unlike LoadMainFromReader, which checks the text first.
            if(!idr.IsDBNull(0))
            {
                batch.ID = new Guid(idr.GetString(0));
                if(!idr.IsDBNull(1)) batch .Name =idr.GetString(1);
            }
            return batch ;
        }

        public static bool BatchNameEqual(string batchName, Context context)
        {
            // Returns true when at least one Batch row has exactly this name.
            object objValue = context.ExecuteScalar ("select count(*) from Batch where name=" + context .db .DBString (batchName));
            if (System.Convert.ToInt16 (objValue) > 0) return true;
            else return false;
        }

    }
}
