/*
 * Checks that PdaManager builds the part named in the station folder's pda_setting.xml and joins
 * it to its own PdaMessageManager, which then holds the request that the part sends.
 */
using DORLELIO.Client.Manager;
using DORLELIO.Client.Pda.Mivelia;
using Xunit;

namespace PdaRelay.Tests
{
    public class PdaManagerTests
    {
        [Fact]
        public void CreatesTheConfiguredPart_WithItsMessageManagerJoined()
        {
            Station.Enter();
            PdaManager manager = PdaManager.GetInstance();

            Assert.IsType<MiveliaPda>(manager.Pda);
            manager.Pda.SendRequestToRes("Init");
            Assert.Equal("Init", manager.PdaMessageManager.GetPdaRequestMessage().RequestType);
        }
    }
}
