using System;
using System.Threading;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace Zentevik.GALNENIA.SpeechExec.DictController.DirectoryController.FileSystemMonitor
{
  public delegate void ConnectionStateEventHandler(bool isConnected);

  /// <summary>
  /// Polls whether a folder is reachable and raises ConnectionStateEvent whenever that differs
  /// from the last known state.
  /// </summary>
  public class ConnectionStateHandler
  {
    private readonly string m_path;
    private readonly long m_intervalInMilliseconds;
    private readonly object m_lock = new object();
    private Timer m_timer;
    private bool m_isConnected;
    private bool m_running;

    public event ConnectionStateEventHandler ConnectionStateEvent;

    public ConnectionStateHandler(string path, long intervalInMilliseconds)
    {
      m_path = path;
      m_intervalInMilliseconds = intervalInMilliseconds;
    }

    /// <summary>
    /// Polls at once and then every interval. isConnected is the state the caller assumes now, so
    /// Start(false) raises ConnectionStateEvent(true) as soon as the folder is there.
    /// </summary>
    public void Start(bool isConnected)
    {
      lock (m_lock)
      {
        m_isConnected = isConnected;
        m_running = true;
        m_timer?.Dispose();
        m_timer = new Timer(Poll, null, 0, Timeout.Infinite);
      }
    }

    public void Stop()
    {
      lock (m_lock)
      {
        m_running = false;
        m_timer?.Dispose();
        m_timer = null;
      }
    }

    private void Poll(object state)
    {
      bool isConnected = DirectoryHelper.directoryExistsWithTimeout(m_path);
      bool changed;
      lock (m_lock)
      {
        if (!m_running)
          return;
        changed = isConnected != m_isConnected;
        m_isConnected = isConnected;
      }

      if (changed)
      {
        try
        {
          ConnectionStateEvent?.Invoke(isConnected);
        }
        catch (Exception ex)
        {
          Trace.LogError(ex);
        }
      }

      lock (m_lock)
      {
        if (m_running)
          m_timer.Change(m_intervalInMilliseconds, Timeout.Infinite);
      }
    }
  }
}
