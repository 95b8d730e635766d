/*
 * Records object-creation commands as execution-info entries and turns them back into readable
 * messages. CreateObjectInfo writes Type, ExecuteDate and the target month when it is built, and
 * Affected adds a count later. CreateObjectItemInfo is built on the parent's XmlElement and holds
 * one created object's two IDs, with the parent's label and month. The translators read the same
 * keys back: one builds a summary sentence, the other queries names for the IDs at the recorded
 * month. Both return at once when TranslatedMessage is already present.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;

using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.ExecuteInfo;

namespace Salary.DataModi
{
	/// <summary>
	/// 创建特定对象的命令执行信息
	/// </summary>
	public class CreateObjectInfo : ExecuteInfoBase
	{
		/// <summary>
		/// Its FromDate becomes the yyyy-MM Target value, and CreateObjectItemInfo reads it
		/// directly for its Date, which is why the field is internal.
		/// </summary>
		internal TimeScope _Target;
		DataModiBase _ModiObject;
		
		/// <summary>
		/// Picks a label from the modification target's category, or an empty string for any other
		/// category. CreateObjectItemTranslator branches on exactly these labels, so a changed
		/// label must be changed in its branches too.
		/// </summary>
		internal string ObjectType
		{
			get
			{
				if( _ModiObject.Target == Salary.Common.Field.DataTableCategoryEnum.Emp )	return "人员";
				if( _ModiObject.Target == Salary.Common.Field.DataTableCategoryEnum.Depart	)return "单位";
				if( _ModiObject.Target == Salary.Common.Field.DataTableCategoryEnum.Unit )	return "部门";
				return string.Empty;
			}
		}

		public override string NodeName
		{
			get{ return "CreateObject"; }
		}

		/// <summary>
		/// 初始化构造
		/// </summary>
		/// <param name="xml">导入的XmlElement</param>
		/// <param name="modiObject">修改对象</param>
		/// <param name="target">目标月份</param>
		internal CreateObjectInfo( XmlElement xml, DataModiBase modiObject, TimeScope target) : base( xml )
		{
			_Target = target;
			_ModiObject = modiObject;
			// _ModiObject must be assigned before this line, because ObjectType dereferences it.
			this["Type"]			= this.ObjectType;
			// The "u" pattern with invariant culture keeps the stored stamp the same whatever the
			// server's regional settings are.
			this["ExecuteDate"]		= DateTime.Now.ToString( "u", DateTimeFormatInfo.InvariantInfo );
			this["Target"]			= _Target.FromDate.ToString( "yyyy-MM" , DateTimeFormatInfo.InvariantInfo );
		}//ctor

		internal DataModiBase ModiObject
		{
			get{ return _ModiObject; }
			set{ _ModiObject = value; }
		}

		/// <summary>
		/// Stored as text; the translator adds the count to its sentence only when this key is
		/// non-empty.
		/// </summary>
		public void Affected( long cnt )
		{
			this["Affected"] = cnt.ToString();
		}
	}

	/// <summary>
	/// 创建特定对象的创建信息
	/// </summary>
	public class CreateObjectItemInfo : ExecuteInfoBase
	{
		public override string NodeName
		{
			get{ return "CreateObjectItem"; }
		}

		/// <summary>
		/// For the employee label only ID1 is used later; for the 部门 label ID1 and ID2 together
		/// pick the record.
		/// </summary>
		internal CreateObjectItemInfo( CreateObjectInfo baseInfo, int id1, int id2 ) : base( baseInfo.XmlElement )
		{
			this["Type"]		= baseInfo.ObjectType;
			this["ID1"]			= id1.ToString();
			this["ID2"]			= id2.ToString();
			this["Date"]		= Fetch.Common.DateFormat.Format( baseInfo._Target.FromDate, "yyyy-MM" );
		}
	}//CreateObjectItemInfo

	/// <summary>
	/// CreateObjectInfoTranslator 翻译创建对象的信息
	/// </summary>
	public class CreateObjectInfoTranslator : ExecuteInfoTranslator
	{
		public CreateObjectInfoTranslator( System.Xml.XmlElement xml) : base( xml )
		{}

		public override void Translate( Context context )
		{
			// A message already in TranslatedMessage is kept, so translating twice does not
			// rebuild it.
			if( this.Get( "TranslatedMessage" ) != string.Empty )
				return ;

			StringBuilder sb   =   new   StringBuilder();   
			sb.Append("增加").Append( this.Get("Type") );
			sb.Append(" 目标时间：").Append(this.Get("Target"));
			// The date and the count are optional and are left out of the sentence when empty.
			if(this.Get("ExecuteDate")!="")		sb.Append("，执行时间：").Append(this.Get("ExecuteDate"));
			if(this.Get("Affected")!="")		sb.Append("，增加了").Append(this.Get("Affected")).Append("个");
			this.Set(sb.ToString());

			base.Translate(context);
		}//Translate
	}//CreateObjectInfoTranslator

	/// <summary>
	/// CreateObjectItemTranslator 翻译创建特定对象的创建信息
	/// </summary>
	public class CreateObjectItemTranslator : ExecuteInfoTranslator
	{
		public CreateObjectItemTranslator( System.Xml.XmlElement xml) : base( xml )
		{}

		public override void Translate( Context context )
		{
			if( this.Get( "TranslatedMessage" ) != string.Empty )	return ;

			StringBuilder sb   =   new   StringBuilder();   
			// int.Parse throws when an ID is missing or not numeric, so the stored IDs must be
			// plain integers.
			int id1				= int.Parse( this.Get( "ID1" ) );
			int id2				= int.Parse( this.Get( "ID2" ) );
			string type			= this.Get( "Type" );
			DateTime target		= Fetch.Common.DateFormat.Format( this.Get( "Date" ), "yyyy-MM" );
			// Rebuilds the month scope from the stored yyyy-MM text, so names are read as they
			// were in that month.
			TimeScope timeScope	= new TimeScope( target, context );
			Salary.Common.DataSqlHelper.TableClause tc= new Salary.Common.DataSqlHelper.TableClause();
			System.Text.StringBuilder sql	= new System.Text.StringBuilder( "Select " );
			Fetch.Common.WhereBuilder where	= new Fetch.Common.WhereBuilder();

			// Each label adds its own name columns, tables and ID condition; the shared From,
			// time, version and relation clauses are added after these branches.
			if( type == "人员")
			{
				tc.AddTable( Salary.Common.Field.DataField.EmpName );
				tc.AddTable( Salary.Common.Field.DataField.DeptName );
				sql.Append( Salary.Common.Field.DataField.EmpName.FieldName ).Append( "," );
				sql.Append( Salary.Common.Field.DataField.DeptName.FieldName );
				where.AddAnd( string.Format( "{0}={1}" , Salary.Common.Field.DataField.EmpID.FieldName, id1 ) );
			}
			if( type == "单位" )
			{
				tc.AddTable( Salary.Common.Field.DataField.DeptName );
				sql.Append( Salary.Common.Field.DataField.DeptName.FieldName );
				where.AddAnd( string.Format( "{0}={1}" , Salary.Common.Field.DataField.DeptID.FieldName, id1 ) );
			}
			if( type == "部门" )
			{
				tc.AddTable( Salary.Common.Field.DataField.DeptName );
				tc.AddTable( Salary.Common.Field.DataField.SecName );
				sql.Append( Salary.Common.Field.DataField.DeptName.FieldName ).Append( "," );
				sql.Append( Salary.Common.Field.DataField.SecName.FieldName );
				where.AddAnd( string.Format( "{0}={1} and {2}={3}" , Salary.Common.Field.DataField.DeptID.FieldName, id1.ToString(),
					Salary.Common.Field.DataField.SecID.FieldName, id2 ) );
			}

			sql.Append( " From " ).Append( tc.FromTableString( timeScope, context ) );
			where.AddAnd( tc.BuildTimeSql( timeScope, context ) );
			where.AddAnd( tc.BuildVersionSql( timeScope, context ) );
			where.AddAnd( tc.BuildRelationSql() );
			sql.Append( where.EndString() );
			
			// AttachFieldPrefix runs over the finished SQL, so the text is built with bare field
			// names.
			context.ExecuteReader( tc.AttachFieldPrefix( sql.ToString() ) );
			// Only the first row is used; when no row matches, no message is set here.
			if( context.Reader.Read() )
			{
				sb.Length = 0;
				if( type == "人员")
				{
					// Names are trimmed and joined with a space, giving "name department" for an
					// employee.
					sb.Append( ( (string) context.Reader[ Salary.Common.Field.DataField.EmpName.FieldName] ).Trim() ).Append(" ");
					sb.Append( ( (string) context.Reader[ Salary.Common.Field.DataField.DeptName.FieldName] ).Trim() );
				}

				if( type == "单位" )
				{
					sb.Append( ( (string) context.Reader[ Salary.Common.Field.DataField.DeptName.FieldName] ).Trim() );
				}

				if( type == "部门" )
				{
					sb.Append( ( (string) context.Reader[ Salary.Common.Field.DataField.DeptName.FieldName] ).Trim() ).Append(" ");
					sb.Append( ( (string) context.Reader[ Salary.Common.Field.DataField.SecName.FieldName] ).Trim() );
				}
				this.Set( sb.ToString() );
			}
			// The reader is closed whether or not a row was found, before base.Translate runs.
			context.Reader.Close();
			base.Translate(context);
		}
	}//CreateObjectItemTranslator
}//namespace Salary.DataModi
