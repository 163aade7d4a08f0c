using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
  /// <summary>
  /// The product's encryption of stored secrets and of dictation audio.
  ///
  /// A stored secret (a password, an organization token) is Base64 of a 16-byte IV followed by
  /// AES-256-CBC ciphertext of its UTF-8 text, under the product's fixed storage key.
  ///
  /// An encrypted audio file is:
  ///   8 bytes  "SEENCAU1" (marks the format)
  ///   16 bytes salt
  ///   16 bytes IV
  ///   32 bytes password check
  ///   rest     AES-256-CBC ciphertext of the original file
  /// The password and salt give 64 bytes by PBKDF2 (SHA-1, 10000 rounds): the first 32 are the AES
  /// key, the last 32 must equal the password check, so a wrong password is told apart before
  /// anything is decrypted.
  /// </summary>
  public class Encryption
  {
    public static readonly Encryption I = new Encryption();

    private static readonly byte[] FileMagic = Encoding.ASCII.GetBytes("SEENCAU1");
    private const int SaltLength = 16;
    private const int IvLength = 16;
    private const int CheckLength = 32;
    private const int KeyDerivationRounds = 10000;
    private static readonly byte[] StorageKey = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SpeechExec stored settings"));

    /// <summary>
    /// Empty stays empty; anything that is not a stored secret throws.
    /// </summary>
    public string DecryptString(string encryptedText)
    {
      if (string.IsNullOrEmpty(encryptedText))
        return string.Empty;

      byte[] data = Convert.FromBase64String(encryptedText);
      if (data.Length <= IvLength)
        throw new CryptographicException("The encrypted text is too short.");

      using (var aes = Aes.Create())
      using (var decryptor = aes.CreateDecryptor(StorageKey, data.Take(IvLength).ToArray()))
      {
        byte[] plain = decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
        return Encoding.UTF8.GetString(plain);
      }
    }

    /// <summary>
    /// True when the file starts with the format's mark.
    /// </summary>
    public bool IsEncrypted(string filePath)
    {
      try
      {
        using (var stream = File.OpenRead(filePath))
        {
          var header = new byte[FileMagic.Length];
          return stream.Read(header, 0, header.Length) == header.Length && header.SequenceEqual(FileMagic);
        }
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Writes the original audio to outputFilePath. Throws CryptographicException for a file that
    /// is not in the format and UnauthorizedAccessException for a wrong password.
    /// </summary>
    public void DecryptFile(string inputFilePath, string outputFilePath, string password)
    {
      using (var input = File.OpenRead(inputFilePath))
      {
        var header = new byte[FileMagic.Length + SaltLength + IvLength + CheckLength];
        if (input.Read(header, 0, header.Length) != header.Length || !header.Take(FileMagic.Length).SequenceEqual(FileMagic))
          throw new CryptographicException($"Not an encrypted dictation: {inputFilePath}");

        byte[] salt = header.Skip(FileMagic.Length).Take(SaltLength).ToArray();
        byte[] iv = header.Skip(FileMagic.Length + SaltLength).Take(IvLength).ToArray();
        byte[] check = header.Skip(FileMagic.Length + SaltLength + IvLength).ToArray();

        using (var derive = new Rfc2898DeriveBytes(password ?? "", salt, KeyDerivationRounds))
        {
          byte[] key = derive.GetBytes(32);
          if (!derive.GetBytes(CheckLength).SequenceEqual(check))
            throw new UnauthorizedAccessException($"Wrong password for encrypted dictation: {inputFilePath}");

          using (var aes = Aes.Create())
          using (var decrypted = new CryptoStream(input, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
          using (var output = File.Create(outputFilePath))
          {
            decrypted.CopyTo(output);
          }
        }
      }
    }
  }
}
