/*
 * Holds one import definition: its identity, owner, notes, the items that map imported columns to
 * data fields, and the table category it writes to. CheckTarget settles that category from the
 * non-key items and confirms the items can be stored in it. GetFieldDetail swaps each item's field
 * for a detailed one for a given employee group and time, and AccessFields exposes the non-key
 * fields. Custom serialization writes the items, target and scalar properties by name, and the
 * serialization constructor reads them back, so the item list still travels although its field is
 * marked NonSerialized.
 */
using System;
using Salary.Common.Etype;
using Salary.Common.Field;
using Salary.DataAccess;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataConfig.Field;
using Salary.Purview;
using Salary.Common.ExecuteInfo;
using Salary.Common.Enum;
using Fetch.Common;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace Salary.DataModi.Import
{
	/// <summary>
	/// 数据导入类
	/// </summary>
	[Serializable]
	public class Import : DataModiBase , IEtypeObject , ISerializable
	{
		private Guid _id;
		private string _desc;
		private EtypeSelection _es;
		/// <summary>
		/// Skipped by field-based serialization, but GetObjectData adds it explicitly under
		/// "Items".
		/// </summary>
		[NonSerialized]
		private ImportItemList items = new ImportItemList();

		private string _name = "";
		private string _owner = "";
		private bool _allowMulti = false;
		/// <summary>
		/// 构造器
		/// </summary>
		public Import()
		{
		}

		/// <summary>
		/// 数据导入每列数据类别
		/// </summary>
		public ImportItemList Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
			}
		}

		public Guid ID//数据导入标识
		{
			get
			{		
				return _id ;
			}
			set
			{		
				_id = value;
			}
		}
		/// <summary>
		/// 名称
		/// </summary>
		public string Name
		{
			get
			{		
				return _name ;
			}
			set
			{		
				_name = value;
			}
		}
		/// <summary>
		/// 所有者，权限用，系统编写者写'${System}'
		/// </summary>
		public string Owner
		{
			get
			{		
				return _owner ;
			}
			set
			{		
				_owner = value;
			}
		}
		/// <summary>
		/// 是否允许一个工号有多个考勤记录
		/// </summary>
		public bool AllowMulti
		{
			get
			{		
				return _allowMulti ;
			}
			set
			{		
				_allowMulti = value;
			}
		}
		/// <summary>
		/// 备注
		/// </summary>
		public string Desc
		{
			get
			{		
				return _desc ;
			}
			set
			{		
				_desc = value;
			}
		}
		/// <summary>
		/// 人员组间关系
		/// </summary>
		public EtypeSelection ES
		{
			get
			{
				// Created on first read with the "*0" selection; a null assigned through the
				// setter is replaced again on the next read.
				if (_es == null)
				{
					_es = new EtypeSelection(this,"*0");
				}
				return _es;
			}
			set
			{
				_es = value;
			}
		}



		/// <summary>
		/// 返回目标表名
		/// </summary>
		public string TableName
		{
			get
			{
				return "ImportEtype";
			}
		}
		/// <summary>
		/// 返回该对象的键域名，一般来说是数据表中的域名
		/// </summary>
		public string KeyFieldName
		{
			get
			{
				return "import_id";
			}
		}
		/// <summary>
		/// 返回对象的键值，一般是唯一值
		/// </summary>
		public object KeyValue
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// 检查数据导入中的目标域没有重复
		/// </summary>
		/// <returns>是否有重复项</returns>
		public bool CheckTarget()
		{
			// First pass, over non-key items only: while Target is still Default, an item whose
			// field lives in exactly one table fixes Target to that table's category, and later
			// items must list Target among their tables. Example: item A in one table of category
			// X sets Target to X; item B in tables Y and X passes; item C only in Y returns false.
			foreach(ImportItem item in Items)
			{
				if(!item.IsKey)//如果不是关键字
				{
					//默认类别的第一个域设为本导入类型
					if(Target == DataTableCategoryEnum.Default 
						&& item.Target.Tables.Length == 1)
						Target = item.Target.Table.Category;
				
					if(item.Target == null)
						return false;

					if(Target != DataTableCategoryEnum.Default 
						&& Target != item.Target.Table.Category)
					{
						int i;
						for(i=0; i<item.Target.Tables.Length; i++)
							if(Target == item.Target.Tables[i].Category)
								break;

						if(i == item.Target.Tables.Length)
							return false;
					}
				}
			}

			// No non-key item lived in a single table, so no category could be chosen.
			if (Target == DataTableCategoryEnum.Default)
				return false;
			// Second pass includes key items: any item stored in several tables must offer one of
			// category Target.
			foreach(ImportItem item in Items)
			{
				if(item.Target.Tables.Length > 1)//如果可存于多表
				{
					int i;
					for(i=0; i<item.Target.Tables.Length; i++)
						if(item.Target.Tables[i].Category == Target)
							break;
					if(i == item.Target.Tables.Length)//如果不能存于目标表中
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 获得导入值的明细对象值
		/// </summary>
		/// <param name="etype"></param>
		/// <param name="time"></param>
		/// <param name="context"></param>
		public void GetFieldDetail(EtypeData etype,TimeScope time,Context context)
		{
			foreach(ImportItem item in Items)
			{
				// Each item's Target is replaced by the detailed field; the executor runs this
				// before rechecking the target and checking data.
				item.Target = FieldDictionary.GetField(item.Target,etype,time,context);
			}			
		}

		public void GetObjectData(SerializationInfo info,StreamingContext context)
		{
			info.AddValue("Items",items);
			// Target is stored as an int and cast back in the serialization constructor; the key
			// names here must match the ones read there.
			info.AddValue("Target",(int)Target);
			info.AddValue("ID",ID);
			info.AddValue("Name",Name);
			info.AddValue("Owner",Owner);			
			info.AddValue("Desc",Desc);
			info.AddValue("AllowMulti",AllowMulti);
		}
		public Import(SerializationInfo serializationInfo,StreamingContext context) 
		{
			Target = (DataTableCategoryEnum)serializationInfo.GetInt32("Target");
			ID = new Guid(serializationInfo.GetString("ID"));
			Name = serializationInfo.GetString("Name");
			Owner = serializationInfo.GetString("Owner");
			Desc = serializationInfo.GetString("Desc");
			AllowMulti = serializationInfo.GetBoolean("AllowMulti");
			object obj = serializationInfo.GetValue("Items",Type.GetType("Salary.DataModi.Import.ImportItemList"));
			items = (ImportItemList)obj;
		}

		/// <summary>
		/// Linear search returning the first item whose field name matches, or null. CheckData can
		/// rename fields (DeptName to DeptID, EtypeName to EtypeID), which changes later lookups.
		/// </summary>
		public ImportItem SearchItemByName(string fieldName)
		{
			for(int i=0;i<items.Count;i++)
				if(items[i].Target.FieldName == fieldName)
					return items[i];
			return null;
		}

		public override DataFieldCollection AccessFields
		{
			get
			{
				// Built anew on each read; key items are left out.
				DataFieldCollection coll = new DataFieldCollection();
				for(int i=0;i<Items.Count;i++)
				{
					if(!Items[i].IsKey)
						coll.Add(Items[i].Target);
				}
				return coll;
			}
		}
	}
}
