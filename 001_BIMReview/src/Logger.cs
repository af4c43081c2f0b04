using System;
using System.Collections.Generic;

namespace BIMReview.Common.Core.Logging
{
    /// <summary>
    /// Kind of a logged message. Information and Info are one value under two names.
    /// </summary>
    public enum LogMessageType
    {
        Information = 0,
        Info = Information,
        Error = 1
    }

    /// <summary>
    /// Lowest message kind that the logger passes on to its observers.
    /// </summary>
    public enum LogDetailLevel
    {
        info = 0,
        error = 1
    }

    /// <summary>
    /// Receives the messages of the logger.
    /// </summary>
    public interface ILogger
    {
        void LogMessage(string message, LogMessageType messageType);
    }

    /// <summary>
    /// Passes each message at or above the logging level on to every registered observer.
    /// </summary>
    public sealed class Logger
    {
        private static readonly Logger msInstance = new Logger();

        private readonly List<ILogger> mObservers = new List<ILogger>();
        private LogDetailLevel mLevel = LogDetailLevel.info;

        private Logger()
        {
        }

        public static Logger Instance
        {
            get { return msInstance; }
        }

        public void SetLoggingLevel(LogDetailLevel level)
        {
            mLevel = level;
        }

        public void RegisterObserver(ILogger observer)
        {
            lock (mObservers)
            {
                if (!mObservers.Contains(observer))
                {
                    mObservers.Add(observer);
                }
            }
        }

        public void UnregisterObserver(ILogger observer)
        {
            lock (mObservers)
            {
                mObservers.Remove(observer);
            }
        }

        public void LogMessage(string message, LogMessageType messageType)
        {
            if ((int)messageType < (int)mLevel)
            {
                return;
            }
            lock (mObservers)
            {
                foreach (ILogger observer in mObservers)
                {
                    observer.LogMessage(message, messageType);
                }
            }
        }

        /// <summary>
        /// Logs the message followed by the exception's message, if one is given.
        /// </summary>
        public void LogMessage(string message, LogMessageType messageType, object sender, Exception exception)
        {
            LogMessage(exception == null ? message : message + ": " + exception.Message, messageType);
        }
    }
}
