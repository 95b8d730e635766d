/*
 * Builds one readable sentence from the stored run entries, then hands on to the base translation.
 * The sentence holds the entry prefix, the name if present, the target period, and the execution
 * time and message if present.
 */
using System;
using System.Xml;
using Salary.Common.Context;

using Salary.Common.ExecuteInfo;

using System.Text;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// FormExeInfoTranslator 的摘要说明。
	/// </summary>
	public class FormExeInfoTranslator : ExecuteInfoTranslator
	{
		public FormExeInfoTranslator(XmlElement xml) : base(xml) {}

		public override void Translate(Context context)
		{
			// A non-empty TranslatedMessage means the text was already built, so it is not built
			// again.
			if(this.Get("TranslatedMessage")!=String.Empty)
				return;

			StringBuilder buf = new StringBuilder();
			
			buf.Append("通过界面录入数据");

			if(this.Get("Name")!="")
				buf.Append(":").Append(this.Get("Name"));
			buf.Append(" 目标时间：").Append(this.Get("Target"));

			if(this.Get("ExecuteDate")!="")
				buf.Append("，执行时间：").Append(this.Get("ExecuteDate"));

			if(this.Get("Message")!="")
				buf.Append("，").Append(this.Get("Message"));
			
			this.Set(buf.ToString());
			
			base.Translate(context);
		}

	}
}
