// Replacement for the iDoctorFTP library's Trace, which can't be had here: writes each
// line to every listener and flushes it.
using System.Collections.Generic;
using System.Diagnostics;

namespace iDoctorFTP
{
  public static class Trace
  {
    private static List<TraceListener> m_listeners = new List<TraceListener>();

    public static void AddListener(TraceListener listener)
    {
      m_listeners.Add(listener);
    }

    public static void WriteLine(string message)
    {
      foreach (TraceListener listener in m_listeners)
      {
        listener.WriteLine(message);
        listener.Flush();
      }
    }
  }
}
