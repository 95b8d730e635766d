/*
 * Stores and loads Import definitions in the Import table. Each query selects the same seven
 * columns in the same order, and LoadFromReader reads them by position, so a column list and those
 * ordinals must change together. Mapping items are kept as the pipe-separated text of
 * ImportItemList. SearchByID builds an EtypeSelection after loading, while Update and Insert save
 * import.ES after writing the row.
 */
using System;
using System.Data;
using System.Collections;

using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.DataSqlHelper;
using Salary.Common.Field;
using Salary.Common.Time;

using Salary.DataConfig.Field;

using Fetch.Common;

namespace Salary.DataModi.Import
{
	public class ImportDataAccess
	{
		/// <summary>
		/// Column 0 is required and must parse as a Guid; other null text columns become empty
		/// strings, a null target becomes 0, and null items clear the list.
		/// </summary>
		private static void LoadFromReader( Import import, IDataReader idr )
		{
			import.Items = new ImportItemList();
			import.ID = new Guid( idr.GetString( 0 ).Trim() );
			if( !idr.IsDBNull( 1 ) )	import.Name = idr.GetString( 1 ).Trim();
			else						import.Name	= "";
			if( !idr.IsDBNull( 2 ) )	import.Target = (DataTableCategoryEnum)idr.GetInt32( 2 );
			else						import.Target = 0;
			if( !idr.IsDBNull( 3 ) )	import.Items.FromString( idr.GetString( 3 ).Trim() );
			else						import.Items.Clear();
			if( !idr.IsDBNull( 4 ) )	import.Owner = idr.GetString( 4 ).Trim();
			else						import.Owner		= "";
			// A null allow_multi leaves AllowMulti at whatever value the new Import starts with.
			if( !idr.IsDBNull( 5 ) )	import.AllowMulti	= idr.GetBoolean( 5 );
			if( !idr.IsDBNull( 6 ) )	import.Desc			= idr.GetString( 6 ).Trim();
			else						import.Desc			= "";
		}//LoadFromReader

		public static Import SearchByID( Guid id, Context context )
		{
			Import import = new Import();
			context.ExecuteReader( "select Import_id,Import_name,import_target,Import_Items,Import_owner,allow_multi,Import_desc from Import where Import_id=" + context.db.DBString( id.ToString() ) );
			IDataReader idr = context.Reader;
			// The reader is closed before EtypeSelection is built with the same context; when no
			// row matches, null is returned.
			if( idr.Read() )
			{
				LoadFromReader( import, idr );	
				idr.Close();
				new EtypeSelection( import, context );
				return import;
			}
			idr.Close();
			return null;
		}//SearchByID

		public static Import[] SearchByOwner( string owner, Context context )
		{
			ArrayList _importList = new ArrayList();
			context.ExecuteReader( "select Import_id,Import_name,import_target,Import_Items,Import_owner,allow_multi,Import_desc from Import where Import_owner=" + context.db.DBString( owner ) );
			IDataReader idr	= context.Reader;
			Import import;
			while( idr.Read() )
			{
				import = new Import();
				LoadFromReader( import, idr );
				_importList.Add( import );
			}//while
			idr.Close();
			// The type is looked up by its full name; if the class is renamed or moved,
			// Type.GetType returns null and ToArray throws.
			return (Import[])_importList.ToArray( Type.GetType( "Salary.DataModi.Import.Import" ) );
		}//SearchByOwner

		public static Import[] List( Context context )
		{
			ArrayList _importList = new ArrayList();
			context.ExecuteReader("select Import_id,Import_name,import_target,Import_Items,Import_owner,allow_multi,Import_desc from Import ");
			IDataReader idr	= context.Reader;
			Import _import;
			while( idr.Read() )
			{
				_import = new Import();
				LoadFromReader( _import, idr );
				_importList.Add( _import );
			}//while
			idr.Close();
			return (Import[])_importList.ToArray( Type.GetType( "Salary.DataModi.Import.Import" ) );
		}

		/// <summary>
		/// Guid.Empty marks an import that was never inserted, so false is returned and nothing is
		/// written. The owner column is not part of the update.
		/// </summary>
		public static bool Update( Import import, Context context )
		{
			if( import.ID == Guid.Empty ) return false;

			string sqlstr = "update import set import_id={0},import_name={1},import_target={2},import_items={3},allow_multi={4},import_desc={5} where import_id={0}";
			sqlstr = string.Format( sqlstr,
								context.db.DBString( import.ID.ToString() ),
								context.db.DBString( import.Name ),
								context.db.DBString( (int)import.Target ),
								context.db.DBString( import.Items.ToString() ),
								context.db.DBString( import.AllowMulti ),
								context.db.DBString( import.Desc ) );
			context.ExecuteNonQuery( sqlstr );
			import.ES.SaveToDB( import, context );
			return true;
		}//Update

		/// <summary>
		/// Always assigns a fresh Guid, replacing any existing ID, and records the current login as
		/// the owner.
		/// </summary>
		public static bool Insert( Import import, Context context )
		{
			import.ID = Guid.NewGuid();
			string sqlstr = "insert into Import (import_id,import_name,import_target,import_items,import_owner,allow_multi,import_desc) values({0},{1},{2},{3},{4},{5},{6})";
			sqlstr = string.Format( sqlstr,
									context.db.DBString( import.ID.ToString() ),
									context.db.DBString( import.Name ),
									context.db.DBString( (int)import.Target ),
									context.db.DBString( import.Items.ToString() ),
									context.db.DBString( context.Logon.LoginName ),
									context.db.DBString( import.AllowMulti ),
									context.db.DBString( import.Desc ) );
						
			context.ExecuteNonQuery( sqlstr );
			import.ES.SaveToDB( import, context );
			return true;
		}//Insert

		/// <summary>
		/// Only the Import row is deleted; import.ES is not touched here.
		/// </summary>
		public static bool Delete( Import import, Context context )
		{
			context.ExecuteNonQuery( "Delete from Import where import_id=" + context.db.DBString( import.ID.ToString() ) );
			return true;
		}//Delete
	}//End of Class ImportDataAccess
}//End of Namespace Salary.DataModi.Import
