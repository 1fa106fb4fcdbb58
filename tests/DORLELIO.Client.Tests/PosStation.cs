using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DORLELIO.Client.Manager;
using DORLELIO.Client.Message;

namespace PdaRelay.Tests
{
    /// <summary>
    /// Plays a POS station: connects to the relay on port 8877 and answers one request at a time.
    /// </summary>
    sealed class PosStation : IDisposable
    {
        private static bool started;
        private static PosStation current;
        private readonly TcpClient client;

        /// <summary>The station the relay answers through; a test may put another in its place.</summary>
        public static PosStation Current
        {
            get { return current ?? (current = new PosStation()); }
            set { current = value; }
        }

        public PosStation()
        {
            if (!started)
            {
                PdaSocketServer.GetInstance().Start();
                started = true;
            }
            int connected = Count("已连接无限点菜接口服务器");
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    client = new TcpClient("127.0.0.1", 8877);
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            for (int i = 0; i < 100 && Count("已连接无限点菜接口服务器") == connected; i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Takes the next request and sends the answer that respond makes of it; with split, its
        /// first split bytes go alone and the rest a moment later.
        /// </summary>
        public Task<string> Answer(Func<string, string> respond, int split = 0)
        {
            return Task.Run(() =>
            {
                byte[] buffer = new byte[65536];
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                string request = Encoding.UTF8.GetString(buffer, 0, read);
                string response = respond(request);
                if (response != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(response);
                    client.GetStream().Write(bytes, 0, split);
                    Thread.Sleep(split > 0 ? 300 : 0);
                    client.GetStream().Write(bytes, split, bytes.Length - split);
                }
                return request;
            });
        }

        /// <summary>What the relay has sent to this station and nobody has read.</summary>
        public string Unread()
        {
            byte[] buffer = new byte[client.Available];
            client.GetStream().Read(buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }

        public static string Response(string code, string extra = "")
        {
            return "<PosResponse><RequestId>1</RequestId><ResultCode>" + code
                + "</ResultCode><ResultText>text</ResultText>" + extra + "</PosResponse>";
        }

        public static int Count(string text)
        {
            string messages = MessageManager.GetInstance().GetMessages();
            int count = 0;
            for (int i = messages.IndexOf(text); i >= 0; i = messages.IndexOf(text, i + 1))
            {
                count++;
            }
            return count;
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
