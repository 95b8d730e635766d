/*
 * Records one run of a data-entry form as a log entry. The entry holds the form's id and name,
 * when it ran, the target period and a message with the changed count. The constructor stores the
 * form and time scope before init reads them, and the executor calls Normal after the run.
 */
using System;
using Salary.Common;
using Salary.Common.ExecuteInfo;
using System.Xml;
using Salary.DataAccess;
using Salary.DataModi.Form;

namespace Salary.DataModi.Form
{
	/// <summary>
	/// FormExeInfo 的摘要说明。
	/// </summary>
	/// 

	public class FormExeInfo : CommandExeInformation 
	{
		private Salary.Common.Time.TimeScope _Target;
		private Salary.DataModi.Form.Form _form;

		private void init()
		{
			this["ID"] = _form.ID.ToString();
			this["Name"] = _form.Name.ToString();
			this["ExecuteDate"] = System.DateTime.Now.ToString
				("u",System.Globalization.DateTimeFormatInfo.InvariantInfo);
			// A single-month scope prints one year-month. Otherwise both ends are joined with 至,
			// so a March-to-May scope gives the March and May year-months around 至.
			if(this._Target.IsSingleMonth)
				this["Target"] = this._Target.FromDate.ToString
					("yyyy-MM",System.Globalization.DateTimeFormatInfo.InvariantInfo);
			else
				this["Target"] = this._Target.FromDate.ToString
					("yyyy-MM",System.Globalization.DateTimeFormatInfo.InvariantInfo)+
					"至"+
					this._Target.ToDate.ToString
					("yyyy-MM",System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}

		internal FormExeInfo(XmlElement xml,Form form,Salary.Common.Time.TimeScope target):base(xml)
		{
			_Target = target;
			_Form = form;
			this.init ();
		}

		public override string NodeName
		{
			get
			{
				return "Form";
			}
		}

		internal Form _Form
		{
			get
			{
				return this._form;
			}
			set
			{
				this._form = value;
			}
		}

		/// <summary>
		/// Any positive count, such as 12, gives 修改了12项数据. Zero or a negative count gives the
		/// no-change message.
		/// </summary>
		public void Normal(long cnt)
		{
			// cnt就是影响的行数。

			if(cnt>0)
			{
				this.Message = string.Format("修改了{0}项数据",cnt);
			}
			else
			{
				this.Message = "未修改任何数据";
			}
		}

	}
}
