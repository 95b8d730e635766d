/*
 * Holds one keyword: an integer ID, the key text and its description, with the text fields
 * starting as "".
 */
namespace Salary.Rule
{
	/// <summary>
	/// 关键字对象
	/// </summary>
	public class Keyword
	{
		private int _ID;
		private string _Key = "";
		private string _KeyDesc = "";

		/// <summary>
		/// 关键字编号
		/// </summary>
		public int ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		/// <summary>
		/// 关键字
		/// </summary>
		public string Key
		{
			get { return _Key; }
			set { _Key = value; }
		}

		/// <summary>
		/// 关键字说明
		/// </summary>
		public string KeyDesc
		{
			get { return _KeyDesc; }
			set { _KeyDesc = value; }
		}

		/// <summary>
		/// Stores the values as given; nothing here checks the ID.
		/// </summary>
		public Keyword(int id, string key, string desc)
		{
			ID = id;
			Key = key;
			KeyDesc = desc;
		}

		/// <summary>
		/// ID 0 marks a keyword that has not been stored yet; KeywordDataAccess.SaveToDb inserts it
		/// instead of updating.
		/// </summary>
		public Keyword()
		{
			ID = 0;
			Key = "";
			KeyDesc = "";
		}
	}
}
