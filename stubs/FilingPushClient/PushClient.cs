using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FilingPushClient
{
    /// <summary>
    /// Stand-in for the push client library (outside code that can't be had here), with only the
    /// members AAMAgent uses. Its own line protocol over TCP, UTF-8, one line a message:
    /// the client sends "serverID|userID|clientType"; the server answers "OK|token" to let it in
    /// or anything else to refuse; after that each line the server sends is one pushed message,
    /// handed to OnReceive on the client's reading thread. A closed connection calls OnDisconnected.
    /// </summary>
    public class PushClient
    {
        private TcpClient m_client;
        private volatile bool m_bConnected;

        private string m_sIP;
        private int m_iPort;
        private string m_sServerID;
        private string m_sUserID;
        private string m_sClientType;

        public bool ConnectServer(string ip, int port, string serverID, string userID, string clientType)
        {
            m_sIP = ip;
            m_iPort = port;
            m_sServerID = serverID;
            m_sUserID = userID;
            m_sClientType = clientType;

            Disconnect();
            try
            {
                TcpClient client = new TcpClient(ip, port);
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                writer.WriteLine(string.Join("|", serverID, userID, clientType));

                string[] answer = (reader.ReadLine() ?? "").Split(new[] { '|' }, 2);
                bool passed = answer[0] == "OK";
                OnAuthResult(passed, answer.Length > 1 ? answer[1] : "");
                if (!passed)
                {
                    client.Close();
                    return false;
                }

                m_client = client;
                m_bConnected = true;
                Thread thread = new Thread(() => ReadLoop(client, reader)) { IsBackground = true };
                thread.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsConnected()
        {
            return m_bConnected;
        }

        public void Disconnect()
        {
            m_bConnected = false;
            TcpClient client = m_client;
            m_client = null;
            client?.Close();
        }

        /// <summary>
        /// Reconnects with the parameters of the last ConnectServer; true once connected.
        /// </summary>
        public bool PushCheck()
        {
            if (m_bConnected)
                return true;
            if (m_sIP == null)
                return false;
            return ConnectServer(m_sIP, m_iPort, m_sServerID, m_sUserID, m_sClientType);
        }

        public virtual void OnAuthResult(bool passed, string token)
        {
        }

        public virtual void OnDisconnected()
        {
        }

        public virtual void OnReceive(string message)
        {
        }

        private void ReadLoop(TcpClient client, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;
                    try
                    {
                        OnReceive(line);
                    }
                    catch (Exception)
                    {
                        // A message the handler fails on is dropped; the connection stays.
                    }
                }
            }
            catch (Exception)
            {
            }

            // Only the connection still in use reports its loss, not one closed by Disconnect.
            if (client == m_client)
            {
                m_bConnected = false;
                OnDisconnected();
            }
        }
    }
}
