/*
 * Appends timestamped lines to WebDownload.log in the working directory through one static stream,
 * opened when the type loads and positioned at the end. If opening fails, the stream stays null
 * and every log call is dropped.
 */
using System;
using System.Text;
using System.IO;

namespace WebDownload
{
    class Logger
    {
        static FileStream fs;

        static Logger()
        {
            try
            {
                fs = File.Open("WebDownload.log", FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                fs.Seek(0, SeekOrigin.End);
            }
            catch (Exception)
            {
                fs = null;

            }
        }

        ~Logger()
        {
            fs.Close();
        }

        static string getTimeString()
        {
            return DateTime.Now.ToString("u") + " ";
        }

        static void writeFile(string s)
        {
            byte[] bytes = Encoding.Default.GetBytes(s);
            if (fs != null)
            {
                // Each entry is written and flushed under the stream's lock, so entries from
                // different threads do not interleave.
                lock (fs)
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }
            }
        }

        public static void log(String msg)
        {
            writeFile(getTimeString() + msg + "\n");
        }

        public static void log(Exception ex)
        {
            writeFile(getTimeString() + ex.Message + "\n" + ex.Source
                + "\n" + ex.StackTrace);
        }
    }
}
