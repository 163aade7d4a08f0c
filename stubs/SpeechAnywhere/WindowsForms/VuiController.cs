// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here): the
// controller that ties a Windows Forms text control to the session as the document field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Nuance.SpeechAnywhere.Internal;

namespace Nuance.SpeechAnywhere.WindowsForms
{
    public sealed class VuiController : IDisposable
    {
        private readonly Dictionary<Control, string> m_documentFieldIds = new Dictionary<Control, string>();
        private readonly HashSet<Control> m_enabledControls = new HashSet<Control>();
        private string m_documentId;

        public event Action ProcessingStarted;
        public event Action ProcessingFinished;

        public string Language { get; set; }
        public string Topic { get; set; }

        /// <summary>
        /// The text control set as document field and enabled; the recognized text goes there.
        /// </summary>
        internal TextBoxBase DocumentField =>
            m_documentFieldIds.Keys.FirstOrDefault(m_enabledControls.Contains) as TextBoxBase;

        public void SetDocumentFieldId(Control control, string fieldId)
        {
            m_documentFieldIds[control] = fieldId;
        }

        public void EnableControl(Control control, bool enable)
        {
            if (enable)
                m_enabledControls.Add(control);
            else
                m_enabledControls.Remove(control);
        }

        /// <summary>
        /// Throws when the document id is blank or no enabled text control is a document field.
        /// </summary>
        public void Open(Control parent, string documentId)
        {
            if (string.IsNullOrWhiteSpace(documentId))
                throw new ArgumentException("A document id is required.", nameof(documentId));
            if (DocumentField == null)
                throw new InvalidOperationException("No enabled text control is set as document field.");
            m_documentId = documentId;
            SessionInternal.Instance.OpenVuiController = this;
        }

        public void Close(string documentId)
        {
            if (m_documentId == null || documentId != m_documentId)
                return;
            m_documentId = null;
            if (SessionInternal.Instance.OpenVuiController == this)
                SessionInternal.Instance.OpenVuiController = null;
        }

        public void Dispose()
        {
            Close(m_documentId);
        }

        internal void RaiseProcessingStarted() => ProcessingStarted?.Invoke();

        internal void RaiseProcessingFinished() => ProcessingFinished?.Invoke();

        /// <summary>
        /// Replaces the selection, so with none the text lands at the caret. UI thread only.
        /// </summary>
        internal void WriteAtCaret(string text)
        {
            DocumentField.SelectedText = text;
        }
    }
}
