/*
 * Turns an import run record into one readable line. It holds "数据导入", the name, the target period,
 * the execution time and the result message; every part except the target is left out when empty.
 * A record that already has TranslatedMessage is left as it is.
 */
namespace Salary.DataModi.Import
{
	using System.Text;
	using Salary.Common.ExecuteInfo;
	using Salary.Common.Context;
	using Salary.Common.Time;
	using System.Xml;

	/// <summary>
	/// 用于导入的ExeInfo解释器
	/// </summary>
	public class ImportExeInfoTranslator : ExecuteInfoTranslator
	{
        public ImportExeInfoTranslator(XmlElement xml)
            : base(xml)
        {
            
        }
		
		public override void Translate(Context context)
		{
			if (this.Get("TranslatedMessage")!=string.Empty)
				return ;

			StringBuilder mBuilder = new StringBuilder();
			
			mBuilder.Append("数据导入");
			
			if (this.Get("Name")!="")
				mBuilder.Append(":").Append(this.Get("Name"));
				
			mBuilder.Append(" 目标时间：").Append(this.Get("Target"));

			if (this.Get("ExecuteDate") !="")
				mBuilder.Append("，执行时间：").Append(this.Get("ExecuteDate"));
			
			if (this.Get("Message") !="")
				mBuilder.Append("，").Append(this.Get("Message"));

			this.Set(mBuilder.ToString());

			//传给基类再处理，当然此时会生成翻译的语言
			base.Translate (context );
			
		}
	}
}
