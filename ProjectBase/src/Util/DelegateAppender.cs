/*
 * Lets code subscribe to log4net output. Each event that reaches the appender is formatted by its
 * layout and raised through OnAppend as text.
 */
using System;
using log4net.Appender;
using log4net.Core;

namespace ProjectBase.Util
{
    /// <summary>
    /// A log4net appender that hands every event, rendered by its layout, to OnAppend.
    /// </summary>
    public class DelegateAppender : AppenderSkeleton
    {
        public event EventHandler<LogAppendedEventArgs> OnAppend;

        /// <summary>
        /// With no layout configured, log4net's base class skips every event.
        /// </summary>
        protected override bool RequiresLayout
        {
            get { return true; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // When nobody has subscribed, the event is dropped.
            OnAppend?.Invoke(this, new LogAppendedEventArgs(RenderLoggingEvent(loggingEvent)));
        }
    }

    public class LogAppendedEventArgs : EventArgs
    {
        public LogAppendedEventArgs(string appendedData)
        {
            AppendedData = appendedData;
        }

        public string AppendedData { get; private set; }
    }
}
