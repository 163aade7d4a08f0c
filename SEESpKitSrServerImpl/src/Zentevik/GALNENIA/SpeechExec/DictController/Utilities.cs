/*
 * Three checks that each compare an enDictationState with one value (adaptation, correction or
 * recording in progress); no other state makes any of them true.
 */
namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  public static class Utilities
  {
    public static bool isAdaptationDictation(enDictationState state)
    {
      return state == enDictationState.Adaptation;
    }

    public static bool isCorrectionDictation(enDictationState state)
    {
      return state == enDictationState.Correction;
    }

    public static bool isDictationInProgress(enDictationState state)
    {
      return state == enDictationState.DictationInProgress;
    }
  }
}
