/*
 * Loads, saves and deletes import definitions in the Import table through the Context's reader and
 * commands. List, SearchByID and SearchByOwner select the same seven columns in the same order and
 * map each row with LoadFromReader. The item list is stored as the text from
 * ImportItemList.ToString and parsed back with FromString. Insert and Update also hand the
 * definition to its ES for SaveToDB, and SearchByID loads extra settings through EtypeSelection.
 */
namespace Salary.DataModi.Import
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Text;
	using Salary.Common;
	using Salary.Common.Etype ;
	using Salary.Common.Context;
	using Salary.Common.Field;

	/// <summary>
	/// 导入工作数据存取类
	/// </summary>
    public  class ImportDataAccess
	{
		static ImportDataAccess()
		{

		}

		/// <summary>
		/// 工具函数：将datareader中的数据转入到数据实体对象中
		/// </summary>
		/// <param name="import">需要接收数据的工作</param>
		/// <param name="idr">存放数据的idatareader</param>
		private static void LoadFromReader(Import import, IDataReader idr)
		{
			import.Items = new ImportItemList();
			import.ID = new Guid(idr.GetString(0).Trim());  //导入标识

			// Column positions follow the select lists below: 0 ID, 1 name, 2 target, 3 items, 4
			// owner, 5 allow_multi, 6 desc, so changing a select list means changing these
			// indexes. Null text columns become empty strings and a null target becomes Unknown.
			// The ID column is read without a null check, so every row needs one.
			if (idr.IsDBNull(1)) 
                import.Name ="";
			else
                import.Name = idr.GetString(1).Trim();  //导入对象名称

			if (idr.IsDBNull(2)) //导入目标对象
                import.Target =DataTableCategoryEnum.Unknown;
			else
                import.Target = (DataTableCategoryEnum)idr.GetInt32(2);

			// Items was already replaced by a fresh list above, so a null column leaves it empty.
			// Otherwise FromString parses the stored "column=field(k)|..." text.
			if (idr.IsDBNull(3)) //包含的成员
                import.Items.Clear();
			else
                import.Items.FromString(idr.GetString(3).Trim());

			if (idr.IsDBNull(4)) //导入的拥有者
                import.Owner ="";
			else
                import.Owner = idr.GetString(4).Trim();
			
			// A null allow_multi leaves AllowMulti at whatever value the new Import holds.
			if (!idr.IsDBNull(5))
                import.AllowMulti = idr.GetBoolean(5);
			
			if (idr.IsDBNull(6)) //传入的文件名
                import.Desc = "";
			else
                import.Desc = idr.GetString(6).Trim();
		}

		/// <summary>
		/// 返回全部的导入对象
		/// </summary>
		/// <returns>系统中定义的导入对象的数组</returns>
		public static Import[] List(Context context)
		{
			// With no rows the result is an empty array.
			ArrayList imports= new ArrayList();
				
			context.ExecuteReader("select Import_id,Import_name,import_target,Import_Items,Import_owner,allow_multi,Import_desc from Import ");
			IDataReader idr = context.Reader;
			
			while (idr.Read())
			{
				Import import= new Import();
				LoadFromReader( import, idr); 
				imports.Add(import);
			}
			
			idr.Close();

			return (Import[])imports.ToArray(typeof(Import));
		}
		/// <summary>
		/// 通过导入对象的标识返回对象实体
		/// </summary>
		/// <param name="id">对象标识</param>
		/// <returns>返回有关导入对象的实例</returns>
        /// <seealso cref="Salary.DataModi.Import.Import"/>
		public static Import SearchByID(Guid id,Context context )
		{
			Import import= new Import();
			
			// The GUID is passed as text through DBString, matching how Insert and Update write
			// import_id.
			context.ExecuteReader("select Import_id,Import_name,import_target,Import_Items,Import_owner,allow_multi,Import_desc from Import where Import_id="+context.db.DBString(id.ToString()) );
			IDataReader idr = context.Reader;
			
			// The reader is closed before EtypeSelection runs with the same context. A null return
			// means no definition has that ID.
			if (idr.Read()) 
			{
				LoadFromReader(import, idr); 
				idr.Close();
                // 读取附加属性
				new EtypeSelection(import,context);
				return (import); //有数据，返回对象实体
			}
			else 
			{
				idr.Close();
				return null; //无数据返回Null
			}
		}

		/// <summary>
		/// 按拥有者来返回特定的导入对象
		/// </summary>
		/// <param name="owner">拥有者</param>
		/// <returns>导入对象的集合</returns>
        /// <seealso cref="Salary.DataModi.Import.Import"/>
		public static Import[] SearchByOwner(string owner,Context context )
		{
			ArrayList imports= new ArrayList();
			// The owner is compared as stored; Insert stores the login name in this column.
			context.ExecuteReader("select Import_id,Import_name,import_target,Import_Items,Import_owner,allow_multi,Import_desc from Import where Import_owner="+context.db.DBString(owner) );

			IDataReader idr = context.Reader;
			while (idr.Read())
			{
				Import import= new Import();
				
				LoadFromReader(import, idr); 

				imports.Add(import);
			}
			
			idr.Close();
            return (Import[])imports.ToArray(typeof(Import)); 
		}

		/// <summary>
		/// 更新导入对象的方法，在ID为null亦无数据相符的情况下返回假
		/// </summary>
		/// <param name="import">要更新的导入对象实体</param>
		/// <returns>如果执行成功传回</returns>
        /// <seealso cref="Salary.DataModi.Import.Import"/>
        public static bool Update(Import import, Context context)
		{
			// An empty ID is refused before any SQL runs. Any other ID returns true whether or not
			// a row matched. import_owner is not in the SET list, so the stored owner stays.
			if (import.ID == Guid.Empty) return false;
			string sqlString = "update import set import_id={0},import_name={1},import_target={2},import_items={3},allow_multi={4},import_desc={5} where import_id={0}";
			string newSqlString =String.Format(sqlString ,
				context.db.DBString(import.ID.ToString()),
				context.db.DBString(import.Name),
				context.db.DBString((int)import.Target),
				context.db.DBString(import.Items.ToString()),
				context.db.DBString(import.AllowMulti),
				context.db.DBString(import.Desc)
				);
			context.ExecuteNonQuery(newSqlString);
			import.ES.SaveToDB(import,context);
			return true;
		}

		/// <summary>
		/// 插入一新的导入对象
		/// </summary>
		/// <param name="import">导入对象实体</param>
		/// <returns>成功返回真，否则假</returns>
        /// <seealso cref="Salary.DataModi.Import.Import"/>
        public static bool Insert(Import import, Context context)
		{
			import.ID = Guid.NewGuid(); // 产生一个新的标识
			
			// The ID assigned just above replaces any ID the definition already had. The owner
			// column takes the current login name, not import.Owner.
			string sqlString = "insert into Import (import_id,import_name,import_target,import_items,import_owner,allow_multi,import_desc) values({0},{1},{2},{3},{4},{5},{6})";
			string newSqlString =String.Format(sqlString ,
				context.db.DBString(import.ID.ToString()),
				context.db.DBString(import.Name),
				context.db.DBString((int)import.Target),
				context.db.DBString(import.Items.ToString()),
				context.db.DBString(context.Logon.LoginName),
				context.db.DBString(import.AllowMulti),
				context.db.DBString(import.Desc)
				);
			
			context.ExecuteNonQuery(newSqlString);
			import.ES.SaveToDB(import,context);

			return true;
		}

		/// <summary>
		/// 从数据库中删除一个导入对象
		/// </summary>
		/// <param name="import">要求删除的对象实体</param>
		/// <returns>成功返回真，不成功返回假</returns>
        /// <seealso cref="Salary.DataModi.Import.Import"/>
        public static bool Delete(Import import, Context context)
		{
			// Returns true whether or not a row was deleted.
			context.ExecuteNonQuery("Delete from Import where import_id="+context.db.DBString(import.ID.ToString()));
			return true;
		}
	}
}
