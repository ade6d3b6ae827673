/*
 * A TCP server that accepts connections on a background thread and serves each client on its own
 * thread. Each read is decoded as ASCII and passed to the delegate. The delegate's "|"-separated
 * reply decides what happens: a first field of "y" keeps the connection open and sends the second
 * field back in a fixed-size frame, and anything else closes it. The m_bRun flag is shared by all
 * these threads as their loop condition; StartServer sets it and StopServer clears it.
 */
using System;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AAMCSLibrary {
    /// <summary>
    /// TCP服务，每个连接开辟通信线程，接收数据后返回处理结果
    /// 需要用到异步线程
    /// </summary>
    class TcpServer {
        public delegate string ClientRunDelegate(object obj);
        private ClientRunDelegate m_deleClientRun;
        /// <summary>
        /// Only a default; the constructor always overwrites it, and it sizes every receive buffer
        /// and reply frame.
        /// </summary>
        private int TRAN_DATA_LEN = 256;
        private byte[] resetData;
        private byte[] sendData;
        private TcpListener m_listener;
        private bool m_bRun;//false关闭 服务器
        private Thread mThread;// 服务器线程



        /// <summary>
        /// The delegate receives the decoded request text and must return "y|reply" to answer and
        /// keep the connection open.
        /// </summary>
        public TcpServer(ClientRunDelegate dele, int iTranDataLen)
        {
            TRAN_DATA_LEN = iTranDataLen;
            resetData = new byte[TRAN_DATA_LEN];
            sendData = new byte[TRAN_DATA_LEN];

            m_deleClientRun = dele;
            for (int i = 0; i < resetData.Length; i++) {
                resetData[i] = 0;
            }
        }

        /// <summary>
        /// 启动服务器,将开启服务器线程
        /// </summary>
        /// <param name="sIP"></param>
        /// <param name="iPort"></param>
        public void StartServer(string sIP, int iPort) {
            // A repeated call while running is ignored, so only one listener and one accept thread
            // exist at a time.
            if (m_bRun) {
                return;
            }
            m_bRun = true;
            try {
                // IPAddress.Parse throws on a malformed address, and Start throws if the port
                // cannot be bound; both land in the catch below.
                m_listener = new TcpListener(IPAddress.Parse(sIP), iPort);
                m_listener.Start();// 开始监听
                mThread = new Thread(RunServer);
                mThread.Start();
            } catch (Exception e) {
                e.ToString();
                m_bRun = false;// 启动失败，允许再次启动
            }
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        public void StopServer() {
            try {
                if (mThread != null) {
                    // Stopping the listener makes the blocked AcceptTcpClient in RunServer throw,
                    // which ends the accept loop.
                    m_listener.Stop();// 结束监听
                    m_bRun = false;
                    mThread.Abort();// 关闭线程
                    mThread = null;
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// 服务器运行
        /// </summary>
        private void RunServer() {
            try {
                while (m_bRun) {
                    // Blocks until a client connects, so m_bRun is only rechecked after each
                    // accepted connection.
                    TcpClient client = m_listener.AcceptTcpClient();
                    Thread s = new Thread(RunClient);    // 为当前连接开辟通信线程
                    s.Start(client);
                }
            } catch (Exception e) {
                e.ToString();
            }
        }
        /// <summary>
        /// 客户端连接服务器 通信
        /// </summary>
        /// <param name="obj"></param>
        private void RunClient(object obj) {
            NetworkStream stream = (obj as TcpClient).GetStream();
            byte[] buffer = new byte[TRAN_DATA_LEN];
            byte[] resetData = new byte[TRAN_DATA_LEN];
            byte[] sendData = new byte[TRAN_DATA_LEN];
            for (int i = 0; i < resetData.Length; i++) {
                resetData[i] = 0;
            }
            try {
                while (m_bRun) {
                    // The buffer is re-zeroed before each read, so bytes left over from a longer
                    // earlier message cannot leak into a shorter one; TrimEnd then strips the zero
                    // padding.
                    Array.Copy(resetData, buffer, resetData.Length);

                    // Read returns 0 when the peer closes its side, which ends this client's loop.
                    if (stream.Read(buffer, 0, buffer.Length) > 0) {
                        try {
                            string sRecv = Encoding.ASCII.GetString(buffer).TrimEnd('\0');
                            // With no delegate set, nothing is sent back and the loop simply waits
                            // for the next read.
                            if (m_deleClientRun != null) {
                                string[] sArray = m_deleClientRun(sRecv).Split('|');
                                if (sArray[0] == "y") {
                                    // A "y" with an empty or missing second field sends nothing
                                    // but keeps the connection open.
                                    if (sArray.Length > 1 && sArray[ 1] != "") {
                                        // 转字符串为byte[]
                                        byte[] bytes = Encoding.ASCII.GetBytes(sArray[1]);

                                        // The reply always goes out as a full fixed-size frame of
                                        // TRAN_DATA_LEN bytes. It is re-zeroed from resetData first
                                        // so that a short reply is padded with NULs.
                                        Array.Copy(resetData, sendData, resetData.Length);
                                        int iLen = bytes.Length;
                                        // At most TRAN_DATA_LEN - 1 bytes are copied, so the last
                                        // byte stays NUL; with 256, a 300-byte reply is cut to 255
                                        // bytes and byte 255 remains zero.
                                        if (bytes.Length > TRAN_DATA_LEN - 1) {
                                            iLen = TRAN_DATA_LEN - 1;
                                        }
                                        Array.Copy(bytes, sendData, iLen);
                                        stream.Write(sendData, 0, sendData.Length);
                                    }
                                } else {
                                    // Any first field other than "y" closes the connection.
                                    break;
                                }
                            }
                        } catch (Exception e) {
                            e.ToString();
                        }
                    } else {
                        break;
                    }
                }
            } catch (Exception e) {
                e.ToString();
            }
            (obj as TcpClient).Close();// 关闭连接
        }
    }
}
