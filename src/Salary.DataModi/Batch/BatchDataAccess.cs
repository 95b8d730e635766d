/*
 * Reads and writes batches with SQL text built by joining values passed through
 * context.db.DBString, and it reads through the Context's single Reader. SearchByID loads the
 * header row, closes the reader and then loads the items and the category selection. Insert and
 * Update both need a transaction on the context. They write the header, write every item row with
 * its list position as the sort key, and then save the selection.
 */
namespace Salary.DataModi.Batch {
	using System;
	using System.Data;
	using System.Text;

	using Salary.Common.Field;
	using Salary.Common.Expression;
	using Salary.Common.Context;
	using Salary.Common.Etype;
	public class BatchDataAccess {
		static BatchDataAccess()
		{
		}
		#region 新批次
		/// <summary>
		/// Column 0 is the field name, which is looked up as a DataField by name; a null name gives
		/// an empty DataField. Column 1 is the expression text, and null becomes "".
		/// </summary>
		private static void LoadDetailFromReader(BatchItem item,IDataReader idr,Context context)
		{
			if (!idr.IsDBNull(0))
			{
				item.ItemField = (new DataFieldManager(context)).GetFieldByName(idr.GetString(0).Trim());
			}
			else
			{
				item.ItemField = new DataField();
			}
			if (!idr.IsDBNull(1))
				item.ItemExpression.Exp = idr.GetString(1);
			else
				item.ItemExpression.Exp="";

		}
		/// <summary>
		/// Rows come back ordered by batch_items_sort, which Insert and Update set to the list
		/// index, so the saved order is restored. BatchItemList.Add drops a row whose field name
		/// repeats an earlier row's.
		/// </summary>
		public static void LoadDetail(Batch batch , Context context)
		{          
			context.ExecuteReader("select batch_items_fld,batch_items_expression from BatchItems where batch_id=" 
				+context.db.DBString(batch.ID) + " order by batch_items_sort");
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				BatchItem batchItem = new BatchItem(batch);
				LoadDetailFromReader(batchItem , idr , context);
				batch.ModiItems.Add(batchItem);
			}
			idr.Close();
		}
		    
		#endregion

		/// <summary>
		/// ID is set only when column 0 is a Guid string; otherwise the new Batch keeps Guid.Empty.
		/// </summary>
		private static void LoadMainFromReader(Batch batch , IDataReader idr)
		{
			if (!idr.IsDBNull(0) && Fetch.Common.PowerTools.IsGuidString(idr.GetString(0))) 
				batch.ID = new Guid(idr.GetString(0));
			if (!idr.IsDBNull(1)) 
				batch.Name = idr.GetString(1).Trim();
			else 
				batch.Name = "";
			if(!idr.IsDBNull(2))
				batch.Where = new Expression(idr.GetString(2).Trim());
			else 
				batch.Where = new Expression("");
		}

		public static Batch SearchByID (Guid id , Context context)
		{
			Batch batch = new Batch();
			context.ExecuteReader("select id,name,batch_where from Batch where id=" + context.db.DBString(id));
			IDataReader idr = context.Reader;
			if(idr.Read())
			{
				LoadMainFromReader(batch , idr);
				// The reader has to be closed before LoadDetail, because LoadDetail runs another
				// query through the same context.
				idr.Close();
				LoadDetail(batch , context);

				new EtypeSelection(batch , context);
				return batch;
			}
			else //没有符合要求的数据
			{
				idr.Close();
				// Null means no Batch row has this id.
				return null;
			}
		}

	
		public static bool Update (Batch batch , Context context)
		{
			// Throws when there is no transaction, so the header write, the item delete and
			// reinsert, and the selection save all run inside one transaction.
			if(context.Transaction==null)
				throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");
			if(!Fetch.Common.PowerTools.IsGuidString(batch.ID.ToString()))
			{
				return false;
			}
			
			// id is set to its own value, so only name and batch_where change.
			string sql=string.Format(
				"update Batch set id={0},name={1},batch_where={2} where id={0}",
				context.db.DBString(batch.ID),
				context.db.DBString(batch.Name),
				context.db.DBString(batch.Where.Exp));  
			context.ExecuteNonQuery(sql);

			//批次体
			sql="delete from BatchItems where batch_id="+context.db.DBString(batch.ID);  
			context.ExecuteNonQuery(sql);
            
			if(batch.ModiItems.Count>0)
			{
				sql="insert into BatchItems(batch_id,batch_items_fld,batch_items_expression,batch_items_sort)"
					+"values({0},{1},{2},{3})";
				for (int i=0;i<batch.ModiItems.Count;i++)
				{
					string strSql=string.Format(sql,
						context.db.DBString(batch.ID),
						context.db.DBString(batch.ModiItems[i].ItemField.FieldName),
						context.db.DBString(batch.ModiItems[i].ItemExpression.Exp),
						context.db.DBString(i)
						);
					context.ExecuteNonQuery(strSql);
				}
			}
			batch.ES.SaveToDB(batch , context);
    
			return true;
		}
		
		public static bool Insert (Batch batch , Context context)
		{
			if(context.Transaction == null)
				throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");
			if (!Fetch.Common.PowerTools.IsGuidString(batch.ID.ToString()))
			{
				return false;
			}
			// Every call assigns a fresh Guid, so inserting the same object twice creates two rows
			// with different ids.
			batch.ID = Guid.NewGuid();
	
			string sql=string.Format(
				"insert into Batch (id,name,batch_where) values({0},{1},{2})",
				context.db.DBString(batch.ID),
				context.db.DBString(batch.Name),
				context.db.DBString(batch.Where.Exp));        
			context.ExecuteNonQuery(sql);

			//批次体
			if(batch.ModiItems.Count>0)
			{
				sql="insert into BatchItems(batch_id,batch_items_fld,batch_items_expression,batch_items_sort)"
					+"values({0},{1},{2},{3})";
				for (int i=0;i<batch.ModiItems.Count;i++)
				{
					string strSql=string.Format(sql,
						context.db.DBString(batch.ID),
						context.db.DBString(batch.ModiItems[i].ItemField.FieldName),
						context.db.DBString(batch.ModiItems[i].ItemExpression.Exp),
						context.db.DBString(i)
						);
					context.ExecuteNonQuery(strSql);
				}
			}
			batch.ES.SaveToDB(batch , context);
    
			return true;
		}
		public static bool Delete(Batch batch , Context context)
		{
			// Returns false for Guid.Empty without running any SQL; otherwise it runs a delete on
			// the Batch table only.
			if(batch.ID==Guid.Empty) return false;
			string strSql="Delete from Batch where id=" + context.db.DBString(batch.ID);
			context.ExecuteNonQuery(strSql);
            
			return true;
		}


		/// <summary>
		/// Fills only id and name, and leaves Where, the items and the selection unloaded; use
		/// SearchByID to get a complete batch.
		/// </summary>
		public static BatchList GetAllBatch(Context context)
		{
			string strSql="select Id,Name from batch";
			context.ExecuteReader(strSql);
			BatchList  batchList =new BatchList();

			while(context.Reader.Read())
			{
				batchList.Add(GetBatch(context.Reader));
			}
			context.Reader.Close();
			return batchList;
		}
		private static Batch GetBatch(IDataReader idr)
		{
			Batch batch =new Batch();
			if(!idr.IsDBNull(0))
			{
				// A non-null id that is not a valid Guid string makes the Guid constructor throw a
				// FormatException.
				batch.ID = new Guid(idr.GetString(0));
				if (!idr.IsDBNull(1))
				{
					batch.Name = idr.GetString(1);
				}
			}
			return batch;
		}
		/// <summary>
		/// True when at least one Batch row has exactly this name; the count is converted with
		/// Convert.ToInt16.
		/// </summary>
		public static bool BatchNameEqual(string batchName , Context context)
		{
			object count;
			count=context.ExecuteScalar("select count(*) from Batch where name=" + context.db.DBString(batchName));
			if(Convert.ToInt16(count)>0)
				return true;
			else 
				return false;
		}



	}
}
