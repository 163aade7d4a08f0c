using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using SEESpKitSRJobExecutor.Conversion;
using SEESpKitSRJobExecutor.Conversion.SECode;
using SEESpKitSRJobExecutor.Forms;
using Application = System.Windows.Forms.Application;
using WinApp = System.Windows.Application;
using WinMessageBoxResult = System.Windows.MessageBoxResult;

namespace SEESpKitSRJobExecutor
{
  /// <summary>
  /// Runs one job end to end. Every outcome, success or rejection, leaves through ExitApplication,
  /// so the result code reaches the results file and the process exit code.
  /// </summary>
  static class Program
  {
    //These are the defs and functions used to set the return code in every case.
    // To maximize the compatibility, the only way to return with a specific code is to call Environment.Exit(intResultCode)
    //Environment.Exit calls the native function TerminateProcess()
    public const string JobExecutionResultsJsonFileName = "JobExecutionResults.json";
    /// <summary>
    /// Set only when the main form closes with Cancel. Once set, an unhandled exception during
    /// shutdown reports this code instead of deriving a new one.
    /// </summary>
    private static int? m_exitCode = null;
    /// <summary>
    /// Folder of the job JSON, where the results file is written. While null, Path.Combine throws
    /// inside PrintResultCodeToFile, so no results file is written and only the process exit code
    /// carries the result.
    /// </summary>
    private static string m_workingDirectory = null;

    /// <summary>
    /// SPK executor works emphatically with input params from a JSON file.
    /// It has one mandatory command line param and one optional param:
    ///   First param: path of JSON file containing executor params
    ///   Second param (optional): "-" when the input is encrypted; the encryption password, itself
    ///   encrypted, is then read as one line from standard input
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC($"SEESpKitSRJobExecutor process (ID:{Process.GetCurrentProcess().Id}) started", nameof(Main));
      dumpArguments(args);

      // Anything escaping InternalMain becomes UnknownError. Checks that reject input call
      // ExitApplication, which never returns, so they do not land here.
      try
      {
        InternalMain(args);
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(Main));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.UnknownError);
      }
    }

    static void InternalMain(string[] args)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("InternalMain", nameof(InternalMain));
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Culture is pinned so formatting and parsing do not depend on the machine's regional
      // settings.
      Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture =
        new System.Globalization.CultureInfo("en-US");

      // OnUnhandledWinFormsApplicationThreadException is attached to catch Application.ThreadException event (for UI exception) and handle exit there
      Application.ThreadException += OnUnhandledWinFormsApplicationThreadException;
      // This must run before any window or control is created, or WinForms throws.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException); // this is needed to be sure about that .NET will not handle the unhandled exception

      // OnUnhandledCurrentDomainException is attached to catch UnhandledExceptionMode event (for non UI exception) and handle exit there
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledCurrentDomainException;

      // We need an own Dispatcher that is running for UI exception handling
      // We start a dispatcher
      WinApp wpfApp = new WinApp();
      // The WPF application never calls Run; the message loop is WinForms' Application.Run.
      // Explicit mode keeps closing WPF windows from ending it; ShutdownWpfApplication does that.
      wpfApp.ShutdownMode = ShutdownMode.OnExplicitShutdown;

      // OnUnhandledWPFApplicationThreadException is attached to catch Current.DispatcherUnhandledException UI exception in the dispatcher below and handle exit there
      WinApp.Current.DispatcherUnhandledException += OnUnhandledWPFApplicationThreadException;

      // We need to make sure that the input parameter is right
      CheckCommandLineArguments(args);

      // Safe because CheckCommandLineArguments ends the process when args is empty.
      string inputJsonFile = args[0];
      // Set before any further check so every later rejection can write its results file next to
      // the job file.
      m_workingDirectory = Path.GetDirectoryName(inputJsonFile);
      //Quick check if the input JSON file really exists
      CheckInputFileExistence(inputJsonFile); //Exits here with code RejectionCode.StartupFailed_JobSpecFileInaccessible if job.json does not exist
      // Probes the job folder because the results file must be writable there.
      CheckInputFolderAccessibility(inputJsonFile);

      // The job file is deleted in the background once read, so a rerun needs a fresh one.
      SEESRServerCommon.Server.Data.SpeechKitSRJobParams executorParams = ReadInputJsonFileContent(inputJsonFile); //Exits here with code RejectionCode.StartupFailed_InputPropertyMissing if job.json is not json serializable to expected structure
      ValidateExecutorParameters(executorParams); //Exits here with code RejectionCode.StartupFailed_InputPropertyMissing if one or more values are incorrect

      string inputAudio = executorParams.SourceDictationFullFileSpec;
      string decryptedAudio = null;
      // Only the presence of a second argument triggers decryption. IsEncrypted from the job is
      // merely logged.
      if (args.Length >= 2) // encryption password given on standard input
      {
        decryptedAudio = DecryptInputAudioFile(inputAudio, Console.In.ReadLine());
      }
      // On success the original and decrypted inputs are deleted, and the converted file is
      // returned.
      string convertedAudio = ConvertInputAudioFile(inputAudio, decryptedAudio);
      // Loaded after conversion and before the form is built. A load failure is only logged.
      CreateWpfApplicationForResourceDictionaryHandling();

      // From here on the form sees only the converted file.
      executorParams.SourceDictationFullFileSpec = convertedAudio; //Input audio is replaced: Converted filepath is set
      StartSRJobExecution(executorParams);
      // Reached only when the form closed without Cancel.
      ExitApplication(0);
    }

    private static bool ShouldWaitAfterStart(string[] args)
    {
      return false;
    }

    private static void CheckCommandLineArguments(string[] args)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC($"CheckCommandLineArguments", nameof(CheckCommandLineArguments));
      //We expect a command line argument telling us the location of a JSON file with all information we need
      //Note: it is not possible to pass a config file path (as another argument), because SpeechKitTrace::Log => AppDomain.CurrentDomain.BaseDirectory will have different values when called from dll or exe, so the exe needs to load and merge the config file. Passing path would be way more complicated
      if (args.Length == 0)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC($"Command line argument is missing", null, nameof(CheckCommandLineArguments));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_CommandLineIncorrect);
      }
    }

    private static void CheckInputFileExistence(string inputFile)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC($"CheckInputFileExistence", nameof(CheckInputFileExistence));
      if (!Directory.Exists(Path.GetDirectoryName(inputFile)) || !File.Exists(inputFile))
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC($"Input file not found: {inputFile}", null, nameof(CheckInputFileExistence));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_JobSpecFileInaccessible);
      }
    }

    private static void CheckInputFolderAccessibility(string inputFile)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC($"CheckInputFolderAccessibility", nameof(CheckInputFolderAccessibility));
      string tempFileName = Path.Combine(Path.GetDirectoryName(inputFile), "test.tmp");
      // The text is compared after the round trip, so a write that reports success but stores
      // other content is also rejected.
      string probeText = "ram nemet nem lel elmentem en mar";
      try
      {
        File.WriteAllText(tempFileName, probeText);
        if (String.Compare(File.ReadAllText(tempFileName), probeText) != 0)
          ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_JobFolderNotWritable);
        File.Delete(tempFileName);
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(CheckInputFolderAccessibility));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_JobFolderNotWritable);
      }
    }

    private static SEESRServerCommon.Server.Data.SpeechKitSRJobParams ReadInputJsonFileContent(string inputJsonFile)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("ReadInputJsonFileContent", nameof(ReadInputJsonFileContent));
      string jsonString = null;
      try
      {
        jsonString = File.ReadAllText(inputJsonFile);
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(ReadInputJsonFileContent));
        // ExitApplication does not return, so jsonString is never null below.
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_JobSpecFileInaccessible);
      }

      SEESRServerCommon.Server.Data.SpeechKitSRJobParams ret = null;
      try
      {
        ret = JsonConvert.DeserializeObject<SEESRServerCommon.Server.Data.SpeechKitSRJobParams>(jsonString.Replace("\\", "\\\\")); //1 backslash => 2 backslashes, for proper serialization
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(ReadInputJsonFileContent));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_InputPropertyMissing);
      }

      // Not awaited. The content is already in memory, and validation works on the returned object
      // only.
      Task.Factory.StartNew(() =>
      {
        Zentevik.GALNENIA.SpeechExec.Common.Utility.DirectoryHelper.deleteFileSafe(inputJsonFile); // Note that between this and the next row, the JSON file content is still checked after JSON load (separation of responsibility)
      });

      return ret;
    }

    private static void ValidateExecutorParameters(SEESRServerCommon.Server.Data.SpeechKitSRJobParams executorParams)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC("", "", nameof(ValidateExecutorParameters));

      var invalidExecutorParams = new System.Collections.Generic.List<string>();
      Zentevik.GALNENIA.SpeechExec.Trace.Log("  ValidateExecutorParameters");
      // The organization token is masked in the log. Logging failures are swallowed so they cannot
      // abort validation.
      Action<string, string> logJobParam = (_value, _name) =>
      {
        if (_name == nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SpeechKitOrganizationToken))
          _value = "***";
        try { Zentevik.GALNENIA.SpeechExec.Trace.Log("  name:" + _name + ", value:" + _value); }
        catch { }
      };

      // Only negative values are rejected; an AudioLengthInSeconds of 0 passes.
      Action<int, string> checkInt =
        (_value, _name) =>
        {
          logJobParam(_value.ToString(), _name);
          if (_value < 0)
            invalidExecutorParams.Add(_name);
        };

      Action<string, string> checkString =
        (_value, _name) =>
        {
          logJobParam(_value, _name);
          // Null, empty and whitespace-only values are all rejected.
          if (string.IsNullOrWhiteSpace(_value))
            invalidExecutorParams.Add(_name);
        };

      checkString(executorParams.JobID, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.JobID));
      checkString(executorParams.OriginalDictationFullFileSpec, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.OriginalDictationFullFileSpec));
      checkString(executorParams.SourceDictationFullFileSpec, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SourceDictationFullFileSpec));
      checkInt(executorParams.AudioLengthInSeconds, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.AudioLengthInSeconds));
      checkString(executorParams.SpeechKitServiceUrl, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SpeechKitServiceUrl));
      checkString(executorParams.SpeechKitOrganizationToken, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SpeechKitOrganizationToken));
      checkString(executorParams.SpeechKitProfileName, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SpeechKitProfileName));
      checkString(executorParams.SpeechKitLanguage, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SpeechKitLanguage));
      checkString(executorParams.SpeechKitTopic, nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.SpeechKitTopic));
      logJobParam($"{executorParams.IsEncrypted}", nameof(SEESRServerCommon.Server.Data.SpeechKitSRJobParams.IsEncrypted));

      // All failures are collected first so one log line lists every bad field, e.g. "JobID
      // SpeechKitTopic ".
      if (invalidExecutorParams.Any())
      {
        string message = "The following parameters are invalid: ";
        foreach (string param in invalidExecutorParams)
        {
          message += param + " ";
        }

        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(message, null, nameof(ValidateExecutorParameters));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.StartupFailed_InputPropertyMissing);
      }
      // Checked only after all fields are non-blank, so a blank path yields InputPropertyMissing
      // rather than SOURCE_FILE_INACCESSIBLE_OR_NOT_EXIST.
      if (!File.Exists(executorParams.SourceDictationFullFileSpec))
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC($"Input audio file does not exist: {executorParams.SourceDictationFullFileSpec}", null, nameof(ValidateExecutorParameters));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.SOURCE_FILE_INACCESSIBLE_OR_NOT_EXIST);
      }
    }

    private static string DecryptInputAudioFile(string inputAudioFile, string encryptionPassword)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC("", "", nameof(DecryptInputAudioFile));
      // Same folder, suffix before the extension: D:\in\rec.dss gives D:\in\rec_decrypted.dss.
      string decryptedFile = Path.Combine(Path.GetDirectoryName(inputAudioFile), Path.GetFileNameWithoutExtension(inputAudioFile) + "_decrypted" + Path.GetExtension(inputAudioFile));
      try
      {
        // The password argument is itself encrypted. A failure here also maps to the encryption
        // rejection.
        var decryptedPassword = Zentevik.GALNENIA.SpeechExec.Common.Utility.Encryption.I.DecryptString(encryptionPassword);
        // The first matching format wins. If neither matches, null is returned and conversion uses
        // the original file.
        if (Zentevik.GALNENIA.SpeechExec.Common.Utility.Encryption.I.IsEncrypted(inputAudioFile))
        {
          Zentevik.GALNENIA.SpeechExec.Common.Utility.Encryption enc = new Zentevik.GALNENIA.SpeechExec.Common.Utility.Encryption();
          enc.DecryptFile(inputAudioFile, decryptedFile, decryptedPassword);
        }
        else if (SPCAPIWrapper.IsEncryptedDSSFile(inputAudioFile))
        {
          SPCAPIWrapper.DecryptDSSFile(inputAudioFile, decryptedFile, decryptedPassword);
        }
        else
        {
          return null; //give back original file
        }
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(DecryptInputAudioFile));
        // Both the source and any partial decrypted output are removed before exiting.
        cleanUpInputFolder(new[]
        {
                    //Cleanup input folder (note, that audio file itself is removed [delete on close], because we cannot be sure that full path parameter should be deleted)
                    inputAudioFile, decryptedFile
                });
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.OFFLINE_RECOGNITION_REJECT_REASON_ENCRYPTION);
      }
      return decryptedFile;
    }

    private static string ConvertInputAudioFile(string inputAudioFile, string decryptedAudioFile)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC("", "", nameof(ConvertInputAudioFile));
      SpcAPIConverter apiConverter = new SpcAPIConverter();
      try
      {
        // Converts the decrypted copy when one exists, otherwise the original.
        apiConverter.Init(new[] { decryptedAudioFile ?? inputAudioFile });
        MainReturnValue convertReturnVal = apiConverter.Convert();
        if (convertReturnVal != MainReturnValue.Success)
        {
          string msg = "Failed to convert audio file. Error reason: " + convertReturnVal.ToString();
          Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(msg, null, nameof(ConvertInputAudioFile));
          // Turned into an exception so one catch handles cleanup and the rejection code.
          throw new ApplicationException(msg);
        }
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(ConvertInputAudioFile));
        // A failed conversion also removes whatever converted output it left.
        cleanUpInputFolder(new[]
        {
                    //Cleanup input folder (note, that audio file itself is removed [delete on close], because we cannot be sure that full path parameter should be deleted)
                    inputAudioFile, decryptedAudioFile, apiConverter.ConvertedAudioFileName
                });
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.OFFLINE_RECOGNITION_REJECT_REASON_CONVERSION_FAILED);
      }
      cleanUpInputFolder(new[]
      {
                //Cleanup input folder (note, that audio file itself is removed [delete on close], because we cannot be sure that full path parameter should be deleted)
                inputAudioFile, decryptedAudioFile
            });
      return apiConverter.ConvertedAudioFileName;
    }

    private static void CreateWpfApplicationForResourceDictionaryHandling()
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC("", "", nameof(CreateWpfApplicationForResourceDictionaryHandling));
      try
      {
        // A relative pack URI into this assembly. The merged styles serve WPF content shown by the
        // form.
        WinApp.Current.Resources.MergedDictionaries.Add(
          (ResourceDictionary)WinApp.LoadComponent(
            new Uri("\\SEESpKitSRJobExecutor;component/Resources/SpeechKitStyle.xaml", UriKind.Relative))
        );
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(CreateWpfApplicationForResourceDictionaryHandling));
      }
    }

    private static void StartSRJobExecution(SEESRServerCommon.Server.Data.SpeechKitSRJobParams executorParams)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC("", "", nameof(StartSRJobExecution));
      FrmHiddenAppMain mainForm = FrmHiddenAppMain.Build(executorParams);

      //Application.Run handles the main form lifetime and message loop
      try
      {
        // Blocks until the main form closes.
        Application.Run(mainForm);
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC("Exception from Application.Run, calling ExitApplication", null, nameof(StartSRJobExecution));
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(StartSRJobExecution));
        ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode.UnknownError);
      }

      // Cancel means the form hit an error. Its ErrorCode becomes the process result.
      if (mainForm.DialogResult == DialogResult.Cancel) //canceled after an error happened in executor
      {
        // Stored before exiting so an unhandled exception raised during shutdown reports the same
        // code.
        m_exitCode = mainForm.ErrorCode;
        mainForm.Dispose();

        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC("Main window returned with DialogResult.Cancel, calling ExitApplication", null, nameof(StartSRJobExecution));
        ExitApplication(m_exitCode.Value);
      }
    }

    #region Handler for Dispatcher for UI exception and Cleanup in preparation for shutting down
    /// <summary>
    /// The three handlers cover WPF dispatcher, AppDomain and WinForms UI-thread exceptions, and
    /// all funnel into one exit path.
    /// </summary>
    private static void OnUnhandledWPFApplicationThreadException
        (object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("", nameof(OnUnhandledWPFApplicationThreadException));
      CommonHandlerForUnhandledExceptions(e?.Exception, nameof(OnUnhandledWPFApplicationThreadException));
    }
    private static void OnUnhandledCurrentDomainException
        (object sender, UnhandledExceptionEventArgs e)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("", nameof(OnUnhandledCurrentDomainException));
      CommonHandlerForUnhandledExceptions(e?.ExceptionObject as Exception, nameof(OnUnhandledCurrentDomainException));
    }
    private static void OnUnhandledWinFormsApplicationThreadException
        (object sender, ThreadExceptionEventArgs e)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("", nameof(OnUnhandledWinFormsApplicationThreadException));
      CommonHandlerForUnhandledExceptions(e?.Exception, nameof(OnUnhandledWinFormsApplicationThreadException));
    }

    /// <summary>
    /// Always ends in ExitApplication. Even the return in the catch runs the finally, exiting with
    /// the code known so far, UnknownError by default.
    /// </summary>
    private static void CommonHandlerForUnhandledExceptions(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callerFunctionName = "")
    {
      try { Zentevik.GALNENIA.SpeechExec.Trace.LogC("", nameof(CommonHandlerForUnhandledExceptions)); }
      catch { }

      SpeechExec.Recognition.Common.Enums.RejectionCode returnCode = SpeechExec.Recognition.Common.Enums.RejectionCode.UnknownError;

      try
      {
        if (m_exitCode != null)
        {
          // Any int is kept as is, even one outside the defined enum members.
          returnCode = (SpeechExec.Recognition.Common.Enums.RejectionCode)m_exitCode;
        }
        else
        {
          Zentevik.GALNENIA.SpeechExec.Trace.LogError("Exception in " + callerFunctionName, null);
          Zentevik.GALNENIA.SpeechExec.Trace.LogError(ex);

          Zentevik.GALNENIA.SpeechExec.Trace.LogError("Calling DetermineExitCode to determine exit code", null);
          returnCode = DetermineExitCode(ex);
        }
      }
      catch
      {
        //do not crash
        return;
      }
      finally
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC($"{nameof(ExitApplication)} with final return code: {returnCode}", null, nameof(CommonHandlerForUnhandledExceptions));
        ExitApplication(returnCode);
      }
    }

    /// <summary>
    /// Only ConfigurationErrorsException maps to a specific code. Everything else, including null,
    /// gives UnknownError.
    /// </summary>
    internal static SpeechExec.Recognition.Common.Enums.RejectionCode DetermineExitCode(Exception ex)
    {
      if (ex == null)
        return SpeechExec.Recognition.Common.Enums.RejectionCode.UnknownError;

      SpeechExec.Recognition.Common.Enums.RejectionCode returnCode = SpeechExec.Recognition.Common.Enums.RejectionCode.UnknownError;

      try
      {
        if (ex is ConfigurationErrorsException)
        {
          returnCode = SpeechExec.Recognition.Common.Enums.RejectionCode.SpeechKitInternal_ErrorEvent_OutOfResources;
        }
      }
      catch (Exception exx)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(exx, nameof(DetermineExitCode));
      }

      return returnCode;
    }
    #endregion

    private static void dumpArguments(string[] args)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("dumpArguments", nameof(dumpArguments));
      try
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogC($"args length: {args.Length}", nameof(dumpArguments));
        foreach ((string element, int index) in args.WithIndex())
        {
          // Only the job file path is printed; later arguments, such as the password, are masked.
          Zentevik.GALNENIA.SpeechExec.Trace.LogC($"{index}: {(index == 0 ? element : "***")}", nameof(dumpArguments));
        }
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(dumpArguments));
      }
    }

    #region Cleanup
    /// <summary>
    /// Null entries and missing files are skipped. Each delete is tried up to 5 times with a 200 ms
    /// pause after every failure, up to 1 s per file. A final failure is logged, not thrown, so
    /// cleanup never blocks the exit that follows.
    /// </summary>
    private static void cleanUpInputFolder(string[] inputAudioFiles)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC("cleanUpInputFolder", nameof(cleanUpInputFolder));
      foreach (var fileName in inputAudioFiles)
      {
        if (fileName != null && Zentevik.GALNENIA.SpeechExec.Common.Utility.DirectoryHelper.CommonFastFileExists(fileName, Zentevik.GALNENIA.SpeechExec.Common.Enums.FileExistsCheckMethod.GetAttributes))
        {
          FileInfo fi = new FileInfo(fileName);
          Zentevik.GALNENIA.SpeechExec.Trace.LogC(fi.Directory.FullName, nameof(cleanUpInputFolder));
          //Try again to remove the file (max. 5 times)       
          int i = 0;
          try
          {
            while (true)
            {
              try
              {
                i++;
                File.Delete(fileName);
                break;
              }
              catch
              {
                Thread.Sleep(200); //Wait  for 200ms then try again deleting
                if (i == 5)
                {
                  throw;
                }
              }
            }
          }
          catch (Exception ex)
          {
            Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(cleanUpInputFolder));
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Logs the name, then forwards the numeric value.
    /// </summary>
    private static void ExitApplication(SpeechExec.Recognition.Common.Enums.RejectionCode resultCode)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC($"Application exit code: {resultCode.ToString()} {resultCode}", nameof(ExitApplication));
      ExitApplication((int)resultCode);
    }

    /// <summary>
    /// Order matters: results file first, then WPF shutdown, then Environment.Exit, which never
    /// returns, so no caller continues past ExitApplication.
    /// </summary>
    private static void ExitApplication(int intResultCode)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogC($"Application exit code as int: {intResultCode}", nameof(ExitApplication));

      PrintResultCodeToFile(intResultCode);
      ShutdownWpfApplication();
      //Determine the application exit code
      Environment.Exit(intResultCode);
    }

    private static void PrintResultCodeToFile(int intResultCode)
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC($"intResultCode: {intResultCode}", "", nameof(PrintResultCodeToFile));
      try
      {
        var serializedOutput = JsonConvert.SerializeObject(new SEESRServerCommon.Server.Data.JobExecutionResultsJson { RealReturnValue = intResultCode }, Newtonsoft.Json.Formatting.Indented);
        // Overwrites any results file already in the folder.
        File.WriteAllText(Path.Combine(m_workingDirectory, JobExecutionResultsJsonFileName), serializedOutput);
      }
      catch //deliberately catching everything, trace log inside would cause exception: at this point it's too early.
      {
        //This is the ultimate way to pass back the return value/failure reason. Once we use this, no further logging from executor to app logs.
      }
    }
    private static void ShutdownWpfApplication()
    {
      Zentevik.GALNENIA.SpeechExec.Trace.LogEnterC(nameof(Program), "", nameof(ShutdownWpfApplication));
      try
      {
        // Null only when exiting before the WPF application was created.
        if (WinApp.Current != null) // this is not null when ExitApplication is called from an Application.ThreadException event
        {
          Zentevik.GALNENIA.SpeechExec.Trace.LogDebug("_wpfAppIsNotNull is not null, trying to shut down...");
          try { WinApp.Current?.Shutdown(); }
          catch (Exception ex)
          {
            Zentevik.GALNENIA.SpeechExec.Trace.LogDebug("Exception in " + nameof(ShutdownWpfApplication) + " : ");
            Zentevik.GALNENIA.SpeechExec.Trace.LogDebug(ex);
          }

          // Detached so exceptions raised while shutting down do not re-enter the exit path.
          try { WinApp.Current.DispatcherUnhandledException -= OnUnhandledWPFApplicationThreadException; }
          catch { }
        }
      }
      catch (Exception ex)
      {
        Zentevik.GALNENIA.SpeechExec.Trace.LogErrorC(ex, nameof(ShutdownWpfApplication));
      }
    }
  }
}
