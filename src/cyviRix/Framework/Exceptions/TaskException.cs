/*
 * Gathers the faults of a set of tasks into one AggregateException.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cyviRix.Framework.Exceptions
{
    public class TaskException
    {
        /// <summary>
        /// Flattens tasks errors into an aggregate exception
        /// </summary>
        /// <param name="tasks">tasks</param>
        /// <returns>AggregateException</returns>
        public static System.AggregateException GetAggregateException(params Task[] tasks)
        {
            List<System.Exception> exceptionList = new List<System.Exception>();
            foreach (var task in tasks)
            {
                // Each faulted task's own AggregateException becomes one inner exception, so the
                // result nests them rather than flattening them; tasks that did not fault are
                // skipped.
                if (task.Exception != null)
                {
                    exceptionList.Add(task.Exception);
                }
            }

            // Returns null, not an empty aggregate, when no task faulted, including when no tasks
            // are passed.
            if (exceptionList.Count == 0)
            {
                return null;
            }

            return new System.AggregateException(exceptionList.ToArray());
        }
    }
}
