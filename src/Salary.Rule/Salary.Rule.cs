/*
 * Declares the result codes an executed rule reports, the kinds of rule interpreter, and a
 * serializable Memo. Memo holds a name, content, date text and a boolean State. Memo's string
 * properties turn null into "" on both set and get, so callers never read null from them.
 */
using System;

namespace Salary.Rule
{
	#region enum
	// 计算完成后异常代码
	public enum RuleExeInfoCodeEnum 
	{
		/// <summary>正常</summary>
		Normal = 1,
		/// <summary>没有权限</summary>
		NoPurview,
		/// <summary>没有需要的参数</summary>
		TimeOutRange,
		/// <summary>不存在可支持的实例</summary>
		NoInstance,//以前在parameter里面用。
		/// <summary>数据类型不匹配</summary>
		NoDataCompatible,
		/// <summary>异常</summary>
		Fail 
	}
	// 规则解释器类型
	public enum RuleTypeEnum 
	{
		/// <summary>不设置</summary>
		NotSet = -99,
		/// <summary>代理</summary>
		Agent=0,
		/// <summary>代码</summary>
		Code = 1,
		/// <summary>参数</summary>
		Parameter =2,
		/// <summary>公式</summary>
		Formula=3,
		/// <summary>Line规则</summary>
		Line=4,
		/// <summary>查询基本工资修改表</summary>
		Query=5,
		/// <summary>扩展属性</summary>
		ExtProperty=6,
		/// <summary>复杂规则</summary>
		Complex=7,
	}
	#endregion enum

	#region class

	/// <summary>
	/// Marked serializable, so the memo's private fields are carried along when it is serialized.
	/// </summary>
	[Serializable]
	public class Memo
	{
		private string _MemoName;
		private string _Content;
		/// <summary>
		/// The date is kept as text, not a DateTime, and follows the same empty-string rule as the
		/// other strings.
		/// </summary>
		private string _MemoDate;
		private bool _State;
		public Memo()
		{
			_State = false;//开始状态未定阅
		}
		public string MemoName
		{
			get
			{ 
				// Null is replaced lazily, so even a freshly constructed memo returns "" here.
				if (_MemoName == null)  _MemoName = "";
				return _MemoName;
			}
			set
			{ 
				if (value == null)  value = "";
				_MemoName = value;
			}
		}
		public string Content
		{
			get
			{ 
				if (_Content == null)  _Content = "";
				return _Content;
			}
			set
			{ 
				if (value == null)  value = "";
				_Content = value;
			}
		}
		public string MemoDate
		{
			get
			{ 
				if (_MemoDate == null)  _MemoDate = "";
				return _MemoDate;
			}
			set
			{ 
				if (value == null)  value = "";
				_MemoDate = value;
			}
		}
		/// <summary>
		/// A bool cannot be null, so State simply stores and returns the flag, which starts false.
		/// </summary>
		public bool State
		{
			get
			{ 
				if (!_State)  _State  = false ;
				return _State;
			}
			set
			{ 
				if (!value)  value = false;
				_State = value;
			}
		}
	}
	#endregion class
}
