/*
 * Opens a TCP connection, polls it for whatever bytes are already buffered, answers telnet option
 * negotiation inline and collects the remaining bytes as text. Login and the script's WAIT steps
 * read until an expected ending appears or a timeout passes, echoing everything to the console,
 * while writes send ASCII text.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace iDoctorTelnet
{
	internal class Connection
	{
		#region First defines
		private TcpClient m_socket; //tcp connections
		#endregion
		public Connection(string Hostname, int Port)
		{
			m_socket = new TcpClient(Hostname, Port);
		}
		public string Login(string Username, string Password)
		{
			// ReadUntil upper-cases both the text and the target, so "login:" or "Login:" also
			// matches.
			string retVal = ReadUntil("LOGIN:");
			WriteLine(Username);
			retVal += ReadUntil(":");
			WriteLine(Password);
			retVal += DoLogin();
			return retVal;
		}
		public void WriteLine(string strCmd)
		{
			Write(strCmd + "\r\n");
		}
		//exports written data to the port stream
		public void Write(string strCmd)
		{
			if (!m_socket.Connected) return;
			byte[] buf = System.Text.ASCIIEncoding.ASCII.GetBytes(strCmd);
			m_socket.GetStream().Write(buf, 0, buf.Length);
		}
		public string DoLogin()
		{
			if (!m_socket.Connected) return null;
			StringBuilder sb = new StringBuilder();
			StringBuilder output = new StringBuilder();
			// The 2000 ms limit counts only the 5 ms sleeps, so the real wait runs a little
			// longer.
			long Milliseconds = 0;
			string strResult;
			do
			{
				ParseData(sb);
				Thread.Sleep(5);
				Milliseconds += 5;
				// Only the chunk read in this pass is tested for a trailing $ or > prompt, after
				// trailing CR, LF and spaces are trimmed.
				strResult = sb.ToString().TrimEnd(new char[] { '\r', '\n', ' ' }).ToUpper();
				Console.Write(sb.ToString());
				output.Append(sb.ToString());
				sb = new StringBuilder();
			} while ((Milliseconds <= 2000) && !strResult.EndsWith("$") && !strResult.EndsWith(">"));
			return output.ToString();
		}
		
		public string ReadUntil(string value)
		{ 
			if (!m_socket.Connected) return null; 
			StringBuilder sb = new StringBuilder(); 
			StringBuilder output = new StringBuilder();
			long Milliseconds = 0;
			string strResult = ""; 
			do 
			{ 
			ParseData(sb); 
			Thread.Sleep(5); 
			// The counter resets whenever data arrives, so 60000 ms is an idle limit; steady
			// output keeps the loop waiting with no upper bound.
			Milliseconds = (sb.Length > 0) ? 0 : Milliseconds + 5;
			Console.Write(sb.ToString());
			output.Append(sb.ToString());
			if (sb.Length > 0)
				strResult = output.ToString().TrimEnd(new char[] { '\r', '\n', ' ' }).ToUpper(); 
			sb = new StringBuilder(); 
			} while ((Milliseconds <= 60000) && !strResult.EndsWith(value.ToUpper()) && ((value != "<<prompt>>") || (!strResult.EndsWith("$") && !strResult.EndsWith(">")))); 
			return output.ToString(); 
		}
		
		//gets the socket connected state
		public bool IsConnected { get { return m_socket.Connected; } }
		private void ParseData(StringBuilder sb)
		{
			// Reads only bytes already buffered and returns when none remain; the callers' sleep
			// loops do the waiting.
			while (m_socket.Available > 0)
			{ //read while there is data left
				int val = m_socket.GetStream().ReadByte(); //uses byte stream
				if (val == -1) continue;
				if (val == (int)Commands.IAC) //if telnet command received
				{
					int v;
					if ((v = m_socket.GetStream().ReadByte())==-1) continue; 
					// Other commands, such as EL, have no case, so their byte is consumed and
					// dropped.
					switch (v)
					{ //hack command data
						// IAC IAC is an escaped data byte 0xFF and becomes char 0xFF in the text.
						case (int)Commands.IAC:
							sb.Append((char)v);
							break;
						case (int)Commands.WILL:
						case (int)Commands.WONT:
						case (int)Commands.DO:
						case (int)Commands.DONT:
							int Type;
							if ((Type = m_socket.GetStream().ReadByte()) == -1) continue;
							// SGA is accepted and every other option refused; for example, IAC DO
							// ECHO (FF FD 01) gets the reply FF FC 01.
							m_socket.GetStream().WriteByte((Byte)Commands.IAC);
							if ((Options)Type == Options.SGA) //suppress go-ahead hack
								m_socket.GetStream().WriteByte((v == (int)Commands.DO) ? (Byte)Commands.WILL : (Byte)Commands.DO);
							else
								m_socket.GetStream().WriteByte((v == (int)Commands.DO) ? (Byte)Commands.WONT : (Byte)Commands.DONT);
							m_socket.GetStream().WriteByte((Byte)Type);
							break;
					}
				}
				else
				{
					// Each byte maps to one char, so bytes above 127 become Latin-1 code points.
					sb.Append((char)val); //the received byte is ready for output
				}
			}
		}
	}

	#region Enums

	//currently used options
	internal enum Options
	{
		ECHO = 1,
		SGA = 3,
		STATUS = 5,
		ENVVAR = 36,
		AUTH = 37
	}
	//telnet commands
	internal enum Commands
	{
		EL = 0xF8, //erase line
		WILL = 0xFB, //enable option
		WONT = 0xFC, //reverse to WILL
		DO = 0xFD, //request for WILL state
		DONT = 0xFE, //request for WONT state
		IAC = 0xFF
	}
	#endregion
}
