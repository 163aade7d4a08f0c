/*
 * Attaches a document to a dictation. It first checks that the named property is a writable string
 * member of IDictationProperty, so a bad name copies nothing. It then copies the document beside
 * the audio file and saves that file's name into the dictation's XML.
 */
using System;
using System.IO;
using System.Reflection;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  internal class DictationFileManager : IDictationFileManager
  {
    public void AttachDocument(string audioFilePath, string propertyName, string documentFilePath)
    {
      PropertyInfo property = typeof(IDictationProperty).GetProperty(propertyName);
      if (property == null || !property.CanWrite || property.PropertyType != typeof(string))
        throw new ArgumentException($"'{propertyName}' is not a text property of a dictation.", nameof(propertyName));

      // For rec1.wav and notes.docx the copy is rec1.docx in the audio's folder, and the property
      // gets only "rec1.docx".
      string attachedFilePath = Path.ChangeExtension(audioFilePath, Path.GetExtension(documentFilePath));
      DirectoryHelper.copyFile(documentFilePath, attachedFilePath);

      DictationProperty dictationProperty = DictationProperty.Load(audioFilePath);
      property.SetValue(dictationProperty, Path.GetFileName(attachedFilePath));
      dictationProperty.SaveDictationProperties();
    }
  }
}
