using System.Drawing;

namespace Zentevik.GALNENIA.SpeechExec.Internal
{
  public static class DpiHelper
  {
    /// <summary>
    /// The screen's DPI against the 96 DPI of 100% scaling.
    /// </summary>
    public static double GetScaleFactor(bool horizontalOnly)
    {
      using (var bitmap = new Bitmap(1, 1))
      using (var graphics = Graphics.FromImage(bitmap))
      {
        return (horizontalOnly ? graphics.DpiX : graphics.DpiY) / 96d;
      }
    }
  }
}
