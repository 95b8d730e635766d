/*
 * Describes how import columns map to target fields, and how that mapping is written as text.
 * ImportItem pairs a source column name with a target Field and a key flag, and exposes them
 * through ICommandColumn. ImportItemList keeps items unique by target field name in Add and
 * converts to and from text such as "A=Pay(k)|B=Tax". That text is what ImportDataAccess stores
 * and what serialization writes.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

using Fetch.Common;

using Salary.Common;
using Salary.Common.Field;
using Salary.Common.Etype;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.ExecuteInfo;
using Salary.Common.Exception;
using Salary.DataConfig.Field;

using Salary.DataAccess;
using Salary.DataAccess.Dept;
using Salary.DataAccess.Sect;
using Salary.DataAccess.Emp;

using Salary.Rule;
using Salary.Rule.Expression;

using Salary.SystemFramework;

using Salary.Purview;

namespace Salary.DataModi.Import
{
	public class ImportItem : ICommandColumn
	{
		public ImportItem() {}

		bool iskey = false;
		public bool IsKey
		{
			get{ return iskey; }
			set{ iskey = value; }
		}
		Field target;
		public Field Target
		{
			get{ return target; }
			set{ target = value; }
		}

		string colName;
		public string ColName
		{
			get{ return colName; }
			set{ colName = value; }
		}

		/// <summary>
		/// For example ColName "A", field "Pay" and a key flag give "A=Pay(k)"; Target must be set
		/// first.
		/// </summary>
		public override string ToString()
		{
			string str = colName + "=" + target.FieldName;
			if( iskey ) str += "(k)";
			return str;
		}

		public string ColumnName
		{
			get{ return ColName; }
			// Assignments are ignored; ColName is the only way to set the name.
			set{ ; }
		}
		public SupportedType ColumnDataType
		{
			get{ return Target.DataType; }
		}
		public DataField ColumnField
		{
			get{ return Target; }
		}
		public bool IsKeyColumn
		{
			get{ return IsKey; }
		}
	}//class ImportItem

	[Serializable]
	public class ImportItemList : CollectionBase , System.Runtime.Serialization.ISerializable
	{
		public ImportItemList() {}

		public ImportItem this[ int index ]
		{
			get
			{
				return ( ImportItem ) List[ index ] ;
			}
			set
			{
				List[index] = value;
			}
		}

		/// <summary>
		/// An item whose target field name is already present is not added, and -1 is returned.
		/// </summary>
		public int Add( ImportItem value )
		{
			if( Contains( value ) )return -1;
			else return  List.Add( value );
		}

		/// <summary>
		/// List.Contains uses Equals, which for ImportItem compares references, not field names as
		/// Add does.
		/// </summary>
		public void Insert( int index, ImportItem value )
		{
			if( ! List.Contains( value ) ) List.Insert( index, value );
		}

		/// <summary>
		/// Removes only the first item whose target field name matches.
		/// </summary>
		public void Remove( ImportItem obj )
		{
			for( int i = 0; i < List.Count; i++ )
				if( this[i].Target.FieldName == obj.Target.FieldName )
				{
					List.RemoveAt( i );
					break;
				}
		}

		public bool Contains( ImportItem value )
		{
			for( int i = 0; i < this.Count; i++ )
				if( this[i].Target.FieldName == value.Target.FieldName )
					return true;
			return false;
		}

		public override string ToString()
		{
			string str		=	"";
			ImportItem item;
			foreach( object obj in this ) 
			{
				item = (ImportItem)obj;
				if( str != "" ) str += "|";
				str += item.ToString();
			}
			return str;
		}

		/// <summary>
		/// "A=Pay(k)|B=Tax" yields two items with only the first as a key. Empty entries and
		/// entries without exactly one '=' are skipped, and repeated field names are dropped by
		/// Add.
		/// </summary>
		public void FromString( string value )
		{
			this.Clear();
			if( value == null || value == string.Empty ) return;

			string[] result = value.Split( "|".ToCharArray() );
			for( int i = 0 ; i < result.Length; i ++ )
			{
				if( result[i] == string.Empty )			continue;

				ImportItem item = new ImportItem();
				string[]  tmp = result[i].Split( "=".ToCharArray() );
				if( tmp.Length != 2 ) 			continue;
				item.ColName		=	tmp[0];
				item.Target			=	new Field();
				// Only FieldName is set on the new Field; its other properties keep their
				// defaults.
				if( tmp[1].EndsWith( "(k)" ) )	{ item.IsKey	=	true;	tmp[1] = tmp[1].Replace( "(k)","" ); }
				item.Target.FieldName	=	tmp[1];
				this.Add( item );
			}
		}//FromString

		public ImportItem[] ToArray()
		{
			ImportItem[] retArr = new ImportItem[ Count ];
			for( int i = 0; i < retArr.Length; i++ )
				retArr[ i ] = this[i];
			return retArr;
		}//ToArray

		/// <summary>
		/// Key items come back in list order.
		/// </summary>
		public ImportItem[] ToKeyArray()
		{
			ArrayList list = new ArrayList();
			for( int i = 0; i < this.List.Count; i++ )
				if( this[i].IsKey )	list.Add( this.List[i] );

			return (ImportItem[])list.ToArray( typeof( ImportItem ) );
		}//ToKeyArray

		#region ISerializable 成员

		/// <summary>
		/// Only the text form is saved, and the constructor below rebuilds the list through
		/// FromString, so only column names, field names and key flags survive.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue( "value",ToString() );
		}
		
		protected ImportItemList( System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext context)
		{
			//反序列化

			string str = serializationInfo.GetString ( "value");
			if( str != string.Empty && str != null ) FromString( str );
		}
		#endregion
	}//class ImportItemList
}//namespace Salary.DataModi.Import
