using System;
using CalabashTools;

namespace CalabashWpfSocketAdv
{
    public class GeneralUtils
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Appends "time [level] message" to the log file, creating its folder. The window and the
        /// socket threads all write here, so writes are serialised; a failed write is dropped.
        /// </summary>
        public static void WriteLog(string path, string message, string level)
        {
            lock (logLock)
            {
                try
                {
                    FileIO.Write2File(path, string.Format("{0} [{1}] {2}{3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), level, message, Environment.NewLine), true);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
        }
    }
}
