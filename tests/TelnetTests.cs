using Xunit;

// Through the telnet runner as built, against the VIOS telnet stand-in on port 23.
public class TelnetTests : IDisposable
{
  const string User = "padmin", Password = "padmin1";
  readonly string m_dir = Directory.CreateTempSubdirectory().FullName;
  readonly StandIn m_vios = new StandIn("vios_telnet.py", "23", User, Password);
  string m_script => Path.Combine(m_dir, "script.txt");
  string m_log => Path.Combine(m_dir, "log.txt");

  public void Dispose()
  {
    m_vios.Dispose();
    Directory.Delete(m_dir, true);
  }

  // SEND and WAIT steps by turns, each ended by ;\r\n
  static string Script(params string[] steps) =>
    string.Concat(steps.Select((step, i) => (i % 2 == 0 ? "SEND \"" : "WAIT \"") + step + "\";\r\n"));

  string Runner(params string[] args) => Programs.Run("iDoctorTelnet.dll", args);

  [Fact]
  public void RunsTheScriptAndLogsWhatCameBack()
  {
    // Script turns these steps into SEND "echo first";\r\n, then WAIT "$";\r\n and so on, so
    // <<ENDSCRIPT>> lands on a SEND step.
    File.WriteAllText(m_script, Script("echo first", "$", "ls /nonexistent", "<<prompt>>", "<<ENDSCRIPT>>"));
    Runner("127.0.0.1", User, Password, m_script, m_log);
    string log = File.ReadAllText(m_log);
    Assert.Contains("first", log);
    Assert.Contains("/nonexistent", log);
  }

  [Fact]
  public void WaitsForTextThatComesInPiecesInAnyCaseAndEndsWithTheScript()
  {
    // The awaited text arrives in two pieces a second apart, and a log that ends with it shows the
    // runner stops once the script runs out.
    File.WriteAllText(m_script, Script("printf 'Continue ' && sleep 1 && printf '[y/n]?' && sleep 1", "Continue [y/n]?"));
    Runner("127.0.0.1", User, Password, m_script, m_log);
    Assert.EndsWith("Continue [y/n]?", File.ReadAllText(m_log));
  }

  [Fact]
  public void WaitsForTheNextScriptAnnouncedByAGoFile()
  {
    File.WriteAllText(m_script, Script("echo first", "$", "<<WAIT>>"));
    var runner = Programs.Start("iDoctorTelnet.dll", "127.0.0.1", User, Password, m_script, m_log);
    // On reaching <<WAIT>>, the runner deletes the script and then waits for a .GO file before it
    // reads the new one.
    Assert.True(SpinWait.SpinUntil(() => !File.Exists(m_script), 30000));
    Assert.Contains("first", File.ReadAllText(m_log));
    File.WriteAllText(m_script, Script("echo second", "<<prompt>>", "<<ENDSCRIPT>>"));
    File.WriteAllText(m_script + ".GO", "");
    Programs.Finish(runner);
    string log = File.ReadAllText(m_log);
    Assert.Contains("second", log);
    // The log is written afresh for the second script.
    Assert.DoesNotContain("first", log);
  }

  [Fact]
  public void EndsWithoutConnectingOnMissingArgumentsOrAnEmptyScript()
  {
    Assert.Contains("Incorrect parameters found", Runner("127.0.0.1", User, Password, m_script));
    File.WriteAllText(m_script, "");
    // No log file is created when the script is empty.
    Assert.Contains("empty or could not be found", Runner("127.0.0.1", User, Password, m_script, m_log));
    Assert.False(File.Exists(m_log));
  }
}
