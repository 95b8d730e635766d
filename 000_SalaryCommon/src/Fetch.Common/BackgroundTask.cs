/*
 * Tracks the progress text, percent and error of background tasks in one process-wide table keyed
 * by task ID. Every public method is synchronized on the class and first fetches the task's state
 * through State. State creates an empty entry on first use, so even a getter called with an
 * unknown ID registers it. A task reports 0 to 100 through SetPercent. EnterSubTask and
 * ExitSubTask must be paired; while a sub-task is open, its 0 to 100 is scaled into the slice it
 * was given, so nested steps add up to one overall figure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;

namespace Fetch.Common
{
	/// <summary>
	/// 可以在后台运行的任务
	/// </summary>
	public interface IBackgroundTask
	{
		Guid BackgroundTaskID { get; set; }
		void Run();
	}

	/// <summary>
	/// 后台任务的进度和结果，按任务 ID 记录。子任务把进度映射到父任务的一段范围内。
	/// </summary>
	public class BackgroundTaskContainer
	{
		private class TaskState
		{
			public string Message = "";
			public int Percent;
			public Exception Error;
			/// <summary>
			/// Stack of int[2] {from, to} slices in overall percent; the top is the slice of the
			/// innermost open sub-task.
			/// </summary>
			public Stack Ranges = new Stack();
		}

		private static Hashtable _Tasks = Hashtable.Synchronized(new Hashtable());

		private static TaskState State(Guid taskID)
		{
			TaskState state = (TaskState)_Tasks[taskID];
			if (state == null)
			{
				state = new TaskState();
				_Tasks[taskID] = state;
			}
			return state;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void SetMessage(Guid taskID, string message)
		{
			State(taskID).Message = message;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static string GetMessage(Guid taskID)
		{
			return State(taskID).Message;
		}

		// 当前（子）任务在整个任务中的范围
		private static int[] Range(TaskState state)
		{
			// With no open sub-task the slice is the whole 0 to 100.
			return state.Ranges.Count > 0 ? (int[])state.Ranges.Peek() : new int[] { 0, 100 };
		}

		/// <summary>
		/// 设置当前（子）任务的完成百分比
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void SetPercent(Guid taskID, int percent)
		{
			TaskState state = State(taskID);
			int[] range = Range(state);
			// With slice {20, 60} and percent 50 this gives 20 + 40 * 50 / 100 = 40; integer
			// division truncates.
			state.Percent = range[0] + (range[1] - range[0]) * percent / 100;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static int GetPercent(Guid taskID)
		{
			return State(taskID).Percent;
		}

		/// <summary>
		/// 进入子任务：其 0 到 100 对应当前任务的 from 到 to
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void EnterSubTask(Guid taskID, int from, int to)
		{
			TaskState state = State(taskID);
			int[] range = Range(state);
			// The new slice is cut from the current slice, not from 0 to 100: inside {20, 60},
			// EnterSubTask(id, 50, 100) pushes {40, 60}.
			state.Ranges.Push(new int[] { range[0] + (range[1] - range[0]) * from / 100, range[0] + (range[1] - range[0]) * to / 100 });
			state.Percent = ((int[])state.Ranges.Peek())[0];
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void ExitSubTask(Guid taskID)
		{
			TaskState state = State(taskID);
			// Leaving a sub-task moves the percent to the end of its slice; with no open sub-task
			// nothing changes.
			if (state.Ranges.Count > 0)
				state.Percent = ((int[])state.Ranges.Pop())[1];
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void TaskFinished(Guid taskID)
		{
			TaskState state = State(taskID);
			state.Percent = 100;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void TaskException(Guid taskID, Exception e)
		{
			TaskState state = State(taskID);
			state.Error = e;
		}
	}
}
