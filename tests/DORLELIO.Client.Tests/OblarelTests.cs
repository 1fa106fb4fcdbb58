/*
 * Tests OblarelPda with the same harness. Unlike Mivelia, the waiter in most requests comes from
 * LogonUserDic.txt, which Station seeds with station 001 → waiter 0007, rather than from the
 * request header. Local answers cover unknown commands, DX and logout, and logout also updates
 * LogonUserDic.txt. TableBill is sent to the POS, and its answer is turned into a bill text.
 * Init's base files end lines with Environment.NewLine, and the call runs inside DismissingDialogs
 * so a modal box cannot block the test.
 */
using System;
using DORLELIO.Client.Pda.Oblarel;
using Xunit;

namespace PdaRelay.Tests
{
    public class OblarelTests
    {
        /// <summary>
        /// The dish line names taste 001 and the line before it names 002; the expected XML joins
        /// both demands in TasteDemand.
        /// </summary>
        private const string Dc = "DC   001\r\n                   002         \r\nA01     10001 2    001             0\r\n";

        private static Joined Oblarel()
        {
            return new Joined(() => new OblarelPda());
        }

        /// <summary>
        /// An unrecognised command gets the header plus an unsupported text, with nothing sent and
        /// false returned.
        /// </summary>
        [Fact]
        public void UnknownCommand_IsAnsweredLocally_ToTheStationOfTheFirstMessage()
        {
            using (Joined part = Oblarel())
            {
                Assert.False(part.Request(71, "ABCD 001\r\n"));
                Assert.Equal("ABCD 001\r\n不支持的命令\r\n", Station.Read("R71.txt"));
                Assert.True(part.Window.Told(71));
            }
        }

        /// <summary>
        /// The first login matches the part's built-in account; any other gets "0".
        /// </summary>
        [Theory]
        [InlineData("0000 PASSWORD_PLACEHOLDER", "1")]
        [InlineData("0000 wrong", "0")]
        public void StationLoginCheck_AnswersInDlTxt_AndTellsTheStation(string login, string answer)
        {
            using (Joined part = Oblarel())
            {
                Station.Write("DL.txt", login);
                Assert.False(part.Pda.ProcessWxMessage(Station.Post(10)));
                Assert.Equal(answer, Station.Read("DL.txt"));
                Assert.True(part.Window.Told(10));
            }
        }

        [Fact]
        public void StationLoginCheck_TakesTheAccountFromTheSetting()
        {
            // Here DL.txt carries user then password ("0001 counter"), the reverse of the Mivelia
            // order.
            Station.WithSetting("oblarel_setting.xml",
                "<OblarelSetting><LoginUserId>0001</LoginUserId><LoginPassword>counter</LoginPassword></OblarelSetting>", () =>
            {
                using (Joined part = Oblarel())
                {
                    Station.Write("DL.txt", "0001 counter");
                    part.Pda.ProcessWxMessage(Station.Post(10));
                    Assert.Equal("1", Station.Read("DL.txt"));
                }
            });
        }

        /// <summary>
        /// A blank password after waiter 0008 is a logout. The part answers it itself and writes
        /// "009," with no waiter into LogonUserDic.txt, using Environment.NewLine.
        /// </summary>
        [Fact]
        public void Logout_IsAnsweredLocally_AndRecordedInLogonUserDic()
        {
            using (Joined part = Oblarel())
            {
                Assert.False(part.Request(72, "DL   009\r\n          0008        \r\n"));
                Assert.Equal("DL   009\r\n  注销成功\r\n", Station.Read("R72.txt"));
                Assert.Equal("", part.Queued);
                Assert.Contains("009," + Environment.NewLine, Station.Read("LogonUserDic.txt"));
                Assert.True(part.Window.Told(72));
            }
        }

        /// <summary>
        /// The DL body puts the password straight after the waiter, with no gap. KT holds only
        /// table and guests, and the waiter 0007 comes from LogonUserDic. OrderDish writes
        /// OpenTable as "False" and leaves the dish Waiter empty. JC is also queued as OrderDish:
        /// its Price keeps the column's trailing spaces, its Note takes the text column, and taste
        /// 001 is looked up. TC's "0102" is read as reason codes 01 and 02 from 退菜理由表.txt, joined
        /// with ";". ZDCX is queued here as TableBill, whereas Mivelia answers it locally.
        /// </summary>
        [Theory]
        [InlineData("DL   001\r\n          0007secret  \r\n",
            "<PosRequest type=\"Login\"><Waiter>0007</Waiter><Password>secret</Password></PosRequest>")]
        [InlineData("KT   001\r\nA01  04\r\n",
            "<PosRequest type=\"Register\"><Waiter>0007</Waiter><TableNo>A01</TableNo><GuestQuantity>04</GuestQuantity></PosRequest>")]
        [InlineData("HT   001\r\nA01     B01    \r\n",
            "<PosRequest type=\"MoveTable\"><Waiter>0007</Waiter><FromTableNo>A01</FromTableNo><ToTableNo>B01</ToTableNo></PosRequest>")]
        [InlineData("BT   001\r\nA01     B01    \r\n",
            "<PosRequest type=\"UnionTable\"><Waiter>0007</Waiter><UnionTableNo>B01</UnionTableNo><UnionTableNo>A01</UnionTableNo></PosRequest>")]
        [InlineData(Dc,
            "<PosRequest type=\"OrderDish\"><Waiter>0007</Waiter><TableNo>A01</TableNo><OpenTable>False</OpenTable><Dish><ProductCode>10001</ProductCode>"
            + "<Quantity>2</Quantity><Price>-1</Price><Waiter></Waiter><TasteDemand>少辣不要葱</TasteDemand><SendStatus>1</SendStatus><Note></Note></Dish></PosRequest>")]
        [InlineData("JC   001\r\nA01     10001      加急           2    -1   0 001         \r\n",
            "<PosRequest type=\"OrderDish\"><Waiter>0007</Waiter><TableNo>A01</TableNo><OpenTable>False</OpenTable><Dish><ProductCode>10001</ProductCode>"
            + "<Quantity>2</Quantity><Price>-1  </Price><Waiter></Waiter><TasteDemand>少辣</TasteDemand><SendStatus></SendStatus><Note>加急</Note></Dish></PosRequest>")]
        [InlineData("TC   001\r\nA01     10001      1             0102      \r\n",
            "<PosRequest type=\"ReverseDish\"><Waiter>0007</Waiter><TableNo>A01</TableNo><Dish><ProductCode>10001</ProductCode>"
            + "<Quantity>1</Quantity><Note>太咸;上错菜</Note></Dish></PosRequest>")]
        [InlineData("ZDCX 001\r\nA01    \r\n",
            "<PosRequest type=\"TableBill\"><Waiter>0007</Waiter><TableNo>A01</TableNo></PosRequest>")]
        public void Request_BuildsThePosRequest(string file, string xml)
        {
            using (Joined part = Oblarel())
            {
                Assert.True(part.Request(73, file));
                Assert.Equal(xml + "\0", Station.WithoutId(part.Queued));
            }
        }

        /// <summary>
        /// A failed Login adds nothing after the header. Other failures get a text chosen by type,
        /// and codes 554, 580 and 581 get their own texts in place of the type's 999 text.
        /// </summary>
        [Theory]
        [InlineData("Login", "999", "")]
        [InlineData("Register", "999", "\r\n开台失败\r\n")]
        [InlineData("MoveTable", "554", "\r\n目标桌台在用，无法换桌\r\n")]
        [InlineData("MoveTable", "999", "\r\n换台失败\r\n")]
        [InlineData("UnionTable", "999", "\r\n并桌失败\r\n")]
        [InlineData("OrderDish", "999", "\r\n点菜失败\r\n")]
        [InlineData("ReverseDish", "999", "\r\n退菜失败\r\n")]
        [InlineData("TableBill", "580", "\r\n查询的桌台不存在\r\n")]
        [InlineData("TableBill", "581", "\r\n桌台没有消费\r\n")]
        [InlineData("TableBill", "999", "\r\n账单查询失败，请重试！\r\n")]
        [MemberData(nameof(AnswerTexts.Common), MemberType = typeof(AnswerTexts))]
        public void Answer_WritesTheTextOfItsCode_AndTellsTheStation(string type, string code, string text)
        {
            using (Joined part = Oblarel())
            {
                // The login only opens R74 with header "DL   001"; each answer is written under it
                // whatever its type.
                part.Request(74, "DL   001\r\n          0007secret  \r\n");
                part.Pda.ProcessResResponse(type, PosStation.Response(code));
                Assert.Equal("DL   001" + text, Station.Read("R74.txt"));
                Assert.True(part.Window.Told(74));
            }
        }

        /// <summary>
        /// The bill starts with the balance line, then adds one line per dish in answer order as
        /// quantity, "X", name and "(price/份)". For example, Quantity 2 and Price 28.00 give
        /// "2X宫保鸡丁(28.00/份)". The last line has no newline after it.
        /// </summary>
        [Fact]
        public void Bill_HasTheBalance_AndALinePerDish()
        {
            using (Joined part = Oblarel())
            {
                part.Request(75, "ZDCX 001\r\nA01    \r\n");
                part.Pda.ProcessResResponse("TableBill", PosStation.Response("200", "<Balance>80.00</Balance>"
                    + "<Dish><ProductName>宫保鸡丁</ProductName><Price>28.00</Price><Quantity>2</Quantity></Dish>"
                    + "<Dish><ProductName>青岛啤酒</ProductName><Price>8.00</Price><Quantity>3</Quantity></Dish>"));
                string n = Environment.NewLine;
                Assert.Equal("ZDCX 001" + n + "  总消费￥: 80.00" + n + "2X宫保鸡丁(28.00/份)" + n + "3X青岛啤酒(8.00/份)",
                    Station.Read("R75.txt"));
            }
        }

        /// <summary>
        /// DX prefixes the header's station 001 to the body line in DX.txt and answers unsupported.
        /// Besides 76, the window is also posted 0.
        /// </summary>
        [Fact]
        public void Dx_IsWrittenToDxTxt_AndAnsweredAsUnsupported()
        {
            using (Joined part = Oblarel())
            {
                Assert.False(part.Request(76, "DX   001\r\n300 请到三号桌\r\n"));
                Assert.Equal("001 300 请到三号桌", Station.Read("DX.txt"));
                Assert.Equal("DX   001\r\n不支持的命令\r\n", Station.Read("R76.txt"));
                Assert.True(part.Window.Told(0));
                Assert.True(part.Window.Told(76));
            }
        }

        /// <summary>
        /// Oblarel keeps the table code "B01 " where Mivelia writes the cut name. Each dish name is
        /// padded to 18 bytes, for example 宫保鸡丁 is 8 bytes plus 10 spaces. The price follows four
        /// times right-aligned in 8 characters, then the unit four times padded to 4 bytes, 30
        /// spaces and the short name.
        /// </summary>
        [Fact]
        public void Init_WritesTheThreeBaseFiles_CuttingChineseShortNamesByBytes()
        {
            using (Joined part = Oblarel())
            {
                StationWindow.DismissingDialogs(() => part.Pda.ProcessResResponse("Init", PosStation.Response("200",
                    "<TableNos><TableNo code=\"B01\">牡丹厅</TableNo></TableNos>"
                    + "<ProductTypes><ProductType><Id>1</Id><Name>热菜</Name></ProductType></ProductTypes>"
                    + "<Dishes><Dish><ProductCode>101</ProductCode><ProductTypeId>1</ProductTypeId><ProductName>宫保鸡丁</ProductName>"
                    + "<Price>28</Price><Unit>份</Unit><ShortName>GBJD</ShortName></Dish>"
                    + "<Dish><ProductCode>201</ProductCode><ProductTypeId>1</ProductTypeId><ProductName>拍黄瓜</ProductName>"
                    + "<Price>12</Price><Unit>盘</Unit><ShortName>黄瓜</ShortName></Dish></Dishes>")));

                string n = Environment.NewLine;
                Assert.Equal("B01 牡丹厅    01" + n, Station.Read("包房名称表.txt"));
                Assert.Equal("0010101宫保鸡丁          " + string.Concat(System.Linq.Enumerable.Repeat("   28.00", 4))
                    + "份  份  份  份  " + new string(' ', 30) + "GBJD" + n
                    + "0020101拍黄瓜            " + string.Concat(System.Linq.Enumerable.Repeat("   12.00", 4))
                    + "盘  盘  盘  盘  " + new string(' ', 30) + "黄瓜" + n, Station.Read("菜品表.TXT"));
                Assert.Equal("01热菜      " + n, Station.Read("菜品类别表.TXT"));
            }
        }
    }
}
