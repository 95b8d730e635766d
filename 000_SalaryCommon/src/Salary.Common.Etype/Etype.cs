/*
 * Models employee-type selections. An object implementing IEtypeObject stores its selection as
 * text in its own table, and EtypeSelection reads, parses and writes that text, turning it into an
 * EtypeCollection of IDs. The set of all types comes from EtypeHelper, which also resolves types
 * by ID or name. EtypeHelper must be loaded from the Etype table before All returns any members.
 */
using System;
using System.Collections;
using System.Data;

namespace Salary.Common.Etype
{
	/// <summary>
	/// 带有人员类别选择的对象。选择保存在 TableName 表中，以 KeyFieldName = KeyValue 区分。
	/// </summary>
	public interface IEtypeObject
	{
		EtypeSelection ES { get; set; }
		object KeyValue { get; }
		string KeyFieldName { get; }
		string TableName { get; }
	}

	/// <summary>
	/// 人员类别集合。全部类别的集合列出 EtypeHelper 读入的类别。
	/// </summary>
	[Serializable]
	public class EtypeCollection
	{
		/// <summary>
		/// Marks a collection that stands for every type, so And and Or can return early.
		/// </summary>
		private bool _All;
		private ArrayList _IDs = new ArrayList();

		public EtypeCollection(int[] ids)
		{
			_IDs.AddRange(ids);
		}

		/// <summary>
		/// 空集合
		/// </summary>
		public EtypeCollection()
		{
		}

		public static EtypeCollection All
		{
			get
			{
				// Built from the IDs loaded at the time of the call; before EtypeHelper.Load it
				// has no members.
				EtypeCollection all = new EtypeCollection(EtypeHelper.IDs);
				all._All = true;
				return all;
			}
		}

		public bool IsAll
		{
			get { return _All; }
		}

		public int Count
		{
			get { return _IDs.Count; }
		}

		public EtypeData this[int index]
		{
			// Creates a new EtypeData on every access.
			get { return new EtypeData((int)_IDs[index]); }
		}

		public int[] IDs
		{
			get { return (int[])_IDs.ToArray(typeof(int)); }
		}

		/// <summary>
		/// 逗号分隔的类别编号，用于 etype_id in (...)；没有类别时为 null
		/// </summary>
		public override string ToString()
		{
			// Returns the text "null" when empty, so etype_id in (null) matches no row.
			return _IDs.Count == 0 ? "null" : string.Join(",", IDs);
		}

		/// <summary>
		/// 两个集合的全部类别
		/// </summary>
		public EtypeCollection Or(EtypeCollection other)
		{
			// Union that keeps this collection's order first: {3,1} or {1,5} gives {3,1,5}.
			if (_All || other._All) return All;
			ArrayList ids = new ArrayList(_IDs);
			foreach (int id in other._IDs)
				if (!ids.Contains(id)) ids.Add(id);
			return new EtypeCollection((int[])ids.ToArray(typeof(int)));
		}

		/// <summary>
		/// 两个集合共有的类别
		/// </summary>
		public EtypeCollection And(EtypeCollection other)
		{
			// When either side is all, returns an existing instance rather than a copy. Otherwise
			// returns the intersection in this collection's order.
			if (other._All) return this;
			if (_All) return other;
			ArrayList ids = new ArrayList();
			foreach (int id in _IDs)
				if (other._IDs.Contains(id)) ids.Add(id);
			return new EtypeCollection((int[])ids.ToArray(typeof(int)));
		}
	}

	/// <summary>
	/// 对象的人员类别选择："*0" 为全部类别，否则为逗号分隔的类别编号。
	/// </summary>
	[Serializable]
	public class EtypeSelection
	{
		private string _Selection;

		public EtypeSelection(IEtypeObject obj, string selection)
		{
			_Selection = selection;
		}

		public EtypeSelection(string selection) : this(null, selection)
		{
		}

		public override string ToString()
		{
			return _Selection;
		}

		/// <summary>
		/// 从数据库读出对象的选择并交给对象；没有记录时为全部类别。
		/// </summary>
		public EtypeSelection(IEtypeObject obj, Salary.Common.Context.Context context)
		{
			// With no stored row or a null value the selection stays "*0", meaning all types.
			_Selection = "*0";
			if (obj == null) return;
			object sel = context.GetCommand(String.Format("select etype_selection from {0} where {1}=@p0",
				obj.TableName, obj.KeyFieldName), obj.KeyValue.ToString()).ExecuteScalar();
			if (sel != null && !(sel is DBNull))
				_Selection = sel.ToString();
			// Hands the selection to the object so it need not be read again.
			obj.ES = this;
		}

		public EtypeCollection AllEtypes
		{
			get
			{
				if (_Selection == "*0") return EtypeCollection.All;
				ArrayList ids = new ArrayList();
				// Parts that are not integers are skipped, so "2, x,5" gives {2,5}.
				foreach (string s in _Selection.Split(','))
					if (Fetch.Common.PowerTools.IsInteger(s)) ids.Add(int.Parse(s));
				return new EtypeCollection((int[])ids.ToArray(typeof(int)));
			}
		}

		public void SaveToDB(IEtypeObject obj, Salary.Common.Context.Context context)
		{
			string key = obj.KeyValue.ToString();
			// Delete then insert keeps one row per key; both commands join the context's current
			// transaction if there is one.
			context.GetCommand(String.Format("delete from {0} where {1}=@p0", obj.TableName, obj.KeyFieldName), key).ExecuteNonQuery();
			context.GetCommand(String.Format("insert into {0}({1},etype_selection) values(@p0,@p1)", obj.TableName, obj.KeyFieldName), key, _Selection).ExecuteNonQuery();
		}
	}

	/// <summary>
	/// 一个人员类别
	/// </summary>
	[Serializable]
	public class EtypeData
	{
		private int _ID;

		public EtypeData(int id)
		{
			_ID = id;
		}

		public int ID
		{
			get { return _ID; }
		}
	}
}

namespace Salary.Common.Etype
{
	/// <summary>
	/// 按编号或名称查找人员类别（Etype 表）；宿主程序打开数据库后读入一次
	/// </summary>
	public class EtypeHelper
	{
		private static Hashtable _Names = new Hashtable();

		public static void Load(Salary.Common.Context.Context context)
		{
			// Maps each trimmed name to its ID, and a repeated name keeps the last ID. The map is
			// filled as a new table and swapped in at the end, so lookups never see a half-read
			// list.
			Hashtable names = new Hashtable();
			using (IDataReader idr = context.GetCommand("select etype_id,etype_name from Etype").ExecuteReader())
				while (idr.Read())
					names[idr.GetString(1).Trim()] = idr.GetInt32(0);
			_Names = names;
		}

		/// <summary>
		/// 读入的全部类别编号
		/// </summary>
		public static int[] IDs
		{
			get
			{
				int[] ids = new int[_Names.Count];
				_Names.Values.CopyTo(ids, 0);
				Array.Sort(ids);
				return ids;
			}
		}

		public static EtypeData GetEtypeData(int id)
		{
			// Searches the values, so the cost grows with the number of types.
			return _Names.ContainsValue(id) ? new EtypeData(id) : null;
		}

		public static EtypeData GetEtypeData(string name)
		{
			// The name must match a loaded name exactly; it is not trimmed here.
			return _Names.ContainsKey(name) ? new EtypeData((int)_Names[name]) : null;
		}
	}
}
