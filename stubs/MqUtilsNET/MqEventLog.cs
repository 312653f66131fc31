// Stand-in for Census's MqUtilsNET library: the event log, one line an entry on standard error.
using System;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public enum EventLogLevel
        {
            cenEventLogLevelDetailed,
            cenEventLogLevelDebug,
            DetailedDebug
        }

        public static void LogInformation(string message, EventLogLevel level = EventLogLevel.cenEventLogLevelDetailed)
        {
            Write("Information", message);
        }

        public static void LogWarning(string message)
        {
            Write("Warning", message);
        }

        public static void LogError(string message)
        {
            Write("Error", message);
        }

        /// <summary>Logs the exception and hands it back, so that it can be thrown.</summary>
        public static Exception LogError(Exception ex)
        {
            Write("Error", ex.GetBaseException().GetType().Name + ": " + ex.Message);
            return ex;
        }

        private static void Write(string kind, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString(CenUtilsNETConstants.DATETIME_OUTPUT_FORMAT) + " " + kind + ": " + message.Replace(Environment.NewLine, " "));
        }
    }

    public class MqException : Exception
    {
        private MqException(Exception inner) : base(inner.Message, inner)
        {
        }

        public static Exception Wrap(Exception ex)
        {
            return ex as MqException ?? new MqException(ex);
        }
    }
}
