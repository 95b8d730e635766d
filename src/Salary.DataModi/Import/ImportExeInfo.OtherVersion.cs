/*
 * Records one import run as an execution-info entry and turns it back into a message.
 * ImportExeInfo stores ID, Name, ExecuteDate and Target when built, and Normal adds the result
 * Message. The translator reads Name, Target, ExecuteDate and Message back, leaving out empty
 * ones, and skips the rebuild when TranslatedMessage is already set.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;

using Salary.Common.ExecuteInfo;
using Salary.Common.Context;
using Salary.Common.Time;

using Salary.DataAccess;

namespace Salary.DataModi.Import
{
	public class ImportExeInfo : CommandExeInformation
	{
		TimeScope _Target;
		Import _import;
		
		public override string NodeName
		{
			get{ return "Import"; }
		}

		internal ImportExeInfo(XmlElement xml, Import Import, TimeScope target) : base( xml )
		{
			_Target = target;
			_import = Import;
			init();
		}//ctor

		void init()
		{
			this["ID"]				= _import.ID.ToString();
			this["Name"]			= _import.Name.ToString();
			this["ExecuteDate"]		= DateTime.Now.ToString( "u", DateTimeFormatInfo.InvariantInfo );
			// A single month is stored as "yyyy-MM"; a range joins both months with 至.
			if( _Target.IsSingleMonth )
				this["Target"]	= _Target.FromDate.ToString( "yyyy-MM", DateTimeFormatInfo.InvariantInfo );
			else
				this["Target"]	= _Target.FromDate.ToString( "yyyy-MM", DateTimeFormatInfo.InvariantInfo ) +
								"至" + _Target.ToDate.ToString( "yyyy-MM", DateTimeFormatInfo.InvariantInfo );
		}//init

		internal Import _Import
		{
			get{ return _import; }
			set{ _import = value; }
		}

		/// <summary>
		/// A count of zero or less gives the "no data changed" message.
		/// </summary>
		public void Normal( long cnt )
		{
			if( cnt > 0 ) this.Message = string.Format( "修改了{0}项数据", cnt );
			else		  this.Message = "未修改任何数据";
		}

	}//class ImportExeInfo

	public class ImportExeInfoTranslator : ExecuteInfoTranslator
	{
		public ImportExeInfoTranslator(System.Xml.XmlElement xml) : base(xml)
		{}

		public override void Translate(Context context)
		{
			if(this.Get("TranslatedMessage")!=string.Empty)
				return ;

			StringBuilder sb   =   new   StringBuilder();   
			sb.Append("数据导入");
			if( this.Get("Name") != "" )	sb.Append(":").Append(this.Get("Name"));
			sb.Append(" 目标时间：").Append(this.Get("Target"));
			if(this.Get("ExecuteDate")!="")	sb.Append("，执行时间：").Append(this.Get("ExecuteDate"));
			if(this.Get("Message")!="")			sb.Append("，").Append(this.Get("Message"));
			this.Set(sb.ToString());
			base.Translate(context);
		}

	}
}
