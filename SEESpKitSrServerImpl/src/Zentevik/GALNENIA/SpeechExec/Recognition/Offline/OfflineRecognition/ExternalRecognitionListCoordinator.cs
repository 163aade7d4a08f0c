using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Helpers;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Interfaces;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition.RecognitionItemInformation;
using Zentevik.GALNENIA.SpeechExec.Recognition.Resources;
using SpeechExec.Recognition.Common.Enums;
using System;
using System.IO;
using System.Windows.Forms;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition
{
    /// <summary>
    /// Receives dictations from the external list source, filters out unsupported ones and adds the
    /// rest to the recognition queue, raising DictationAddedToQueue for each accepted item.
    /// </summary>
    public class ExternalRecognitionListCoordinator
    {
        private IExternalRecognitionListSource _externalRecognitionListSource;
        private ISRQueueManagerController _queueManagerController;
        private Form _invokeForm;

        public event Action DictationAddedToQueue;

        public ExternalRecognitionListCoordinator(IExternalRecognitionListSource externalRecognitionListSource, ISRQueueManagerController queueManagerController, Form invokeForm)
        {
            Trace.LogDebug("ExternalRecognitionListCoordinator");
            this._externalRecognitionListSource = externalRecognitionListSource;
            this._queueManagerController = queueManagerController;
            this._invokeForm = invokeForm;

            // The subscription is made once here and never removed, so this instance stays
            // reachable from the source for as long as the source lives.
            this._externalRecognitionListSource.NewDictationArrived += OnNewDictationArrived;
        }

        private void OnNewDictationArrived(IDictationProperty dictProp)
        {
            Trace.LogDebug("OnNewDictationArrived", dictProp.DictationFileName);
            // Make sure the working thread will be the correct thread.
            Form invokeForm = _invokeForm;
            // Dictations arrive on threads started with BeginInvoke, so the work is marshalled to
            // the form's UI thread. If the form is null or disposed, processing continues on the
            // calling thread.
            if (invokeForm != null && !invokeForm.IsDisposed && invokeForm.InvokeRequired)
            {
                // Invoke is synchronous, so the arriving thread waits until the UI thread has
                // handled the dictation.
                invokeForm.Invoke((Action<IDictationProperty>)OnNewDictationArrived, dictProp);
                return;
            }
            RejectionCode rejectionCode = CheckDictationSupported(dictProp);
            if (rejectionCode != RejectionCode.NONE)
            {
                try
                {
                    // The rejection reason was already logged by LogAndReturnRejectCode, and this
                    // is the second, error-level entry. The try keeps a failing reason lookup from
                    // escaping the handler.
                    Trace.LogErrorC($"Adding dictation '{dictProp?.DictationFileName}' failed with RejectionCode: {rejectionCode}, Reason: {RejectionHelper.GetReasonString(rejectionCode)}", null, nameof(OnNewDictationArrived));
                }
                catch (Exception ex)
                {
                    Trace.LogErrorC(ex, nameof(OnNewDictationArrived));
                }
                return;
            }

            bool recognitionItemAdded = false;
            try
            {
                var recognitionItem = _queueManagerController.Add(dictProp.DictationFileName, dictProp);

                // A null item from Add counts as success. Only a non-NONE RejectionCode on a
                // returned item marks it as not added.
                if (recognitionItem == null || recognitionItem.RejectionCode == RejectionCode.NONE)
                {
                    recognitionItemAdded = true;
                    Trace.Log($"{NotLocalized.SRQUEUE_LOG_DICT_ADDED} {dictProp.DictationFileName}");
                    // Subscribers run inside this try, so an exception they throw is caught below
                    // and logged as an error, but not as "not added".
                    DictationAddedToQueue?.Invoke();
                }
                else
                {
                    Trace.Log($"{NotLocalized.SRQUEUE_LOG_DICT_NOT_ADDED} {dictProp.DictationFileName} {recognitionItem.RejectionCode} {recognitionItem.RejectionReason}");
                }
            }
            catch (RecognitionRejectException ex)
            {
                Trace.Log($"{NotLocalized.SRQUEUE_LOG_DICT_NOT_ADDED} {dictProp.DictationFileName} {ex.RejectionCode} {ex.RejectionInformation}");
            }
            catch (Exception ex)
            {
                // The flag tells apart a failure inside Add from one thrown after the item was
                // queued, such as by a DictationAddedToQueue handler. Only the first is logged as
                // not added.
                if (recognitionItemAdded == false)
                {
                    Trace.Log($"{NotLocalized.SRQUEUE_LOG_DICT_NOT_ADDED} {dictProp.DictationFileName} {ex.ToString()}");
                }

                Trace.LogError(ex);
            }
        }

        /// <summary>
        /// Checks if we support the dictation type
        /// </summary>
        /// <remarks>If we don't support the dictation type the reason is logged and the rejection code is returned.</remarks>
        /// <param name="dictProp">The information about the dictation which is checked for support by SR Server.</param>
        /// <returns>If we support the type of dictation or not (check through the return type of the function.</returns>
        private RejectionCode CheckDictationSupported(IDictationProperty dictProp)
        {
            // Accept test mail for offline
            if (_queueManagerController.IsSrServerTestEmailDictation(Path.GetFileName(dictProp.DictationFileName).ToLower())) return RejectionCode.NONE;

            // The test-email check comes first, so a test dictation is accepted even when it would
            // fail the type or state checks below.
            if (Zentevik.GALNENIA.SpeechExec.Common.Utility.DirectoryHelper.IsDragonDictation(dictProp.DictationFileName))
            {
                return LogAndReturnRejectCode(dictProp, RejectionCode.TYPE_NOT_SUPPORTED);
            }

            // Only dictations in state ONLINE are queued. Any other state is reported as
            // DICTATION_IS_NEW.
            if (dictProp.State != Zentevik.GALNENIA.SpeechExec.DictController.enDictationState.ONLINE)
            {
                return LogAndReturnRejectCode(dictProp, RejectionCode.DICTATION_IS_NEW);
            }

            return RejectionCode.NONE;
        }

        /// <summary>
        /// Logs the reason for rejecting a dictation and returns the rejection code.
        /// </summary>
        /// <remarks>If an exception occurs while logging this is logged and the rejection code is still returned.</remarks>
        /// <param name="dictProp">The dictation file (does not have to contain proper dictation file information).</param>
        /// <param name="rejectCode">The rejection code for why a dictation file was not supported.</param>
        /// <returns>The provided rejection code.</returns>
        private RejectionCode LogAndReturnRejectCode(IDictationProperty dictProp, RejectionCode rejectCode)
        {
            try
            {
                var reason = RejectionHelper.GetReasonString(rejectCode);
                Trace.Log($"{NotLocalized.SRQUEUE_LOG_DICT_NOT_ADDED} {dictProp.DictationFileName} {rejectCode} {reason}");
            }
            catch (Exception oEx)
            {
                Trace.LogError(oEx);
            }

            return rejectCode;
        }
    }
}
