using System;
using System.Text;
using System.IO;

namespace WebDownload
{
    class Logger
    {
        static FileStream fs;

        private Logger()
        {
            try
            {
                fs = File.Open("WebDownload.log",FileMode.OpenOrCreate);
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
            Encoding.Default.GetBytes(s);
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
