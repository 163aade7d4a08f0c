/*
 * Kinds of dictation, written to XML by name; a missing element reads as Unknown.
 */
namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  public enum DictationType
  {
    Unknown = 0,
    Main = 1,
    NotADictation = 2,
    AuthorFormDiktor = 3,
  }
}
