/*
 * Runs a TCP listener that collects connected stations, then relays the stored PDA request to them
 * and hands the first station's reply to the PDA handler. Start launches BeginListen on its own
 * thread, which accepts sockets in an endless loop and adds each one to the shared clients list
 * under a lock. ProcessNewPdaMessage reads the request from the PdaMessageManager and tries each
 * station in turn until one answers. It counts socket failures and drops failed stations
 * afterwards. Status text goes to the logger and, with a timestamp, to the MessageManager.
 */
using log4net;
using DORLELIO.Client.Message;
using DORLELIO.Client.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using DORLELIO.Client.Pda;

namespace DORLELIO.Client.Manager
{
    public class PdaSocketServer
    {
        /// <summary>
        /// The listening port is fixed; the PdaSetting is used only for the socket timeouts.
        /// </summary>
        private const int DEFAULT_PORT = 8877;

        private static readonly ILog logger = LogManager.GetLogger(typeof(PdaSocketServer));
        private static PdaSocketServer server;
        private Thread thread;

        private Socket socket;
        /// <summary>
        /// Accepted station sockets. The listener thread adds to this list and ProcessNewPdaMessage
        /// reads and trims it, so changes to it go through lock(clients).
        /// </summary>
        private List<Socket> clients;
        private PdaMessageManager pdaMessageManager;
        private MessageManager messageManager;
        private IPda pda;
        private PdaSetting pdaSetting;

        private PdaSocketServer()
        {
            clients = new List<Socket>();
            messageManager = MessageManager.GetInstance();

            pda = PdaManager.GetInstance().Pda;
            pdaMessageManager = PdaManager.GetInstance().PdaMessageManager;

            // The PdaSetting comes from the Setting loaded by ClientSettingManager, not from
            // PdaSettingManager.
            pdaSetting = ClientSettingManager.GetInstance().LoadSetting().PdaSetting;
        }

        public static PdaSocketServer GetInstance()
        {
            if (server == null)
            {
                server = new PdaSocketServer();
            }
            return server;
        }

        /// <summary>
        /// Returns at once and listening happens on the new thread, so socket stays null until
        /// BeginListen has created it.
        /// </summary>
        public void Start()
        {
            thread = new Thread(BeginListen);
            thread.Start();
        }

        /// <summary>
        /// Aborts the listener thread if it is still running, then closes the listening socket; the
        /// station sockets in clients are left as they are.
        /// </summary>
        public void Stop()
        {
            if (thread != null && thread.IsAlive)
            {
                thread.Abort();
            }
            if (socket != null)
            {
                socket.Close();
            }
        }

        private void BeginListen()
        {
            // IPAddress.Any binds the port on every local IPv4 interface.
            IPEndPoint point = new IPEndPoint(IPAddress.Any, DEFAULT_PORT);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(point);

            AddMessage("Pda无线点菜监听服务器已经启动");

            logger.Info("Pda无线点菜监听服务器已经启动");

            while (true)
            {
                // Listen sets a backlog of 5 pending connections. It runs again on each pass,
                // before Accept blocks waiting for the next station.
                socket.Listen(5);
                Socket client = socket.Accept();
                // SocketTimeout is in seconds and is scaled to milliseconds, so 30 gives 30000 ms.
                // When a Send or Receive runs past it, a SocketException is thrown, which the
                // per-station catch below handles.
                client.SendTimeout = 1000 * pdaSetting.SocketTimeout;
                client.ReceiveTimeout = 1000 * pdaSetting.SocketTimeout;

                AddMessage("客户端[" + ((IPEndPoint)client.RemoteEndPoint).Address + "]已连接无限点菜接口服务器");

                logger.Info("客户端[" + ((IPEndPoint)client.RemoteEndPoint).Address + "]已连接无限点菜接口服务器");
                // The relay walks and trims the list on the window's thread.
                lock (clients)
                {
                    clients.Add(client);
                }
            }

        }

        /// <summary>
        /// Returns false when no station is connected or an unexpected exception occurs. It returns
        /// true otherwise, even when there is no request or every station failed.
        /// </summary>
        public bool ProcessNewPdaMessage()
        {
            try
            {
                PdaRequestMessage messageinfo = pdaMessageManager.GetPdaRequestMessage();
                // A null request or empty XML means there is nothing to relay, and the method goes
                // straight to return true.
                if (messageinfo != null && messageinfo.RequestXmlMessage != "")
                {
                    string messageToRES = messageinfo.RequestXmlMessage;

                    string requestType = messageinfo.RequestType;

                    logger.Info("执行请求-->" + Environment.NewLine + messageToRES);

                    if (clients.Count == 0)
                    {
                        AddMessage("没有检测到与接口服务器连接的餐娱客户端");

                        logger.Info("没有检测到与接口服务器连接的餐娱客户端");
                        return false;
                    }

                    int errorClientCount = 0;

                    // Failed sockets are only collected here and are removed after the loop.
                    List<Socket> removeClients = new List<Socket>();
                    Socket[] stations;
                    lock (clients)
                    {
                        // Copying the list under the lock lets the slow send and receive work run
                        // without holding it, so the listener can keep adding stations meanwhile.
                        stations = clients.ToArray();
                    }
                    foreach (Socket client in stations)
                    {
                        try
                        {
                            client.Send(Encoding.UTF8.GetBytes(messageToRES));
                            byte[] result = new byte[1024000];

                            int bSum;
                            string strResult;

                            // A reply split across packets is read on until it holds a whole XML
                            // document, or the station closes the connection.
                            // Each pass decodes all the bytes received so far.
                            MemoryStream reply = new MemoryStream();
                            do
                            {
                                // Receive returns 0 when the station has closed its side, which
                                // ends the loop with whatever text has arrived.
                                bSum = client.Receive(result);
                                reply.Write(result, 0, bSum);
                                strResult = Encoding.UTF8.GetString(reply.ToArray());
                            }
                            while (bSum > 0 && !IsWholeReply(strResult));

                            // The cut keeps text up to the last '>'. With no '>' in the reply, the
                            // result is an empty string.
                            strResult = strResult.Substring(0, strResult.LastIndexOf(">") + 1).Trim();


                            logger.Info("Res返回信息-->" + Environment.NewLine + strResult);

                            pda.ProcessResResponse(requestType, strResult);

                            AddMessage("PDA消息中转传输完成, PDA操作成功");

                            logger.Info("PDA消息中转传输完成, PDA操作成功");

                            // Only the first station that answers is used; break skips the rest.
                            break;
                        }
                        catch (SocketException ex)
                        {
                            // A station that throws is counted and marked for removal, and the
                            // loop moves on to the next station.
                            errorClientCount++;
                            AddMessage(ex.Message);
                            removeClients.Add(client);

                            logger.Error("", ex);
                        }
                    }

                    // Reported only when every station in the snapshot failed, for example 3
                    // stations and 3 SocketExceptions; one success breaks out before the count can
                    // reach the length.
                    if (stations.Length != 0 && errorClientCount == stations.Length)
                    {
                        AddMessage("Pda消息发往RES失败, 可能已断网,或者是没有打开餐娱客户端");

                        logger.Info("Pda消息发往RES失败, 可能已断网,或者是没有打开餐娱客户端");
                    }


                    // Never drops the last station, even a failed one, so the list always keeps at
                    // least one socket once any has connected; a dropped station is closed.
                    foreach (Socket client in removeClients)
                    {
                        lock (clients)
                        {
                            // Example: if 2 stations both failed, the first is removed and closed,
                            // then Count is 1, so the second one stays.
                            if (clients.Count > 1)
                            {
                                clients.Remove(client);
                                client.Close();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any other exception, for example one thrown from ProcessResResponse, skips the
                // failure report and the removal step, and the method returns false.
                logger.Error("", ex);
                return false;
            }
        }

        /// <summary>
        /// A reply is whole once its text up to the last '>' reads as one XML document.
        /// </summary>
        private static bool IsWholeReply(string reply)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // With a null XmlResolver, the parse does not fetch external DTDs or entities that
                // the reply names.
                document.XmlResolver = null;
                // Text after the last '>' is ignored. A reply with no '>' becomes an empty string,
                // which fails to load and counts as incomplete.
                document.LoadXml(reply.Substring(0, reply.LastIndexOf(">") + 1));
                return true;
            }
            catch (XmlException)
            {
                // An XmlException, such as an unclosed element in a partial reply, means the
                // caller keeps reading.
                return false;
            }
        }

        private void AddMessage(string message)
        {
            // Adds a local timestamp in yyyy-MM-dd HH:mm:ss form and a tag in front of the text,
            // and a newline after it.
            message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "[Pda接口]-->" + message + Environment.NewLine;
            messageManager.AddMessage(message);
        }

    }
}
