/*
 * Command-line entry point. It reads eight positional arguments, adds the log file as a second
 * trace target, connects through FTPHelper, and runs one transfer per line of the action file.
 * Each line is split into an action number, a local path and a remote path, which go to
 * DownloadFile or UploadFile. Any exception, whether from bad arguments, a failed parse or a
 * failed transfer, ends the run and is written to every trace listener.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using iDoctorFTP;

namespace iDoctorFTPHelper
{
  class Program
  {
    private static string m_host;
    private static int m_port;
    private static string m_user;
    private static string m_pass;
    private static string m_logfile;
    private static EncryptMode m_encryptMode;
    private static string m_passive;
    private static string m_actionfile;
    /// <summary>
    /// These three are overwritten by each action line. A line with fewer than three columns keeps
    /// the previous line's paths.
    /// </summary>
    private static FTPAction m_action;
    private static string m_localfile;
    private static string m_remotefile;

    static void Main(string[] args)
    {
      try
      {
        Trace.AddListener(new System.Diagnostics.ConsoleTraceListener());

        Stream ws;

        // Any other count writes the usage text and throws, and the outer catch logs that, so no
        // connection is attempted.
        if (args.Length == 8)
        {
          int index = 0;
          m_host = args[index++];
          m_port = int.Parse(args[index++]);
          m_user = args[index++];
          m_pass = args[index++];
          m_logfile = args[index++];
          // The integer is cast to EncryptMode with no range check. The usage text lists 0 none, 1
          // explicit and 2 implicit.
          m_encryptMode = (EncryptMode)int.Parse(args[index++]);
          m_passive = args[index++];
          m_actionfile = args[index++];
        }
        else
        {
          string strError = "Incorrect parameters supplied. Expected: <hostname> <port> <user> <password> <logfile> <encryptmode> <passive> <inputfile>";
          Trace.WriteLine(strError);
          Trace.WriteLine("<hostname> system name or IP address");
          Trace.WriteLine("<port> 0 to automatically determine based on encryptmode or the actual port number");
          Trace.WriteLine("<user> user name");
          Trace.WriteLine("<password> password for the user");
          Trace.WriteLine("<logfile> results of the FTP transaction");
          Trace.WriteLine("<encryptmode> 0=none, 1=explicit (doesn't work on IBM i), 2=implicit");
          Trace.WriteLine("<passive> 0=active(not recommended), 1=passive");
          Trace.WriteLine("<inputfile> This text file shall contain the following format on each line:");
          Trace.WriteLine("<action> <actionparms>");
          Trace.WriteLine("0=DownloadFile,<localfile>,<remotefile>");
          Trace.WriteLine("1=UploadFile,<localfile>,<remotefile>");
          throw new InvalidOperationException(strError);
        }

        // File.Create overwrites an existing log. The console listener added earlier stays, so
        // each trace line goes to both the console and the log.
        ws = File.Create(m_logfile);
        if (ws != null)
        {
          Trace.AddListener(new System.Diagnostics.TextWriterTraceListener(ws));
        }

        Trace.WriteLine("iDoctorFTPHelper log file");

        // connect to the system
        using (FTPHelper ftpHelper = new FTPHelper(m_host, m_user, m_pass, m_encryptMode))
        {
          ftpHelper.Port = m_port;
          // Only the exact string "0" selects IP. Any other value, such as "1" or "yes", gives
          // Default.
          if (m_passive == "0")
            ftpHelper.DataConnectionType = FTPConnectionType.IP;
          else
            ftpHelper.DataConnectionType = FTPConnectionType.Default;

          // When Connect returns false, the action file is never opened and Main ends without a
          // trace line; the reason was printed to the console inside Connect.
          if (ftpHelper.Connect())
          {
            int lineCount = 0;
            string inputLine;

            // break up the parms into their pieces
            string pattern = "(?:^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)";
            Regex csv = new Regex(pattern,
                                  RegexOptions.Compiled);

            using StreamReader file = new StreamReader(m_actionfile);
            while ((inputLine = file.ReadLine()) != null)
            {
              int ctParm = 0;
              foreach (Match col in csv.Matches(inputLine))
              {
                string theMatch = col.Value;
                // Removes the leading separator, then every quote character, then surrounding
                // whitespace, so ,"a b.txt" becomes a b.txt; quotes inside a path are dropped as
                // well.
                theMatch = theMatch.TrimStart(',');
                theMatch = theMatch.Replace("\"", string.Empty).Trim();
                // The first column is cast to FTPAction. A non-numeric value throws and skips all
                // remaining lines.
                if (ctParm == 0)
                {
                  // get the action
                  m_action = (FTPAction)int.Parse(theMatch);
                }
                else if (m_action == FTPAction.UploadFile ||
                         m_action == FTPAction.DownloadFile)
                {
                  // Columns after the third are ignored.
                  if (ctParm == 1)
                    m_localfile = theMatch;
                  else if (ctParm == 2)
                    m_remotefile = theMatch;
                }
                ctParm++;
              }

              // An action other than these two makes no transfer for that line. A transfer error
              // throws to the outer catch and ends the run.
              if (m_action == FTPAction.DownloadFile)
                ftpHelper.DownloadFile(m_localfile, m_remotefile);
              else if (m_action == FTPAction.UploadFile)
                ftpHelper.UploadFile(m_localfile, m_remotefile);

              lineCount++;
            }
            file.Close();
          }
        }
      }
      catch (Exception exc)
      {
        Trace.WriteLine(exc.ToString());
      }
    }
  }
}
