using log4net;
using DORLELIO.Client.Message;
using DORLELIO.Client.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DORLELIO.Client.Pda;
using System.Data;

namespace DORLELIO.Client.Manager
{
    /// <summary>
    /// Singleton relay that accepts station connections on a background thread and forwards the
    /// pending request to the first station that answers.
    /// </summary>
    public class PdaSocketServer
    {
        private const int DEFAULT_PORT = 8877;

        private static readonly ILog logger = LogManager.GetLogger(typeof(PdaSocketServer));
        private static PdaSocketServer server;
        private Thread thread;

        private Socket socket;
        private List<Socket> clients;
        private PdaMessageManager pdaMessageManager;
        private MessageManager messageManager;
        private IPda pda;
        private PdaSetting pdaSetting;
        private PdaSetting setting;

        private PdaSocketServer()
        {
            clients = new List<Socket>();
            messageManager = MessageManager.GetInstance();
            setting = ClientSettingManager.GetInstance().LoadSetting().PdaSetting;

            pda = PdaManager.GetInstance().Pda;
            pdaMessageManager = PdaManager.GetInstance().PdaMessageManager;

            pdaSetting = ClientSettingManager.GetInstance().LoadSetting().PdaSetting;
        }

        /// <summary>
        /// Lazy creation without a lock, so the first call should happen on one thread.
        /// </summary>
        public static PdaSocketServer GetInstance()
        {
            if (server == null)
            {
                server = new PdaSocketServer();
            }
            return server;
        }

        /// <summary>
        /// Accepting blocks forever, so listening runs on its own thread.
        /// </summary>
        public void Start()
        {
            thread = new Thread(BeginListen);
            thread.Start();
        }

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

        /// <summary>
        /// Binds every IPv4 interface on the fixed port; a second bind on the same port fails with
        /// a SocketException on this thread.
        /// </summary>
        private void BeginListen()
        {
            string host = "0.0.0.0";
            int port = DEFAULT_PORT;
            IPAddress add = IPAddress.Parse(host);
            IPEndPoint point = new IPEndPoint(add, port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(point);

            AddMessage("Pda无线点菜监听服务器已经启动");

            logger.Info("Pda无线点菜监听服务器已经启动");

            while (true)
            {
                // Backlog of 5 pending connections; calling Listen again on each pass keeps the
                // socket listening.
                socket.Listen(5);
                Socket client = socket.Accept();
                // The timeout setting is in seconds; for example 30 gives 30000 ms for both send
                // and receive.
                client.SendTimeout = 1000 * pdaSetting.SocketTimeout;
                client.ReceiveTimeout = 1000 * pdaSetting.SocketTimeout;

                AddMessage("客户端[" + ((IPEndPoint)client.RemoteEndPoint).Address + "]已连接无限点菜接口服务器");

                logger.Info("客户端[" + ((IPEndPoint)client.RemoteEndPoint).Address + "]已连接无限点菜接口服务器");
                clients.Add(client);
            }

        }

        /// <summary>
        /// Returns false only when no station is connected or an unexpected error occurs; a request
        /// that every station failed still returns true.
        /// </summary>
        public bool ProcessNewPdaMessage()
        {
            try
            {
                PdaRequestMessage messageinfo = pdaMessageManager.GetPdaRequestMessage();
                if (messageinfo != null && messageinfo.RequestXmlMessage != "")
                {
                    string messageToRES = messageinfo.RequestXmlMessage;

                    string messageRType = messageinfo.RequestType;

                    logger.Info("执行请求-->" + Environment.NewLine + messageToRES);

                    if (clients.Count == 0)
                    {
                        AddMessage("没有检测到与接口服务器连接的餐娱客户端");

                        logger.Info("没有检测到与接口服务器连接的餐娱客户端");
                        return false;
                    }

                    int errorClientCount = 0;

                    List<Socket> removeClients = new List<Socket>();
                    // The first station that both sends and receives without a SocketException
                    // ends the loop, so later stations are not tried.
                    foreach (Socket client in clients)
                    {
                        try
                        {
                            client.Send(Encoding.UTF8.GetBytes(messageToRES));
                            // One receive call reads at most 1024000 bytes; a longer reply, or one
                            // split across packets, arrives cut short.
                            byte[] result = new byte[1024000];

                            int bSum = client.Receive(result);

                            // Decodes the whole buffer, trailing zero bytes included; the cut
                            // below keeps text up to the last '>'. With no '>' in the reply, the
                            // result is an empty string.
                            string strResult = Encoding.UTF8.GetString(result);

                            strResult = strResult.Trim().Substring(0, strResult.LastIndexOf(">") + 1);


                            logger.Info("Res返回信息-->" + Environment.NewLine + strResult);

                            // A failure here is not a SocketException, so the outer handler
                            // catches it and the remaining stations are skipped.
                            pda.ProcessResResponse(messageRType, strResult);

                            AddMessage("PDA消息中转传输完成, PDA操作成功");

                            logger.Info("PDA消息中转传输完成, PDA操作成功");

                            break;
                        }
                        catch (SocketException ex)
                        {
                            errorClientCount++;
                            AddMessage(ex.Message);
                            removeClients.Add(client);

                            logger.Error("", ex);
                        }
                    }

                    if (clients.Count != 0 && errorClientCount == clients.Count)
                    {
                        AddMessage("Pda消息发往RES失败, 可能已断网,或者是没有打开餐娱客户端");

                        logger.Info("Pda消息发往RES失败, 可能已断网,或者是没有打开餐娱客户端");
                    }


                    // Never drops the last station, even a failed one, so the list always keeps at
                    // least one socket once any has connected.
                    foreach (Socket client in removeClients)
                    {
                        if (clients.Count > 1)
                        {
                            clients.Remove(client);
                        }
                    }
                }
                messageinfo = null;
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
                return false;
            }
        }

        private void AddMessage(string message)
        {
            message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "[Pda接口]-->" + message + Environment.NewLine;
            messageManager.AddMessage(message);
        }

    }
}
