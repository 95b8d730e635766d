/*
 * Answers whether a purview scope holds a right, by reading grant tables through a Context.
 * PurviewManager.HasPurview reads one column, named by the purview, from the object's own purview
 * table for the object's ID and the scope, and turns a missing grant into a Purview that
 * ObjectPurview builds from the object's PurviewAttribute pairs. Field rights come from the
 * FieldPurview table, where a row holds one letter for a scope and a field. CanRead accepts r or
 * w, CanWrite collects the fields whose letter is not w, and FieldPurviewString turns that list
 * into one message per field.
 */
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
		/// <summary>
		/// HasPurview passes its ToString() as the ID parameter of the query.
		/// </summary>
		object PurviewObjectID { get; }
		string PurviewObjectIDField { get; }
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
			// Matches the Value of each attribute pair against the column name and builds the
			// Purview from that pair's Name; the first match wins, and a column that no pair names
			// gives null.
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
			// The three results differ: no row for object and scope gives null, a NULL or 0 in the
			// column gives one Purview, and any other number, such as 1, gives an empty array, so
			// callers must tell null from empty.
			object granted = context.GetCommand(String.Format("select {0} from {1} where {2}=@p0 and scope_id=@p1",
				purviewName, obj.PurviewTableName, obj.PurviewObjectIDField), obj.PurviewObjectID.ToString(), scope.ID).ExecuteScalar();
			if (granted == null)
				return null;
			if (granted is DBNull || Convert.ToInt32(granted) == 0)
				return new Purview[] { new ObjectPurview(obj).GetPurviewByName(purviewName) };
			return new Purview[0];
		}

		/// <summary>
		/// 范围可否读取字段：FieldPurview 表中范围对字段的权限为 r 或 w
		/// </summary>
		public static bool CanRead(Scope scope, Salary.Common.Field.DataField field, Salary.Common.Etype.EtypeCollection ec, Context context)
		{
			string purview = FieldRight(scope, field, context);
			// A w grant also allows reading, so a field granted w passes here as well as one
			// granted r.
			return purview == "r" || purview == "w";
		}

		// 范围对字段的权限，没有记录时为空
		private static string FieldRight(Scope scope, Salary.Common.Field.DataField field, Context context)
		{
			object right = context.GetCommand("select purview from FieldPurview where scope_id=@p0 and field_name=@p1", scope.ID, field.FieldName).ExecuteScalar();
			// No row and a NULL value both give "", which neither CanRead nor CanWrite accepts;
			// Trim drops blanks around the stored letter before it is compared.
			return right == null || right is DBNull ? "" : right.ToString().Trim();
		}

		/// <summary>
		/// 范围不能修改的字段：FieldPurview 表中范围对字段的权限不是 w
		/// </summary>
		public static FieldPurview[] CanWrite(Scope scope, Salary.Common.Field.DataFieldCollection fields, Salary.Common.Etype.EtypeCollection ec, Context context)
		{
			// Runs one query per field and lists each field whose letter is not w, tagged 'w'; the
			// array is empty when every field may be written, and a field granted only r, as
			// post_pay is in Program.FormJob, is listed.
			System.Collections.ArrayList lack = new System.Collections.ArrayList();
			foreach (Salary.Common.Field.DataField field in fields)
				if (FieldRight(scope, field, context) != "w")
					lack.Add(new FieldPurview(field, 'w'));
			return (FieldPurview[])lack.ToArray(typeof(FieldPurview));
		}

		/// <summary>
		/// 所缺权限的说明，每个字段一行
		/// </summary>
		public static string[] FieldPurviewString(FieldPurview[] lack, char purview)
		{
			string[] messages = new string[lack.Length];
			for (int i = 0; i < lack.Length; i++)
				messages[i] = "没有" + (purview == 'w' ? "修改" : "读取") + "字段" + lack[i].Field.FieldName + "的权限";
			return messages;
		}
	}

	/// <summary>
	/// 对一个字段的权限：r 读取，w 修改
	/// </summary>
	[Serializable]
	public class FieldPurview
	{
		private Salary.Common.Field.DataField _Field;
		private char _Purview;

		public FieldPurview(Salary.Common.Field.DataField field, char purview)
		{
			_Field = field;
			_Purview = purview;
		}

		public Salary.Common.Field.DataField Field
		{
			get { return _Field; }
		}

		public char Purview
		{
			get { return _Purview; }
		}
	}
}
