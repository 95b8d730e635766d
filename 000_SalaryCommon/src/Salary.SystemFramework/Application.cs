/*
 * Locates the program's directories and resource files and writes its log lines to standard error.
 * AppRoot is worked out again on every read, so ApplicationFilePath and the resource-file methods,
 * which all build on it, follow the current value of SALARY_APP_ROOT. FormatException gathers an
 * exception chain into one text and logs it through WriteError.
 */
using System;
using System.IO;

namespace Salary.SystemFramework
{
	/// <summary>
	/// 应用程序的目录：AppRoot 取环境变量 SALARY_APP_ROOT，未设置时为程序所在目录。
	/// 资源文件放在 AppRoot/Resource 下，登录者自己的资源放在其登录名的子目录中。
	/// </summary>
	public class ApplicationConfiguration
	{
		public static string AppRoot
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("SALARY_APP_ROOT");
				// An empty variable counts as unset; the fallback has its trailing slashes or
				// backslashes removed.
				return root == null || root == "" ? AppContext.BaseDirectory.TrimEnd('/', '\\') : root;
			}
		}

		/// <summary>
		/// 程序生成的文件的目录
		/// </summary>
		public static string ApplicationFilePath
		{
			get { return Path.Combine(AppRoot, "Files"); }
		}

		/// <summary>
		/// 登录者的资源文件名，login 为空时为公共资源文件名；目录不存在时建立。
		/// </summary>
		public static string GetResourceFileName(string login, string name)
		{
			// Path.Combine skips an empty login, so GetResourceFileName("", name) gives
			// AppRoot/Resource/name; CreateDirectory does nothing when the directory already
			// exists.
			string dir = Path.Combine(AppRoot, "Resource", login);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		public static string GetResourceFileName(string name)
		{
			return GetResourceFileName("", name);
		}

		/// <summary>
		/// 查找登录者的资源文件，没有时找公共资源文件，都没有时为空字符串。
		/// </summary>
		public static string FindResourceFile(string login, string name)
		{
			// The login's own file wins over the common one with the same name; when neither
			// exists the result is "", not null.
			string file = Path.Combine(AppRoot, "Resource", login, name);
			if (File.Exists(file)) return file;
			file = Path.Combine(AppRoot, "Resource", name);
			return File.Exists(file) ? file : "";
		}
	}

	/// <summary>
	/// 应用程序日志：写到标准错误输出。
	/// </summary>
	public class ApplicationLog
	{
		public static void WriteError(string message)
		{
			Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
		}

		/// <summary>
		/// 把异常及其内部异常的消息写成一段文字，并记入日志。
		/// </summary>
		public static string FormatException(Exception e, string message)
		{
			string text = message;
			// Messages are appended outermost first and empty ones are skipped: message "x" with
			// an exception "a" whose inner exception is "b" gives "x\na\nb".
			for (Exception x = e; x != null; x = x.InnerException)
				if (x.Message != "") text += "\n" + x.Message;
			WriteError(text);
			return text;
		}
	}
}
