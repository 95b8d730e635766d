/*
 * Builds a two-node menu tree once per logon and keeps it in the logon's "RecentMenu" entry for
 * reuse.
 */
using Fetch.Common;
using Salary.Purview;
using Salari.Login;
using Salary.Common.Context;

namespace Salary.Menu
{
	public class RecentMenu: Menu
	{
		public RecentMenu(Logon log):base(log)
		{
		}
		
		public override Tree CustomMenu()
		{
			object tmp;
			tmp=logon["RecentMenu"];
			if(tmp!=null)
				return (Tree)tmp;
			Tree	tree=new Tree();
			TreeNode	mynode=new TreeNode(1);
			mynode.Branch=SubMenu(1);
			tree.AddNode(mynode);
			tree.AddNode(new TreeNode(2));
			// Later calls with this logon return this stored tree.
			logon["RecentMenu"]=tree;
			return tree;
		}
	}
}
