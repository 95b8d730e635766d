/*
 * Records execution results as XML. Each record is an element whose attributes hold its data,
 * nested under a parent record or an external container, so a run builds one tree. A translator
 * can later add a readable line to an element. ExecuteInformation is a document with an
 * ExecuteInfo root that can be written to its file.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Salary.Common.ExecuteInfo
{
	/// <summary>
	/// 一次执行的记录：一个名为 NodeName 的 XML 元素，信息放在它的属性中。
	/// </summary>
	public abstract class ExecuteInfoBase
	{
		private XmlElement _XmlElement;

		/// <summary>
		/// Read from the base constructor before the derived constructor body runs, so it must not
		/// depend on fields the derived class sets.
		/// </summary>
		public abstract string NodeName { get; }

		/// <summary>
		/// 记在上级记录之下；没有上级时记在新文档的根上。
		/// </summary>
		protected ExecuteInfoBase(ExecuteInfoBase parent)
		{
			// Without a parent a new document is started and the element becomes its root.
			if (parent == null)
			{
				XmlDocument doc = new XmlDocument();
				_XmlElement = doc.CreateElement(NodeName);
				doc.AppendChild(_XmlElement);
			}
			else
				_XmlElement = Append(parent.XmlElement);
		}

		/// <summary>
		/// 记在外部提供的容器元素之下
		/// </summary>
		protected ExecuteInfoBase(XmlElement container)
		{
			_XmlElement = Append(container);
		}

		private XmlElement Append(XmlElement container)
		{
			// Created in the container's own document so it can be appended there.
			XmlElement element = container.OwnerDocument.CreateElement(NodeName);
			container.AppendChild(element);
			return element;
		}

		public XmlElement XmlElement
		{
			get { return _XmlElement; }
		}

		public string this[string name]
		{
			// A missing attribute reads as empty text.
			get { return _XmlElement.GetAttribute(name); }
			set { _XmlElement.SetAttribute(name, value); }
		}

		public string Message
		{
			get { return this["Message"]; }
			set { this["Message"] = value; }
		}

		/// <summary>
		/// 执行用去的毫秒数
		/// </summary>
		public long SpentTime
		{
			// A missing time reads as 0.
			get { return this["SpentTime"] == "" ? 0 : long.Parse(this["SpentTime"]); }
			set { this["SpentTime"] = value.ToString(); }
		}

		protected DateTime GetDateTime(string name, string format)
		{
			return DateTime.ParseExact(this[name], format, DateTimeFormatInfo.InvariantInfo);
		}
	}

	/// <summary>
	/// 把一条执行记录翻译成一行文字，写入它的 TranslatedMessage 属性。
	/// </summary>
	public class ExecuteInfoTranslator
	{
		private XmlElement _Xml;
		private string _Translated;

		public ExecuteInfoTranslator(XmlElement xml)
		{
			_Xml = xml;
		}

		public string Get(string name)
		{
			return _Xml.GetAttribute(name);
		}

		protected void Set(string translated)
		{
			_Translated = translated;
		}

		public virtual void Translate(Salary.Common.Context.Context context)
		{
			// Nothing is written unless a subclass has called Set first.
			if (_Translated != null)
				_Xml.SetAttribute("TranslatedMessage", _Translated);
		}
	}

	/// <summary>
	/// 保存到文件的执行记录文档
	/// </summary>
	public class ExecuteInformation : XmlDocument
	{
		private string _FileName;

		public ExecuteInformation(string fileName)
		{
			_FileName = fileName;
			AppendChild(CreateElement("ExecuteInfo"));
		}

		public void SaveToFile()
		{
			Save(_FileName);
		}
	}
}
