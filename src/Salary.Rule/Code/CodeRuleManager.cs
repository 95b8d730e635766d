using System;
using System.Collections;

using Salary.Common.Context;
using Salary.DataAccess;
using Salary.Common.Time;
using Salary.Rule.Common;
using System.Reflection;
using Salary.SystemFramework;

namespace Salary.Rule.Code
{

	/// <summary>
	/// 编号计算方法管理
	/// </summary>
	public class CodeRuleManager
	{
		/// <summary>
		/// Maps a code ID to the loaded Assembly, or to the Type for built-in classes. It is shared
		/// by all threads and has no lock.
		/// </summary>
		static System.Collections.Hashtable ht = new Hashtable();
		public CodeRuleManager()
		{
		}


		public static CodeEntry LoadEntry(CodeRule code, TimeScope time, RuntimeInfo info,RuleExecutor rootExecutor)
		{
			CodeEntry e = null;
			// On a cache miss, or when the cached kind no longer fits the DllFile setting, the
			// assembly or type is stored before the instance is created.
			if (ht[code.ID.ToString()] == null || (ht[code.ID.ToString()] is Assembly) != (code.DllFile != "" && code.DllFile!=null))
			{
				if (code.DllFile != "" && code.DllFile!=null)
				{
					// Plug-in DLLs are loaded from a CodeRuleAddins folder one level above the
					// application root.
					Assembly ass = Assembly.LoadFrom(ApplicationConfiguration.AppRoot+"/../CodeRuleAddins/" + code.DllFile);
					if (ass == null) return null;
					ht[code.ID.ToString()] = ass;
					e = (CodeEntry)ass.CreateInstance(code.ClassName);
				}
				else
				{
					Assembly ass = Assembly.Load("Salary.CodeRule,Version=1.0.0,Culture=neutral,PublicKeyToken=null");
					string name = code.ClassName;
					// A class name with no dot is taken to be in the Salary.CodeRule namespace.
					if (code.ClassName.IndexOf(".") < 0)
						name = "Salary.CodeRule." + name;
					Type type = ass.GetType(name);
					if (type == null) return null;
					ht[code.ID.ToString()] = type;
					e = (CodeEntry)Activator.CreateInstance(type);
				}
			}
			else
			{
				object co = ht[code.ID.ToString()];
				// Reads the cache by the current DllFile setting.
				if (code.DllFile != "" && code.DllFile!=null)
				{
					Assembly ass = co as Assembly;
					e = (CodeEntry)ass.CreateInstance(code.ClassName);
				}
				else
				{
					Type type = co as Type;
					e = (CodeEntry)Activator.CreateInstance(type);
				}
			}
			// A missing class gives null instead of throwing; a class that is not a CodeEntry
			// throws on the cast.
			if (e == null) return null;
			e.Init(code,time,info,rootExecutor);
			return e;
		}

	}
}
