using System;
using System.IO;

namespace BIMReview.Common.Core.Logging
{
    /// <summary>
    /// Writes each message as a line of a text file. The file is opened only for each write, so
    /// it is complete at any time and not locked between writes.
    /// </summary>
    public class TextFileLogger : ILogger
    {
        private readonly string mFilePath;

        public TextFileLogger(string filePath, FileMode mode)
        {
            mFilePath = filePath;
            using (new FileStream(filePath, mode, FileAccess.Write, FileShare.ReadWrite))
            {
            }
        }

        public void LogMessage(string message, LogMessageType messageType)
        {
            lock (this)
            {
                File.AppendAllText(mFilePath, message + Environment.NewLine);
            }
        }
    }
}
