using System;
using System.IO;

namespace DolphinLogs
{
    /// <summary>
    /// Naplófile a munkakönyvtárban: a message konstruktor hozzáfűzi az üzenetet az idejével,
    /// a GetCurrentLogFile visszaadja a file szövegét.
    /// </summary>
    public class CreateLogFile
    {
        const string LogFileName = "DolphinLogs.log";
        /// <summary>
        /// The lock is static, so appends and reads are serialized across all instances within this
        /// process.
        /// </summary>
        static readonly object logLock = new object();

        public CreateLogFile()
        {
        }

        public CreateLogFile(string message)
        {
            lock (logLock)
            {
                // The relative name resolves against the current working directory. The "u"
                // pattern does not convert to UTC, so local time is written with a trailing Z.
                File.AppendAllText(LogFileName, DateTime.Now.ToString("u") + " " + message + Environment.NewLine);
            }
        }

        public string GetCurrentLogFile
        {
            get
            {
                lock (logLock)
                {
                    return File.Exists(LogFileName) ? File.ReadAllText(LogFileName) : "";
                }
            }
        }
    }
}
