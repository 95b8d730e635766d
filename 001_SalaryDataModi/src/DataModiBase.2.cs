using System;
using Fetch.Common;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Exception;
using Salary.Common.WebUI;
using Salary.Common.DataSqlHelper;

using Salary.DataAccess;
using Salary.Purview;

namespace Salary.DataModi
{
	[Serializable()]
	public abstract class DataModiBase
	{
		public abstract DataFieldCollection AccessFields
		{
			get;
		}

		private DataTableCategoryEnum _Target=DataTableCategoryEnum.Invalid;
		
		/// <summary>
		/// 操作主体
		/// </summary>
		public DataTableCategoryEnum Target
		{
			get{return _Target;}
			set{_Target=value;}
		}

		public FieldPurview[] PurviewLack=null;

		/// <summary>
		/// 检查权限
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public bool CheckPurview(RuntimeInfo info,Context context)
		{
			PurviewLack=PurviewManager.CanWrite(info.Scope,AccessFields,info.EC,context);
			if(PurviewLack==null || PurviewLack.Length==0)
				return true;
			else
				return false;
		}
	}
}
