/*
 * The maker's framework: logging and small string and number helpers.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Adf.Core.Util
{
    public static class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// Writes to the log folder beside the executable.
        /// </summary>
        public static void WriteLog(string message)
        {
            WriteLog(message, Path.Combine(Application.StartupPath, "log"));
        }

        /// <summary>
        /// Appends a time-stamped entry to the day's file in folder, creating the folder when it is
        /// missing. Called from catch blocks, so it never throws.
        /// </summary>
        public static void WriteLog(string message, string folder)
        {
            try
            {
                lock (locker)
                {
                    Directory.CreateDirectory(folder);
                    string file = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine, new UTF8Encoding(false));
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class StringHelper
    {
        public static string ReplaceAll(string text, string oldValue, string newValue)
        {
            return (text ?? "").Replace(oldValue, newValue);
        }
    }

    public static class MathHelper
    {
        /// <summary>
        /// The number of pages of size needed for count items, rounded up.
        /// </summary>
        public static int DivisionForMinInt(int count, int size)
        {
            return (count + size - 1) / size;
        }
    }
}
