/*
 * Turns a creation run record into one line: "增加" and the type label, the target month, the
 * execution time if present, and "增加了N个" when Affected is set. Records that already have
 * TranslatedMessage are skipped.
 */
namespace Salary.DataModi
{
	using System;
	using System.Text;
	using System.Xml;
	using Salary.Common.ExecuteInfo;
	using Salary.Common.Context;

	/// <summary>
	/// 用于创建对象的ExeInfo解释器
	/// </summary>
	public class CreateObjectInfoTranslator : ExecuteInfoTranslator
	{
		public CreateObjectInfoTranslator(XmlElement xml)
			: base(xml)
		{
		}

		public override void Translate(Context context)
		{
			if (this.Get("TranslatedMessage")!=string.Empty)
				return ;

			StringBuilder mBuilder = new StringBuilder();

			mBuilder.Append("增加").Append(this.Get("Type"));

			mBuilder.Append(" 目标时间：").Append(this.Get("Target"));

			if (this.Get("ExecuteDate") !="")
				mBuilder.Append("，执行时间：").Append(this.Get("ExecuteDate"));

			if (this.Get("Affected") !="")
				mBuilder.Append("，增加了").Append(this.Get("Affected")).Append("个");

			this.Set(mBuilder.ToString());

			//传给基类再处理，此时会生成翻译的语言
			base.Translate (context );
		}
	}
}
