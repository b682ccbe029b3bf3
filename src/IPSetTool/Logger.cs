using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;

namespace IPSetTool
{
    /// <summary>
    /// Provides logging for the IP Set Tool application
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// One lock serializes every append, so entries written from several threads do not
        /// interleave or collide on the file.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static string _logFilePath;
        private static bool _initialized = false;
        /// <summary>
        /// Defaults to Info, so Debug entries are dropped until Initialize or the setter lowers the
        /// threshold.
        /// </summary>
        private static LogLevel _minimumLogLevel = LogLevel.Info;
        
        /// <summary>
        /// Log levels to control verbosity
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Log compares levels by their ordinal values, so members must stay in rising order of
            /// severity.
            /// </summary>
            Debug,
            Info,
            Warning,
            Error,
            Critical
        }
        
        /// <summary>
        /// Gets or sets the minimum log level that will be recorded
        /// </summary>
        public static LogLevel MinimumLogLevel
        {
            get { return _minimumLogLevel; }
            set { _minimumLogLevel = value; }
        }
        
        /// <summary>
        /// Gets the path to the log file
        /// </summary>
        public static string LogFilePath
        {
            get
            {
                // The default path is computed on first read only; setting null or empty brings
                // the default back on the next read.
                if (string.IsNullOrEmpty(_logFilePath))
                {
                    // Default to the application directory
                    _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ip_debug.log");
                    
                    // Ensure directory exists
                    string dir = Path.GetDirectoryName(_logFilePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }
                return _logFilePath;
            }
            set { _logFilePath = value; }
        }
        
        /// <summary>
        /// Initializes the logger with a custom log file path and minimum log level
        /// </summary>
        public static void Initialize(string logFilePath = null, LogLevel minimumLogLevel = LogLevel.Info)
        {
            if (!string.IsNullOrEmpty(logFilePath))
            {
                _logFilePath = logFilePath;
            }
            
            _minimumLogLevel = minimumLogLevel;
            // This is set before the header write, so a failing write is not retried by every
            // later Log call.
            _initialized = true;
            
            // Create log file with header if it doesn't exist
            try
            {
                bool fileExists = File.Exists(LogFilePath);
                // A header goes only into a missing or zero-length file; an existing log is
                // appended to, never overwritten.
                bool isEmpty = fileExists && new FileInfo(LogFilePath).Length == 0;
                
                if (!fileExists || isEmpty)
                {
                    StringBuilder header = new StringBuilder();
                    header.AppendLine("====================================================");
                    header.AppendLine($"IP Set Tool Log - Started at {DateTime.Now}");
                    header.AppendLine($"Application Path: {AppDomain.CurrentDomain.BaseDirectory}");
                    header.AppendLine($"Log Level: {_minimumLogLevel}");
                    header.AppendLine("====================================================");
                    header.AppendLine();
                    
                    File.WriteAllText(LogFilePath, header.ToString());
                }
            }
            catch (Exception)
            {
                // Silently fail - we don't want logging issues to crash the app
            }
        }
        
        #region Level Shortcuts
        
        /// <summary>
        /// Log an info message
        /// </summary>
        public static void Log(string message)
        {
            Log(LogLevel.Info, message);
        }

        /// <summary>
        /// Log a debug message
        /// </summary>
        public static void Debug(string message)
        {
            Log(LogLevel.Debug, message);
        }

        /// <summary>
        /// Log a warning message
        /// </summary>
        public static void Warning(string message)
        {
            Log(LogLevel.Warning, message);
        }

        /// <summary>
        /// Log an error message
        /// </summary>
        public static void Error(string message)
        {
            Log(LogLevel.Error, message);
        }
        
        /// <summary>
        /// Log an error message with exception details
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            Log(LogLevel.Error, message + " - Exception: " + ex.Message);
            // The stack trace is logged at Debug, so it appears only when the minimum level is
            // Debug.
            Log(LogLevel.Debug, "Stack Trace: " + ex.StackTrace);
        }
        
        #endregion
        
        #region Logging
        
        /// <summary>
        /// Log a message with a specific log level
        /// </summary>
        public static void Log(LogLevel level, string message)
        {
            // Check if we should log this level
            if (level < _minimumLogLevel)
            {
                return;
            }
            
            // The level filter runs first, so a filtered-out message never triggers
            // initialization.
            if (!_initialized)
            {
                Initialize(null, _minimumLogLevel);
            }
            
            try
            {
                lock (_lockObject)
                {
                    string levelStr = level.ToString().ToUpper();
                    // Example entry: "[yyyy-MM-dd HH:mm:ss] [WARNING] text" followed by CRLF,
                    // using local time.
                    string logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{levelStr}] {message}\r\n";
                    File.AppendAllText(LogFilePath, logEntry);
                }
            }
            catch (Exception)
            {
                // Silently fail - we don't want logging issues to crash the app
            }
        }
        
        #endregion
    }
}
