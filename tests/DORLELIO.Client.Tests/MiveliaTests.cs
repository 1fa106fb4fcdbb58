/*
 * Tests the Mivelia PDA part through the Joined harness. Each test writes a station file under
 * BL47\TXT, such as DL.txt or T<n>.txt, and posts the station's message carrying a number. It then
 * checks three things: the answer file, the request XML left on the part's PdaMessageManager, and
 * whether that number came back to the StationWindow. Requests the part answers itself leave
 * nothing queued. POS answers are fed straight to ProcessResResponse, and Init is checked through
 * the three base tables it writes in GB2312.
 */
using DORLELIO.Client.Pda.Mivelia;
using Xunit;

namespace PdaRelay.Tests
{
    public class MiveliaTests
    {
        /// <summary>A dish line's blanks up to byte 74, after its taste field.</summary>
        private const string Spaces43 = "                                           ";

        /// <summary>
        /// Each call builds a new MiveliaPda, message manager and window. Joined's constructor has
        /// already posted the window handle as the first message, so later posts carry request
        /// numbers.
        /// </summary>
        private static Joined Mivelia()
        {
            return new Joined(() => new MiveliaPda());
        }

        /// <summary>
        /// The first login matches the part's built-in account and gets "1"; any other account gets
        /// "0".
        /// </summary>
        [Theory]
        [InlineData("0000 demo_user", "1")]
        [InlineData("0000 someone", "0")]
        public void StationLoginCheck_AnswersInDlTxt_AndTellsTheStation(string login, string answer)
        {
            using (Joined part = Mivelia())
            {
                Station.Write("DL.txt", login);
                // With DL.txt written, posting 10 makes the part overwrite DL.txt with its
                // verdict, return false and post 10 back to the window.
                Assert.False(part.Pda.ProcessWxMessage(Station.Post(10)));
                Assert.Equal(answer, Station.Read("DL.txt"));
                Assert.True(part.Window.Told(10));
            }
        }

        [Fact]
        public void StationLoginCheck_TakesTheAccountFromTheSetting()
        {
            // The setting file exists only while the action runs, so only the part created inside
            // reads it. DL.txt gives password then user ("1234 counter"), the reverse order of the
            // Oblarel setting test.
            Station.WithSetting("mivelia_setting.xml",
                "<MiveliaSetting><LoginPassword>1234</LoginPassword><LoginUserId>counter</LoginUserId></MiveliaSetting>", () =>
            {
                using (Joined part = Mivelia())
                {
                    Station.Write("DL.txt", "1234 counter");
                    part.Pda.ProcessWxMessage(Station.Post(10));
                    Assert.Equal("1", Station.Read("DL.txt"));
                }
            });
        }

        [Fact]
        public void LoginWithBlankPassword_LogsOutLocally_AndSendsNothingToThePos()
        {
            using (Joined part = Mivelia())
            {
                // The columns after waiter 0007 are blank, so the part logs out by itself. It
                // writes "1 " and a logout text under the header, queues nothing and returns
                // false.
                Assert.False(part.Request(61, "DL   001\r\n           0007         \r\n"));
                Assert.Equal("DL   001\r\n1 \r\n注销成功\r\n", Station.Read("R61.txt"));
                Assert.Equal("", part.Queued);
                Assert.True(part.Window.Told(61));
            }
        }

        /// <summary>
        /// Both queries are answered locally with the header and an empty line, yet
        /// ProcessWxMessage returns true, unlike the local login and logout answers.
        /// </summary>
        [Theory]
        [InlineData("LBKX")]
        [InlineData("ZDCX")]
        public void Query_IsAnsweredLocally_ToTheStationOfTheFirstMessage(string command)
        {
            using (Joined part = Mivelia())
            {
                Assert.True(part.Request(62, command + " 001\r\nA01    \r\n"));
                Assert.Equal(command + " 001\r\n\r\n", Station.Read("R62.txt"));
                Assert.Equal("", part.Queued);
                Assert.True(part.Window.Told(62));
            }
        }

        /// <summary>
        /// Fixed columns of the T63.txt body decide each XML field. KT "A01 040007" gives table
        /// A01, guests 04 and waiter 0007. HT and BT take the header's 001 as waiter, and BT lists
        /// the second table first. In DC, taste codes are looked up in 客户要求表.txt: "001002" joins
        /// both demands and appends the text before "|", while "001" alone ends with ";". TC keeps
        /// its reason text as Note.
        /// </summary>
        [Theory]
        [InlineData("DL   001\r\n           0007 secret  \r\n",
            "<PosRequest type=\"Login\"><Waiter>0007</Waiter><Password>secret</Password></PosRequest>")]
        [InlineData("KT   001\r\nA01 040007 \r\n",
            "<PosRequest type=\"Register\"><Waiter>0007</Waiter><TableNo>A01</TableNo><GuestQuantity>04</GuestQuantity></PosRequest>")]
        [InlineData("HT   001\r\nA01     B01    \r\n",
            "<PosRequest type=\"MoveTable\"><Waiter>001</Waiter><FromTableNo>A01</FromTableNo><ToTableNo>B01</ToTableNo></PosRequest>")]
        [InlineData("BT   001\r\nA01     B01    \r\n",
            "<PosRequest type=\"UnionTable\"><Waiter>001</Waiter><UnionTableNo>B01</UnionTableNo><UnionTableNo>A01</UnionTableNo></PosRequest>")]
        [InlineData("DC   001\r\ntitle\r\nA01     10001 2    加急|001002 " + Spaces43 + "\r\n",
            "<PosRequest type=\"OrderDish\"><Waiter>001</Waiter><TableNo>A01</TableNo><OpenTable>true</OpenTable><Dish><ProductCode>10001</ProductCode>"
            + "<Quantity>2</Quantity><Price>-1</Price><Waiter>001</Waiter><TasteDemand>少辣不要葱加急</TasteDemand><Note></Note></Dish></PosRequest>")]
        [InlineData("DC   001\r\ntitle\r\nA01     10001 1    001         " + Spaces43 + "\r\n",
            "<PosRequest type=\"OrderDish\"><Waiter>001</Waiter><TableNo>A01</TableNo><OpenTable>true</OpenTable><Dish><ProductCode>10001</ProductCode>"
            + "<Quantity>1</Quantity><Price>-1</Price><Waiter>001</Waiter><TasteDemand>少辣;</TasteDemand><Note></Note></Dish></PosRequest>")]
        [InlineData("TC   001\r\nA01     10001      1             太咸        \r\n",
            "<PosRequest type=\"ReverseDish\"><Waiter>001</Waiter><TableNo>A01</TableNo><Dish><ProductCode>10001</ProductCode>"
            + "<Quantity>1</Quantity><Note>太咸</Note></Dish></PosRequest>")]
        public void Request_BuildsThePosRequest(string file, string xml)
        {
            using (Joined part = Mivelia())
            {
                Assert.True(part.Request(63, file));
                // The queued XML ends with a NUL character. WithoutId strips RequestId because it
                // changes from one request to the next.
                Assert.Equal(xml + "\0", Station.WithoutId(part.Queued));
            }
        }

        /// <summary>
        /// Each row gives a response type, a result code and the text expected after the header in
        /// R64.txt. A failed Register adds nothing, and a TableBill 200 answer with no bill body
        /// gets an unknown-command text.
        /// </summary>
        [Theory]
        [InlineData("Register", "999", "")]
        [InlineData("TableBill", "200", "\r\n未知的操作命令")]
        [MemberData(nameof(AnswerTexts.Common), MemberType = typeof(AnswerTexts))]
        public void Answer_WritesTheTextOfItsCode_AndTellsTheStation(string type, string code, string text)
        {
            using (Joined part = Mivelia())
            {
                // The DL request opens R64 with header "DL   001", and every answer is written
                // under that header whatever type it names.
                part.Request(64, "DL   001\r\n           0007 secret  \r\n");
                part.Pda.ProcessResResponse(type, PosStation.Response(code));
                Assert.Equal("DL   001" + text, Station.Read("R64.txt"));
                Assert.True(part.Window.Told(64));
            }
        }

        /// <summary>
        /// Names are cut and padded by GB2312 bytes. 牡丹厅 is 6 bytes, so its first 4 bytes (牡丹) fill
        /// the short column, then the full name is padded to 10 bytes and followed by 01. "A1"
        /// gives "A1  " plus "A1" padded to 10 bytes. Tables keep their given order and their codes
        /// are not written. A category becomes 01 and its name padded to 10 bytes, and a Chinese
        /// short name ends its dish line.
        /// </summary>
        [Fact]
        public void Init_CutsChineseNamesByBytes_AndWritesAllThreeFiles()
        {
            using (Joined part = Mivelia())
            {
                part.Pda.ProcessResResponse("Init", PosStation.Response("200",
                    "<TableNos><TableNo code=\"B01\">牡丹厅</TableNo><TableNo code=\"A01\">A1</TableNo></TableNos>"
                    + "<ProductTypes><ProductType><Id>1</Id><Name>热菜</Name></ProductType></ProductTypes>"
                    + "<Dishes><Dish><ProductCode>101</ProductCode><ProductTypeId>1</ProductTypeId><ProductName>宫保鸡丁</ProductName>"
                    + "<Price>28</Price><Unit>份</Unit><ShortName>GBJD</ShortName></Dish>"
                    + "<Dish><ProductCode>201</ProductCode><ProductTypeId>1</ProductTypeId><ProductName>拍黄瓜</ProductName>"
                    + "<Price>12</Price><Unit>盘</Unit><ShortName>黄瓜</ShortName></Dish></Dishes>"));

                Assert.Equal("牡丹牡丹厅    01\r\nA1  A1        01\r\n", Station.Read("包房名称表.txt"));
                Assert.StartsWith("0010101宫保鸡丁", Station.Read("菜品表.TXT"));
                Assert.EndsWith("      黄瓜\r\n", Station.Read("菜品表.TXT"));
                Assert.Equal("01热菜      \r\n", Station.Read("菜品类别表.TXT"));
            }
        }
    }
}
