using Nuance.SpeechAnywhere;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Worklist.Workflow.SpeechKit;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NuanceSpeechAnywhereDotNetSdkCore;
using SEESpKitSRJobExecutor.Extensions;
using SEESRServerCommon.Server.Data;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSRJobExecutor.Forms
{
    /// <summary>
    /// This is form class has several responsibilities.
    /// 1. it recieves snk only recongint job request from command line
    /// 2. it opens and sets up SR engine
    /// 3. it executes recognition job until job is not finished
    /// 4. it returns job recognition result in RTF file and job execution status. 
    /// </summary>
    public partial class FrmHiddenAppMain : Form
    {
        private const string TEXTUAL_START_POSITION = "[RECOGNITION_STARTS_HERE]";
        private const int CLOSE_WITH_SUCCESS_DELAY_TIMER_INTERVAL_MILLISEC = 2000;

        // NOTE: VUI controller implements IDisposible Interface
        Nuance.SpeechAnywhere.WindowsForms.VuiController m_vuiController;
        System.Threading.Timer m_isRecordingStartedTimer;
        static int m_handleRecordingStartedLock;
        System.Threading.Timer m_isRecordingFinishedTimer;
        bool _hasFailed = false;
        bool _isRecording = false;
        bool _isRecognitionStarted = false;
        bool _isProcessing = false;
        bool _processingFinishedOccured = false;
        bool _hasCompleted = false;
        int _speechKitErrorAlreadyBeingHandled = 0;
        private bool m_disposedValue;
        private IContainer components;
        private RichTextBox richTextBox1;
        private System.Windows.Forms.Timer m_timCloseTimer;


        /// <summary>
        /// Create the instance of the class and initialize job params for recognition from input parameters
        /// </summary>
        /// <param name="jobParams"></param>
        internal static FrmHiddenAppMain Build(SpeechKitSRJobParams jobParams)
        {
            return new FrmHiddenAppMain()
            {
                DocumentId = jobParams.JobID.ToString(),
                FileName = jobParams.SourceDictationFullFileSpec,
                AudioLengthInSeconds = jobParams.AudioLengthInSeconds,
                ServiceUrl = jobParams.SpeechKitServiceUrl,
                OrganizationToken = jobParams.SpeechKitOrganizationToken,
                UserId = jobParams.SpeechKitProfileName,
                SrLanguage = jobParams.SpeechKitLanguage,
                SrTopic = jobParams.SpeechKitTopic,
            };
        }

        //==================================================================================
        // PROPERTIES

        public string ServiceUrl { get; private set; }
        public string OrganizationToken { get; private set; }
        public string SrLanguage { get; private set; }
        public string SrTopic { get; private set; }
        public string UserId { get; private set; }
        public string DocumentId { get; private set; }
        public string FileName { get; private set; }
        public int AudioLengthInSeconds { get; private set; }

        /// <summary>
        /// RTF document with result text
        /// </summary>
        public string SaveTo    // recognition result RTF file
            => Path.Combine(Path.GetDirectoryName(FileName), RecognitionResultFileName + ".rtf");
        public string TemplateFilePath    //  template to update with result
            => Path.Combine(Path.GetDirectoryName(FileName), TemplateFileName + ".rtf");

        // =================================================================
        // Constants to work with speechkit

        /// <summary>
        /// Name of the document field with VUI commands
        /// </summary>
        private readonly string DocumentFieldId = "SEESpeechKitBodyTextFieldID";
        /// <summary>
        /// outout recognition results file name without extension
        /// </summary>
        private readonly string RecognitionResultFileName = "RecognitionResult";
        /// <summary>
        /// Template file name without extension that is  loaded before recognition starts
        /// </summary>
        private readonly string TemplateFileName = "SKSRTemplate";

        object m_timerStartLockObj = new object();

        /// <summary>
        /// Returns Error Code if submit the job or work with it was not finished success.
        /// </summary>
        public int ErrorCode { get; private set; }

        public FrmHiddenAppMain()
        {
            Trace.LogC("FrmHiddenAppMain.ctor: entered");

            InitializeComponent();

            Trace.Log("FrmHiddenAppMain.ctor: after InitializeComponent");

            Load += FrmHiddenAppMain_Load;
            FormClosing += FrmHiddenAppMain_FormClosing;

            m_isRecordingStartedTimer = new System.Threading.Timer(OnRecordingStartedTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            m_isRecordingFinishedTimer = new System.Threading.Timer(OnRecordingFinishedTimerTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        //==================================================================================
        // cSpell: ignore snk
        private void OnRecordingStartedTimerTick(object state)
        {
            Trace.LogC("OnRecordingStartedTimerTick");

            if (!_isRecognitionStarted)
            {
                performJobFail(RejectionCode.RecognitionFailed_StartRecordingTimeOut);
            }
        }

        private void OnRecordingFinishedTimerTick(object state)
        {
            Trace.LogC("OnRecordingFinishedTimerTick");
            performJobFail(RejectionCode.RecognitionFailed_FinishRecordingTimeOut);
        }

        private void FrmHiddenAppMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            Trace.LogC($"{nameof(FrmHiddenAppMain_FormClosing)} - {e.CloseReason}");
        }

        private void FrmHiddenAppMain_Load(object sender, EventArgs e)
        {
            Trace.LogC("FrmHiddenAppMain_Load");
            // hide form
            this.ControlBox = false;
            this.Visible = false;
            this.ShowInTaskbar = false;

            StartJob();
        }

        /// <summary>
        /// Start recognition job. 
        /// It begins from opening and setting up SR engine and than starts recording
        /// </summary>
        public void StartJob()
        {
            Trace.LogC("StartJob");

            // Memo entry in OutputDebugLog
            try
            {
                Trace.LogC("New recognition job created for dictation: " + FileName +
                    " Details:");

                Trace.LogC("UserID: " + this.UserId);
                Trace.LogC("Language: " + this.SrLanguage + " Topic: " + this.SrTopic);
                Trace.LogC($"DictationLength (seconds): {this.AudioLengthInSeconds}");
                Trace.LogC("DocumentID: " + this.DocumentId);
            }
            catch (Exception ex)
            {
                Trace.LogErrorC(ex);
            }

            // Open session
            OpenSpeechKitSession();
            // A failed open has already closed the form and freed the session.
            if (_hasFailed) return;

            // Load template Rtf document. Set recognition text position in place of the specific VUI command.
            bool TemplateIsLoaded = LoadTemplate();

            // Open VUI
            OpenVUIController();

            if (TemplateIsLoaded)
            {
                SetPositionInRTFControl();
            }

            StartRecognition();
        }

        /// <summary>
        /// Creates and setup engine
        /// </summary>
        private void OpenSpeechKitSession()
        {
            Trace.LogC("OpenSpeechKitSession");

            // create active session
            ISession sharedSession = Session.SharedSession;
            // Using internal SessionInternal for two reasons:
            // Reason 1:
            // SessionInternal (but not ISession) is required for GlobalGuiControl.OnShowErrorMessage
            Nuance.SpeechAnywhere.Internal.SessionInternal dotNetSdkCoreSession = Nuance.SpeechAnywhere.Internal.SessionInternal.Instance;
            dotNetSdkCoreSession.GlobalGuiControl.OnShowErrorMessage += SharedSession_OnShowErrorMessage;
            sharedSession.RecordingStarted += SharedSession_RecordingStarted;
            sharedSession.RecordingStopped += SharedSession_RecordingStopped;
            // Reason 2:
            // SessionInternal (but not ISession) is required for SetDocumentMode, SetProperty and SetInputFileForRecording
            sharedSession.ServiceURL = this.ServiceUrl;
            dotNetSdkCoreSession.SetDocumentMode(Nuance.SpeechAnywhere.Internal.DocumentMode.BackgroundRecog);
            dotNetSdkCoreSession.SetProperty("EnableRecordingInMultipleApplications", "true");

            // The session records from this file instead of a microphone, which is what lets the
            // recognition run without a user.
            dotNetSdkCoreSession.SetInputFileForRecording(FileName);    // recorded .wav file from dss

            // Open session
            try
            {
                var partnerIDProvider = new SpeechKitPartnerIDProvider(SpeechKitPartnerIDRequestSource.SRServer,
                    new SpeechKitPartnerIDRegistryHelper());
                string SpKitPartnerId = partnerIDProvider.GetSpeechKitPartnerID();
                sharedSession.Open(this.UserId, this.OrganizationToken, SpKitPartnerId, System.Diagnostics.Process.GetCurrentProcess().ProcessName);

            }
            catch (Exception e)
            {
                Trace.LogError(e);
                performJobFail(RejectionCode.SpeechKitInitFailed_SessionOpeningFailed);
            }
        }

        private void SharedSession_OnShowErrorMessage(DotNetErrorReason reason, string message, string title, string htmlMessage)
        {
            sharedSessionOnShowErrorMessageInternalImpl(reason, message);
        }

        private void sharedSessionOnShowErrorMessageInternalImpl(DotNetErrorReason reason, string message)
        {
            try
            {
                Trace.LogError($"SharedSession_OnShowErrorMessage: {reason} - {message}");
            }
            catch { }
            finally
            {
                // That tentative closing timer should be stopped in case of SpeechKit failure occurring, and we should stop it first thing
                stopCloseTimer();
            }

            // we need this wrapping try-catch because upon exit we want to close also SpKit session properly, so that
            //  the session conflict does not keep occurring on subsequent job executions.
            try
            {
                // if we have already handled such error, then we still want to close session and exit ...
                if (Interlocked.Exchange(ref _speechKitErrorAlreadyBeingHandled, 1) != 1)
                {
                    Trace.LogError("SharedSession_OnShowErrorMessage: calling performJobFailWithSpeechKitError");
                    performJobFailWithSpeechKitError(reason);
                }
                else
                {
                    Trace.LogError("SharedSession_OnShowErrorMessage: skipping calling performJobFailWithSpeechKitError");
                }
            }
            catch (Exception e)
            {
                Trace.LogError($"Unexpected error when trying to close SpKit session and exit with: {reason} - {message}");
                Trace.LogErrorC(e);
                ManagedDisposeSafe();
                Environment.Exit(2);   // I keep returning same return code with this fallback path
            }
        }

        private bool LoadTemplate()
        {
            Trace.LogC("LoadTemplate");

            // we will load text from template file if it is given and exists
            if (File.Exists(this.TemplateFilePath))
            {
                try
                {
                    Trace.LogC($"Loading template file: {this.TemplateFilePath}");
                    // load template file to Rtf Editor and insert VUI
                    richTextBox1.LoadFile(this.TemplateFilePath);

                    return true;
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Create instance of VUI controller and setup it
        /// </summary>
        private void OpenVUIController()
        {
            Trace.LogC("OpenVUIController");

            // create and set VUI controller
            m_vuiController = new Nuance.SpeechAnywhere.WindowsForms.VuiController();
            m_vuiController.ProcessingStarted += VuiController_ProcessingStarted;
            m_vuiController.ProcessingFinished += VuiController_ProcessingFinished;

            // Set document field so that the label with the VUI shows for the user to see the hands free commands
            m_vuiController.Language = this.SrLanguage;
            m_vuiController.Topic = this.SrTopic;
            m_vuiController.SetDocumentFieldId(richTextBox1, DocumentFieldId);
            m_vuiController.EnableControl(richTextBox1, true);
            try
            {
                m_vuiController.Open(this, this.DocumentId);
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                performJobFail(RejectionCode.SpeechKitInitFailed_VUIControllerOpeningFailed);
            }
        }

        /// <summary>
        /// Set current position in RTF Control based on specific template command. What it does:
        /// find template command and delete it(hide VUI from user), set position in place of deleted command
        /// </summary>
        private void SetPositionInRTFControl()
        {
            Trace.LogC("SetPositionInRTFControl");

            // find position where we have to insert recognition result text
            int ind = richTextBox1.Text.IndexOf(TEXTUAL_START_POSITION);
            // Without the marker, the text of the template stays as loaded and the cursor is not
            // moved.
            if (ind != -1)
            {
                // delete this TEMPLATE_COMMAND (hide VUI from user)
                // Only the first marker is removed, through the selection so the RTF formatting of
                // the template stays; ind is where the marker began.
                richTextBox1.Select(ind, TEXTUAL_START_POSITION.Length);
                richTextBox1.SelectedText = string.Empty;

                richTextBox1.SelectionLength = 0;
                richTextBox1.SelectionStart = ind;
            }
        }

        /// <summary>
        /// Start recording which means that recognition process is started
        /// </summary>
        private void StartRecognition()
        {
            Trace.LogC("StartRecognition");

            try
            {
                StartFinishRecordingTimeoutTimer();
                Trace.Log("Starting recognition");
                Session.SharedSession.StartRecording();
                Trace.Log("Recognition successfully started");
            }
            catch (Exception e)
            {
                Trace.LogError("Starting recognition miserably failed!", e);
                performJobFail(RejectionCode.UnknownError);   // exiting and closing this application
            }
        }

        /// <summary>
        /// Reset started time counter after the job was started.
        /// </summary>
        private void StartFinishRecordingTimeoutTimer()
        {
            Trace.LogC("StartFinishRecordingTimeoutTimer");

            // Each timer fires once: after 30 seconds and after AudioLengthInSeconds + 120 seconds
            // (a 60 second dictation gives 180 seconds).
            m_isRecordingStartedTimer.Change(TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(-1));
            m_isRecordingFinishedTimer.Change(TimeSpan.FromSeconds(AudioLengthInSeconds + 120), TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Fail executor.
        /// </summary>
        private void performJobFail(RejectionCode errorCode)
        {
            Trace.LogC("performJobFail: " + errorCode.ToString());
            performJobFail((int)errorCode);
        }

        /// <summary>
        /// Fail executor with additional error information on SpeechKit
        /// </summary>
        private void performJobFailWithSpeechKitError(DotNetErrorReason speechKitErrorCode)
        {
            RejectionCode errorCode = RejectionCode.SpeechKit_Base_code;
            Trace.LogC("performJobFailWithSpeechKitError: " + $"Error code: {errorCode}, SpeechKit error code: {speechKitErrorCode}");
            // The reported code is the SpeechKit base code plus the SpeechKit reason value, so
            // each reason maps to its own offset above the base.
            performJobFail((int)errorCode + (int)speechKitErrorCode);
        }

        /// <summary>
        /// Fail executor.
        /// </summary>
        private void performJobFail(int errorCode)
        {
            stopCloseTimer();

            // Only the first failure stops recording, records its code and closes; later calls
            // only stop the close timer, so the earliest code wins.
            if (!_hasFailed)
            {
                _hasFailed = true;
                Session.SharedSession.StopRecording();
                ErrorCode = errorCode;
                CloseApplication(ExecutionResult.FAILED);
            }
        }

        /// <summary>
        /// Calls m_timCloseTimer.Stop() in thread-safe manner - trying to guarantee that invocation, and no other subsequent invocations of start/stop method will take place
        /// </summary>
        private void stopCloseTimer()
        {
            Trace.LogEnterC("", "", "stopCloseTimer");

            try
            {
                lock (m_timerStartLockObj)
                {
                    m_timCloseTimer?.Stop();
                    Trace.LogC($"timer stopped");
                    Trace.LogDebug($"stopCloseTimer() - timer stopped");
                }
            }
            catch (Exception e)
            {
                Trace.LogErrorC(e);
            }
        }

        /// <summary>
        /// If this is the time we are finished, this calls will start a new timer that will delay exiting this app
        /// </summary>
        private void initiateTentativeCloseApplication()
        {
            Trace.LogEnterC("", "", "initiateTentativeCloseApplication");

            startCloseTimer();
        }

        /// <summary>
        /// Calls m_timCloseTimer.Start() in thread-safe manner - trying to guarantee that invocation, and no other subsequent invocations of start/stop method, will take place
        /// </summary>
        private void startCloseTimer()
        {
            Trace.LogEnterC("", "", "startCloseTimer");

            lock (m_timerStartLockObj)
            {
                // The Enabled check keeps a second call from restarting the delay, so the two
                // second wait is measured from the first call.
                if (!m_timCloseTimer.Enabled)
                {
                    // Run timer to close the app after delay CLOSE_WITH_SUCCESS_DELAY_TIMER_INTERVAL_MILLISEC, to capture last messages that might arrive later, e.g. SharedSession_RecordingStopped and maybe new possible another started block - VuiController_ProcessingStarted/VuiController_ProcessingFinished
                    m_timCloseTimer.Interval = CLOSE_WITH_SUCCESS_DELAY_TIMER_INTERVAL_MILLISEC;
                    m_timCloseTimer.Start();  // This is to use the dotnet main-thread-based timer thar has to invoke its callback.
                }
            }
        }

        /// <summary>
        /// Closes the application using the given result, and stops the tentative close timer
        /// </summary>
        private void m_timCloseTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tick runs once; a failure that happened during the delay leaves
            // _hasFailed set and this tick then does nothing.
            stopCloseTimer();

            if (!_hasFailed)
            {
                // Recording stopped without any processing block having finished, which is treated
                // as a failure and not as an empty success.
                if (_processingFinishedOccured)
                {
                    CloseApplication(ExecutionResult.SUCCESS);
                }
                else
                {
                    Trace.LogC($"Recording finished without any processing started/finished block" +
                        $" - failing executor with SpeechKitInternal_ErrorEvent_OutOfResources");
                    ErrorCode = (int)RejectionCode.SpeechKitInternal_ErrorEvent_OutOfResources;
                    CloseApplication(ExecutionResult.FAILED);
                }
            }
        }

        /// <summary>
        /// This method calls proper actions to close this application
        /// </summary>
        private void CloseApplication(ExecutionResult result)
        {
            Trace.Log($"{nameof(CloseApplication)} result:{result}");

            // The SDK events and the threading timers call in on other threads, while saving the
            // RTF and closing the form must run on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<ExecutionResult>(CloseApplication), result);
                return;
            }

            if (result == ExecutionResult.SUCCESS)
            {
                try
                {
                    // Save cursor position for recognition result to RTF file
                    richTextBox1.SaveFile(SaveTo);
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    performJobFail(RejectionCode.COULD_NOT_SAVE_RECOGNITION_RTF_DOCUMENT);
                    return;
                }
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }

            // Freeing the SpeechKit session before Close lets the next job open a session without
            // a conflict.
            ManagedDisposeSafe();
            Close();
        }

        // VUI Controller events
        private void SharedSession_RecordingStarted()
        {
            // The exchange lets only the first RecordingStarted event cancel the start timer; the
            // lock field is static, so it is shared by every instance of this form in the process.
            if (!_isRecognitionStarted && Interlocked.Exchange(ref m_handleRecordingStartedLock, 1) == 0)
            {
                m_isRecordingStartedTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            _isRecording = true;
            _isRecognitionStarted = true;
            Trace.Log("SharedSession_RecordingStarted: " + FileName);
        }

        private void SharedSession_RecordingStopped()
        {
            _isRecording = false;
            Trace.Log("SharedSession_RecordingStopped: " + FileName);

            // Success closing starts only after recording has stopped and no processing block is
            // running; _hasCompleted keeps this and the ProcessingFinished path from both starting
            // the close.
            if (!_isRecording && !_isProcessing && !_hasCompleted && !_hasFailed)
            {
                _hasCompleted = true;

                // Initiate tentative close with success
                Trace.LogC("Calling initiateTentativeCloseApplication");
                initiateTentativeCloseApplication();
            }
        }

        private void VuiController_ProcessingStarted()
        {
            _isProcessing = true;
            // A block that starts during the delayed close holds the close until it finishes.
            stopCloseTimer();
            _hasCompleted = false;
            Trace.LogDebug("VuiController_ProcessingStarted");
        }

        private void VuiController_ProcessingFinished()
        {
            _isProcessing = false;
            _processingFinishedOccured = true;
            Trace.LogDebug("VuiController_ProcessingFinished");

            // Same rule as in RecordingStopped; whichever of the two events comes last starts the
            // delayed close.
            if (!_isRecording && !_isProcessing && !_hasCompleted && !_hasFailed)
            {
                _hasCompleted = true;

                // Initiate tentative close with success
                Trace.LogC("Calling initiateTentativeCloseApplication");
                initiateTentativeCloseApplication();
            }
        }

        /// <summary>
        /// "Safely" calls <see cref="ManagedDispose"/>, by logging exceptions, and not rethrowing them
        /// </summary>
        protected void ManagedDisposeSafe()
        {
            Trace.Log("ManagedDisposeSafe: " + this.ToString());

            try
            {
                ManagedDispose();
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        /// <summary>
        /// The real implementation of the C# <see cref="IDisposable.Dispose()"/> method. Also called by <see cref="ManagedDisposeSafe"/> in case of a SpeechKit error, to make sure the SpeechKit session is freed
        /// </summary>
        protected void ManagedDispose()
        {
            Trace.Log("ManagedDispose: " + this.ToString());

            // m_disposedValue is set only by Dispose, so a SpeechKit error path that calls
            // ManagedDisposeSafe before Dispose runs this body a second time when the form is
            // disposed.
            if (m_disposedValue)
            {
                return;
            }

            ISession sharedSession = Session.SharedSession;
            Nuance.SpeechAnywhere.Internal.SessionInternal dotNetSdkCoreSession = Nuance.SpeechAnywhere.Internal.SessionInternal.Instance;

            try
            {
                sharedSession.StopRecording();
                dotNetSdkCoreSession.StopPlayback();
                sharedSession.TurnOffMicrophone();

                if (m_vuiController != null)
                {
                    m_vuiController.ProcessingStarted -= VuiController_ProcessingStarted;
                    m_vuiController.ProcessingFinished -= VuiController_ProcessingFinished;
                }

                if (sharedSession != null)
                {
                    sharedSession.RecordingStarted -= SharedSession_RecordingStarted;
                    sharedSession.RecordingStopped -= SharedSession_RecordingStopped;
                }

                if (dotNetSdkCoreSession != null)
                {
                    if (dotNetSdkCoreSession?.GlobalGuiControl != null)
                    {
                        dotNetSdkCoreSession.GlobalGuiControl.OnShowErrorMessage -= SharedSession_OnShowErrorMessage;
                    }
                }

                using (m_isRecordingStartedTimer)
                { }

                using (m_isRecordingFinishedTimer)
                { }

                // Close document in VUI before the session is closed so that underlying SpeechKit cookies are free
                m_vuiController?.Close(this.DocumentId);

                using (m_vuiController)
                { }

                m_vuiController = null;
            }
            finally
            {
                // The session is closed in finally so it is released even when stopping recording,
                // unhooking events or closing the VUI document throws.
                if (sharedSession != null)
                {
                    sharedSession.Close();
                }

                // casting is to make sure only one occurrence of dispose is called even when ISession and SessionInternal pointers point to the same memory block
                (sharedSession as Nuance.SpeechAnywhere.Internal.SessionInternal)?.Dispose();
                sharedSession = null;
            }
        }

        /// <summary>
        /// Implementation of <see cref="IDisposable.Dispose()"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    if (disposing && components != null)
                    {
                        components.Dispose();
                    }

                    ManagedDisposeSafe();
                }

                m_disposedValue = true;
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            richTextBox1 = new RichTextBox();
            m_timCloseTimer = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // richTextBox1
            // 
            richTextBox1.Location = new System.Drawing.Point(12, 12);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.Size = new System.Drawing.Size(100, 96);
            richTextBox1.TabIndex = 0;
            richTextBox1.Text = "";
            // 
            // m_timCloseTimer
            // 
            m_timCloseTimer.Tick += m_timCloseTimer_Tick;
            // 
            // FrmHiddenAppMain
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(300, 119);
            Controls.Add(richTextBox1);
            Name = "FrmHiddenAppMain";
            Text = "FrmHiddenAppMain";
            ResumeLayout(false);

        }
    }
}
