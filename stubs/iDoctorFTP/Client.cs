// Replacement for the iDoctorFTP client library, which can't be had here: only the
// members the helper calls, handing the FTP work to FluentFTP.
using System;
using System.IO;
using System.Net;
using System.Net.Security;

using FluentFTP;

namespace iDoctorFTP
{
  public enum EncryptMode { None = 0, Explicit = 1, Implicit = 2 }

  public enum FTPConnectionType { Default, IP }

  public class SSLValidationEventArgs : EventArgs
  {
    public bool Accept { get; set; }
  }

  public delegate void SSLValidationEventHandler(Client control, SSLValidationEventArgs e);

  public class Client : IDisposable
  {
    #region Fields

    private FtpClient m_ftp = new FtpClient();
    private EncryptMode m_encryptionMode;
    private FTPConnectionType m_dataConnectionType;
    private bool m_transferOpen;

    #endregion

    #region Properties

    public NetworkCredential Credentials
    {
      get { return m_ftp.Credentials; }
      set { m_ftp.Credentials = value; }
    }

    public string Host
    {
      get { return m_ftp.Host; }
      set { m_ftp.Host = value; }
    }

    /// <summary>
    /// 0 means the default port of the encryption mode
    /// </summary>
    public int Port
    {
      get { return m_ftp.Port; }
      set { m_ftp.Port = value; }
    }

    public EncryptMode EncryptionMode
    {
      get { return m_encryptionMode; }
      set
      {
        m_encryptionMode = value;
        m_ftp.Config.EncryptionMode = Enum.Parse<FtpEncryptionMode>(value.ToString());
      }
    }

    public FTPConnectionType DataConnectionType
    {
      get { return m_dataConnectionType; }
      set
      {
        m_dataConnectionType = value;
        m_ftp.Config.DataConnectionType = value == FTPConnectionType.IP ?
          FtpDataConnectionType.PORT : FtpDataConnectionType.AutoPassive;
      }
    }

    #endregion

    public event SSLValidationEventHandler ValidateCertificate;

    public Client()
    {
      m_ftp.LegacyLogger = (level, message) => Trace.WriteLine(message);
      m_ftp.ValidateCertificate += (control, e) =>
      {
        SSLValidationEventArgs args = new SSLValidationEventArgs();
        args.Accept = e.PolicyErrors == SslPolicyErrors.None;
        if (ValidateCertificate != null)
          ValidateCertificate(this, args);
        e.Accept = args.Accept;
      };
    }

    #region Public Methods

    public void Connect()
    {
      m_ftp.Connect();
    }

    public void Execute(string command)
    {
      EndTransfer();
      m_ftp.Execute(command);
    }

    public Stream OpenRead(string remotefile)
    {
      EndTransfer();
      Stream stream = m_ftp.OpenRead(remotefile);
      m_transferOpen = true;
      return stream;
    }

    public Stream OpenWrite(string remotefile)
    {
      EndTransfer();
      Stream stream = m_ftp.OpenWrite(remotefile);
      m_transferOpen = true;
      return stream;
    }

    public void Dispose()
    {
      EndTransfer();
      m_ftp.Dispose();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Reads the server's reply to the last transfer, whose stream the caller has closed
    /// </summary>
    private void EndTransfer()
    {
      if (m_transferOpen)
      {
        m_transferOpen = false;
        m_ftp.GetReply();
      }
    }

    #endregion
  }
}
