using System;
using System.Threading;
using System.Threading.Tasks;
using LeadershipOIApp.Core;
namespace LeadershipOIApp.Helpers
{

    static class AsyncHelper
    {
        /// <summary>
        /// The default scheduler runs the delegate on a thread-pool thread with no synchronization
        /// context, so awaits inside it never need the blocked caller's thread to resume.
        /// </summary>
        private static readonly TaskFactory _myTaskFactory = new
            TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            // StartNew yields Task<Task<TResult>>, and Unwrap gives the inner task. GetResult
            // rethrows its first exception directly, not wrapped in AggregateException.
            return _myTaskFactory
              .StartNew(func)
              .Unwrap<TResult>()
              .GetAwaiter()
              .GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            _myTaskFactory
              .StartNew(func)
              .Unwrap()
              .GetAwaiter()
              .GetResult();
        }

		/// <summary>
		/// Simple log method, will only log the exception if the task is in error.
		/// </summary>
		/// <param name="task">The async task.</param>
		/// <param name="logErrorMessage">The error message to use for the log entry.</param>
		/// <param name="logger">The logger object to use.</param>
		public static Task LogExceptions(this Task task, string logErrorMessage, ILogger logger)
		{
			return task.LogExceptions<object>(logErrorMessage, logger);
		}

		/// <summary>
		/// Simple log method, will only log the exception if the task is in error
		/// </summary>
		/// <param name="task">The async task.</param>
		/// <param name="logErrorMessage">The error message to use for the log entry.</param>
		/// <param name="logger">The logger object to use.</param>
         public static Task<T> LogExceptions<T>(this Task task, string logErrorMessage, ILogger logger)
         {
             // The returned task completes with default(T) however the task ends, so it can be
             // awaited; a fault is logged and so counts as observed.
             return task.ContinueWith<T>(t =>
             {
                 if (!t.IsFaulted)
                     return default(T);

                 // Flatten lifts nested aggregates so each leaf exception gets its own log entry.
                 var aggException = t.Exception?.Flatten();
                 if (aggException != null)
                     foreach (var exception in aggException.InnerExceptions)
                         logger.Log(logErrorMessage, exception);
                 else
                     logger.Log(logErrorMessage + " - No Exception available");

                 return default(T);
             });
         }
    }
}
