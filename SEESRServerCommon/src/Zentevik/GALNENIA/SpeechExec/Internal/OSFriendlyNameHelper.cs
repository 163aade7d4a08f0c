/*
 * Gives the operating system's description straight from Environment.OSVersion.VersionString,
 * unchanged.
 */
using System;

namespace Zentevik.GALNENIA.SpeechExec.Internal
{
  public static class OSFriendlyNameHelper
  {
    public static string FriendlyName => Environment.OSVersion.VersionString;
  }
}
