using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Utils
{
	public static class AsyncUtils
	{
		private static int ThreadCounter;

		public static Action<int> CallbackAction { get; set; }

		/// <summary>
		/// Select is lazy, so each task starts only when the loop reaches it. At most
		/// maxDegreeOfConcurrency run at once, and every completed task is pruned after a wait; a
		/// failed one ends the call with its exception.
		/// </summary>
		public static async Task RunWithConcurrency<T>(
			int maxDegreeOfConcurrency,
			IEnumerable<T> collection,
			Func<T, Task> taskFactory)
		{
			// The count is reset for each call and reported after each start.
			ThreadCounter = 0;
			var activeTasks = new List<Task>(maxDegreeOfConcurrency);
			foreach (var task in collection.Select(taskFactory))
			{
				Interlocked.Add(ref ThreadCounter,1);
				CallbackAction?.Invoke(ThreadCounter);

				activeTasks.Add(task);
				if (activeTasks.Count == maxDegreeOfConcurrency)
				{
					await Task.WhenAny(activeTasks.ToArray());
					await Task.WhenAll(activeTasks.Where(t => t.IsCompleted).ToArray());
					activeTasks.RemoveAll(t => t.IsCompleted);
				}
			}

			await Task.WhenAll(activeTasks.ToArray());
		}
	}
}
