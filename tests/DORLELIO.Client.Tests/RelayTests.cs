/*
 * Tests PdaSocketServer as the relay between the PDA part and POS stations. PosStation plays each
 * station as a loopback client, and outcomes are checked by counting texts in MessageManager's
 * messages.
 */
using System;
using DORLELIO.Client.Manager;
using DORLELIO.Client.Pda;
using Xunit;

namespace PdaRelay.Tests
{
    public class RelayTests
    {
        [Fact]
        public void PdaMessageManager_NewRequestReplacesTheHeldOne()
        {
            // The manager holds one request, so the second replaces the first rather than queuing
            // behind it.
            PdaMessageManager manager = new PdaMessageManager();
            manager.CreatePdaMessage(new PdaRequestMessage { RequestType = "Login" });
            manager.CreatePdaMessage(new PdaRequestMessage { RequestType = "Init" });
            Assert.Equal("Init", manager.GetPdaRequestMessage().RequestType);
        }

        [Fact]
        public void NoStationConnected_ReturnsFalse_AndSaysSo()
        {
            // A relay made through the non-public constructor has no station connected, unlike the
            // started singleton that PosStation connects to. ProcessNewPdaMessage returns false
            // and logs its no-client message exactly once more.
            Station.Enter();
            // A relay as the program has it before any POS station connects.
            PdaSocketServer relay = (PdaSocketServer)Activator.CreateInstance(typeof(PdaSocketServer), true);
            PdaManager.GetInstance().Pda.SendRequestToRes("Init");
            int said = PosStation.Count("没有检测到与接口服务器连接的餐娱客户端");

            Assert.False(relay.ProcessNewPdaMessage());
            Assert.Equal(said + 1, PosStation.Count("没有检测到与接口服务器连接的餐娱客户端"));
        }

        [Fact]
        public void ReplySplitAcrossPackets_IsReadWhole()
        {
            Station.Enter();
            string init = PosStation.Response("200", "<TableNos><TableNo code=\"B01\">牡丹厅</TableNo></TableNos><ProductTypes/><Dishes/>");
            // The first part ends inside the table name's first character.
            int split = System.Text.Encoding.UTF8.GetByteCount(init.Substring(0, init.IndexOf("牡"))) + 1;

            PdaManager.GetInstance().Pda.SendRequestToRes("Init");
            var answered = PosStation.Current.Answer(request => init, split);
            Assert.True(PdaSocketServer.GetInstance().ProcessNewPdaMessage());
            answered.Wait();
            // The table line matches the Mivelia Init test, since pda_setting.xml makes Mivelia
            // the manager's part.
            Assert.Equal("牡丹牡丹厅    01\r\n", Station.Read("包房名称表.txt"));
        }

        [Fact]
        public void StationThatFails_IsDropped_WhileAnotherStays()
        {
            Station.Enter();
            string init = PosStation.Response("200", "<TableNos/><ProductTypes/><Dishes/>");
            // silent is the station connected first and never answers. next is made Current, so
            // each answer comes from it.
            PosStation silent = PosStation.Current;
            PosStation next = new PosStation();
            PosStation.Current = next;
            IPda pda = PdaManager.GetInstance().Pda;
            int done = PosStation.Count("PDA消息中转传输完成");

            // The first station does not answer within the timeout; the next one does.
            pda.SendRequestToRes("Init");
            var answered = next.Answer(request => init);
            Assert.True(PdaSocketServer.GetInstance().ProcessNewPdaMessage());
            Assert.Contains("type=\"Init\"", answered.Result);
            // The transfer-complete message rises by exactly one even though the first station
            // failed.
            Assert.Equal(done + 1, PosStation.Count("PDA消息中转传输完成"));

            // Dropped: the next request goes to the station that stayed, and none to the other.
            pda.SendRequestToRes("Init");
            answered = next.Answer(request => init);
            Assert.True(PdaSocketServer.GetInstance().ProcessNewPdaMessage());
            Assert.Contains("type=\"Init\"", answered.Result);
            // silent's unread data, split on NUL, holds exactly one PosRequest: only the first
            // Init reached it before it was dropped.
            Assert.Single(silent.Unread().Split('\0'), r => r.Contains("<PosRequest"));
            silent.Dispose();
        }
    }
}
