/*
 * Records and renders the log entry for one form data-entry run. FormExeInfo fills its base
 * key/value store when it is built with the form's ID and name, the current time in universal
 * sortable format, and the target period. Normal later sets the result message from a count of
 * modified items. FormExeInfoTranslator reads those same keys back from XML and joins them into
 * one readable sentence, which it stores before handing off to the base translation.
 */
using System;
using System.Text;
using Salary.Common;
using Salary.Common.Parameter;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.DataConfig.Field;
using Salary.DataAccess;
using Salary.Rule;
using Fetch.Common;

namespace Salary.DataModi.Form
{
	public class FormExeInfo : CommandExeInformation
	{
		TimeScope _Target;
		Form _form;
		public override string NodeName
		{
			get
			{
				return "Form";
			}
		}
		/// <summary>
		/// init reads the form through the property assigned just above, so the form must be set
		/// before init runs; a null form or target fails inside init.
		/// </summary>
		internal FormExeInfo(System.Xml.XmlElement xml,Form form,TimeScope target):base(xml)
		{
			_Target = target;
			_Form = form;
			init();
		}
		private void init()
		{
			base["ID"] = _form.ID.ToString();
			base["Name"] = _form.Name.ToString();
			base["ExecuteDate"] = DateTime.Now.ToString("u",System.Globalization.DateTimeFormatInfo.InvariantInfo );
			// A single-month scope gives one year-month value; otherwise the from and to months
			// are both formatted and joined by a range separator.
			if(_Target.IsSingleMonth)	
				base["Target"] = _Target.FromDate.ToString("yyyy-MM",System.Globalization.DateTimeFormatInfo.InvariantInfo);
			else
				base["Target"] = _Target.FromDate.ToString("yyyy-MM",System.Globalization.DateTimeFormatInfo.InvariantInfo) + " 至 " + _Target.ToDate.ToString("yyyy-MM",System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
		internal Form _Form
		{
			get
			{
				return _form;
			}
			set
			{
				_form = value;
			}
		}
		/// <summary>
		/// Any positive count gives a message that includes the count; zero or a negative count
		/// gives the fixed no-change text.
		/// </summary>
		public void Normal(long cnt)
		{
			if(cnt>0)	
				this.Message = string.Format("修改了{0}项数据",cnt);
			else
				this.Message = "未修改任何数据";
		}
	}
	public class FormExeInfoTranslator:Salary.Common.ExecuteInfo.ExecuteInfoTranslator
	{
		public FormExeInfoTranslator(System.Xml.XmlElement xml):base(xml)
		{
		}

		public override void Translate(Salary.Common.Context.Context context)
		{
			// An already translated message is kept, so repeated Translate calls do not rebuild
			// it.
			if(Get("TranslatedMessage") != string.Empty)
				return;
			System.Text.StringBuilder buf = new StringBuilder();
			buf.Append("通过界面录入数据");
			// Name, execution date and message are each appended only when non-empty, while the
			// target is always appended.
			if(Get("Name") != "")	
				buf.Append(":").Append(Get("Name"));
			buf.Append(" 目标时间：").Append(Get("Target"));
			if(Get("ExecuteDate") != "")	
				buf.Append("，执行时间：").Append(Get("ExecuteDate"));
			if(Get("Message") != "")	
				buf.Append("，").Append(Get("Message"));
			Set(buf.ToString());
			base.Translate(context);
		}
	}
}
