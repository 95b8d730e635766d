/*
 * Records object creation in XML. CreateObjectInfo holds one run's object type label, execution
 * time, target month and created count, and CreateObjectItemInfo adds an entry with two IDs on the
 * parent's XmlElement for each created object. The type label comes from the Target of the
 * DataModiBase passed in, which ImportCreateExecutor supplies as its import definition.
 */
namespace Salary.DataModi
{
	using System;
	using System.Xml;
	using System.Globalization;
	using Salary.Common.ExecuteInfo;
	using Salary.Common.Field;
	using Salary.Common.Time;
	using Fetch.Common;

	/// <summary>
	/// 记录创建对象执行信息的类
	/// </summary>
	public class CreateObjectInfo : ExecuteInfoBase
	{
		internal TimeScope _Target;
		private DataModiBase _ModiObject;

		/// <summary>
		/// 被创建对象的类型名称
		/// </summary>
		internal string ObjectType
		{
			get
			{
				// Targets other than employee, department or section give an empty label.
				if (this._ModiObject.Target == DataTableCategoryEnum.Employee)
					return "人员";
				if (this._ModiObject.Target == DataTableCategoryEnum.Department)
					return "单位";
				if (this._ModiObject.Target == DataTableCategoryEnum.Section)
					return "部门";
				return string.Empty;
			}
		}

		public override string NodeName
		{
			get
			{
				return "CreateObject";
			}
		}

		/// <summary>
		/// 对象实例化时需要提供的参数，都用于记录运行结果
		/// </summary>
		/// <param name="xml">运行结果保存的位置，由外部提供</param>
		/// <param name="modiObject">执行创建的对象</param>
		/// <param name="target">执行任务的时间</param>
		internal CreateObjectInfo(XmlElement xml, DataModiBase modiObject, TimeScope target) : base(xml)
		{
			this._Target = target;
			this._ModiObject = modiObject;
			this["Type"] = this.ObjectType;
			this["ExecuteDate"] = DateTime.Now.ToString("u", DateTimeFormatInfo.InvariantInfo);
			// Only the first month of the scope is stored, even when the scope spans several
			// months.
			this["Target"] = this._Target.FromDate.ToString("yyyy-MM", DateTimeFormatInfo.InvariantInfo);
		}

		internal DataModiBase ModiObject
		{
			get
			{
				return this._ModiObject;
			}
			set
			{
				this._ModiObject = value;
			}
		}

		/// <summary>
		/// 记录创建的对象的个数
		/// </summary>
		/// <param name="cnt">创建的对象个数</param>
		public void Affected(long cnt)
		{
			// ImportCreateExecutor calls this once per run with the matrix row count.
			this["Affected"] = cnt.ToString();
		}
	}

	/// <summary>
	/// 记录单个被创建对象的执行信息
	/// </summary>
	public class CreateObjectItemInfo : ExecuteInfoBase
	{
		public override string NodeName
		{
			get
			{
				return "CreateObjectItem";
			}
		}

		/// <summary>
		/// 在创建对象的运行信息下记录一个对象
		/// </summary>
		/// <param name="baseInfo">所属的创建对象运行信息</param>
		/// <param name="id1">第一个标识</param>
		/// <param name="id2">第二个标识</param>
		internal CreateObjectItemInfo(CreateObjectInfo baseInfo, int id1, int id2) : base(baseInfo.XmlElement)
		{
			// ID1 and ID2 come from the caller. ImportCreateExecutor passes the employee or
			// department ID with 0, or the department and section IDs for a section.
			this["Type"] = baseInfo.ObjectType;
			this["ID1"] = id1.ToString();
			this["ID2"] = id2.ToString();
			this["Date"] = DateFormat.Format(baseInfo._Target.FromDate, "yyyy-MM");
		}
	}
}
