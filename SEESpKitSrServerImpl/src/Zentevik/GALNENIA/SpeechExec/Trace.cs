/*
 * A static logging facade over one module logger named after this assembly. Most methods check
 * that the logger exists and that the relevant level is enabled before building a message. The
 * static constructor obtains the logger and prebuilds a startup banner with the entry assembly,
 * version, OS, machine and user, and DPI scaling. Most writers call innerLogStartupInfo first,
 * which writes that banner once, guarded by the shared StartupTimeLogFlag. Caller-name variants
 * prefix the calling member's name, supplied through CallerMemberName. Error methods fall back to
 * the static Logger when the module logger is null or error logging is off.
 */
#define TRACE
#define LOGEnterLeave
#define VerboseUsageLogging

#region using

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zentevik.GALNENIA.SpeechExec.Internal;
using Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement;
using Zentevik.GALNENIA.SpeechExec.Internal.Logging;
using Zentevik.GALNENIA.SpeechExec.Internal.SELogging;

#endregion

namespace Zentevik.GALNENIA.SpeechExec
{
  /// <summary>
  /// Logging, tracing and exception handling class.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal static class Trace
  {
    /// <summary>
    /// Every method that writes through this field tests it for null, so a null logger from the
    /// lookup silences logging instead of throwing.
    /// </summary>
    private static ILog ModuleLogger = null;
    /// <summary>
    /// Stays empty if building the banner throws; in that case the once-only banner write logs an
    /// empty string.
    /// </summary>
    private static string m_sStartupInfo = "";

    // Enforces C# to initialize member variables before a call to any
    // static method is made. If a static constructor exists, static
    // fields must be initialized when the static constructor is invoked;
    // Otherwise, initialization occurs before the field is first used.
    static Trace()
    {
      // build startup info for entry assembly
      ModuleLogger = Logger.GetLogger(typeof(Trace).Assembly.GetName().Name);
      try
      {
        // Falls back to the executing assembly when GetEntryAssembly returns null, as it does when
        // the process was started from unmanaged code.
        Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        if (assembly != null)
        {
          AssemblyName assemblyName = assembly.GetName();
          // The banner is built in one expression and assigned only at the end, so a failure in
          // the version, OS-name or DPI helpers leaves it empty. The empty catch below keeps such
          // failures from breaking type initialization.
          m_sStartupInfo = $"{Environment.NewLine}" +
                           "*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-" +
                           $"{Environment.NewLine}" +
                           $"Entry assembly: {assemblyName.Name}" +
                           $"{Environment.NewLine}" +
                           $"File version  : {assemblyName.Version.ToString()}" +
                           $"{Environment.NewLine}" +
                           $"OS            : {Environment.OSVersion}, {OSFriendlyNameHelper.FriendlyName}" +
                           GetSensitiveInformation() +
                           $"{Environment.NewLine}" +
                           $"DPI scaling   : {(int)(DpiHelper.GetScaleFactor(false) * 100)}%" +
                           $"{Environment.NewLine}" +
                           $"*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-\n";
        }
      }
      catch
      {
      }
    }

    private static string GetSensitiveInformation()
    {
      return $"{Environment.NewLine}" +
             $"Workstation   : {Environment.MachineName}" +
             $"{Environment.NewLine}" +
             $"User name     : {Environment.UserDomainName}\\{Environment.UserName}";
    }

    //#####################################################################################

    internal static void Log(string message)
    {
      if (null != ModuleLogger && ModuleLogger.IsInfoEnabled)
      {
        // The banner is written before the first message, so it comes ahead of it in the log.
        innerLogStartupInfo();
        innerLogInfo(message);
      }
    }

    /// <summary>
    /// An extension on string; the compiler fills functionName with the caller's member name,
    /// giving for example "Initialize - text".
    /// </summary>
    internal static void LogC(this string message, [CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsInfoEnabled)
      {
        innerLogStartupInfo();
        innerLogInfo($"{functionName} - {message}");
      }
    }

    internal static void LogCBegin([CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsInfoEnabled)
      {
        innerLogStartupInfo();
        innerLogInfo($"{functionName} - BEGIN");
      }
    }

    internal static void LogCEnd([CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsInfoEnabled)
      {
        innerLogStartupInfo();
        innerLogInfo($"{functionName} - END");
      }
    }

    /// <summary>
    /// Returns the value unchanged, even when logging is off, so a call can wrap a return
    /// expression.
    /// </summary>
    internal static T LogCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsInfoEnabled)
      {
        innerLogStartupInfo();
        innerLogInfo($"{functionName} return value: {message}");
      }
      return message;
    }

    internal static void LogDebugCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        innerLogDebug($"{functionName} return value: {message}");
      }
    }

    /// <summary>
    /// Sets the shared flag before writing, so the banner is attempted only once even if the write
    /// throws.
    /// </summary>
    private static void innerLogStartupInfo()
    {
      if (StartupTimeLogFlag.AssemblyInfoHasBeenLogged)
      {
        return;
      }

      StartupTimeLogFlag.AssemblyInfoHasBeenLogged = true;

      if (null != ModuleLogger)
      {
        ModuleLogger.Fatal(m_sStartupInfo);
      }
    }
    private static void innerLogInfo(string message)
    {
      if (null != ModuleLogger)
      {
        ModuleLogger.Info(message);
      }
    }

    private static void innerLogDebug(string message)
    {
      if (null != ModuleLogger)
      {
        ModuleLogger.Debug(message);
      }
    }

    internal static void LogUsage(string message)
    {
      if (null != ModuleLogger && ModuleLogger.IsUsageLogEnabled)
      {
        innerLogStartupInfo();
        ModuleLogger.UsageLog(message);
      }
    }

    internal static bool IsLogEnabled()
    {
      if (null != ModuleLogger && ModuleLogger.IsInfoEnabled)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Unlike the other writers, this does not trigger the startup banner.
    /// </summary>
    internal static void LogWarning(string message)
    {
      if (null != ModuleLogger && ModuleLogger.IsWarnEnabled)
      {
        ModuleLogger.Warn(message);
      }
    }

    /// <summary>
    /// Uses the exception's message, or a placeholder when the exception is null, and logs through
    /// the string overload with the same caller name.
    /// </summary>
    internal static void LogErrorC(this Exception exception, [CallerMemberName] string functionName = "")
    {
      LogErrorC(exception?.Message ?? "<no error message provided>", exception, functionName);
    }

    /// <summary>
    /// When error logging is unavailable, the message goes to the static Logger without the caller
    /// name or exception details.
    /// </summary>
    internal static void LogErrorC(this string message, Exception exception = null, [CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsErrorEnabled)
      {
        innerLogStartupInfo();
        ModuleLogger.Error($"{functionName} - {message}");
        if (null != exception)
        {
          ModuleLogger.Error(ExceptionManager.ExceptionString(exception));
        }
      }
      else
      {
        Logger.LogError($"{message}");
      }
    }

    internal static void LogError(this string message, Exception exception = null)
    {
      if (null != ModuleLogger && ModuleLogger.IsErrorEnabled)
      {
        innerLogStartupInfo();
        ModuleLogger.Error(message);
        if (null != exception)
        {
          ModuleLogger.Error(ExceptionManager.ExceptionString(exception));
        }
      }
      else
      {
        Logger.LogError($"{message}");
      }
    }

    internal static bool IsLogErrorEnabled()
    {
      if (null != ModuleLogger && ModuleLogger.IsErrorEnabled)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Logs the full text from ExceptionManager.ExceptionString; when error logging is unavailable,
    /// the exception itself is passed to Logger.LogError.
    /// </summary>
    internal static void LogError(this Exception ex)
    {
      if (null != ModuleLogger && ModuleLogger.IsErrorEnabled)
      {
        innerLogStartupInfo();
        ModuleLogger.Error(ExceptionManager.ExceptionString(ex));
      }
      else
      {
        Logger.LogError(ex);
      }
    }

    /// <summary>
    /// Formats args into the argument list. A bad format string is written to the console and an
    /// empty list is logged instead. For example, ("A", "B", "{0}", 5) logs "A.B(5)".
    /// </summary>
    internal static void LogEnter(string ClassName, string functionName, string argumentFormat, params object[] args)
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        string SArgs = "";
        try
        {
          SArgs = string.Format(argumentFormat ?? "", args);
        }
        catch (Exception exconv)
        {
          Console.WriteLine(exconv.ToString());
        }
        try
        {
          // Failures of the debug write are swallowed, so entry tracing cannot break the caller.
          ModuleLogger.Debug($"{ClassName}.{functionName}({SArgs})");
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// ClassName defaults to empty, so messages start with a dot; MapToCorrectRejectionCode called
    /// with NoError logs ".MapToCorrectRejectionCode(NoError)".
    /// </summary>
    internal static void LogEnterC(string loggedParameterInfo = "", string ClassName = "", [CallerMemberName] string functionName = "")
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        try
        {
          ModuleLogger.Debug($"{ClassName}.{functionName}({loggedParameterInfo})");
        }
        catch
        {
        }
      }
    }

    internal static void LogEnter(string ClassName, string functionName)
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        ModuleLogger.Debug($"{ClassName}.{functionName}()");
      }
    }

    /// <summary>
    /// Uses the same formatting as LogEnter, with an outer catch around both the formatting and the
    /// debug write.
    /// </summary>
    internal static void LogReturn(string ClassName, string functionName, string argumentFormat = null, params object[] args)
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        try
        {
          string SArgs = "";
          try
          {
            SArgs = string.Format(argumentFormat ?? "", args);
          }
          catch (Exception exconv)
          {
            Console.WriteLine(exconv.ToString());
          }
          ModuleLogger.Debug($"{ClassName}.{functionName}({SArgs})");
        }
        catch
        {
        }
      }
    }

    internal static void LogDebug(string format, params object[] args)
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        // With no args the text is logged literally, so braces in a plain message are harmless.
        // With args it goes through string.Format, which throws to the caller on a malformed
        // format.
        if (args.Length != 0)
        {
          ModuleLogger.Debug(string.Format(format, args));
        }
        else
        {
          ModuleLogger.Debug(format);
        }
      }
    }

    internal static void LogDebug(Exception ex)
    {
      if (null != ModuleLogger && ModuleLogger.IsDebugEnabled)
      {
        innerLogStartupInfo();
        ModuleLogger.Debug(ExceptionManager.ExceptionString(ex));
      }
    }

    /// <summary>
    /// Hands the exception to ExceptionManager.Publish whatever the logger's state.
    /// </summary>
    internal static void PublishException(Exception exception)
    {
      ExceptionManager.Publish(exception);
    }
  }
}
