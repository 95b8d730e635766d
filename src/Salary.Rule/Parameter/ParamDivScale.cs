/*
 * A scale is one value on a div. It keeps a string form (_CVal) and an integer form (_NVal), and
 * its data type decides which one Value and RValue return. Equality, hashing and the duplicate
 * check in ParamDivScaleList all compare the Value string. The display text falls back to that
 * Value when it is empty.
 */
using System;
using System.Data;
using Fetch.Common;
using Salary.Common.Field;
using Salary.Common.Context;

namespace Salary.Rule.Parameter
{
	/// <summary>
	/// ParamDivScale 的摘要说明。
	/// </summary>
	//	刻度参数
	[Serializable]
	public class ParamDivScale
	{
		public ParamDivScale( SupportedType o )
		{
			this.dataType = o ;
		}

		//	刻度显示信息
		private string _Disp ;
		public string Disp
		{
			// When empty, the display text is filled from Value and kept. A later change to Value
			// does not change Disp once it has been read.
			get{ if( this._Disp == null || this._Disp == "" ) this._Disp = this.Value ;
				return this._Disp ;}
			set{ if( value != "" ) this._Disp = value ;
				else
				this._Disp = this.Value;}
		}

		//	取得刻度的值
		public object RValue
		{
			// Returns the boxed string or int for the two supported types, and null for any other
			// type.
			get{
				   if( dataType == SupportedType.String )
					   return _CVal ;
				   else if( dataType == SupportedType.Int)
					   return _NVal ;
				   else
					   return null ;}
		}

		//	刻度的值
		public string _CVal = String.Empty ;
		public int _NVal = 0 ;
		public string Value
		{
			// Types other than String and Int read as "0".
			get{ if( dataType == SupportedType.String )
					 return this._CVal ;
				 else if( dataType == SupportedType.Int)
					 return this._NVal.ToString() ;
				 else
					 return "0";}
			// For Int, _NVal changes only when the text parses as an integer, but _CVal always
			// takes the raw text. For example, "12" sets both, while "abc" sets only _CVal. Other
			// types store nothing.
			set{ if( dataType == SupportedType.String )
					 this._CVal = value;
				 if( dataType == SupportedType.Int )
				 {
					 if( PowerTools.IsInteger( value ) )
				 	 this._NVal = int.Parse( value );
					 this._CVal = value;
				 }
			}
		}
		public SupportedType DataType
		{
			get{ return this.dataType;}
		}

		private SupportedType dataType ;

		//	刻度的逻辑值
		public int _ExpressionValue1 = 0 ;
		public int _ExpressionValue2 = 0 ;

		/// <summary>
		/// Both null is equal and one null is not; otherwise the Value strings are compared, so an
		/// Int scale "5" equals a String scale "5".
		/// </summary>
		public static bool operator == (ParamDivScale a , ParamDivScale b)
		{
			if( (object)a == null && (object)b == null)
				return true ;
			else if( (object)b == null)
				return false ;
			else if ((object)a == null )
				return false ;
			else
				return a.Value == b.Value ;
		}
		public static bool operator != (ParamDivScale a , ParamDivScale b )
		{
			if( (object)a == null && (object)b == null)
				return false ;
			else if( (object)a == null )
				return true ;
			else if( (object)b == null )
				return true ;
			else
				return a.Value != b.Value ;
		}
		public override bool Equals(object obj)
		{
			if( obj is ParamDivScale )
				return this.Value == ((ParamDivScale)obj).Value;
			else
				return false ;
		}

		/// <summary>
		/// Hashes the same Value string that Equals compares, keeping the two consistent.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Value == null ? 0 : this.Value.GetHashCode ();
		}
		public int ExpressionValue1
		{
			get{return this._ExpressionValue1 ;}
			set{try{
					 this._ExpressionValue1 = value ;
				 }
				 catch
				 {
					 this._ExpressionValue1 = 0 ;
				 }}
		}
		public int ExpressionValue2
		{
			get{return this._ExpressionValue2 ;}
			set{try{
					 this._ExpressionValue2 = value ;
				 }
				 catch
				 {
					 this._ExpressionValue2 = 0 ;
				 }}
		}
	}

	//	刻度的集合
	[Serializable]
	public class ParamDivScaleList : System.Collections.CollectionBase
	{
		public ParamDivScale this[int index]
		{
			get	{ return (ParamDivScale)List[index]; }
			set	{ List[index] = value; }
		}
		public ParamDivScaleList()
		{
		}
		/// <summary>
		/// Returns -1 instead of adding when a scale with the same Value is present.
		/// </summary>
		public int Add( ParamDivScale scale )
		{
			if( !Contains( scale ) )
				return List.Add( scale );
			else
				return -1 ;
		}
		/// <summary>
		/// Duplicates are skipped silently.
		/// </summary>
		public void Insert( int index , ParamDivScale scale )
		{
			if( !Contains( scale ) )
				List.Insert( index , scale );
		}
		/// <summary>
		/// Linear scan comparing Value strings.
		/// </summary>
		public bool Contains( ParamDivScale scale )
		{
			for( int i=0;i<this.Count;i++ )
				if( this[i].Value == scale.Value )
					return true;
			return false;
		}
	}
}
