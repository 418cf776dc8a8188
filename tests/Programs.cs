using System.Diagnostics;
using Xunit;

// Runs the built programs and the stand-ins of stubs/ as separate processes.
static class Programs
{
  static readonly string s_stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));

  // a program of the test output folder (dotnet x.dll) or a stand-in (/usr/bin/python3 x.py)
  public static Process Start(string file, params string[] args)
  {
    bool standIn = file.EndsWith(".py");
    var info = new ProcessStartInfo(standIn ? "/usr/bin/python3" : "dotnet") { RedirectStandardOutput = true };
    info.ArgumentList.Add(Path.Combine(standIn ? s_stubs : AppContext.BaseDirectory, file));
    foreach (string arg in args)
      info.ArgumentList.Add(arg);
    return Process.Start(info);
  }

  // waits up to 30 s for the program to end, kills it if it hasn't, and returns what it printed
  public static string Finish(Process process)
  {
    Task<string> output = process.StandardOutput.ReadToEndAsync();
    bool ended = process.WaitForExit(30000);
    if (!ended)
      process.Kill(true);
    Assert.True(ended, "still running after 30 s");
    return output.Result;
  }

  public static string Run(string file, params string[] args) => Finish(Start(file, args));
}

// A stand-in of stubs/, started and ready until it is disposed.
sealed class StandIn : IDisposable
{
  readonly Process m_process;

  public StandIn(string file, params string[] args)
  {
    m_process = Programs.Start(file, args);
    Assert.Equal("ready", m_process.StandardOutput.ReadLine());
  }

  public void Dispose()
  {
    m_process.Kill(true);
    m_process.WaitForExit();
  }
}
