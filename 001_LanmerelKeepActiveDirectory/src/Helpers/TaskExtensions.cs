/*
 * Adds awaitable helpers that turn task failures into entries in a shared error list, filter
 * results by type, and await two tasks in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public static class TaskExtensions
    {
        public static async Task<Tuple<bool, T>> ReportError<T>(this Task<T> task, List<string> errorList, string message = null)
        {
            // On failure the tuple is (true, default(T)) and the list gains the message, a colon
            // and the exception text. With no message, only the exception text is added.
            T result = default(T);
            try
            {
                result = await task;
            }
            catch (Exception ex)
            {
                var conditionalColon = string.IsNullOrEmpty(message) ? string.Empty : ":";
                errorList.Add(message + conditionalColon + ex.Message);
                return Tuple.Create(true, result);
            }

            return Tuple.Create(false, result);
        }

        /// <summary>
        /// Unlike the generic overload, this one reports a failure to the caller only through
        /// errorList.
        /// </summary>
        public static async Task ReportError(this Task task, List<string> errorList, string message = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                var conditionalColon = string.IsNullOrEmpty(message) ? string.Empty : ":";
                errorList.Add(message + conditionalColon + ex.Message);
            }
        }

        /// <summary>
        /// Elements that are not T are dropped by OfType rather than cast, so none of them throws.
        /// </summary>
        public static async Task<IEnumerable<T>> AsType<T>(this Task<IEnumerable<BaseInfo>> task)
        {
            var unfiltered = await task;
            return unfiltered.OfType<T>();
        }


        public static async Task Then(this Task task, Task secondTask)
        {
            // Both tasks are already running; this waits for the first, then for
            // secondTask to finish.
            await task;
            await secondTask;
        }
    }
}
