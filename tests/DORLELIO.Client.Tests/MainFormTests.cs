using DORLELIO.Client;
using DORLELIO.Client.Manager;
using Xunit;

namespace PdaRelay.Tests
{
    public class MainFormTests
    {
        /// <summary>Hands a message to the window's WndProc, as the message loop does.</summary>
        private class Window : MainForm
        {
            public void Deliver(System.Windows.Forms.Message m)
            {
                WndProc(ref m);
            }
        }

        [Fact]
        public void StationMessage_ReachesTheConfiguredPart_AndItsRequestIsRelayedToThePos()
        {
            Station.Enter();
            Station.Write("T31.txt", "DL   001\r\n           0007 secret  \r\n");
            PosStation pos = PosStation.Current;
            // As at the program's start, no request is held when the station's first message comes.
            PdaManager.GetInstance().PdaMessageManager.CreatePdaMessage(null);
            using (Window window = new Window())
            {
                window.Deliver(Station.Post(0x4242));
                var answered = pos.Answer(request => PosStation.Response("210"));
                window.Deliver(Station.Post(31));

                Assert.Contains("<PosRequest type=\"Login\">", answered.Result);
                Assert.Contains("<Waiter>0007</Waiter><Password>secret</Password>", answered.Result);
                Assert.Equal("DL   001\r\n1 0007\r\n", Station.Read("R31.txt"));
            }
        }
    }
}
