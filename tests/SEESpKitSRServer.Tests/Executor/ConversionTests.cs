/*
 * Checks that SpcAPIConverter turns a stereo WAV or MP3 into a separate 16 kHz mono 16-bit PCM
 * file with the .convertedwav extension, and that Init rejects a missing input. Each test instance
 * gets its own temp folder, created in the constructor and deleted with its contents in Dispose.
 * xUnit builds a fresh instance for every test, so tests never share files. Init takes the source
 * path and Convert returns a MainReturnValue. ConvertedAudioFileName then names the output, which
 * AssertRecognizerFormat opens with NAudio's WaveFileReader.
 */
using System;
using System.IO;
using NAudio.Wave;
using SEESpKitSRJobExecutor.Conversion;
using SEESpKitSRJobExecutor.Conversion.Exceptions;
using Xunit;

namespace SEESpKitSRServer.Tests.Executor
{
  public class ConversionTests : IDisposable
  {
    // 0.2 s of a 440/660 Hz tone, 44.1 kHz joint stereo, 32 kbit/s, encoded once with lame.
    private const string StereoToneMp3 =
      "//sQRAAAAGIFWK0YAA4OQNrwpIABQlgbYBmAAABJA2zDMAABAQABMnewQBCCG5j85zRo0aNtIUADAGGycPD32IdYDruMCQNrEUNk5N2g7Wdla0" +
      "q/D/UOIlMrSaIUx6XHY9N/FdwNcAD/+xJEAgcwhQbaJzwACBEA2lDtgAFB5Bteg2EiYEYDapAEaA1WqdbMAKZkxUJYnz63/WpuvCiqFAk0S1Il" +
      "WFP7ZJOAWeCYAiYAyhfYDaNARoxKAHgBKFg5XaoANSx4tZtAwtWmpYk0kQj/+xBEAwMwjwdRg5pJCBHhGpQDSRUB8BtOo2kiYEIDqEADcA0oyh" +
      "EDniF0ooogqzoFAF4A7ZyfU380vcBLQZJmUUQoeyADUoNnyCMDjhhAjKQiyADcgtucSHZkgRrujNNiVUwLMAArEv/7EkQDAzCMB1ahGTCYEiDs" +
      "DgGGBcIcG16DYSJgQINq4AZoFw88IB3QhpiNEQYKwIdQaZAAAAALrGzhsOAbV4PUs4BbAAPBMASswVRLsBtGgEcywLAy5wPbAXiO6riW5WQkYk" +
      "wPKAAylP/7EEQDAzCOB1ahGTCYEeEalANJFQIoHV6DYSJgQIOoQANwDQ68QA4RqpQERSBUdAoAvAGNrF0jcWEbQKZDRK0hk4BZwAPaADlBhkRA" +
      "thhAuUQbcEwA75fAripkMTKaw1S5EkwM6AAr//sSRAKDMIsHVqEZMJgRINp0ANoDQegbTqNpImBCA6rQDRgdEg88IF7RFpgVJEklgSAFAAiyAP" +
      "EE0znfQ5TYzsDgoeEwAsObjCHb20DaNQvMSgCUAbwrxCu0QhuKxjpSlaqzJ0KRkCMo//sQRAOPMHwG0oGbyIgQgNqIAHoRwdwbSgTpImA6g2jA" +
      "AewN3jpCcmty1S2QgGAABgtZmJveqDT801KEjMmgDaQh0/wSgXuGCBGIIE6AcOK/POJjKBliUZpgaqtJRUMApk/GZIBuUbr/+xJEBo8wewbSgZ" +
      "swmA8AyrQAeQNCCBtQFaAAID2EL/qSAASIUkIwHgAHRwCu6B06CwVfAt+dt9E0DgQTbiU63XlcbjeYdLg2eAB/BOc6QDOMUY9vL2GFpLUbv8jr" +
      "ToQBc/5ZhTU0CAr/+xBECgAAwwhVhmRgABghCuDMDAAAAAGkHAAAIAAANIOAAATAYO6TjkK2SmUf4A8TVLnSr/lFiHqaBAVgMHdJykxBTUUzLj" +
      "EwMKqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqg==";

    /// <summary>
    /// A GUID in the folder name keeps repeated or parallel runs from sharing a folder.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "exectest-" + Guid.NewGuid().ToString("N"));

    public ConversionTests() => Directory.CreateDirectory(m_dir);

    public void Dispose() => Directory.Delete(m_dir, true);

    private static void AssertRecognizerFormat(string convertedFile, double seconds)
    {
      Assert.Equal(".convertedwav", Path.GetExtension(convertedFile));
      using (var reader = new WaveFileReader(convertedFile))
      {
        Assert.Equal(WaveFormatEncoding.Pcm, reader.WaveFormat.Encoding);
        Assert.Equal(16000, reader.WaveFormat.SampleRate);
        Assert.Equal(1, reader.WaveFormat.Channels);
        Assert.Equal(16, reader.WaveFormat.BitsPerSample);
        // The range allows 0.01 s short and 0.1 s long. For the 0.2 s MP3, any length from 0.19 s
        // to 0.3 s passes, so a little extra audio at the end is accepted.
        Assert.InRange(reader.TotalTime.TotalSeconds, seconds - 0.01, seconds + 0.1);
      }
    }

    [Theory]
    [InlineData("dictation.wav")]
    [InlineData("dictation.convertedwav")] // already the target's extension
    public void StereoWav_ConvertsTo16kMono16BitInAnotherFile(string name)
    {
      string source = Path.Combine(m_dir, name);
      // One second of 44.1 kHz stereo 16-bit tone, written by HiddenFormTests.MakeWav.
      HiddenFormTests.MakeWav(source, 44100, 2, 1.0);

      var converter = new SpcAPIConverter().Init(new[] { source });

      Assert.Equal(MainReturnValue.Success, converter.Convert());
      Assert.NotEqual(source, converter.ConvertedAudioFileName);
      AssertRecognizerFormat(converter.ConvertedAudioFileName, 1.0);
    }

    [Fact]
    public void StereoMp3_ConvertsTo16kMono16Bit()
    {
      string source = Path.Combine(m_dir, "dictation.mp3");
      // The MP3 bytes are written to disk first because Init checks that the input file exists.
      File.WriteAllBytes(source, Convert.FromBase64String(StereoToneMp3));

      var converter = new SpcAPIConverter().Init(new[] { source });

      Assert.Equal(MainReturnValue.Success, converter.Convert());
      AssertRecognizerFormat(converter.ConvertedAudioFileName, 0.2);
    }

    [Fact]
    public void MissingInput_IsRejectedBeforeConversion()
    {
      // Init itself throws, so a missing file never reaches Convert.
      Assert.Throws<SPCAPIConvInputFileNotExistsException>(
        () => new SpcAPIConverter().Init(new[] { Path.Combine(m_dir, "gone.wav") }));
    }
  }
}
