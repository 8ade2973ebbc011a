/*
 * Provides the logging contract and two implementations. NullLogger routes every ILog call into
 * one Write(level, exception, message, args) hook and an IsEnabled check, both of which do
 * nothing; FileLogger overrides those two to append formatted lines to a file. LogManager builds a
 * FileLogger per request from ApplicationSettings, so named logs share one file and level and
 * differ only in the name shown on each line. FormatMessage, also used by SysLog, fills message
 * holes without throwing on missing arguments.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DorbeVex.Common.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILog
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        void Debug(string message, params object[] args);
        void Info(object message);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Error(Exception exception);
        void Error(string message, params object[] args);
        void Error(Exception exception, string message, params object[] args);
        void Fatal(Exception exception, string message, params object[] args);
    }

    public static class LogManager
    {
        /// <summary>
        /// Every named log writes to the one log file of the application, with its name on each line.
        /// </summary>
        public static ILog GetLog(string name)
        {
            // Path.GetFileName keeps only the file name of LogFilePath, so the file is placed in
            // LogsFolder, and each call returns a new logger.
            return new FileLogger(ApplicationSettings.LogsFolder, Path.GetFileName(ApplicationSettings.LogFilePath), ApplicationSettings.LogLevel, name);
        }

        public static ILog GetLog(Type type)
        {
            // The full type name, namespace included, becomes the name on each line.
            return GetLog(type.FullName);
        }

        public static ILog GetLog<T>()
        {
            return GetLog(typeof(T));
        }
    }

    /// <summary>
    /// A log that writes nothing; the base of the loggers that do.
    /// </summary>
    public class NullLogger : ILog
    {
        /// <summary>
        /// Returning false makes the IsDebugEnabled, IsInfoEnabled and IsWarnEnabled properties
        /// report nothing enabled; FileLogger overrides this and Write together.
        /// </summary>
        public virtual bool IsEnabled(LogLevel level)
        {
            return false;
        }

        protected virtual void Write(LogLevel level, Exception exception, string message, object[] args)
        {
        }

        public bool IsDebugEnabled { get { return IsEnabled(LogLevel.Debug); } }
        public bool IsInfoEnabled { get { return IsEnabled(LogLevel.Info); } }
        public bool IsWarnEnabled { get { return IsEnabled(LogLevel.Warn); } }
        public void Debug(string message, params object[] args) { Write(LogLevel.Debug, null, message, args); }
        /// <summary>
        /// This passes null args, so FormatMessage returns the text unchanged and any braces in it
        /// stay as they are.
        /// </summary>
        public void Info(object message) { Write(LogLevel.Info, null, Convert.ToString(message), null); }
        public void Info(string message, params object[] args) { Write(LogLevel.Info, null, message, args); }
        public void Warn(string message, params object[] args) { Write(LogLevel.Warn, null, message, args); }
        /// <summary>
        /// The message is null here, so FileLogger writes an empty message followed by the
        /// exception.
        /// </summary>
        public void Error(Exception exception) { Write(LogLevel.Error, exception, null, null); }
        public void Error(string message, params object[] args) { Write(LogLevel.Error, null, message, args); }
        public void Error(Exception exception, string message, params object[] args) { Write(LogLevel.Error, exception, message, args); }
        public void Fatal(Exception exception, string message, params object[] args) { Write(LogLevel.Fatal, exception, message, args); }

        /// <summary>
        /// Fills each hole of the message with its argument: a number names the argument,
        /// a name ({Account}) takes the next one in order; doubled braces are literal braces.
        /// A hole without an argument stays as it is, so a message never throws.
        /// </summary>
        public static string FormatMessage(string message, object[] args)
        {
            // With no arguments the message is returned untouched, so a message logged without
            // args keeps doubled braces doubled.
            if (message == null || args == null || args.Length == 0)
                return message;
            var text = new StringBuilder();
            int next = 0;
            for (int pos = 0; pos < message.Length; pos++)
            {
                char c = message[pos];
                // A doubled brace is emitted once and its second brace skipped, so "{{x}}" gives
                // "{x}".
                if ((c == '{' || c == '}') && pos + 1 < message.Length && message[pos + 1] == c)
                {
                    text.Append(c);
                    pos++;
                    continue;
                }
                // Only an opening brace looks for a closing one; a lone closing brace, or an
                // opening brace with no closing brace after it, is copied as is.
                int end = c == '{' ? message.IndexOf('}', pos) : -1;
                if (end < 0)
                {
                    text.Append(c);
                    continue;
                }
                string hole = message.Substring(pos + 1, end - pos - 1);
                string[] parts = hole.Split(new[] { ':' }, 2);
                int index;
                // NumberStyles.None accepts only plain digits, so "{ 0}" or "{-1}" count as names
                // and take the next argument.
                if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out index))
                    index = next;
                // Trace "{0:N0} files, {Name}, {5}" with args (1234, "x"): {0:N0} gives "1,234"
                // and sets next to 1, {Name} takes index 1 giving "x" and sets next to 2, and {5}
                // is past the end, so it stays "{5}".
                next = index + 1;
                if (index < args.Length)
                    text.Append(parts.Length == 2 && args[index] is IFormattable
                        ? ((IFormattable)args[index]).ToString(parts[1], CultureInfo.InvariantCulture)
                        : Convert.ToString(args[index], CultureInfo.InvariantCulture));
                else
                    text.Append('{').Append(hole).Append('}');
                // This jumps to the closing brace, and the loop increment then moves past it.
                pos = end;
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Appends the messages at or above its level to a file in the given folder.
    /// </summary>
    public class FileLogger : NullLogger
    {
        /// <summary>
        /// The lock object is static, so all FileLogger instances in the process take turns, even
        /// ones writing to different files.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private readonly string path;
        private readonly LogLevel level;
        private readonly string name;

        /// <summary>
        /// The same name serves as both the file name and the name shown on each line.
        /// </summary>
        public FileLogger(string folder, string name, LogLevel level)
            : this(folder, name, level, name)
        {
        }

        internal FileLogger(string folder, string fileName, LogLevel level, string name)
        {
            this.path = Path.Combine(folder, fileName);
            this.level = level;
            this.name = name;
        }

        /// <summary>
        /// The order follows LogLevel's declaration: with level Warn, Info (1) is below Warn (2)
        /// and is dropped, while Error and Fatal pass.
        /// </summary>
        public override bool IsEnabled(LogLevel messageLevel)
        {
            return messageLevel >= level;
        }

        protected override void Write(LogLevel messageLevel, Exception exception, string message, object[] args)
        {
            // IsEnabled is checked here because the ILog methods call Write without asking it
            // first.
            if (!IsEnabled(messageLevel))
                return;
            // An exception, when present, goes on its own line after the message; a null exception
            // formats as empty text.
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}{5}", DateTime.Now,
                messageLevel.ToString().ToUpperInvariant(), name, FormatMessage(message, args),
                exception == null ? string.Empty : Environment.NewLine, exception);
            // IO and access-denied errors are dropped, so a failed write loses that line without
            // reaching the caller.
            try
            {
                lock (SyncRoot)
                {
                    // The folder is created on each write, so a deleted logs folder is made again;
                    // this does nothing when the folder exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
