/*
 * Checks that audio in the encrypted format can be decrypted, and how Program.DetermineExitCode
 * maps exceptions to rejection codes. WriteEncryptedAudio lays out the file as an ASCII header, a
 * random 16-byte salt, a random 16-byte IV, the last 32 bytes of a PBKDF2 derivation and then the
 * AES ciphertext. The ciphertext is keyed with the first 32 derived bytes. Each instance works in
 * its own temp folder, removed in Dispose.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SpeechExec.Recognition.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Xunit;

namespace SEESpKitSRServer.Tests.Executor
{
  public class DecryptionAndExitCodeTests : IDisposable
  {
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "exectest-" + Guid.NewGuid().ToString("N"));

    public DecryptionAndExitCodeTests() => Directory.CreateDirectory(m_dir);

    public void Dispose() => Directory.Delete(m_dir, true);

    /// <summary>
    /// Writes content in the encrypted audio format described at the top of Encryption.cs.
    /// </summary>
    private static void WriteEncryptedAudio(string path, byte[] content, string password)
    {
      byte[] salt = new byte[16], iv = new byte[16];
      using (var random = RandomNumberGenerator.Create()) { random.GetBytes(salt); random.GetBytes(iv); }
      byte[] derived;
      // Rfc2898DeriveBytes with 10000 iterations yields 64 bytes. The first 32 are the AES key;
      // the other 32 are written into the file right after the IV.
      using (var derive = new Rfc2898DeriveBytes(password, salt, 10000)) derived = derive.GetBytes(64);
      using (var aes = Aes.Create())
      using (var encryptor = aes.CreateEncryptor(derived.Take(32).ToArray(), iv))
      {
        // Aes.Create defaults to CBC with PKCS7 padding, so the 5000-byte content becomes 5008
        // bytes of ciphertext (313 blocks of 16).
        byte[] cipher = encryptor.TransformFinalBlock(content, 0, content.Length);
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes("SEENCAU1").Concat(salt).Concat(iv)
          .Concat(derived.Skip(32)).Concat(cipher).ToArray());
      }
    }

    [Fact]
    public void EncryptedAudio_RightPasswordRestoresIt_WrongPasswordIsToldApart()
    {
      // Each byte is i*7 truncated to a byte, giving a varied pattern rather than zeros.
      // Decryption that produced the wrong bytes therefore cannot match by chance.
      byte[] audio = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
      string encrypted = Path.Combine(m_dir, "dictation.wav");
      string decrypted = Path.Combine(m_dir, "dictation_decrypted.wav");
      WriteEncryptedAudio(encrypted, audio, "s3cret");

      Assert.True(Encryption.I.IsEncrypted(encrypted));
      // The wrong password must raise UnauthorizedAccessException. Only after that is the right
      // password tried on the same file.
      Assert.Throws<UnauthorizedAccessException>(() => new Encryption().DecryptFile(encrypted, decrypted, "guess"));
      new Encryption().DecryptFile(encrypted, decrypted, "s3cret");
      Assert.Equal(audio, File.ReadAllBytes(decrypted));
    }

    [Fact]
    public void DetermineExitCode_OnlyConfigurationErrorsGetTheirOwnCode()
    {
      // Only ConfigurationErrorsException maps to SpeechKitInternal_ErrorEvent_OutOfResources. Any
      // other exception, and null as well, gives UnknownError.
      Assert.Equal(RejectionCode.SpeechKitInternal_ErrorEvent_OutOfResources,
        SEESpKitSRJobExecutor.Program.DetermineExitCode(new ConfigurationErrorsException("bad config")));
      Assert.Equal(RejectionCode.UnknownError, SEESpKitSRJobExecutor.Program.DetermineExitCode(new IOException()));
      Assert.Equal(RejectionCode.UnknownError, SEESpKitSRJobExecutor.Program.DetermineExitCode(null));
    }
  }
}
