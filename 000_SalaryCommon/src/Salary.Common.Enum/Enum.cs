/*
 * Loads code lists from the EnumItem table by list ID. GetEnumByID decides the kind of list. A
 * list with any non-empty proxy key becomes a ProxyEnum, which starts empty and is filled by
 * SetProxyKey each time the key changes. Otherwise the items with an empty proxy key are loaded at
 * once.
 */
using System;
using System.Collections;
using System.Data;
using Salary.Common.Context;

namespace Salary.Common.Enum
{
	/// <summary>
	/// 代码表的一项：代码和名称
	/// </summary>
	[Serializable]
	public class EnumItem
	{
		private int _ID;
		private string _Name;

		public EnumItem(int id, string name)
		{
			_ID = id;
			_Name = name;
		}

		public int ID
		{
			get { return _ID; }
		}

		public string Name
		{
			get { return _Name; }
		}
	}

	/// <summary>
	/// 代码表：EnumItem 表中编号为 ID 的各项
	/// </summary>
	[Serializable]
	public class Enum
	{
		private int _ID;
		protected ArrayList _Items = new ArrayList();

		public Enum(int id)
		{
			_ID = id;
		}

		public int ID
		{
			get { return _ID; }
		}

		public int Count
		{
			get { return _Items.Count; }
		}

		public EnumItem this[int index]
		{
			get { return (EnumItem)_Items[index]; }
		}

		/// <summary>
		/// 读入代理键为 proxyKey 的各项，普通代码表的代理键为空
		/// </summary>
		protected internal void Load(string proxyKey, Context.Context context)
		{
			// Clears first, so reloading with another key replaces the items instead of appending.
			_Items.Clear();
			// Items come back ordered by code; the reader is closed when the loop ends.
			using (IDataReader idr = context.GetCommand("select item_id,item_name from EnumItem where enum_id=@p0 and proxy_key=@p1 order by item_id", _ID, proxyKey).ExecuteReader())
				while (idr.Read())
					_Items.Add(new EnumItem(idr.GetInt32(0), idr.GetString(1)));
		}
	}

	/// <summary>
	/// 代理代码表：各项随另一个字段（代理键）的值而不同
	/// </summary>
	[Serializable]
	public class ProxyEnum : Enum
	{
		public ProxyEnum(int id) : base(id)
		{
		}

		/// <summary>
		/// 换成代理键为 key 的各项；没有这样的项时返回 false
		/// </summary>
		public bool SetProxyKey(string key, Context.Context context)
		{
			Load(key, context);
			return Count > 0;
		}
	}

	public class EnumDataAccess
	{
		/// <summary>
		/// 代码表，有代理键的项时为代理代码表
		/// </summary>
		public static Enum GetEnumByID(int id, Context.Context context)
		{
			// Counting is enough to choose the kind; no items are loaded for a ProxyEnum here.
			if (Convert.ToInt32(context.GetCommand("select count(*) from EnumItem where enum_id=@p0 and proxy_key<>''", id).ExecuteScalar()) > 0)
				return new ProxyEnum(id);
			Enum codes = new Enum(id);
			codes.Load("", context);
			return codes;
		}
	}
}
