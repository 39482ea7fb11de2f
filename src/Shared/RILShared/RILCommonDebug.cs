using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Brarenix.Musketeer.Shared.RILShared
{
    /// <summary>Text of one log entry, handed to the subscribers of the logger.</summary>
    [Serializable]
    public class LogEventArgs : EventArgs
    {
        public string Text { get; private set; }
        public DateTime Date { get; private set; }

        public LogEventArgs(string text)
        {
            Text = text;
            Date = DateTime.Now;
        }
    }

    /// <summary>
    /// The server's logger: each entry goes to the console and to a log file beside the program
    /// (Brarenix.Musketeer.Server.log), and is raised to the subscribers (RemotingServer hands it to the clients).
    /// </summary>
    public sealed class RILCommonDebug
    {
        private static readonly object objLock = new object();
        private static readonly RILCommonDebug instance = new RILCommonDebug();

        public static RILCommonDebug Instance { get { return instance; } }

        /// <summary>Path of the log file.</summary>
        public static string LogFile { get; set; }

        public event EventHandler<LogEventArgs> ErrorAdded;
        public event EventHandler<LogEventArgs> MessageAdded;

        static RILCommonDebug()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            LogFile = Path.Combine(dir, "Brarenix.Musketeer.Server.log");
        }

        private RILCommonDebug()
        {
        }

        public static void DBG(string text)
        {
            DBG(text, false);
        }

        /// <summary>Logs a message; <paramref name="important"/> marks it as a warning.</summary>
        public static void DBG(string text, bool important)
        {
            string line = Write(important ? "WARN" : "INFO", text);
            EventHandler<LogEventArgs> h = instance.MessageAdded;
            if (h != null)
            {
                h(instance, new LogEventArgs(line));
            }
        }

        public static void ErrorLog(Exception ex)
        {
            ErrorLog(ex == null ? "" : ex.ToString());
        }

        public static void ErrorLog(string text)
        {
            string line = Write("ERROR", text);
            EventHandler<LogEventArgs> h = instance.ErrorAdded;
            if (h != null)
            {
                h(instance, new LogEventArgs(line));
            }
        }

        /// <summary>Name of the method <paramref name="level"/> frames above the caller of this method (1: the caller).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallerFunction(int level = 1)
        {
            MethodBase m = GetMethod(level + 1);
            return m == null ? "" : m.Name;
        }

        /// <summary>The method <paramref name="level"/> frames above the caller of this method (1: the caller).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodBase GetCallerMethod(int level = 1)
        {
            return GetMethod(level + 1);
        }

        private static MethodBase GetMethod(int level)
        {
            StackTrace st = new StackTrace();
            return level < st.FrameCount ? st.GetFrame(level).GetMethod() : null;
        }

        private static string Write(string kind, string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + kind + " [" +
                          System.Threading.Thread.CurrentThread.Name + "] " + text;
            lock (objLock)
            {
                Console.WriteLine(line);
                try
                {
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return line;
        }
    }
}
