/*
 * Exception whose message lists the display periods of versions that are valid at the same time,
 * joined by a full-width comma.
 */
using System;

namespace Salary.Common.Time
{
	/// <summary>
	/// 同一时间有多个有效的版本
	/// </summary>
	public class TimeOverlapException : Exception
	{
		public TimeOverlapException(ITime[] objects)
			: base("时间重叠：" + Describe(objects))
		{
		}

		private static string Describe(ITime[] objects)
		{
			string[] texts = new string[objects.Length];
			for (int i = 0; i < objects.Length; i++) texts[i] = objects[i].Display;
			return string.Join("，", texts);
		}
	}
}
