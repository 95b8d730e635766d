/*
 * Holds name and value strings as read-only pairs and keeps them in insertion order in a list.
 */
using System;
using System.Collections;

namespace Fetch.Common
{
	/// <summary>
	/// 名称和值
	/// </summary>
	[Serializable]
	public class NameValue
	{
		private string _Name;
		private string _Value;

		public NameValue(string name, string value)
		{
			_Name = name;
			_Value = value;
		}

		public string Name
		{
			get { return _Name; }
		}

		public string Value
		{
			get { return _Value; }
		}
	}

	/// <summary>
	/// 按顺序保存的名称和值
	/// </summary>
	[Serializable]
	public class NameValueCollection : CollectionBase
	{
		public void Add(NameValue nv)
		{
			// Duplicates are not checked, so the same name can be added more than once; index
			// lookup starts at 0.
			List.Add(nv);
		}

		public NameValue this[int index]
		{
			get { return (NameValue)List[index]; }
		}
	}
}
