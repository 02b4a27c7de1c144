// Replacement of the vendor's dorrono.Base: logging to a file in the temp folder, time logs, enter/leave helper, window placement.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;

namespace dorrono.Base
{
    public enum CoderE
    {
        General = 0,
        ComInterface = 1,
        DEG_JES = 4,
        WPFFRAMEWORK = 5,
        AUTOCADINTERFACE = 6
    }

    public enum SeverityE
    {
        TRACE = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        ERROR = Error,
        Critical = 4,
        CATASTROPHE = 5
    }

    public static class dorronoLogging
    {
        private static readonly object _lock = new object();

        public static string FileName { get; set; } = "dorrono";

        public static int StartLogging { get; set; }

        public static void Log(CoderE code, SeverityE severity, string message)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}{4}", DateTime.Now, code, severity, message, Environment.NewLine);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), FileName + ".log"), line);
                }
                catch (IOException)
                {
                }
            }
        }

        public static void Log(CoderE code, Exception ex, string message = null)
        {
            Log(code, SeverityE.Error, ex, message);
        }

        public static void Log(CoderE code, SeverityE severity, Exception ex, string message)
        {
            Log(code, severity, string.IsNullOrEmpty(message) ? ex.ToString() : message + " " + ex);
        }

        public static void LogFmt(CoderE code, SeverityE severity, string format, params object[] args)
        {
            Log(code, severity, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static bool CheckBool(bool condition, CoderE code, SeverityE severity, string message)
        {
            if (!condition)
            {
                Log(code, severity, message);
            }
            return condition;
        }

        public static class ImosLog
        {
            public static void Log(CoderE code, Exception ex, string message)
            {
                dorronoLogging.Log(code, ex, message);
            }
        }
    }

    public class TimeSpanLog : IDisposable
    {
        private static readonly Stopwatch _timeLog = Stopwatch.StartNew();
        private readonly Stopwatch _span = Stopwatch.StartNew();
        private readonly string _text;

        public TimeSpanLog(string text)
        {
            _text = text;
            dorronoLogging.Log(CoderE.General, SeverityE.TRACE, "Start " + text);
        }

        public void Dispose()
        {
            dorronoLogging.Log(CoderE.General, SeverityE.TRACE, string.Format(CultureInfo.InvariantCulture, "End {0} ({1} ms)", _text, _span.ElapsedMilliseconds));
        }

        public static void TimeLog(string text)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.TRACE, string.Format(CultureInfo.InvariantCulture, "{0} ms: {1}", _timeLog.ElapsedMilliseconds, text));
        }

        public static void ResetTimeLog()
        {
            _timeLog.Restart();
        }
    }

    public class InFktWithObject<T> : IDisposable
    {
        private readonly Action<T> _leave;
        private bool _left;

        public T Object { get; private set; }

        public InFktWithObject(Func<T> enter, Action<T> leave)
        {
            _leave = leave;
            Object = enter();
        }

        public InFktWithObject(Action<T> enter, Action<T> leave, T obj)
        {
            _leave = leave;
            Object = obj;
            enter(obj);
        }

        public void Dispose()
        {
            if (!_left)
            {
                _left = true;
                _leave(Object);
            }
        }
    }

    public static class WindowPlacement
    {
        public static string GetPlacement(Window window)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4}", window.Left, window.Top, window.Width, window.Height, window.WindowState);
        }

        public static void SetPlacement(Window window, string placement)
        {
            string[] parts = placement.Split(';');
            if (parts.Length == 5)
            {
                window.Left = double.Parse(parts[0], CultureInfo.InvariantCulture);
                window.Top = double.Parse(parts[1], CultureInfo.InvariantCulture);
                window.Width = double.Parse(parts[2], CultureInfo.InvariantCulture);
                window.Height = double.Parse(parts[3], CultureInfo.InvariantCulture);
                window.WindowState = (WindowState)Enum.Parse(typeof(WindowState), parts[4]);
            }
        }
    }

    public interface ISettingsService
    {
    }

    public static class StringExtensions
    {
        public static string ToStringWithQuotationMarks(this string value, bool nullAsText = true)
        {
            if (value == null)
            {
                return nullAsText ? "<null>" : "\"\"";
            }
            return "\"" + value + "\"";
        }
    }
}
