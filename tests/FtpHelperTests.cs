using System.Net;
using System.Net.Sockets;
using Xunit;

// Through the FTP helper as built, against the IBM i FTP stand-in on a loopback port of its own.
public class FtpHelperTests : IDisposable
{
  const string User = "qsecofr", Password = "secret";
  readonly string m_dir = Directory.CreateTempSubdirectory().FullName;
  string m_root => Path.Combine(m_dir, "root");
  string m_log => Path.Combine(m_dir, "log.txt");

  public FtpHelperTests()
  {
    Directory.CreateDirectory(m_root);
    File.WriteAllText(Path.Combine(m_root, "remote.txt"), "from the server");
  }

  public void Dispose() => Directory.Delete(m_dir, true);

  StandIn Server(string encryptMode, string password, out string port)
  {
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
    listener.Stop();
    return new StandIn("ibmi_ftp_server.py", port, User, password, m_root, encryptMode);
  }

  void Helper(string port, string password, string encryptMode, string passive, params string[] lines)
  {
    string input = Path.Combine(m_dir, "input.txt");
    File.WriteAllLines(input, lines);
    // The helper's arguments, in order: host, port, user, password, log path, encryption mode,
    // passive flag and input file.
    Programs.Run("iDoctorFTPHelper.dll", "127.0.0.1", port, User, password, m_log, encryptMode, passive, input);
  }

  /// <summary>
  /// Passive 1 logs EPSV and passive 0 logs an active PORT command on the loopback address, across
  /// encryption modes 0 to 2.
  /// </summary>
  [Theory]
  [InlineData("0", "1", "EPSV")]
  [InlineData("1", "0", "PORT 127,0,0,1")]
  [InlineData("2", "1", "EPSV")]
  public void DownloadsAndUploads(string encryptMode, string passive, string dataCommand)
  {
    File.WriteAllText(Path.Combine(m_dir, "local.txt"), "from the client");
    using (Server(encryptMode, Password, out string port))
      Helper(port, Password, encryptMode, passive, $"0,{m_dir}/got.txt,remote.txt", $"1,{m_dir}/local.txt,sent.txt");
    Assert.Equal("from the server", File.ReadAllText(Path.Combine(m_dir, "got.txt")));
    Assert.Equal("from the client", File.ReadAllText(Path.Combine(m_root, "sent.txt")));
    string log = File.ReadAllText(m_log);
    Assert.Contains("iDoctorFTPHelper log file", log);
    Assert.Contains(dataCommand, log);
    Assert.Contains("RETR remote.txt", log);
    Assert.Contains("STOR sent.txt", log);
  }

  [Fact]
  public void TakesAQuotedLocalFileThatHoldsAComma()
  {
    using (Server("0", Password, out string port))
      Helper(port, Password, "0", "1", $"0,\"{m_dir}/a,b.txt\",remote.txt");
    Assert.Equal("from the server", File.ReadAllText(Path.Combine(m_dir, "a,b.txt")));
  }

  [Fact]
  public void RefusesWrongArgumentsAndAnEmptyPassword()
  {
    Assert.Contains("Incorrect parameters supplied", Programs.Run("iDoctorFTPHelper.dll", "127.0.0.1", "21", User));
    Assert.False(File.Exists(m_log));
    using (Server("0", "", out string port))
      Helper(port, "", "0", "1", $"0,{m_dir}/got.txt,remote.txt");
    Assert.False(File.Exists(Path.Combine(m_dir, "got.txt")));
  }

  [Fact]
  public void LogsAFailedLoginAndTransfersNothing()
  {
    using (Server("0", Password, out string port))
      Helper(port, "wrong", "0", "1", $"0,{m_dir}/got.txt,remote.txt");
    string log = File.ReadAllText(m_log);
    Assert.Contains("530", log);
    Assert.DoesNotContain("TYPE I", log);
  }
}
