/*
 * Wraps an iDoctorFTP Client. Connection settings are stored through the constructor or the
 * properties, and Connect builds and opens a Client from them. DownloadFile and UploadFile then
 * stream files over that client, so Connect must have succeeded before either is called. Dispose,
 * also run from the finalizer, releases the client only if one was created.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;

using iDoctorFTP;

namespace iDoctorFTPHelper
{
  class FTPHelper : IDisposable
  {
    #region Fields

    protected string m_host;
    private int m_port;
    protected string m_user;
    protected string m_password;
    protected EncryptMode m_mode;

    /// <summary>
    /// Stays Default unless set; Program sets IP when its passive argument is the string "0".
    /// </summary>
    protected FTPConnectionType m_dataConnectionType = FTPConnectionType.Default;

    protected Client m_cl;

    #endregion

    #region Properties

    public string Host
    {
      get { return m_host; }
      set { m_host = value; }
    }

    public int Port
    {
      get { return m_port; }
      set { m_port = value; }
    }

    public string User
    {
      get { return m_user; }
      set { m_user = value; }
    }

    public string Password
    {
      get { return m_password; }
      set { m_password = value; }
    }

    public FTPConnectionType DataConnectionType
    {
      get { return m_dataConnectionType; }
      set { m_dataConnectionType = value; }
    }

    #endregion

    #region Constructors

    public FTPHelper() { }

    public FTPHelper(string host, string user, string password, EncryptMode mode)
    {
      Host = host;
      User = user;
      Password = password;
      m_mode = mode;
    }

    #endregion

    ~FTPHelper()
    {
      Dispose();
    }

    #region Public Methods

    public bool Connect()
    {
      // A missing host, user or password fails before any client is built, so m_cl keeps its
      // previous value (null on a fresh helper).
      if (string.IsNullOrEmpty(Host) ||
          string.IsNullOrEmpty(User) ||
          string.IsNullOrEmpty(Password))
        return false;

      try
      {
        m_cl = new Client();
        m_cl.Credentials = new NetworkCredential(User, Password);
        m_cl.Host = Host;
        m_cl.Port = Port;
        m_cl.EncryptionMode = m_mode;
        m_cl.DataConnectionType = DataConnectionType;
        // The handler is attached before Connect so that it is in place when the connection is
        // opened.
        m_cl.ValidateCertificate += OnValidateCertificate;
        m_cl.Connect();
        // we always want Job/User format and set it every time
        // we connect to signifiy that our code is aware that
        // there is a difference
        m_cl.Execute("SITE NAMEFMT 1");
      }
      catch (Exception exc)
      {
        // Any failure, from Connect or from the SITE command, is printed to the console and
        // reported as false instead of being thrown.
        Console.WriteLine(exc.ToString());
        return false;
      }

      return true;
    }

    /// <summary>
    /// We accept any certificates we're given
    /// </summary>
    /// <param name="control"></param>
    /// <param name="e"></param>
    static void OnValidateCertificate(Client control, SSLValidationEventArgs e)
    {
      e.Accept = true;
    }

    public bool DownloadFile(string localfile, string remotefile)
    {
      // Copies the remote file in 8192-byte chunks into a local file that is created or
      // overwritten. Any exception reaches the caller, so the method either returns true or
      // throws.
      using (Stream inStream = m_cl.OpenRead(remotefile))
      {
        using (FileStream outStream = File.Create(localfile))
        {
          byte[] buffer = new byte[8192];
          int bytesRead;
          while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
          {
            outStream.Write(buffer, 0, bytesRead);
          }
          outStream.Close();
          inStream.Flush();
          return true;
        }
      }
    }

    /// <summary>
    /// Copies the whole local file to the remote path. As with DownloadFile, the result is either
    /// true or an exception.
    /// </summary>
    public bool UploadFile(string localFile, string remotefile)
    {
      using (FileStream inFile = File.OpenRead(localFile))
      {
        using (Stream outStream = m_cl.OpenWrite(remotefile))
        {
          inFile.CopyTo(outStream);
          return true;
        }
      }
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Does nothing when Connect never created a client.
    /// </summary>
    public void Dispose()
    {
      if (m_cl != null)
        m_cl.Dispose();
    }

    #endregion

  }
}
