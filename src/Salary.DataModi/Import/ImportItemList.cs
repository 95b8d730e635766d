/*
 * Holds the ImportItems of one import definition, keeping at most one item per target field name
 * through Add. It converts the list to and from a single "column=field|..." string, used both for
 * the Import table and for serialization. ToArray and ToKeyArray return arrays in list order, the
 * latter with only key items.
 */
namespace Salary.DataModi.Import
{
	using System;
	using System.Data;
	using Salary.DataAccess;
	using Salary.Common.Field;
	using Salary.DataConfig.Field;
	using System.Collections;
	using System.Runtime.Serialization;

	/// <summary>
	/// ImportItemList 表示有关特定的一部分 ImportItem 的集合。
	/// </summary>
	[Serializable()]
	public class ImportItemList:CollectionBase,ISerializable
	{
        #region ctors

        public ImportItemList()
        {
        }

        protected ImportItemList(SerializationInfo serializationInfo, StreamingContext context)
        {
            // A missing or empty stored string leaves the list empty.
            string value = serializationInfo.GetString( "value" );
            if (value != string.Empty && value != null)
            {
                this.FromString( value );
            }
        }

        #endregion

        /// <summary>
        /// 访问成员数组行为方式;返回特定索引的部件
        /// </summary>
        public ImportItem this[int index] 
		{
			get
			{
				return (ImportItem)this.List[index];
			}
			set
			{
				this.List[index] = value;
			}
		}

		/// <summary>
		/// 特定的一部分集合中添加一个ImportItem对象。
		/// </summary>
		/// <param name="value">要添加到集合的 Import 对象。</param>
		public int Add(ImportItem value) 
		{

			// Duplicates are judged by Target.FieldName, so a second column mapped to the same
			// field returns -1 and is not added.
			if (this.Contains(value))
			{
				//已存在，离开
				return -1;
			}
			else
				return (this.List.Add(value));
		}

		/// <summary>
		/// 将一个 Import 项插入到当前的导入项集合的特定索引处。
		/// </summary>
		/// <param name="index">当前的导入项集合内从零开始的索引，value 应在该处插入。</param>
		/// <param name="value">要插入到当前的导入项集合中的 Import 项。</param>
		public void Insert(int index, ImportItem value) 
		{
			// This check goes through the inner list, which compares by Equals. ImportItem does
			// not override Equals, so only the same instance is refused, unlike in Add.
			if (!this.List.Contains(value))
			{
				this.List.Insert(index, value);
			}
			
		}

        // 从集合中删除指定对象
        public void Remove(ImportItem obj) 
        {
			// Only the first item with the same field name is removed; with no match the list is
			// unchanged.
			for ( int i = 0; i < this.Count; i++ )
			{
				if ( this[i].Target.FieldName ==
					obj.Target.FieldName ) 
				{
					this.List.RemoveAt(i);
					return;
				}
			}
        }
		

        /// <summary>
        /// 查找某一ImportItem元素是否存在于导入项目集合里面
        /// </summary>
        /// <param name="value">value为ImportItem类型的值</param>
        /// <returns>有则返回true,否则返回false</returns>
        public bool Contains(ImportItem value) 
        {
			for (int i=0;i<this.Count;i++)
			{
				if ( this[i].Target.FieldName == value.Target.FieldName ) 
				{
					return true;
				}
			}
			
			return false;
		}

        /// <summary>
        /// 返回对象的模型字符串 
        /// </summary>
        /// <returns>以名字计算模型字符串</returns>
		public override string ToString() 
		{
			// Items are joined with "|" and no trailing separator; an empty list gives "".
			string retValue = "";
			foreach (ImportItem oo in this)
			{
				if (retValue != "")
					retValue += "|";
				retValue += oo.ToString();
			}
			
			return retValue;
		}

        /// <summary>
        /// 将模型字符串转换为ImportItem对象
        /// </summary>
        /// <param name="value">模型字符串</param>
		public void FromString(String value) 
		{
			// The list is cleared first, so existing items are always replaced, even when the
			// input is null or empty.
			this.Clear();
			if(value==null || value==String.Empty) return; 
            
			// Empty pieces are skipped, and each remaining piece needs exactly one "=" to become
			// an item. "Col1=FieldA(k)|Col2=FieldB" gives Col1 as a key item for FieldA and Col2
			// as a plain item for FieldB. Column or field names holding "|" or "=" therefore do
			// not survive a round trip.
			string[] items = value.Split("|".ToCharArray());
			for (int i=0;i<items.Length;i++)
			{
				if (items[i]!=String.Empty)
				{
					ImportItem oo = new ImportItem();
					String[] s = items[i].Split("=".ToCharArray());
					if (s.Length==2)
					{
						oo.ColName = s[0];
						oo.Target = new Field();
						// Replace removes every "(k)" in the field text, not only the suffix.
						if (s[1].EndsWith("(k)"))
						{
							oo.IsKey  = true;
							s[1] = s[1].Replace("(k)","");
						}
						oo.Target.FieldName = s[1];
						
						//添加
						this.Add(oo);
					}
				}
			}
			
		}
		
        /// <summary>
        /// 返回由当前成员构成的ImportItem数组
        /// </summary>
        /// <returns>用ImportItem构成的分配组</returns>
		public ImportItem[] ToArray()
		{
			
			// The array is new, but its items are the same objects held in the list.
			ImportItem[] rt = new ImportItem[this.Count];

			for (int i =0;i<rt.Length;i++)
			{
				rt[i] = this[i];
			}
			return rt;
		}

        /// <summary>
        /// 返回Key属性为真的Import对象分配组。
        /// </summary>
        /// <returns>用ImportItem构成的分配组</returns>
		public ImportItem[] ToKeyArray()
		{
			ArrayList rt = new ArrayList();

			for ( int i = 0; i < this.List.Count; i++ )
			{
				if (this[i].IsKey)
				{
					rt.Add(this.List[i]);
				}
			}
			return (ImportItem[])rt.ToArray(typeof(ImportItem));
		}
        #region ISerializable

		/// <summary>
		/// 系统根据此方法把member对象转化信息存储于SerializationInfo中
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
        public void GetObjectData(SerializationInfo info,StreamingContext context)
		{
			// Serialization stores only the ToString text under "value", which the protected
			// constructor parses back.
			info.AddValue("value",this.ToString());
		}

        #endregion
	}
}
