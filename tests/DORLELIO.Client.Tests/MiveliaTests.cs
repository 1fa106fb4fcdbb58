using DORLELIO.Client.Pda.Mivelia;
using Xunit;

namespace PdaRelay.Tests
{
    public class MiveliaTests
    {
        private static Joined Mivelia()
        {
            return new Joined(() => new MiveliaPda());
        }

        [Theory]
        [InlineData("0000 demo_user", "1")]
        [InlineData("0000 someone", "0")]
        public void StationLoginCheck_AnswersInDlTxt_AndTellsTheStation(string login, string answer)
        {
            using (Joined part = Mivelia())
            {
                Station.Write("DL.txt", login);
                Assert.False(part.Pda.ProcessWxMessage(Station.Post(10)));
                Assert.Equal(answer, Station.Read("DL.txt"));
                Assert.True(part.Window.Told(10));
            }
        }

        [Fact]
        public void LoginWithBlankPassword_LogsOutLocally_AndSendsNothingToThePos()
        {
            using (Joined part = Mivelia())
            {
                part.Request(61, "DL   001\r\n           0007         \r\n");
                Assert.Equal("DL   001\r\n1 \r\n注销成功\r\n", Station.Read("R61.txt"));
                Assert.Equal("", part.Queued);
                Assert.True(part.Window.Told(61));
            }
        }

        [Fact]
        public void Init_CutsChineseTableNamesByBytes_AndWritesAllThreeFiles()
        {
            using (Joined part = Mivelia())
            {
                part.Pda.ProcessResResponse("Init", PosStation.Response("200",
                    "<TableNos><TableNo code=\"B01\">牡丹厅</TableNo><TableNo code=\"A01\">A1</TableNo></TableNos>"
                    + "<ProductTypes><ProductType><Id>1</Id><Name>热菜</Name></ProductType></ProductTypes>"
                    + "<Dishes><Dish><ProductCode>101</ProductCode><ProductTypeId>1</ProductTypeId><ProductName>宫保鸡丁</ProductName>"
                    + "<Price>28</Price><Unit>份</Unit><ShortName>GBJD</ShortName></Dish></Dishes>"));

                Assert.Equal("牡丹牡丹厅    01\r\nA1  A1        01\r\n", Station.Read("包房名称表.txt"));
                Assert.StartsWith("0010101宫保鸡丁", Station.Read("菜品表.TXT"));
                Assert.Equal("01热菜      \r\n", Station.Read("菜品类别表.TXT"));
            }
        }
    }
}
