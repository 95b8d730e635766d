/*
 * Defines a parameter as up to MAXDIV divs, which form the lookup dimensions, and up to MAXVALUE
 * value fields. Both are set by 1-based index. Save sends unsaved parameters (ID 0) to insert and
 * the rest to update. LoadDetail reloads each div's header and scales. MatrixSize, BlankMatrix and
 * TitleMatrix lay the parameter out as a grid. The first div and divs three onward label the rows,
 * and the second div's scales head repeated groups of value columns.
 */
using System;
using System.Data;
using Salary.SystemFramework;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Field;

namespace Salary.Rule.Parameter
{
	/// <summary>
	/// Parameter 的摘要说明。
	/// </summary>
	[Serializable]
	public class Parameter
	{
        public const int  MAXDIV=4;
        public const int  MAXVALUE=99;
		#region 属性
		public int ID
		{
			get{return _id;}
			set{this._id=value;}
		}
		public string Name
		{
			get{return _name;}
			set{this._name=value;}
		}
		public string Category
		{
			get{return _category;}
			set{this._category=value;}
		}
		#endregion 属性

		#region 公共数据
		public ParameterInstance[] _Instances ;

		//	参数项目内码
		private int _id = 0;
		//	参数项目名称
		private string _name = "";
		//	参数所属项分类
		private string _category	= "" ;

		#endregion 公共数据
		
		#region 参数定义类
		//	参数所包含的刻度列表
		private ParamDivCollection	_Divs = new ParamDivCollection();
		//	参数所包含的数据值列表
		private UnSchemedFieldCollection	_Vals = new UnSchemedFieldCollection();
		#endregion 参数定义类
		
		#region 构造函数
		public Parameter()
		{
		}
		public Parameter( int id , string name )
		{
			_id = id;
			_name = name;
		}

		#endregion 构造函数
		
		#region 属性
		public ParamDivCollection Divs
		{
			get{return _Divs;}
			set{_Divs = value;}
		}
		public UnSchemedFieldCollection Vals
		{ 	
			get{return _Vals;}
			set{_Vals = value;}
		}

		/// <summary>
		/// index is 1-based. An index past the end appends, and the real position is returned; for
		/// example, with 2 divs, index 4 appends at 3 and returns 3. An index outside 1 to MAXDIV
		/// returns -1.
		/// </summary>
		public int SetDiv( int index , ParamDiv div )
		{
			if (index<=0 || index>MAXDIV) 
				return -1;
			if (index > this.Divs.Count)
			{
				this.Divs.Add( div );
				index = this.Divs.Count ;
			}
			else
				this.Divs[index-1] =div;
			return index;
		}
		public bool UnSetDiv(int index)
		{
			if (index<=0 || index>MAXDIV || index > this.Divs.Count) 
				return false;
			// Later divs shift down one position.
			this.Divs.RemoveAt(index-1);
			return true;
		}
		/// <summary>
		/// Same 1-based append-or-replace rule as SetDiv, with a limit of MAXVALUE.
		/// </summary>
		public int SetVal( int index , string valName , SupportedType valType , string len )
		{
			if (index<=0 || index>MAXVALUE) 
				return -1;
			if (index > this.Vals.Count)
			{
				this.Vals.Add( new UnSchemedField( valName , valType , len ) );
				index = this.Vals.Count ;
			}
			else
				this.Vals[index-1] = new UnSchemedField( valName , valType , len);
            return index ;
		}
		public bool UnSetVal( int index )
		{
			if (index<=0 || index>MAXVALUE ||index > this.Vals.Count) 
				return false ;
			this.Vals.RemoveAt(index-1);
			return true;
		}
		#endregion 属性
		
		
		#region	类成员函数
		public void Save( Context context )
		{
			if( this.ID == 0 )
				ParameterDataAccess.Insert( this , context );
			else
				ParameterDataAccess.Update( this , context );
		}
		
		/// <summary>
		/// Each div needs its ID set already; LoadFromDB clears its scales and LoadDetailFromDB
		/// refills them.
		/// </summary>
		public void LoadDetail( Context context )
		{
			for( int i=0 ; i< this.Divs.Count ; i++ )
			{
				this.Divs[i].LoadFromDB( this.Divs[i].ID , context );
				this.Divs[i].LoadDetailFromDB( context );
			}
			
		}
		//	读取参数的矩阵，基于输出到EXCEL目的的自动矩阵生成
		public bool MatrixSize( out int colCnt , out int rowCnt )
		{
			colCnt = 0 ;
			rowCnt = 0 ;
			// Returns false, with both counts 0, when there are no divs or no values, or when any
			// div has no scales.
			if( this.Divs.Count == 0 ||
				this.Vals.Count == 0 )
				return false ;
			for( int i = 0 ; i < Divs.Count ; i ++ )
				if( 0 == Divs[i].scales.Count )
					return false ;
			rowCnt = Divs[0].scales.Count ;
			if( Divs.Count == 1 )
				colCnt = 1 + Vals.Count ;
			else
			{
				// Columns are one label column per div except the second, plus one column per
				// value under each scale of the second div. Rows are the product of the scale
				// counts of every div except the second. For example, scale counts 3, 2 and 4 with
				// 2 values give 2 + 2*2 = 6 columns and 3*4 = 12 rows.
				colCnt = Divs.Count - 1 + Vals.Count * Divs[1].scales.Count ;
				for( int i=2;i<Divs.Count ; i++ )
					rowCnt = rowCnt * Divs[i].scales.Count ;
			}
			return true ;
		}
		//	构建一个空的参数矩阵
		public Matrix BlankMatrix()
		{
			Matrix m ;
			int colCnt , rowCnt ;
			MatrixSize( out colCnt , out rowCnt );
			m = new Matrix( colCnt, rowCnt);
			// Indexes are row first, then column, both from 1. With one div, column 1 simply lists
			// its scales down the rows.
			if( Divs.Count == 1 )
			{
				for( int i=0; i < rowCnt; i++)
					m[i+1,1]	= this.Divs[0].scales[i].Disp;
			}
			else
			{
				// The divs are walked from last to first, skipping the second div, with each
				// placed one column further left. rowSeqSpan starts at 1, so the last div cycles
				// on every row. After each div, it grows by that div's scale count, so the next
				// div labels only the first row of each block. For example, with {a,b} and
				// {x,y,z}, column 2 reads x,y,z,x,y,z and column 1 has a at row 1 and b at row 4.
				int rowSeqSpan = 1 ;
				int colSeqSpan = Divs.Count-1 ;
				//	得到每一刻度的变化值
				for( int i = Divs.Count - 1 ; i >= 0 ; i -- )	//	向量：
				{
					if( i == 1 )
						continue ;
					int rowSeq = 1 ;	//	从每一行从1开始
					int n      = 0 ;
					for(;;)
					{
						m[rowSeq,colSeqSpan] = Divs[i].scales[n].Disp ;
						rowSeq += rowSeqSpan ;
						if( rowSeq > rowCnt)
						{
							rowSeqSpan *= Divs[i].scales.Count;
							break;
						}
						n ++ ;
						if( n >= Divs[i].scales.Count)
							n = 0 ;
					}
					colSeqSpan -- ;
				}
			}
			return m ;
		}
		//	构建参数标题矩阵
		//	参数标题确定原则：
		//	先DIV移动，在VALUE移动。
		public Matrix TitleMatrix()
		{
			int colCnt ;
			int rowCnt ;
			MatrixSize( out colCnt , out rowCnt );
			Matrix m ;
			// The title has one row for a single div, two when there is one value (div names, then
			// second-div scales), and three otherwise (value names added).
			if( Divs.Count == 1 )
				m	= new Matrix( colCnt , 1 );
			else if( Vals.Count == 1 )
				m   = new Matrix( colCnt , 2 ) ;
			else
				m   = new Matrix( colCnt , 3 ) ;
			// Row 1 names the row-label columns in the same positions BlankMatrix uses: the first
			// div in column 1, and div k (k ≥ 3) in column k-1.
			for( int i = 1 ; i <= Divs.Count ; i ++ )
				if( i == 1 )
					m[1,1] = Divs[0].Name.ToString();
				else if( i == 2 )
					continue ;
				else
					m[1,i-1]= Divs[i-1].Name.ToString();
			int valcol = Vals.Count ;
			if( Divs.Count == 1 )
			{
				for( int i=0; i < Vals.Count; i++)
					m[1,1+1+i]	= this.Vals[i].Name;

			}
			else
			{
				// The second div's name sits over the first value column, Divs.Count. Each of its
				// scales then heads a block of Vals.Count columns, with the value names repeated
				// under each block. For example, with 3 divs and 2 values, the scales go in
				// columns 3 and 5, and the value names in columns 3-4 and 5-6.
				m[1,Divs.Count]  = this.Divs[1].Name;
				for( int i=0; i < Divs[1].scales.Count ; i ++ )
				{
					m[ 2 , i*valcol + Divs.Count ] = Divs[1].scales[i].Disp ;
					if( Vals.Count > 1 )
					{
						for( int j2 = 0 ; j2 < Vals.Count ; j2 ++ )
							m[ 3 ,i*valcol + Divs.Count + j2 ] = Vals[j2].Name ;
					}
				}
			}
			return m ;
		}
		#endregion 类成员函数
		#region 比较
		/// <summary>
		/// Parameters compare by ID only, with two nulls equal.
		/// </summary>
		public static bool operator == ( Parameter a , Parameter b )
		{
			if( (object)a == null && (object)b == null )
				return true ;
			if( (object)a == null || (object)b == null )
				return false ;
			else
				return a.ID.Equals( b.ID );
		}
		public static bool operator != ( Parameter a , Parameter b )
		{
			if( a == null && b == null)
				return false ;
			if( a == null || b == null )
				return true ;
			else
				return !a.ID.Equals( b.ID ) ;
		}
		public override bool Equals(object obj)
		{
			if( obj == null )
				return false ;
			if( obj is Parameter )
				return ID.Equals( ((Parameter)obj).ID ) ;
			return false;
		}
		#endregion
		public void GetInstance( Context context )
		{
			// Replaces _Instances with the instances found for this parameter.
			this._Instances = ParameterInstanceDataAccess.SearchByParameter( this , context);
		}
	}
}
