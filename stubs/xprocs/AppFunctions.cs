// Stands in for the maker's helper library xprocs (not available here): error and trace texts.
using System;
using System.Text;

namespace xprocs
{
    public static class AppFunctions
    {
        /// <summary>
        /// Message of the exception and of each inner exception, one per line, then the stack
        /// traces (outermost first).
        /// </summary>
        public static string GetExceptionText(this Exception ex)
        {
            if (ex == null)
                return "";
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine((e == ex ? "" : "--> ") + e.GetType().FullName + ": " + e.Message);
            }
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (!string.IsNullOrEmpty(e.StackTrace))
                    sb.AppendLine(e.StackTrace);
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// One trace line: local time stamp, level in brackets, message.
        /// </summary>
        public static string GetTraceMessage(string level, string message)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message;
        }
    }
}
