/*
 * Checks what QueueItemProcessor.ProcessQueueItem does with a dictation dropped into the watched
 * folder and taken from the queue. An accepted dictation gets a job folder under JobsRoot holding
 * a copy of the audio, an RTF template and a job-details JSON, and the executor is started on it.
 * A rejected dictation ends as SrFailed with its rejection code and leaves no job folder. The
 * processor fills the shared m_processes and m_tasks lists, and Dispose kills whatever was
 * started. Two helpers build the stored-password and encrypted-audio formats the processor reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SEESpKitSrServerImpl.JobProcessing;
using SEESpKitSrServerImpl.JobProcessing.SR;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Data;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.Common.Enums;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SEESpKitSRServer.Tests.Server.JobStart
{
  /// <summary>
  /// A dictation queued from the watched folder goes through
  /// QueueItemProcessor.ProcessQueueItem, as the server's loop hands it over.
  /// </summary>
  [Collection("Server settings")]
  public class QueueItemProcessorTests : IDisposable
  {
    /// <summary>
    /// A started job shows up in both this list and m_tasks; a rejected dictation shows up in
    /// neither, and the rejection tests rely on that.
    /// </summary>
    private readonly List<SpKitExecutorProcessWrapper> m_processes = new List<SpKitExecutorProcessWrapper>();
    private readonly RunningTaskList<SRQueueItem> m_tasks = new RunningTaskList<SRQueueItem>(2);
    /// <summary>
    /// The author's stored password encrypts "wrong", while the encrypted-audio case uses "right",
    /// so that case must end in a password mismatch.
    /// </summary>
    private readonly string m_storedPassword = StoredSecret("wrong");
    private readonly DictationFolder m_folder;
    private string Watched => m_folder.Watched;
    private string JobsRoot => m_folder.JobsRoot;

    public QueueItemProcessorTests()
    {
      // This author element gives each dropped dictation an author name, which the template must
      // contain, and a stored password, which makes the processor send a secret on standard input.
      m_folder = new DictationFolder(new XElement("Author", new XAttribute("name", "alice"), new XAttribute("encryptionPassword", m_storedPassword)));
    }

    [Fact]
    public void QueuedWavDictation_StartsExecutorOnAFilledJobFolder()
    {
      // The blanks around "de" check that the Keyword4 match ignores surrounding whitespace.
      SRQueueItem item = QueueAndProcess("<Keyword4> de </Keyword4>");

      SpKitExecutorProcessWrapper job = Assert.Single(m_processes);
      Assert.Same(item, Assert.Single(m_tasks.GetList()));
      // The job folder must sit directly under JobsRoot, not nested deeper.
      Assert.Equal(JobsRoot, Path.GetDirectoryName(job.JobTempFolderPath));
      Assert.Equal(File.ReadAllBytes(Path.Combine(Watched, "rec.wav")), File.ReadAllBytes(Path.Combine(job.JobTempFolderPath, "rec.wav")));
      string template = File.ReadAllText(Path.Combine(job.JobTempFolderPath, "SKSRTemplate.rtf"));
      Assert.StartsWith(@"{\rtf1", template);
      Assert.Contains("Dictated by alice", template);
      Assert.Contains("[RECOGNITION_STARTS_HERE]", template);

      // Keyword4 matches the short keyword (case and blanks aside), ahead of the default.
      string jsonPath = Path.Combine(job.JobTempFolderPath, QueueItemProcessor.JobDetailsJsonFileName);
      // The executor's own private reader and validator are called through reflection, so the JSON
      // is checked the same way the executor would read it.
      var program = typeof(SEESpKitSRJobExecutor.Program);
      var read = (SpeechKitSRJobParams)program.GetMethod("ReadInputJsonFileContent", BindingFlags.NonPublic | BindingFlags.Static)
        .Invoke(null, new object[] { jsonPath });
      Assert.Equal(("de", "medical", 5), (read.SpeechKitLanguage, read.SpeechKitTopic, read.AudioLengthInSeconds));
      Assert.Equal(Path.Combine(job.JobTempFolderPath, "rec.wav"), read.SourceDictationFullFileSpec);
      // ValidateExecutorParameters ends the process on a bad job, so its checks are asserted first.
      Assert.DoesNotContain(new[] { read.JobID, read.OriginalDictationFullFileSpec, read.SpeechKitServiceUrl,
        read.SpeechKitOrganizationToken, read.SpeechKitProfileName }, string.IsNullOrWhiteSpace);
      program.GetMethod("ValidateExecutorParameters", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { read });

      var process = job.GetWrappedProcess();
      Assert.NotNull(job.ProcessStartTimeUtc);
      // Whenever the author has a stored password, it goes along on standard input, not on the command line.
      Assert.Equal($"\"{jsonPath}\" -", process.StartInfo.Arguments);
      Assert.True(process.StartInfo.RedirectStandardInput);
      // A positive Id only exists once the process has really started.
      Assert.True(process.Id > 0);

      XElement xml = XElement.Load(Path.Combine(Watched, "rec.xml"));
      Assert.Equal(nameof(enDictationState.Processing), (string)xml.Element("State"));
      // The queued-by value is compared case-insensitively and only has to contain the server
      // suffix.
      Assert.Contains("-SPSSpeechKitSRServer", (string)xml.Element("QueuedForRecognitionBy"), StringComparison.OrdinalIgnoreCase);
      Assert.Equal(Environment.MachineName, (string)xml.Element("SpeechKit_OfflineSR_LastRecognitionServerHostName"));
    }

    [Theory]
    [InlineData("<SpeechKit_CreationLanguageAndTopic>DE_MEDICAL</SpeechKit_CreationLanguageAndTopic><Keyword4>EN</Keyword4>", "de_medical")]
    [InlineData("", "en_general")]
    public void LanguageAndTopic_DictationXmlFirst_DefaultWithoutKeyword4(string properties, string expectedId)
    {
      // In the first row the dictation XML's DE_MEDICAL wins over Keyword4 EN and comes back
      // lowercased. In the second row nothing is given, so en_general is the default.
      Assert.Equal(expectedId, QueueAndProcess(properties).SpeechKitRecordingLanguageAndTopic);
      Assert.Single(m_processes);
    }

    [Theory]
    [InlineData("<Encrypted>true</Encrypted>", RejectionCode.eRejEncryptedPasswordMismatch)]
    [InlineData("<Locked>true</Locked>", RejectionCode.DictationIsLockedState)]
    [InlineData("<DictationLength>0</DictationLength>", RejectionCode.ZeroLengthAudio)]
    [InlineData("<Keyword4>XX</Keyword4>", RejectionCode.LanguageTopicCodeNotFound)]
    public void RejectedDictation_IsFailedWithItsCode_AndLeavesNoJobFolder(string properties, RejectionCode expected)
    {
      // Only the Encrypted row drops audio encrypted under "right"; every other row uses the
      // default audio.
      QueueAndProcess(properties, properties.Contains("Encrypted") ? EncryptedAudio("right") : null);

      XElement xml = XElement.Load(Path.Combine(Watched, "rec.xml"));
      // The result code is stored as the enum's integer written as text.
      Assert.Equal(((int)expected).ToString(), (string)xml.Element("SRServerRecognitionResultCode"));
      Assert.Equal(nameof(enDictationState.SrFailed), (string)xml.Element("State"));
      Assert.Empty(m_processes);
      Assert.Empty(m_tasks.GetList());
      Thread.Sleep(500); // a folder would be deleted in the background
      Assert.Empty(Directory.GetDirectories(JobsRoot));
    }

    /// <summary>
    /// Drops rec.wav and rec.xml into the watched folder, takes the queued dictation and hands it to
    /// the processor.
    /// </summary>
    private SRQueueItem QueueAndProcess(string properties, byte[] audio = null)
    {
      // The properties go into rec.xml, and the audio, when given, replaces the default rec.wav.
      m_folder.Drop(properties, audio);
      SRQueueItem item = m_folder.WatchAndTake();
      DictationFolder.ProvideExecutor();
      QueueItemProcessorFactory.Build(m_tasks, m_processes, m_folder.Repository).ProcessQueueItem(item);
      return item;
    }

    /// <summary>
    /// Encryption's stored-secret form: Base64 of IV + AES-256-CBC under the fixed storage key.
    /// </summary>
    private static string StoredSecret(string text)
    {
      // SHA-256 of the fixed phrase gives 32 bytes, so this is an AES-256 key.
      byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SpeechExec stored settings"));
      using (var aes = Aes.Create())
      {
        byte[] plain = Encoding.UTF8.GetBytes(text);
        // The random IV from Aes.Create comes first, then the CBC ciphertext with PKCS7 padding.
        // For example, "wrong" is 5 bytes and pads to one 16-byte block, so 16 + 16 = 32 bytes,
        // which is 44 Base64 characters.
        return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor(key, aes.IV).TransformFinalBlock(plain, 0, plain.Length)).ToArray());
      }
    }

    /// <summary>
    /// Encryption's audio format: mark, salt, IV, password check (PBKDF2 bytes 32-63), ciphertext.
    /// </summary>
    private static byte[] EncryptedAudio(string password)
    {
      byte[] salt = new byte[16], iv = new byte[16], wav = DictationFolder.Wav();
      // PBKDF2 with 10000 iterations yields 64 bytes: bytes 0-31 are the AES key and bytes 32-63
      // are the password check written into the header.
      byte[] keys = new Rfc2898DeriveBytes(password, salt, 10000).GetBytes(64);
      using (var aes = Aes.Create())
        return Encoding.ASCII.GetBytes("SEENCAU1").Concat(salt).Concat(iv).Concat(keys.Skip(32))
          .Concat(aes.CreateEncryptor(keys.Take(32).ToArray(), iv).TransformFinalBlock(wav, 0, wav.Length)).ToArray();
    }

    public void Dispose()
    {
      foreach (var job in m_processes)
      {
        // Kill can throw when the process has already exited; that is ignored so cleanup carries
        // on.
        try { job.GetWrappedProcess().Kill(); } catch { }
      }
      m_folder.Dispose();
    }
  }
}
