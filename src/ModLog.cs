using System;
using System.IO;
using System.Text;

namespace UnfairFlipsAccess
{
    // Writes UnfairFlipsAccess.log into the plugin's own folder.
    //
    // Catch blocks route through Error() so a failure is recorded instead of
    // thrown inside game code. The file is rewritten on Init so the log always
    // describes the last launch.
    internal static class ModLog
    {
        private static readonly object _gate = new object();
        private static string _path;

        public static void Init(string dllDir)
        {
            try
            {
                // A null folder falls back to the working directory.
                _path = Path.Combine(dllDir ?? ".", "UnfairFlipsAccess.log");
                File.WriteAllText(_path,
                    "Unfair Flips Access log - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
                // A null path turns every later Write into a no-op rather than retrying a file
                // that failed.
                _path = null;
            }
        }

        public static void Info(string msg) { Write("INFO ", msg); }
        public static void Warn(string msg) { Write("WARN ", msg); }
        public static void Error(string msg) { Write("ERROR", msg); }
        public static void Error(string msg, Exception e)
        {
            Write("ERROR", msg + " :: " + (e == null ? "(null)" : e.ToString()));
        }

        private static void Write(string level, string msg)
        {
            if (_path == null) return;
            try
            {
                // The lock keeps lines from different threads from interleaving in the file.
                lock (_gate)
                {
                    File.AppendAllText(_path,
                        DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + msg + Environment.NewLine,
                        Encoding.UTF8);
                }
            }
            catch
            {
                // A logging failure must never be able to take the game down.
            }
        }
    }
}
