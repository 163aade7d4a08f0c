// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here). It
// "recognizes" the WAV file given to SetInputFileForRecording: the text it writes tells the
// length of that audio.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using Nuance.SpeechAnywhere.WindowsForms;
using NuanceSpeechAnywhereDotNetSdkCore;

namespace Nuance.SpeechAnywhere.Internal
{
    /// <summary>
    /// The process's one session. Once disposed, Instance hands out a new one.
    /// </summary>
    public sealed class SessionInternal : ISession, IDisposable
    {
        private static readonly object s_instanceLock = new object();
        private static SessionInternal s_instance;

        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();
        private string m_inputFile;
        private bool m_isOpen;
        private bool m_disposed;
        private volatile bool m_stopRequested;

        public static SessionInternal Instance
        {
            get
            {
                lock (s_instanceLock)
                {
                    if (s_instance == null || s_instance.m_disposed)
                        s_instance = new SessionInternal();
                    return s_instance;
                }
            }
        }

        public GlobalGuiControl GlobalGuiControl { get; } = new GlobalGuiControl();

        public string ServiceURL { get; set; }

        public event Action RecordingStarted;
        public event Action RecordingStopped;

        /// <summary>
        /// The VUI controller whose enabled document field receives the text.
        /// </summary>
        internal VuiController OpenVuiController { get; set; }

        /// <summary>
        /// Recognition here always runs without a user, so the mode changes nothing.
        /// </summary>
        public void SetDocumentMode(DocumentMode mode)
        {
        }

        public void SetProperty(string name, string value)
        {
            m_properties[name] = value;
        }

        /// <summary>
        /// StartRecording plays this file instead of listening to a microphone.
        /// </summary>
        public void SetInputFileForRecording(string filePath)
        {
            m_inputFile = filePath;
        }

        public void Open(string userId, string organizationToken, string partnerGuid, string applicationName)
        {
            if (string.IsNullOrWhiteSpace(userId))
                throw new ArgumentException("A user is required.", nameof(userId));
            if (string.IsNullOrWhiteSpace(organizationToken))
                throw new ArgumentException("An organization token is required.", nameof(organizationToken));
            if (string.IsNullOrWhiteSpace(ServiceURL))
                throw new InvalidOperationException("The service URL is not set.");
            m_isOpen = true;
        }

        /// <summary>
        /// Plays the input file on a worker thread: RecordingStarted, ProcessingStarted, the text at
        /// the caret of the document field, ProcessingFinished, RecordingStopped, each on the
        /// document field's UI thread. A file that is not a readable WAV gives an error message
        /// instead.
        /// </summary>
        public void StartRecording()
        {
            if (!m_isOpen)
                throw new InvalidOperationException("The session is not open.");
            m_stopRequested = false;
            string inputFile = m_inputFile;
            VuiController vui = OpenVuiController;
            new Thread(() => Play(inputFile, vui)) { IsBackground = true }.Start();
        }

        public void StopRecording()
        {
            m_stopRequested = true;
        }

        /// <summary>
        /// Nothing is played to a speaker here.
        /// </summary>
        public void StopPlayback()
        {
        }

        /// <summary>
        /// There is no microphone here.
        /// </summary>
        public void TurnOffMicrophone()
        {
        }

        public void Close()
        {
            m_stopRequested = true;
            m_isOpen = false;
        }

        public void Dispose()
        {
            Close();
            m_disposed = true;
        }

        private void Play(string inputFile, VuiController vui)
        {
            Control field = vui?.DocumentField;
            TimeSpan length;
            try
            {
                using (var reader = new WaveFileReader(inputFile))
                    length = reader.TotalTime;
            }
            catch (Exception ex)
            {
                OnUiThread(field, () => GlobalGuiControl.ShowErrorMessage(DotNetErrorReason.AudioUnreadable, ex.Message, "Audio input"));
                return;
            }

            string text = string.Format(CultureInfo.InvariantCulture, "Recognized {0:0.0} seconds of audio", length.TotalSeconds);
            if (OnUiThread(field, () => RecordingStarted?.Invoke())
                && OnUiThread(field, () => vui?.RaiseProcessingStarted())
                && OnUiThread(field, () => vui?.WriteAtCaret(text))
                && OnUiThread(field, () => vui?.RaiseProcessingFinished()))
            {
                OnUiThread(field, () => RecordingStopped?.Invoke());
            }
        }

        /// <summary>
        /// False when recording was stopped or the step failed, so the steps after it are skipped.
        /// </summary>
        private bool OnUiThread(Control control, Action step)
        {
            if (m_stopRequested)
                return false;
            try
            {
                if (control != null && control.IsHandleCreated)
                    control.Invoke(step);
                else
                    step();
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SessionInternal: playback step failed: " + ex);
                return false;
            }
        }
    }
}
