/*
 * Resolves a configuration entry that names a type and creates instances of that type.
 */
using System;

namespace Fetch.Common
{
	/// <summary>
	/// 配置节中一个名称对应的类型（"类型全名, 程序集名"），按构造参数创建它的实例。
	/// </summary>
	public class ObjectTypeSettings
	{
		private Type _Type;

		public ObjectTypeSettings(System.Collections.Specialized.NameValueCollection settings, string name)
		{
			// Passing true makes an unknown type name throw here, when the settings are read,
			// instead of later in Create.
			_Type = Type.GetType(settings[name], true);
		}

		public object Create(object[] args)
		{
			// Activator picks the constructor whose parameters fit the runtime types of args.
			return Activator.CreateInstance(_Type, args);
		}
	}
}
