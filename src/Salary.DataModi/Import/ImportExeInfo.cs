/*
 * Records one import run in an XML container. On construction it writes the definition's ID and
 * name, the execution time and the target period; Normal later sets the result message from the
 * count of changed records. Name, Target and ExecuteDate are entries that ImportExeInfoTranslator
 * reads back.
 */
namespace Salary.DataModi.Import
{
	using System;
	using System.Xml;
	using Salary.DataAccess;
	using Salary.Common.Context;
	using Salary.Common.Time;
	using System.Globalization;
	
	/// <summary>
	/// 特定用于记录Import执行信息的类
	/// </summary>
    public class ImportExeInfo : CommandExeInformation 
	{
		#region ___构造函数
		
		private TimeScope _Target;
		private Import _import;
		
		
		public override String NodeName
		{
			get
			{
				return "Import";
			}
		}

		/// <summary>
		/// 对象实例化时需要提供的参数，都用于记录运行结果
		/// </summary>
		/// <param name="xml">运行结果保存的位置，由外部提供</param>
		/// <param name="Import">执行的导入对象</param>
		/// <param name="target">执行任务的时间</param>
		internal ImportExeInfo(XmlElement xml ,Import Import,TimeScope target):base(xml)
		{
			this._Target = target;
			this._import = Import;
			this.init();
		}

		private void init()
		{
			this["ID"] = this._import.ID.ToString();
			this["Name"] = this._import.Name.ToString();
			this["ExecuteDate"] = DateTime.Now.ToString("u",DateTimeFormatInfo.InvariantInfo);
			// A single-month scope stores one year-month; otherwise the from and to months are
			// joined with "至".
			if (this._Target.IsSingleMonth)
				this["Target"] = this._Target.FromDate.ToString("yyyy-MM",DateTimeFormatInfo.InvariantInfo);
			else
				this["Target"] = this._Target.FromDate.ToString("yyyy-MM",DateTimeFormatInfo.InvariantInfo)  + "至" + this._Target.ToDate.ToString("yyyy-MM",DateTimeFormatInfo.InvariantInfo); 
		}
		#endregion
		
		internal Import _Import
		{
			get
			{
				return this._import;
			}
			set
			{
				this._import = value;
			}
		}
	
		/// <summary>
		/// 记录实际上修改的数据
		/// </summary>
		/// <param name="cnt">被修改的记录的条数</param>
		public void Normal(long cnt)
		{
			// Zero or a negative count gives "未修改任何数据".
			if (cnt>0)
				this.Message = string.Format("修改了{0}项数据",cnt);
			else
				this.Message = "未修改任何数据";
		}
	}
}
