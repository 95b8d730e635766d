/*
 * Describes one import definition: a list of items, each mapping a source column to a target
 * field, plus an id, name, owner and description. CheckTarget decides which table category the
 * whole import writes to and stores it in Target. Executors call GetFieldDetail first, so each
 * item's Target carries the field details that CheckTarget reads. Serialization is custom: the
 * item list is marked NonSerialized, GetObjectData writes it explicitly, and the serialization
 * constructor reads it back, with Target stored as an int.
 */
using System;
using System.Data;

namespace Salary.DataModi.Import
{
	[Serializable]
	public class Import : DataModiBase, Common.Etype.IEtypeObject, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Kept out of default field serialization; GetObjectData writes it under "Items" instead.
		/// </summary>
		[NonSerialized]
		private ImportItemList items=new ImportItemList();
		private Guid _id;
		private string _name="";
		private string _owner="";
		private bool _allowMulti=false;
		private string _desc;
		private Common.Etype.EtypeSelection _es;
		public Import()
		{
			
		}

		public ImportItemList Items
		{
			get{return items;}
			set{items=value;}
		}
		public Guid ID
		{
			get{return _id;}
			set{_id=value;}
		}
		public string Name
		{
			get{return _name;}
			set{_name=value;}
		}
		public string Owner
		{
			get {return _owner;}
			set {_owner=value;}
		}
		public bool AllowMulti
		{
			get{return _allowMulti;}
			set{_allowMulti=value;}
		}
		public string Desc
		{
			get{return _desc;}
			set{_desc=value;}
		}
		public Common.Etype.EtypeSelection ES
		{
			get
			{
				// Created on first read, so a definition without a stored selection still has one.
				if(_es==null)_es=new Common.Etype.EtypeSelection(this,"*0");
				return _es;
			}
			set{_es=value;}
		}
		#region IEtypeObject 成员

		public string TableName
		{
			get {return "ImportEtype";}
		}

		public string KeyFieldName
		{
			get {return "import_id";}
		}

		public object KeyValue
		{
			get {return _id;}
		}

		#endregion
		/// <summary>
		/// Returns true only when one table category can serve every item. In the first pass, while
		/// Target is still undefined, the first non-key item mapped to exactly one table fixes it.
		/// Any later non-key item whose main table differs must list Target among its tables. For
		/// example, Target becomes Person from a Person-only item, and an item mapped to
		/// [Department, Person] is then accepted. The second pass applies the same test to every
		/// multi-table item. If Target is still undefined, for example because every item is a key
		/// or multi-table item, the result is false.
		/// </summary>
		public bool CheckTarget()
		{
			foreach(ImportItem item in Items)
			{
				if(!item.IsKey)
				{
					if(Target==Common.Field.DataTableCategoryEnum.Undefined)
						if(item.Target.Tables.Length==1)
							Target=item.Target.Table.Category;
					if(item.Target==null)return false;
					if(Target!=Common.Field.DataTableCategoryEnum.Undefined && Target!=item.Target.Table.Category)
					{
						int i;
						for(i=0;i<item.Target.Tables.Length;i++)
						{
							if(Target==item.Target.Tables[i].Category)break;
						}
						if(i==item.Target.Tables.Length)
							return false;
					}
				}

			}
			if(Target!=Common.Field.DataTableCategoryEnum.Undefined)
			{
				foreach(ImportItem item in Items)
				{
					if(item.Target.Tables.Length>1)
					{
						int n;
						for(n=0;n<item.Target.Tables.Length;n++)
						{
							if(item.Target.Tables[n].Category==Target)break;
						}
						if(n==item.Target.Tables.Length)
							return false;
					}
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Replaces each item's Target with the dictionary field for the given etype, time and
		/// context.
		/// </summary>
		public void GetFieldDetail(Common.Etype.EtypeData etype,Common.Time.TimeScope time,Common.Context.Context context)
		{
			foreach(ImportItem item in Items)
				item.Target=DataConfig.Field.FieldDictionary.GetField(item.Target,etype,time,context);
		}
		#region ISerializable 成员

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("Items",items);
			info.AddValue("Target",(int)Target);

			info.AddValue("ID",ID);
			info.AddValue("Name",Name);
			info.AddValue("Owner",Owner);
			info.AddValue("Desc",Desc);
			info.AddValue("AllowMulti",AllowMulti);
		}
		public Import(System.Runtime.Serialization.SerializationInfo serializationInfo,System.Runtime.Serialization.StreamingContext context)
		{
			Target=(Common.Field.DataTableCategoryEnum)serializationInfo.GetInt32("Target");

			ID=new Guid(serializationInfo.GetString("ID"));
			Name=(string)serializationInfo.GetString("Name");
			Owner=(string)serializationInfo.GetString("Owner");
			Desc=(string)serializationInfo.GetString("Desc");
			AllowMulti=serializationInfo.GetBoolean("AllowMulti");

			object temp= (ImportItemList)serializationInfo.GetValue("Items",Type.GetType("Salary.DataModi.Import.ImportItemList"));
			this.items=(ImportItemList)temp;

		}

		#endregion
        /// <summary>
        /// Returns the first item whose target field name matches, or null.
        /// </summary>
        public ImportItem SearchItemByName(string fieldName)
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].Target.FieldName == fieldName)
                    return items[i];
            return null;

        }
		/// <summary>
		/// Key items are left out.
		/// </summary>
		public override Common.Field.DataFieldCollection AccessFields 
		{
			get
			{
				Common.Field.DataFieldCollection fs=new Common.Field.DataFieldCollection();
				for(int i=0;i<Items.Count;i++)
				{
					if(!Items[i].IsKey)
						fs.Add(Items[i].Target);
				}
				return fs;
			}
		}
	}
}
