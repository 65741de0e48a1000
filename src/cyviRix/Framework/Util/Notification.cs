/*
 * Collects Info, Warning and Error messages in one list and answers questions about them. Callers
 * add entries with AddError, AddInfo or AddWarning, then test them with HasErrors, HasWarnings or
 * HasInfo, take filtered copies with Errors, Warnings or Info, or flatten them to text with the
 * static AppendReasons, which groups messages by severity. Every query walks Results when it is
 * called, so nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace cyviRix.Framework.Util
{
    public class Notification
    {
        public Notification()
        {
            // Results starts empty, not null. The setter is public, so assigning null would make
            // every query below throw.
            this.Results = new List<Result>();
        }

        public List<Result> Results { get; set; }

        public class Result
        {
            public enum ResultType
            {
                Info,
                Warning,
                Error
            }

            public Result(string reason, ResultType type)
            {
                this.Reason = reason;
                Type = type;
            }

            public string Reason { get; set; }
            public ResultType Type { get; set; }

            /// <summary>
            /// Only Info counts as success, so a Warning reports failure just as an Error does.
            /// </summary>
            public bool Success()
            {
                return Type == ResultType.Info;
            }
        }

        /// <summary>
        /// Joins the non-empty reasons of one type in list order, with the separator only between
        /// entries. If there are none it returns an empty string. A null notification throws.
        /// </summary>
        public static string AppendReasonByType(Notification notification, Result.ResultType type,
            string separator = "\n")
        {
            var sb = new StringBuilder();
            foreach (var result in
                notification.Results.Where(result => result.Type == type && !string.IsNullOrEmpty(result.Reason)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(separator);
                }

                sb.Append(result.Reason);
            }

            return sb.ToString();
        }

        public static string AppendReasons(Notification notification, string separator = "\n")
        {
            var sb = new StringBuilder();
            // Groups always come out as Error, then Warning, then Info. The separator goes between
            // groups only when both sides have text. Example: errors "a" and "b" plus info "c"
            // give "a\nb\nc", with no blank line for the missing warnings.
            foreach (var type in new[] { Result.ResultType.Error, Result.ResultType.Warning, Result.ResultType.Info })
            {
                var reasons = AppendReasonByType(notification, type, separator);
                if (sb.Length > 0 && reasons.Length > 0)
                    sb.Append(separator);
                sb.Append(reasons);
            }
            return sb.ToString();
        }

        public void AddError(string reason)
        {
            Results.Add(new Result(reason, Result.ResultType.Error));
        }

        public void AddInfo(string reason)
        {
            Results.Add(new Result(reason, Result.ResultType.Info));
        }

        public void AddWarning(string reason)
        {
            Results.Add(new Result(reason, Result.ResultType.Warning));
        }

        /// <summary>
        /// Errors, Info and Warnings each build a new list, so changing the returned list leaves
        /// Results alone. The Result objects themselves are shared.
        /// </summary>
        public List<Result> Errors()
        {
            return Results.Where(result => result.Type == Result.ResultType.Error).ToList();
        }

        public bool HasErrors()
        {
            return Results.Any(result => result.Type == Result.ResultType.Error);
        }

        public bool HasInfo()
        {
            return Results.Any(result => result.Type == Result.ResultType.Info);
        }

        public bool HasWarnings()
        {
            return Results.Any(result => result.Type == Result.ResultType.Warning);
        }

        public List<Result> Info()
        {
            return Results.Where(result => result.Type == Result.ResultType.Info).ToList();
        }

        public List<Result> Warnings()
        {
            return Results.Where(result => result.Type == Result.ResultType.Warning).ToList();
        }
    }
}
