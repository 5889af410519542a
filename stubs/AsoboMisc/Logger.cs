// Replacement for AsoboMisc.Logger (internal library): appends time-stamped lines to log.txt in the
// application folder.
using System;
using System.IO;

namespace AsoboMisc
{
    public class Logger
    {
        private static readonly object s_Lock = new object();

        public static Logger Instance { get; } = new Logger();

        private Logger()
        {
            Logfilename = Path.Combine(AppContext.BaseDirectory, "log.txt");
        }

        public string Logfilename { get; }

        /// <summary>Appends one line with the time; a failure to write is ignored.</summary>
        public void Log(string message)
        {
            try
            {
                lock (s_Lock)
                {
                    File.AppendAllText(Logfilename, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
