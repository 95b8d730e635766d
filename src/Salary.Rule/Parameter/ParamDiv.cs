/*
 * Holds one parameter dimension (a "div"): its ID, name, data type, match expression, input data
 * type and ordered list of scales. SaveDiv writes the header row to ParamDiv and rewrites every
 * scale in ParamDivScale, numbered from 1. LoadFromDB reads the header and clears the scales;
 * LoadDetailFromDB then appends the scales, so the two are called in that order.
 * DivSupportedTypeCollection lists the two scale types, String and Int. ParamDivCollection is an
 * IList over an ArrayList; its ParamDivs method loads only the ID and name of every div.
 */
using System;
using System.Data;
using System.Collections;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.Expression;
using Fetch.Common;
using Salary.SystemFramework;

namespace Salary.Rule.Parameter
{
	/// <summary>
	/// ParamDiv 的摘要说明。用于读取和保存参数类的公共数据定义
	/// </summary>
	[Serializable]
	public class ParamDiv
	{
		#region 字段
		private string _Name ;
		private ParamDivScaleList _scales ;
		/// <summary>
		/// 0 marks a div that has not been saved; SaveDiv inserts in that case and updates
		/// otherwise.
		/// </summary>
		private int _ID = 0 ;
		private SupportedType _DataType = SupportedType.String ;
		private Expression matchExpression = new Expression() ;
		public SupportedType _InputParamDataType = SupportedType.String ;
		#endregion 字段
		#region 属性
		public int ID
		{	
			get{ return _ID ; }
			set{ _ID = value ; }
		}
		public string Name
		{
			get{ if( _Name == null ) return "" ; else return _Name ; }
			set{ _Name = value ; }
		}
		public SupportedType DataType
		{	
			get{ return _DataType  ; }
			set{ _DataType = value ; }
		}
		public ParamDivScaleList scales
		{	
			get{ return _scales  ; }
			set{ _scales = value ; }
		}
		//match expression
		public Expression MatchExpression
		{
			get{ return matchExpression;}
			set{ matchExpression = value;}
		}
		public SupportedType InputParamDataType
		{
			get{ return _InputParamDataType;}
			set{ _InputParamDataType = value;}
		}
		#endregion 属性
		#region 构造函数
		public ParamDiv()
		{
			ID = 0 ;
			_scales = new ParamDivScaleList() ;
		}
		public ParamDiv(int id)
		{
			ID = id ;
			_scales = new ParamDivScaleList() ;
		}
		#endregion 构造函数

		#region 类成员函数
		/// <summary>
		/// Returns the new index, or -1 when a scale with the same Value is already present.
		/// </summary>
		public int AddScale( ParamDivScale s )
		{
			return scales.Add ( s ) ;
		}
		/// <summary>
		/// Returns index even when the list skips the insert because the Value is a duplicate.
		/// </summary>
		public int InsertScale( int index , ParamDivScale s )
		{
			scales.Insert( index , s );
			return index ;
		}
		
		/// <summary>
		/// Assigns through the indexer, so this path does not check for duplicate values.
		/// </summary>
		public bool UpdateScale( int index , ParamDivScale s )
		{
			this.scales[index] = s ;
			return true ;
		}
		public bool DeleteScale( int index )
		{
			this.scales.RemoveAt( index );
			return true ;
		}
		#endregion 类成员函数
		#region 维护的增、删、存
		/// <summary>
		/// Requires a transaction on the context; it throws otherwise. For a new div, the ID is the
		/// current maximum plus 1: an empty table gives 0 and so ID 1, and a maximum of 7 gives 8.
		/// </summary>
		public int SaveDiv( Context context )
		{
			if( context.Transaction == null )
				throw new Exception( "本命令需要支持事务的数据库连接" );
			object newid;
			if( ID == 0 )
			{
				newid = context.ExecuteScalar( "select Max(param_div_id) from ParamDiv");
				if( newid is DBNull )
					newid = 0 ;
				ID = (int)newid +  1 ;
				context.ExecuteNonQuery( string.Format( "insert into ParamDiv(param_div_id,param_div_name,param_div_type,param_div_expression,param_div_input_param_datatype) values({0},{1},{2},{3},{4})" , context.db.DBString(ID) , context.db.DBString(Name) , context.db.DBString(this.DataType.ShortName) ,context.db.DBString(MatchExpression.ToSql(context)),context.db.DBString(InputParamDataType.ShortName) )) ;
			}
			else
			{
				context.ExecuteNonQuery( string.Format( "update ParamDiv set param_div_name={0},param_div_type={1},param_div_expression={2},param_div_input_param_datatype={3} where param_div_id={4}" , context.db.DBString(Name) , context.db.DBString(this.DataType.ShortName) , context.db.DBString(MatchExpression.ToSql(context)),context.db.DBString(InputParamDataType.ShortName) ,context.db.DBString(ID) ) );
				// On update, the old scales are deleted so that the loop below can write the
				// current list.
				context.ExecuteNonQuery( "Delete from ParamDivScale where param_div_id=" + this.ID );
			}
			string sql_str= "insert into ParamDivScale (param_div_id,scale_sort,scale_C,scale_N,scale_disp,param_expression_value1,param_expression_value2) values({0},{1},{2},{3},{4},{5},{6})" ;
			// scale_sort is written as i+1, so the first scale is 1; both the string and the
			// integer forms of each value are stored.
			for (int i=0; i < scales.Count; i++)
				context.ExecuteNonQuery( string.Format( sql_str , context.db.DBString(ID) , context.db.DBString(i+1) , context.db.DBString(scales[i]._CVal) , context.db.DBString(scales[i]._NVal) , context.db.DBString(scales[i].Disp) ,context.db.DBString(scales[i].ExpressionValue1) ,context.db.DBString(scales[i].ExpressionValue2) ) ) ;
			return this.ID ;
		}
		public void DeleteDiv( Context context )
		{
			if( context.Transaction == null )
				throw new Exception( "本命令需要支持事务的数据库连接" );
			// An unsaved div (ID 0) has no rows, so nothing is deleted.
			if( this.ID == 0 )
				return ;
			context.ExecuteNonQuery( "Delete from ParamDiv where param_div_id=" + this.ID );
			context.ExecuteNonQuery( "Delete from ParamDivScale where param_div_id=" + this.ID );
		}
		#endregion 维护的增、删、存
		#region 读取和刷新
		/// <summary>
		/// Appends to the existing scales without clearing them; LoadFromDB clears first. Columns
		/// are read by position, which matches the order in SaveDiv's insert: 2 is the string
		/// value, 3 the integer value, 4 the display text, and 5 and 6 the expression values.
		/// </summary>
		public bool LoadDetailFromDB( Context context )
		{
			context.ExecuteReader( "Select * from ParamDivScale where param_div_id=" + this._ID + " order by scale_sort" );
			IDataReader idr = context.Reader ;
			while( idr.Read() )
			{
				ParamDivScale s = new ParamDivScale( DataType );
				// For Int divs, the integer column goes through the Value setter, which parses it
				// into _NVal.
				if( DataType == SupportedType.String )
					s.Value = idr.GetValue(2).ToString().Trim();
				else
					s.Value = idr.GetValue(3).ToString();
				// Disp is set after Value, so an empty display text falls back to the value.
				s.Disp = idr.GetString(4).Trim();
				if(idr.IsDBNull(5))
					s.ExpressionValue1 = 0;
				else
					s.ExpressionValue1 = idr.GetInt32(5);
				if(idr.IsDBNull(6))
					s.ExpressionValue2 = 0;
				else
					s.ExpressionValue2 = idr.GetInt32(6);
				this._scales.Add( s );
			}
			idr.Close();
			return true ;
		}
		/// <summary>
		/// Returns false and logs when no row has this id. A null expression leaves MatchExpression
		/// unchanged; a null input type becomes String.
		/// </summary>
		public bool LoadFromDB( int id , Context context )
		{
			this._scales.Clear();
			context.ExecuteReader( "select param_div_id, param_div_name, param_div_type , param_div_input_param_datatype , param_div_expression  from ParamDiv where param_div_id=" + id );
			IDataReader idr = context.Reader  ;
			if( idr.Read() )
			{
				this.ID		= id ;
				this.Name	= idr.GetString(1) ;
				this.DataType = new SupportedType(idr.GetString(2) );
				if( !idr.IsDBNull(4) )
				this.MatchExpression.Exp = idr.GetString(4) ;
				if( !idr.IsDBNull(3) )
				this.InputParamDataType = new SupportedType(idr.GetString(3));
				else
				this.InputParamDataType = SupportedType.String;
			}
			else
			{
				ApplicationLog.WriteError( "指定的刻度ID:" + id + "错误");
				idr.Close();
				return false ;
			}
			idr.Close();
			return true ;
		}

		/// <summary>
		/// Swaps the two positions rather than moving one; for example, (0,2) on [a,b,c] gives
		/// [c,b,a]. Either index out of range returns false.
		/// </summary>
		public bool TranspositionScale( int oldPosition , int newPosition )
		{
			if( oldPosition < 0 || oldPosition >= scales.Count )
				return false ;
			if( newPosition < 0 ||  newPosition >= scales.Count )
				return false ;
			
			ParamDivScale tempscale = scales[ newPosition ] ;
			scales[newPosition] = scales[oldPosition] ;
			scales[oldPosition] = tempscale ;
			return true ;
		}
		#endregion 读取和刷新
	}

	#region 刻度所支持的数据类型
	public class DivSupportedTypeCollection
	{
		public static Salary.Common.Field.SupportedType[] List ;
		static DivSupportedTypeCollection()
		{
			DivSupportedTypeCollection.List = new SupportedType[2] ;
			DivSupportedTypeCollection.List = new SupportedType[2] ;
			DivSupportedTypeCollection.List[0] = SupportedType.String ;
			DivSupportedTypeCollection.List[1] = SupportedType.Int;
		}
	}
	#endregion 刻度所支持的数据类型
    
	#region 参数窗口上的SCALE Definition
	/// <summary>
	/// Typed wrapper over an ArrayList; the IList members pass straight through to the list.
	/// </summary>
	[Serializable]
	public class ParamDivCollection : IList
	{
		private ArrayList _List ;
		public ParamDiv this[int index]
		{
			get{ if (_List[index] != null) return (ParamDiv)_List[index]; else return null ;}
			set{_List[index] = value;}

		}
		public ParamDivCollection()
		{
			this._List = new ArrayList();
		}
		/// <summary>
		/// Loads all divs ordered by the first selected column (param_div_id), with only ID and
		/// Name filled; the type and scales stay at their defaults until LoadFromDB and
		/// LoadDetailFromDB run.
		/// </summary>
		public static ParamDivCollection ParamDivs( Context context )
		{
			ParamDivCollection pdc = new ParamDivCollection();
			context.ExecuteReader("select param_div_id,param_div_name from ParamDiv order by 1");
			IDataReader idr = context.Reader ;
			while( idr.Read() )
			{
				ParamDiv div = new ParamDiv();
				div.ID = idr.GetInt32(0);
				div.Name = idr.GetString(1);
				pdc.Add( div );
			}
			idr.Close();
			return pdc ;
		}
		#region IList 成员

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		object IList.this[int index]
		{
			get
			{
				return _List[index];
			}
			set
			{
				_List[index] = value;
			}
		}

		public void RemoveAt(int index)
		{
			_List.RemoveAt( index );
		}

		public void Insert(int index, object value)
		{
			_List.Insert( index , value );
		}

		public void Remove(object value)
		{
			_List.Remove( value );
		}

		public bool Contains(object value)
		{
			return _List.Contains( value );
		}

		public void Clear()
		{
			_List.Clear();
		}

		public int IndexOf(object value)
		{
			return _List.IndexOf( value );
		}

		public int Add(object value)
		{
			return _List.Add( value );
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region ICollection 成员

		public bool IsSynchronized
		{
			get
			{
				return _List.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return _List.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			_List.CopyTo( array , index );
		}

		public object SyncRoot
		{
			get
			{
				return _List.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable 成员

		public IEnumerator GetEnumerator()
		{
			return _List.GetEnumerator();
		}

		#endregion
	}
	#endregion 参数窗口上的SCALE定义
}
