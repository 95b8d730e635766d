/*
 * Holds one batch definition: a name, a description, a filter expression, an ordered list of field
 * assignments and a category selection that is created on first use. Storage is handed to
 * BatchDataAccess. SaveAsNew inserts, SaveAsOld updates and Delete removes, and each passes the
 * caller's Context. The IEtypeObject members give the selection its key value (ID), its key column
 * name and its table name, so the saved selection is tied to the batch ID.
 */
namespace Salary.DataModi.Batch
{
	using System;
	using System.Collections;
	using Salary.Common.Expression;
	using Salary.Common.Context;
	using Salary.Common.Etype;

	/// <summary>
	/// Batch 的摘要说明。
	/// </summary>
	[Serializable()]
	public class Batch: CollectionBase,IEtypeObject
	{
		private EtypeSelection _es;
		public Batch()
		{
		}
		#region Batch Attribute
		/// <summary>
		/// 自动生成 id
		/// </summary>
		private Guid id = Guid.Empty;
		/// <summary>
		/// 批次名称
		/// </summary>
		private string name = "";
		/// <summary>
		/// 批次过滤条件
		/// </summary>
		private Expression where = new Expression();
		private string _desc="";
		private BatchItemList _items = new BatchItemList();

		public Guid ID 
		{
			get{ return id; }
			// The value is stored only when IsGuidString accepts its string form; otherwise the
			// previous ID stays in place.
			set{ if(Fetch.Common.PowerTools.IsGuidString(value.ToString())) id = value; }
		}

		public string Name
		{
			get{ return name; }
			set
			{
				name=value;
			}
		}

		public Expression Where
		{
			set{ where = value; }
			get{  return where; }
		}
		public string Desc
		{
			get
			{
				return _desc;
			}
			set
			{
				_desc=value;
			}
		}
		public BatchItemList ModiItems 
		{
			get{ return _items; }
			set{_items = value;}
		}
		
		public string Display 
		{
			get{  return Name; } 
		}
            
		#endregion

		#region DataOperation
		public bool SaveAsOld(Context context)
		{
			return BatchDataAccess.Update(this,context);
		}
		public bool SaveAsNew(Context context)
		{
			return BatchDataAccess.Insert(this,context);
		}
		/// <summary>
		/// Nothing is copied: ID is cleared on this same instance and that instance is returned, so
		/// the caller's object and the result are one object.
		/// </summary>
		public Batch CloneAsNew(Context context)
		{
			ID = Guid.Empty;
			return this;
		}

		public bool Delete(Context context)
		{
			return BatchDataAccess.Delete(this,context);
		}
		#endregion

		#region IEtype
		public EtypeSelection ES 
		{
			get
			{
				// Created on first read with the "*0" argument, so Insert and Update can call
				// ES.SaveToDB without a null check.
				if (_es == null)
				{
					_es = new EtypeSelection(this , "*0");
				}
				return _es;
			}
			set
			{
				_es=value;
			}
		}

		public object KeyValue 
		{
			get{return ID;}
		}
		public string KeyFieldName 
		{
			get{return "batch_id";}
		}
		public  string TableName 
		{
			get{return "BatchEtype";}
		}
		/// <summary>
		/// Both Targets and Description return null, so callers going through IEtypeObject must
		/// handle null.
		/// </summary>
		public Salary.Common.Field.DataFieldCollection  Targets
		{
			get
			{
				return null;
			}
		}

		public string Description
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
}
