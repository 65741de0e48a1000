/*
 * Static helpers that flatten an exception and its InnerException chain into text for logs or HTML
 * reports; each walks from the outer exception inward until the inner one is null, appending one
 * block per link in outer-to-inner order.
 */
using System;
using System.Text;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// Used to drop a previously constructed message into the catch and throw locations in code.
    /// </summary>
    public class ErrorMessage
    {
        public ErrorMessage()
        {
        }


        public static string FullErrorMessage(Exception e)
        {
            var sb = new StringBuilder();
            // A null e yields an empty string; e.g. an outer "Save failed" wrapping "Timeout"
            // gives two lines in that order.
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                sb.Append(ex.Message);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        public static string ExceptionAndStack(Exception ex)
        {
            var sb = new StringBuilder("");
            sb.AppendLine("Exception Dump - This Exception was likely not reported due to an error during the Exception Report.");
            // The header line is written even for null input, so the result is never empty.
            if (ex != null) 
            {
                sb.AppendLine("Message: " + ex.Message);
                sb.AppendLine("Thrownby: " + (ex.TargetSite?.ToString()));
                sb.AppendLine("Stack: " + ex.StackTrace);
            }
            return sb.ToString();
        }
        public static string FullExceptionAndStack(Exception ex)
        {
            var sb = new StringBuilder();

            for (Exception currect = ex; currect != null; currect = currect.InnerException)
            {
                sb.AppendLine("Message: " + currect.Message);
                sb.AppendLine("Thrownby: " + (currect.TargetSite?.ToString()));
                sb.AppendLine("Stack: " + currect.StackTrace);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public static string FullExceptionAndStackHtml(Exception ex)
        {
            var sb = new StringBuilder();
            for (Exception currect = ex; currect != null; currect = currect.InnerException)
            {
                sb.AppendLine("<table>");
                sb.AppendFormat("<tr><td><b>Message</b></td><td>{0}</td></tr>", currect.Message).AppendLine();
                sb.AppendFormat("<tr><td><b>Thrownby</b></td><td>{0}</td></tr>", currect.TargetSite).AppendLine();
                // Newlines in the stack become br tags so each frame shows on its own line; the
                // null-conditional keeps an exception with no stack trace from throwing.
                sb.AppendFormat("<tr><td><b>Stack></b></td><td>{0}</td></tr>", currect.StackTrace?.Replace("\n", "<br/>")).AppendLine();
                sb.AppendLine("</table>");
                sb.AppendLine("<br/><br/>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Requires a non-null start, since its InnerException is read before any check; returns
        /// start itself when it wraps nothing.
        /// </summary>
        public static Exception InnerMostException(Exception start)
        {
            Exception retVal = start;
            while (retVal.InnerException != null)
                retVal = retVal.InnerException;

            return retVal;
        }

    }
}
