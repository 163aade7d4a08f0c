/*
 * Runs FrmHiddenAppMain end to end against the SDK's session, whose recognition writes "Recognized
 * N.N seconds of audio" for the length of the WAV it is given. RunJob builds job parameters for an
 * audio file and starts the form on its own STA thread with a message loop. It then waits up to 60
 * s for the form to close. Afterwards the tests check the form's DialogResult, its ErrorCode and
 * the RecognitionResult.rtf written in the audio's folder. MakeWav writes the test audio and is
 * also used by ConversionTests.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using Nuance.SpeechAnywhere.Internal;
using SEESpKitSRJobExecutor.Forms;
using SEESRServerCommon.Server.Data;
using SpeechExec.Recognition.Common.Enums;
using Xunit;

namespace SEESpKitSRServer.Tests.Executor
{
  /// <summary>
  /// The hidden form with the SDK stand-in, which writes "Recognized N.N seconds of audio". One class,
  /// so the jobs run one after another on the stand-in's one session.
  /// </summary>
  public class HiddenFormTests : IDisposable
  {
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "exectest-" + Guid.NewGuid().ToString("N"));

    public HiddenFormTests() => Directory.CreateDirectory(m_dir);

    public void Dispose() => Directory.Delete(m_dir, true);

    internal static void MakeWav(string path, int rate, int channels, double seconds)
    {
      // The format is 16-bit PCM at the given rate and channel count. WriteSamples converts each
      // float in the range -1 to 1 into a 16-bit sample.
      using (var writer = new WaveFileWriter(path, new WaveFormat(rate, 16, channels)))
      {
        var sample = new float[channels];
        // The frame count is rate times seconds, truncated. For example, 16000 * 1.5 gives 24000
        // frames, which the session reports as 1.5 seconds.
        for (int i = 0; i < (int)(rate * seconds); i++)
        {
          for (int c = 0; c < channels; c++)
            sample[c] = 0.3f * (float)Math.Sin(2 * Math.PI * 440 * (c + 1) * i / rate);
          writer.WriteSamples(sample, 0, channels);
        }
      }
    }

    private FrmHiddenAppMain RunJob(string audioFile, string token = "org-token")
    {
      var jobParams = new SpeechKitSRJobParams
      {
        JobID = "17", OriginalDictationFullFileSpec = audioFile, SourceDictationFullFileSpec = audioFile,
        AudioLengthInSeconds = 2, SpeechKitServiceUrl = "https://speech.example.test/", SpeechKitOrganizationToken = token,
        SpeechKitProfileName = "doctor", SpeechKitLanguage = "en-US", SpeechKitTopic = "GeneralMedicine",
      };
      FrmHiddenAppMain form = null;
      // The form needs an STA thread running its own message loop. Application.Run returns when
      // the form closes, which ends the thread that Join waits for.
      var ui = new Thread(() =>
      {
        form = FrmHiddenAppMain.Build(jobParams);
        // Mono raises Load a second time when Load changes ShowInTaskbar (it recreates the window);
        // Windows does not. Setting it before the window exists keeps Load to one run here.
        form.ShowInTaskbar = false;
        Application.Run(form);
      });
      ui.SetApartmentState(ApartmentState.STA);
      ui.Start();
      // If the form never closes, the test fails after 60 s instead of hanging.
      Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "the form did not close");
      return form;
    }

    private static string RtfText(string rtfFile)
    {
      using (var box = new RichTextBox())
      {
        box.LoadFile(rtfFile);
        return box.Text;
      }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Job_SavesRecognizedTextWhereTheTemplateMarkerStood(bool withTemplate)
    {
      string audio = Path.Combine(m_dir, "dictation.convertedwav");
      MakeWav(audio, 16000, 1, 1.5);
      // The template goes beside the audio as SKSRTemplate.rtf. Its marker line is replaced by the
      // recognized text, so the greeting comes before the result and Regards after it.
      if (withTemplate)
        File.WriteAllText(Path.Combine(m_dir, "SKSRTemplate.rtf"),
          @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Dear Doctor,\par [RECOGNITION_STARTS_HERE]\par Regards\par}");

      FrmHiddenAppMain form = RunJob(audio);

      Assert.Equal(DialogResult.OK, form.DialogResult);
      Assert.Equal(0, form.ErrorCode);
      string text = RtfText(Path.Combine(m_dir, "RecognitionResult.rtf")).Trim();
      if (withTemplate)
        Assert.Equal("Dear Doctor,\nRecognized 1.5 seconds of audio\nRegards", text);
      else
        Assert.Equal("Recognized 1.5 seconds of audio", text);
    }

    [Fact]
    public void ProcessingBlockStartedDuringTheCloseDelay_IsWaitedFor()
    {
      string audio = Path.Combine(m_dir, "dictation.convertedwav");
      MakeWav(audio, 16000, 1, 1.5);
      // The session the form takes: after recording stopped, the SDK sends one more block that
      // ends 3 s later, past the 2 s close delay.
      SessionInternal session = SessionInternal.Instance;
      // Instance returns the same undisposed session that the form will use, so this handler runs
      // inside the job. It starts a processing block on the field's UI thread and ends it from
      // another thread 3 s later.
      session.RecordingStopped += () =>
      {
        var vui = session.OpenVuiController;
        var field = vui.DocumentField;
        field.BeginInvoke(new Action(vui.RaiseProcessingStarted));
        new Thread(() =>
        {
          Thread.Sleep(3000);
          try { field.Invoke(new Action(() => { vui.WriteAtCaret(", then a late block"); vui.RaiseProcessingFinished(); })); }
          catch (Exception) { } // the form closed before the block ended
        }).Start();
      };

      FrmHiddenAppMain form = RunJob(audio);

      Assert.Equal(DialogResult.OK, form.DialogResult);
      // The late text follows the first result, which shows the form waited for ProcessingFinished
      // rather than closing after its delay.
      Assert.Equal("Recognized 1.5 seconds of audio, then a late block", RtfText(Path.Combine(m_dir, "RecognitionResult.rtf")).Trim());
    }

    [Fact]
    public void SdkErrorMessage_GivesSpeechKitBaseCodePlusReason()
    {
      string audio = Path.Combine(m_dir, "broken.convertedwav");
      // Text that is not a WAV makes WaveFileReader throw. The session then reports
      // AudioUnreadable through GlobalGuiControl's error message event.
      File.WriteAllText(audio, "not audio at all");

      FrmHiddenAppMain form = RunJob(audio);

      Assert.Equal(DialogResult.Cancel, form.DialogResult);
      // The form turns that error message into SpeechKitAudioInputError, ends with Cancel and
      // saves no result file.
      Assert.Equal((int)RejectionCode.SpeechKitAudioInputError, form.ErrorCode);
      Assert.False(File.Exists(Path.Combine(m_dir, "RecognitionResult.rtf")));
    }

    [Fact]
    public void BlankOrganizationToken_GivesSessionOpeningFailed()
    {
      string audio = Path.Combine(m_dir, "dictation.convertedwav");
      MakeWav(audio, 16000, 1, 0.5);

      // Session Open rejects a whitespace-only organization token. The form therefore ends with
      // Cancel and the session-opening error code.
      FrmHiddenAppMain form = RunJob(audio, token: " ");

      Assert.Equal(DialogResult.Cancel, form.DialogResult);
      Assert.Equal((int)RejectionCode.SpeechKitInitFailed_SessionOpeningFailed, form.ErrorCode);
    }
  }
}
