using System;
using Fetch.Common;
using Salary.Common.Context;

namespace Salary.Purview
{
	/// <summary>
	/// 可以授予权限的对象。授权记录在 PurviewTableName 表中，每条记录对应一个对象和一个范围，
	/// 每个权限属性（PurviewAttribute 的值）为一列，非零表示已授予。
	/// </summary>
	public interface IPurviewObject
	{
		string PurviewTableName { get; }
		object PurviewObjectID { get; }
		string PurviewObjectIDFiled { get; }
		NameValueCollection PurviewAttribute { get; }
	}

	/// <summary>
	/// 一项权限：显示名称和记录它的列
	/// </summary>
	[Serializable]
	public class Purview
	{
		private string _Name;
		private string _Field;

		public Purview(string name, string field)
		{
			_Name = name;
			_Field = field;
		}

		public string Name
		{
			get { return _Name; }
		}

		public string Field
		{
			get { return _Field; }
		}
	}

	/// <summary>
	/// 授权范围
	/// </summary>
	[Serializable]
	public class Scope
	{
		private int _ID;
		private string _Name;

		public Scope(int id, string name)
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
	/// 一个对象的可授予权限
	/// </summary>
	public class ObjectPurview
	{
		private IPurviewObject _IPO;

		public ObjectPurview(IPurviewObject ipo)
		{
			_IPO = ipo;
		}

		public IPurviewObject IPO
		{
			get { return _IPO; }
		}

		/// <summary>
		/// 按记录权限的列名找权限，没有时为空。
		/// </summary>
		public Purview GetPurviewByName(string name)
		{
			for (int i = 0; i < _IPO.PurviewAttribute.Count; i++)
				if (_IPO.PurviewAttribute[i].Value == name)
					return new Purview(_IPO.PurviewAttribute[i].Name, name);
			return null;
		}
	}

	/// <summary>
	/// 权限检查
	/// </summary>
	public class PurviewManager
	{
		/// <summary>
		/// 范围对对象没有任何授权时返回空；否则返回所缺的权限，不缺时为空数组。
		/// </summary>
		public static Purview[] HasPurview(IPurviewObject obj, Scope scope, string purviewName, Context context)
		{
			object granted = context.GetCommand(String.Format("select {0} from {1} where {2}=@p0 and scope_id=@p1",
				purviewName, obj.PurviewTableName, obj.PurviewObjectIDFiled), obj.PurviewObjectID.ToString(), scope.ID).ExecuteScalar();
			if (granted == null)
				return null;
			if (granted is DBNull || Convert.ToInt32(granted) == 0)
				return new Purview[] { new ObjectPurview(obj).GetPurviewByName(purviewName) };
			return new Purview[0];
		}
	}
}
