namespace Salary.DataModi.Import
{
	using System.Runtime;
	using Salary.DataConfig.Value;
	using Salary.DataAccess;
	using Salary.DataConfig ;
	using Salary.DataConfig .Field ;
	using Salary.Rule;
	using Salary.Common ;
	using Salary.Common.Context; 
	using Salary.DataConfig.Field ;
	using Salary.SystemFramework ;
	using Fetch.Common;
	using Salary.Common.Time;

}
