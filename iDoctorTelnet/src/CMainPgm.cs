using System;
using System.IO;
using System.Threading;


namespace iDoctorTelnet
{
    class CMainPgm
    {
        static string m_strSystemName;
        static string m_strScriptFile;
        static string m_strScriptFileGO;
        static string m_strLogFile;
        static string m_strScript;
        static string m_strUser;
        static string m_strPassword;
        static string m_strLogOutput = "";


        static void Main(string[] args)
        {
            // Create a telnet connection, log in, and run a script ... requires parameters.
            if (args.Length < 5)
            {
                System.Console.Write("This program runs a telnet script on a VIOS system.  \r\nIncorrect parameters found.  Expected: system, user, password, scriptfilename.txt, outputfilename.txt");
                return;
            }

            m_strSystemName = args[0];
            m_strUser = args[1];
            m_strPassword = args[2];
            m_strScriptFile = args[3];
            m_strScriptFileGO = m_strScriptFile + ".GO";
            m_strLogFile = args[4];

            // Read the script file.
            m_strScript = ReadTextFile(m_strScriptFile);

            // Script file doesn't exist or is empty.
            if (m_strScript == "")
            {
                System.Console.Write("This program runs a telnet script on a VIOS system.  The script file is either empty or could not be found.\r\n");
                return;
            }
            
            // Connect to telnet.
            Connection conn = new Connection(m_strSystemName, 23);
            System.Console.Title = "Connecting to " + m_strSystemName;
            string respLogin = conn.Login(m_strUser, m_strPassword);
            System.Console.Title = "Connected to " + m_strSystemName;

            // Initialize WAIT command
            string strWAIT = "";

            // Initialize SEND command.
            string strSEND = "";

            // Run the script ...
            while(conn.IsConnected)
            {
                int iPosSend = m_strScript.IndexOf("SEND ");
                if (iPosSend != -1)
                {
                    // Parse send command.
                    int iPosSemicolon = m_strScript.IndexOf(";", iPosSend);
                    strSEND = m_strScript.Substring(iPosSend + 6, iPosSemicolon - (iPosSend + 7));
                    m_strScript = m_strScript.Substring(iPosSemicolon + 3);

                    // Check for Done command and exit if found.
                    if (strSEND == "<<ENDSCRIPT>>")
                    {
                        CreateLogFile();
                        return;
                    }

                    // Check for WAIT convolution for new script file and handle.
                    if (strSEND== "<<WAIT>>")
                    {
                        // Write the log file.
                        CreateLogFile();

                        // Reset all the output strings
                        m_strScript = "";
                        m_strLogOutput = "";
                        strSEND = "";
                        strWAIT = "";

                        // Delete the script file.
                        File.Delete(m_strScriptFile);

                        // Block any commands on the telnet connection
                        // until a new script file is loaded.
                        while (m_strScript == "")
                        {
                            Thread.Sleep(250);
                            if ((File.Exists(m_strScriptFileGO)) && File.Exists(m_strScriptFile))
                            {
                                m_strScript = ReadTextFile(m_strScriptFile);
                            }
                        }
                    }
                    else
                    {
                        conn.WriteLine(strSEND);

                        // Search for a WAIT ...
                        iPosSend = m_strScript.IndexOf("WAIT ");

                        if (iPosSend != -1)
                        {
                            // Parse the WAIT in the script file.
                            iPosSemicolon = m_strScript.IndexOf(";", iPosSend);
                            strWAIT = m_strScript.Substring(iPosSend + 6, iPosSemicolon - (iPosSend + 7));
                            m_strScript = m_strScript.Substring(iPosSemicolon + 3);

                            // Wait for the expected return on the telnet line before
                            // the next command.
                            respLogin = conn.ReadUntil(strWAIT);
                            m_strLogOutput = m_strLogOutput + respLogin;
                        }
                    }
                }
                else
                {
                    // The script ran out without <<ENDSCRIPT>>: write the log and exit.
                    CreateLogFile();
                    return;
                }
            }
        }

        static private string ReadTextFile(string fileName)
        {
        	string contents = ""; // This string will receive the contents of the text file
        	try
            {
               // Open the text file.
                using (FileStream file = File.Open(fileName, FileMode.Open))
                {
                    byte[] data = new byte[10024];

                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding(true);
                    System.Text.Decoder decoder = encoding.GetDecoder();
                    char[] chars = new char[encoding.GetMaxCharCount(data.Length)];

                    int bytesRead;
                    while ((bytesRead = file.Read(data, 0, data.Length)) > 0)
                    {
                        contents = contents + new string(chars, 0, decoder.GetChars(data, 0, bytesRead, chars, 0));
                    }
                }
            }
            catch (Exception e)
            {
            	System.Console.Write(e.ToString());
            }
            return contents;
        }

        // Create a log file.
        static private bool CreateLogFile()
        {
            // Delete the log file before creating it.
            File.Delete(m_strLogFile);

            try
            {
                // Create a file to write to.
                if (!File.Exists(m_strLogFile))
                {
                    using (StreamWriter sw = File.CreateText(m_strLogFile))
                    {
                    	sw.Write(m_strLogOutput);
                    }
                }
            }
            catch (Exception e)
            {
            	System.Console.Write(e.ToString());
                return false;
            }
            return true;
        }
    }
}
