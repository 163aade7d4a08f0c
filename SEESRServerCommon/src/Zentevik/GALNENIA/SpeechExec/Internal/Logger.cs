using System;
using Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement;

namespace Zentevik.GALNENIA.SpeechExec.Internal.Logging
{
  /// <summary>
  /// Writes time, level, module and message, one line an entry, to standard error. Info and above
  /// are on; Debug and the usage log are off.
  /// </summary>
  public class Logger : ILog
  {
    private static readonly object s_writeLock = new object();
    private readonly string m_module;

    private Logger(string module)
    {
      m_module = module;
    }

    public static ILog GetLogger(string module)
    {
      return new Logger(module);
    }

    public bool IsDebugEnabled => false;
    public bool IsInfoEnabled => true;
    public bool IsWarnEnabled => true;
    public bool IsErrorEnabled => true;
    public bool IsUsageLogEnabled => false;

    public void Debug(string message) { if (IsDebugEnabled) Write("DEBUG", m_module, message); }
    public void Info(string message) => Write("INFO", m_module, message);
    public void Warn(string message) => Write("WARN", m_module, message);
    public void Error(string message) => Write("ERROR", m_module, message);
    public void Fatal(string message) => Write("FATAL", m_module, message);
    public void UsageLog(string message) { if (IsUsageLogEnabled) Write("USAGE", m_module, message); }

    /// <summary>
    /// Used when no module logger could be made.
    /// </summary>
    public static void LogError(string message) => Write("ERROR", "", message);

    public static void LogError(Exception ex) => Write("ERROR", "", ExceptionManager.ExceptionString(ex));

    private static void Write(string level, string module, string message)
    {
      lock (s_writeLock)
      {
        Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{module}] {message}");
      }
    }
  }
}
