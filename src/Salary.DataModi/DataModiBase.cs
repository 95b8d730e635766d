/*
 * Provides a base class for data modifiers. CheckPurview passes the fields a subclass reports
 * through AccessFields to PurviewManager.CanWrite and stores the result in PurviewLack. Permission
 * is granted only when that result is null or empty. Target holds the table category being
 * modified and starts as Employee.
 */
using System;
using Fetch.Common;
using Fetch.DatabaseAccess;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.DataSqlHelper;
using Salary.DataAccess;
using Salary.Common.Context;
using Salary.Purview;

namespace Salary.DataModi
{
	[Serializable]
	public abstract class DataModiBase
	{
		/// <summary>
		/// 检查当前对象修改的数据列是否完全具有操作权限
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public bool CheckPurview(RuntimeInfo info,Context context)
		{					
			// PurviewLack is overwritten on each call, so it reflects only the latest check.
			PurviewLack=PurviewManager.CanWrite(info.Scope,AccessFields,info.EC,context);
			if (PurviewLack==null || PurviewLack.Length==0)
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// 返回当前不具备权限的字段集合
		/// </summary>
		public Salary.Purview.FieldPurview [] PurviewLack=null;

		/// <summary>
		/// 返回当前访问的数据字段列集合
		/// </summary>
		public abstract DataFieldCollection AccessFields{get;}

		/// <summary>
		/// 获取实际操作的数据所在的表域
		/// </summary>
		public DataTableCategoryEnum Target
		{
			get
			{
				return _Target;
			}
			set
			{
				_Target=value;
			}
		}

		DataTableCategoryEnum _Target=DataTableCategoryEnum.Employee;

	}
}
