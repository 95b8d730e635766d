/*
 * Checks that RecentMenu builds a login's menu tree once and returns it again.
 */
using Salari.Login;
using Salary.Menu;
using Xunit;

namespace Salary.Tests
{
	public class MenuTests
	{
		[Fact]
		public void RecentMenuIsBuiltOnceForALogin()
		{
			Logon logon = new Logon("admin");
			Tree tree = new RecentMenu(logon).CustomMenu();
			Assert.Equal(2, tree.Nodes.Count);
			Assert.Equal(1, ((TreeNode)tree.Nodes[0]).Branch.ParentID);
			Assert.Null(((TreeNode)tree.Nodes[1]).Branch);
			// Same demands the identical Tree object, not an equal one, while another login gets
			// its own tree.
			Assert.Same(tree, new RecentMenu(logon).CustomMenu());
			Assert.NotSame(tree, new RecentMenu(new Logon("other")).CustomMenu());
		}
	}
}
