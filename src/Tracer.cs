namespace Nokia.CareSuite.Diagnostics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Writes errors of the type T through the trace listeners
    /// </summary>
    /// <typeparam name="T">type the errors come from</typeparam>
    public static class Tracer<T>
    {
        /// <summary>
        /// Writes an error
        /// </summary>
        /// <param name="exception">the error</param>
        public static void WriteError(Exception exception)
        {
            WriteError(exception, string.Empty);
        }

        /// <summary>
        /// Writes an error with a message
        /// </summary>
        /// <param name="exception">the error</param>
        /// <param name="message">what was going on</param>
        public static void WriteError(Exception exception, string message)
        {
            Trace.TraceError("{0}: {1} {2}", typeof(T).Name, message, exception);
        }
    }
}
