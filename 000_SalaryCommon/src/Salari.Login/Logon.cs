/*
 * Represents the logged-in user by login name and lets callers keep values by name for the
 * session.
 */
using System;
using System.Collections;

namespace Salari.Login
{
	/// <summary>
	/// 登录对象的基类，按名称保存登录期间的值。
	/// </summary>
	public class LogonBase
	{
		private Hashtable _Values = new Hashtable();

		public object this[string name]
		{
			// An unknown name reads as null.
			get { return _Values[name]; }
			set { _Values[name] = value; }
		}
	}

	/// <summary>
	/// 一个登录者
	/// </summary>
	public class Logon : LogonBase
	{
		private string _LoginName;

		public Logon(string loginName)
		{
			_LoginName = loginName;
		}

		public string LoginName
		{
			get { return _LoginName; }
		}
	}
}
