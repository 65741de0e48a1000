using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using log4net;
namespace cyviRix.Framework.Exceptions
{
    public class ExceptionHandler
    {
        public static void OnThreadException(object sender, ThreadExceptionEventArgs t)
        {
            cyviRix.Framework.Util.Logging.LogException("Unhandled Thread Exception", t.Exception);
        }

        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            cyviRix.Framework.Util.Logging.LogException("Unhandled Exception", (Exception)args.ExceptionObject);
        }
        /// <summary>
        /// Returns the first exception of the given type from <c>e</c>.
        /// The hierarchy of the exception is followed using the InnerException property.
        /// </summary>
        /// <remarks>
        /// Example:
        /// <code>
        /// QValidationException ex = (QValidationException)ExceptionHandler.GetExceptionOfType(e, typeof(QValidationException));
        /// </code>
        /// </remarks>
        /// <param name="e">Exception of generic Type Exception</param>
        /// <param name="typeOf">Exception type we are searching for in e's Type tree</param>
        /// <returns>If the type is found then it returns the Exception instance</returns>
        public static Exception GetExceptionOfType(Exception e, Type typeOf)
        {
            if (e == null)
                return null;

            while (e != null)
            {
                if (typeOf.IsInstanceOfType(e))
                {
                    return e;
                }
                e = e.InnerException;
            }
            return null;
        }

        /// <summary>
        /// Returns the first exception of the given type from <c>e</c>.
        /// Learn why this is better than above method here: http://msdn2.microsoft.com/en-us/library/0x727azc.aspx
        /// The hierarchy of the exception is followed using the InnerException property.
        /// </summary>
        /// <remarks>
        /// Example:
        /// <code>
        /// QValidationException exception = (QValidationException)ExceptionHandler.GetExceptionOfType<QValidationException>(e);
        /// </code>
        /// </remarks>
        /// <typeparam name="T">Exception of generic Type Exception</typeparam>
        /// <param name="e">Exception of generic Type T</param>
        /// <returns>If the type is found then it returns the Exception instance else null</returns>
        public static T GetExceptionOfType<T>(Exception e) where T : Exception
        {
            if (e == null)
                return null;

            while (e != null)
            {
                if (typeof(T).IsInstanceOfType(e))
                {
                    return (T)e;
                }
                e = e.InnerException;
            }
            return null;
        }

        public static Exception GetInnerMostException(Exception e)
        {
            if (e == null)
                return null;

            Exception lastDetail = e;

            while (lastDetail.InnerException != null)
            {
                lastDetail = lastDetail.InnerException;
            }

            return lastDetail;
        }

        public static String ExceptionToString(Exception e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                sb.Append("Message: ").AppendLine(ex.Message);
                if (ex.TargetSite != null)
                {
                    sb.Append("Thrown By: ").AppendLine(ex.TargetSite.ToString());
                }
                if (!String.IsNullOrEmpty(ex.StackTrace))
                {
                    sb.Append("Stack Trace: ").AppendLine(ex.StackTrace);
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
