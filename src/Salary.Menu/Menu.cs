using System;
using Salari.Login;

namespace Salary.Menu
{
	/// <summary>
	/// 登录者的菜单
	/// </summary>
	public abstract class Menu
	{
		protected Logon logon;

		public Menu(Logon log)
		{
			logon=log;
		}

		/// <summary>
		/// 登录者的自定义菜单
		/// </summary>
		public abstract Tree CustomMenu();

		/// <summary>
		/// 菜单项的子菜单
		/// </summary>
		public Tree SubMenu(int id)
		{
			return new Tree(id);
		}
	}
}
