using System;
using System.Collections;

namespace Salary.Menu
{
	/// <summary>
	/// 菜单树
	/// </summary>
	public class Tree
	{
		/// <summary>
		/// 所属菜单项，0为根
		/// </summary>
		public readonly int ParentID;
		public readonly ArrayList Nodes=new ArrayList();

		public Tree():this(0)
		{
		}

		public Tree(int parentID)
		{
			ParentID=parentID;
		}

		public void AddNode(TreeNode node)
		{
			Nodes.Add(node);
		}
	}

	/// <summary>
	/// 菜单项
	/// </summary>
	public class TreeNode
	{
		public readonly int ID;
		/// <summary>
		/// 子菜单
		/// </summary>
		public Tree Branch;

		public TreeNode(int id)
		{
			ID=id;
		}
	}
}
