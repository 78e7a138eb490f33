using System;
using System.Text;

namespace HelperLibrary
{
    /// <summary>
    /// Turns an exception and every exception inside it into text for the log and the details
    /// of the message box.
    /// </summary>
    public static class ExceptionEx
    {
        /// <summary>
        /// Returns the type, message, source and stack trace of the exception and of each inner
        /// exception, outermost first. The inner exceptions of an AggregateException are all
        /// listed. A null exception gives an empty string.
        /// </summary>
        public static string ToStringRecursive(this Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            AppendException(sb, ex, 0);
            return sb.ToString();
        }

        private static void AppendException(StringBuilder sb, Exception ex, int level)
        {
            if (level > 0)
            {
                sb.AppendLine("---------- Inner exception (level " + level + ") ----------");
            }

            sb.AppendLine("[" + ex.GetType().FullName + "]: " + ex.Message);
            if (!string.IsNullOrEmpty(ex.Source))
            {
                sb.AppendLine("Source: " + ex.Source);
            }
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                sb.AppendLine("Stack trace:");
                sb.AppendLine(ex.StackTrace);
            }

            AggregateException aggregate = ex as AggregateException;
            if (aggregate != null)
            {
                foreach (Exception inner in aggregate.InnerExceptions)
                {
                    AppendException(sb, inner, level + 1);
                }
            }
            else if (ex.InnerException != null)
            {
                AppendException(sb, ex.InnerException, level + 1);
            }
        }
    }

    /// <summary>
    /// The library side of the message box: only turns exceptions into text. The window that
    /// shows them is the application's own AdvMessageBox.
    /// </summary>
    public static class AdvMessageBox
    {
        /// <summary>
        /// Returns the recursive text of the exception, or an empty string for null. Also called
        /// as ex.PrintExceptionRec().
        /// </summary>
        public static string PrintExceptionRec(this Exception ex)
        {
            return ex.ToStringRecursive();
        }
    }

    /// <summary>
    /// An exception carrying a message shown to the user, optionally wrapping the exception
    /// that caused it.
    /// </summary>
    public class PException : Exception
    {
        public PException(string message)
            : base(message)
        {
        }

        public PException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
