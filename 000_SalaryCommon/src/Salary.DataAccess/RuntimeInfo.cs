using System;
using Salary.Common.Etype;
using Salary.Purview;

namespace Salary.DataAccess
{
	/// <summary>
	/// 一次执行的运行范围：授权范围和可以修改的人员类别。
	/// </summary>
	[Serializable]
	public class RuntimeInfo : ICloneable
	{
		public EtypeCollection EC;
		public Scope Scope;

		public RuntimeInfo(Scope scope, EtypeCollection ec)
		{
			Scope = scope;
			EC = ec;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
