/*
 * Connects a handheld-order station program with a server by trading GB2312 text files under
 * setting.WxFileDir and posted window messages. The caller routes window messages to
 * ProcessWxMessage. The first message stores the station window handle, and each later one names a
 * request file T<n>.txt. ProcessWxCommand parses that file's fixed-width lines into PosRequest XML
 * and passes it to the message manager set by SetPdaMessageManager. When the server answers,
 * ProcessResResponse turns the result code into text, writes R<n>.txt and posts a message back to
 * the station; "Init" answers instead rebuild the base data files. The handle, request number and
 * file names are fields that the latest request overwrites and the next response reads, so
 * requests are handled one at a time.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using DORLELIO.Client;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using log4net;
using System.Collections.Generic;

namespace DORLELIO.Client.Pda.Mivelia
{
    /// <summary>
    /// One instance keeps all per-request state in fields, so a response is always matched to the
    /// most recently received station request.
    /// </summary>
    public class MiveliaPda : IPda
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MiveliaPda));
        //消息定义区域
        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// PostMessage queues the message and returns at once; the results of the calls below are
        /// not checked.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool PostMessage(int hWnd, int nBar, int wParam, int lParam);

        [DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("kernel32.dll")]
        private static extern void Sleep(int dwMilliseconds);

        /// <summary>
        /// Takes the owner window as a string so that StartMonitor can pass its string handle
        /// straight through.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int ShellExecute(
            string hwnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            int nShowCmd);

        //结束



        //配置
        private MiveliaSetting setting = null;
        /// <summary>
        /// Null until SetPdaMessageManager runs; SendRequestToRes and ProcessWxCommand dereference
        /// it, so it must be set before either is reached.
        /// </summary>
        private IPdaMessageManager pdaMessageManager = null;
        /// <summary>
        /// Request number from the latest station message; SendMessageToWx echoes it as lParam so
        /// the station knows which request is answered.
        /// </summary>
        private int pdaRequestParam = 0;

        public MiveliaPda()
        {
            // The setting must load before the taste dictionary, because GetTastesDic builds its
            // path from setting.WxFileDir.
            setting = MiveliaSettingManager.GetInstance().LoadSetting();
            // The taste table is read once here, so later edits to that file are not seen by this
            // instance.
            tastesDic = GetTastesDic();
        }


        public void SetPdaMessageManager(IPdaMessageManager pdaMessageManager)
        {
            this.pdaMessageManager = pdaMessageManager;
        }
        #region PDA
        public void StartMonitor(string appHandle)
        {
            try
            {
                // Opens setting.WxFilePath with show command 1 and passes appHandle as the
                // program's parameters; the station later reports its own window through the first
                // message ProcessWxMessage receives.
                ShellExecute(appHandle, "open", setting.WxFilePath, appHandle, null, 1);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        public void StopMonitor()
        {
            try
            {
                // Goes to the handle recorded by ProcessWxMessage; before that handshake wxHandle
                // is still 0.
                PostMessage(wxHandle, 0x0010, 0, 0);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Only "Init" does anything; any other type is ignored. The server's reply comes back
        /// through ProcessResResponse with type "Init", which rebuilds the base text files.
        /// </summary>
        public void SendRequestToRes(string messageType)
        {
            //向RES请求初始化数据
            switch (messageType)
            {
                case "Init":
                    #region 向RES请求初始化数据
                    string requestId = CreateRequestId();
                    // Every request string built here ends with "\0", as the ones in
                    // ProcessWxCommand do.
                    string reqXmlMsg = "<PosRequest type=\"Init\"><RequestId>" + requestId + "</RequestId></PosRequest>\0";
                    PdaRequestMessage pdaMessage = new PdaRequestMessage();
                    pdaMessage.RequestType = messageType;
                    pdaMessage.RequestId = requestId;
                    pdaMessage.RequestXmlMessage = reqXmlMsg;
                    pdaMessageManager.CreatePdaMessage(pdaMessage);
                    #endregion
                    break;

            }
        }

        /// <summary>
        /// Uses message 0x0500 with the current pdaRequestParam as lParam; the result is always
        /// true.
        /// </summary>
        private bool SendMessageToWx()
        {
            //发送消息给WX
            PostMessage(wxHandle, 0x0500, 0, pdaRequestParam);
            return true;
        }

        /// <summary>
        /// For each table or dish type, the response file is written before the station is
        /// notified, so the station reads a finished file. "Init" only rewrites the base files and
        /// sends no notification. Unlisted types are dropped.
        /// </summary>
        public void ProcessResResponse(string requestType, string resRespXml)
        {
            switch (requestType)
            {
                case "Login":
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                case "Register":
                    //处理开台
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                case "MoveTable":
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                case "UnionTable":
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                case "OrderDish":
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                case "ReverseDish":
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                // "TableBill" has no case in ProcessResMessageToWx, so it falls to that method's
                // default and the station gets the unknown-command text.
                case "TableBill":
                    ProcessResMessageToWx(requestType, resRespXml);
                    //发送PDA消息
                    SendMessageToWx();
                    break;
                case "Init":
                    InitBaseTxtData(resRespXml);
                    break;
            }
        }

        ///// <summary>
        ///// 将RES的返回信息，转化为WX的TXT文件和返回WX信息
        ///// </summary>
        private void ProcessResMessageToWx(string requestType, string resRespXml)
        {
            string strTable = "";
            string strResp = "";

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading the
            // server XML.
            xmlDoc.XmlResolver = null;
            // Malformed XML throws here. Nothing in this method catches it, so it propagates to
            // the caller of ProcessResResponse before any file is written.
            xmlDoc.LoadXml(resRespXml);
            XmlElement root = xmlDoc.DocumentElement;
            // The result code is taken by position: it is the text of the root element's second
            // child, whatever that child is named.
            string resultCode = root.ChildNodes[1].InnerText;

            // Each branch maps that type's success code (2xx) and failure codes (5xx) to a text
            // line. A code not listed leaves strResp empty, so the response file then holds only
            // the copied header line.
            switch (requestType)
            {
                case "Login":
                    if (resultCode == "210")
                    {
                        // loginUserName was stored from the waiter field when the DL request was
                        // parsed, so a successful login echoes that waiter number after the "1 "
                        // status.
                        strResp = "\r\n1 " + loginUserName + "\r\n";
                    }
                    else if (resultCode == "510")
                    {
                        strResp = "\r\n0 密码错误\r\n";
                    }
                    else if (resultCode == "511")
                    {
                        strResp = "\r\n0 帐户错误\r\n";
                    }
                    break;
                case "Register":
                    if (resultCode == "220")
                    {
                        strResp = "\r\n开台成功!\r\n";
                    }
                    else if (resultCode == "520")
                    {
                        strResp = "\r\n开台-桌台未到\r\n";
                    }
                    else if (resultCode == "521")
                    {
                        strResp = "\r\n开台-桌台在用\r\n";
                    }
                    else if (resultCode == "522")
                    {
                        strResp = "\r\n开台-桌台已经被预订\r\n";
                    }
                    else if (resultCode == "523")
                    {
                        strResp = "\r\n开台-桌台未清\r\n";
                    }
                    break;
                case "MoveTable":
                    if (resultCode == "250")
                    {
                        strResp = "\r\n换台成功！\r\n";
                    }
                    else if (resultCode == "550")
                    {
                        strResp = "\r\n转台-原始桌台不存在\r\n";
                    }
                    else if (resultCode == "552")
                    {
                        strResp = "\r\n转台-原始桌台没有被使用\r\n";
                    }
                    else if (resultCode == "551")
                    {
                        strResp = "\r\n转台-目标桌台不存在\r\n";
                    }
                    else if (resultCode == "553")
                    {
                        strResp = "\r\n转台-目标桌台禁用中\r\n";
                    }
                    break;
                case "UnionTable":
                    if (resultCode == "260")
                    {
                        strResp = "\r\n并台成功\r\n ";
                    }
                    else if (resultCode == "562")
                    {
                        strResp = "\r\n并台-子桌台不存在\r\n";
                    }
                    else if (resultCode == "563")
                    {
                        strResp = "\r\n并台-子桌台未被使用\r\n";
                    }
                    else if (resultCode == "560")
                    {
                        strResp = "\r\n并台-目标桌台不存在\r\n";
                    }
                    else if (resultCode == "561")
                    {
                        strResp = "\r\n并台-目标桌台未被使用\r\n";
                    }
                    break;
                case "OrderDish":
                    if (resultCode == "230")
                    {
                        strResp = "\r\n点菜成功\r\n";
                    }
                    else if (resultCode == "530")
                    {
                        strResp = "\r\n点菜-桌台不存在\r\n";
                    }
                    else if (resultCode == "531")
                    {
                        strResp = "\r\n点菜-桌台没有客人消费\r\n";
                    }
                    else if (resultCode == "532")
                    {
                        strResp = "\r\n点菜-商品编码错误\r\n";
                    }
                    else if (resultCode == "533")
                    {
                        strResp = "\r\n点菜-商品已经禁用\r\n";
                    }
                    break;
                case "ReverseDish":
                    if (resultCode == "240")
                    {
                        strResp = "\r\n退菜成功\r\n";
                    }
                    else if (resultCode == "540")
                    {
                        strResp = "\r\n退菜-台号不存在\r\n";
                    }
                    else if (resultCode == "541")
                    {
                        strResp = "\r\n退菜-台号错误\r\n";
                    }
                    else if (resultCode == "542")
                    {
                        strResp = "\r\n要退的菜不存在\r\n";
                    }
                    else if (resultCode == "543")
                    {
                        strResp = "\r\n要退的菜不存在\r\n";
                    }
                    else if (resultCode == "544")
                    {
                        strResp = "\r\n没有足够数量可退的菜\r\n";
                    }
                    break;
                default:
                    {
                        strResp = "\r\n未知的操作命令";
                    }
                    break;
            }

            //执行返回给PDA的操作
            StreamReader readRequestTXT = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
            strTable = readRequestTXT.ReadLine();
            readRequestTXT.Close();

            // Passing false overwrites any earlier R<n>.txt rather than appending to it.
            StreamWriter sw = new StreamWriter(responseFileName, false, Encoding.GetEncoding("GB2312"));
            sw.Write(strTable + strResp);
            sw.Close();
            logger.Info("返回给PDA的TXT数据->" + Environment.NewLine + strTable + strResp);
        }
        ///// <summary>
        /////// 处理微收银从PDA发来的登陆命令
        /////// </summary>
        private string loginFileName = "";
        private void ProcessWxLoginCommand(string loginFileName)
        {
            try
            {
                string strDL;
                // An empty DL.txt makes ReadLine return null, and a line shorter than 5 characters
                // fails in Substring. Both exceptions are logged and the file is left unchanged.
                StreamReader readDLTXT = new StreamReader(loginFileName, Encoding.GetEncoding("GB2312"));
                strDL = readDLTXT.ReadLine();
                readDLTXT.Close();

                // Expects a 4-char password, a separator, then a user id from column 5 onward, and
                // writes "1" or "0" back into the same file.
                string password = strDL.Substring(0, 4).Trim();
                // For example, "1234 admin" gives password "1234" and user id "admin". Both must
                // match the configured values exactly, case included, after trimming.
                string userId = strDL.Substring(5).Trim();
                string strInfo;
                if (password == setting.LoginPassword && userId == setting.LoginUserId)
                {
                    strInfo = "1";
                }
                else
                {
                    strInfo = "0";
                }
                // The whole file is replaced by the single character "1" or "0", with no line
                // break.
                StreamWriter sw = new StreamWriter(loginFileName, false, Encoding.GetEncoding("GB2312"));
                sw.Write(strInfo);
                sw.Close();

            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }
        }
        /// <summary>
        /// 注销员工
        /// </summary>
        private void LogoutPdaUser()
        {

            try
            {
                // Answers a logout in the same layout as a server reply: the request's header
                // line, then "1 " and a fixed text. A failure is only logged, and the caller still
                // notifies the station.
                StreamReader readRequestTXT = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
                string strTopTable = readRequestTXT.ReadLine();
                readRequestTXT.Close();

                StreamWriter sw = new StreamWriter(responseFileName, false, Encoding.GetEncoding("GB2312"));
                string strResp = "\r\n1 \r\n注销成功\r\n";
                sw.Write(strTopTable + strResp);
                sw.Close();
            }
            catch (Exception ex)
            {
                logger.Error("WX注销登陆失败:", ex);
            }
        }
        /// <summary>
        /// 处理-WX发送的消息
        /// </summary>
        /// <param name="m"></param>
        /// <returns>false不处理</returns>
        public bool ProcessWxMessage(Message m)
        {
            logger.Info("收到消息 m=" + m.ToString());
            logger.Info("收到消息 m.Msg=" + m.Msg.ToString());
            // While no handle is known, the incoming message is the handshake and its LParam is
            // the station window. It is stored, and nothing else is done.
            if (wxHandle == 0)
            {
                wxHandle = m.LParam.ToInt32();
                return true;
            }
            else
            {
                // Every later message overwrites the request number, even a zero one that is then
                // ignored.
                pdaRequestParam = m.LParam.ToInt32();
                if (pdaRequestParam == 0)
                {
                    return true;
                }
                // Request 10 (login) is answered in DL.txt itself and the station is told; 11 (exit
                // restore) is ignored. Both return false, so the caller takes no further action.
                if (pdaRequestParam == 10)
                {
                    //登陆微收银
                    loginFileName = setting.WxFileDir + "\\TXT\\DL.txt"; //微收银回复文本文档的路径
                    ProcessWxLoginCommand(loginFileName);
                    // The notification carries request number 10, which tells the station that
                    // DL.txt now holds the answer.
                    SendMessageToWx();
                    return false;
                }
                if (pdaRequestParam == 11)   //退出还原系统时
                {
                    return false;
                }
                // For example, request 7 reads "<WxFileDir>\TXT\T7.txt" and is answered in
                // "...\TXT\R7.txt". The number is not zero-padded.
                requestFileName = setting.WxFileDir + "\\TXT\\T" + pdaRequestParam.ToString() + ".txt";  //请求文本文档的路径
                responseFileName = setting.WxFileDir + "\\TXT\\R" + pdaRequestParam.ToString() + ".txt"; //微收银回复文本文档的路径
                //处理此消息
                return ProcessWxCommand();
            }
        }

        /// <summary>
        /// 0 means the handshake has not arrived yet; ProcessWxMessage and StopMonitor both rely on
        /// that value.
        /// </summary>
        private int wxHandle = 0;
        /// <summary>
        /// This and responseFileName are set for each request and read again when the server answer
        /// arrives in ProcessResMessageToWx.
        /// </summary>
        private string requestFileName = "";
        private string responseFileName = "";
        /// <summary>
        /// Last waiter sent in a login request, echoed on a successful login reply.
        /// </summary>
        private string loginUserName = "";
        /// <summary>
        /// 处理从PDA发来的相关命令
        /// </summary>
        /// <returns></returns>
        private bool ProcessWxCommand()
        {
            //初始化
            string xmlMsg = "";
            // Builds one request from T<n>.txt and always hands a PdaRequestMessage to the
            // manager, even when xmlMsg stays empty (local queries, unknown commands). The result
            // is true when the message was handed over; it is false on any exception or on a
            // logout.
            string waiter = "";

            StreamReader readRequestTXT = null;
            try
            {
                readRequestTXT = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
                //开始处理数据
                string requestId = CreateRequestId();
                string strTopTable = readRequestTXT.ReadLine();
                // Line 1 is fixed-width: a 4-char command in columns 0–3 and the 3-char device
                // number in 5–7, sent as the waiter where the request gives none. A shorter line
                // makes Substring throw, and the catch returns false.
                string msgType = strTopTable.Substring(0, 4).Trim();
                string deviceId = strTopTable.Substring(5, 3).Trim();

                // The device number is the default waiter. The DL and KT branches replace it with
                // the waiter read from their data line.
                waiter = deviceId;
                string strLine = "";
                string requestType = "";
                switch (msgType)
                {
                    case "DL":
                        #region "DL 登录"
                        requestType = "Login";
                        strTopTable = readRequestTXT.ReadLine();//读取DL.txt文件的第二行包含密码和账户
                        // The DL data line needs at least 24 characters: waiter in columns 11–14
                        // and password in 16–23. A shorter line throws, and no response is
                        // written.
                        waiter = strTopTable.Substring(11, 4).Trim();
                        string password = strTopTable.Substring(16, 8).Trim();
                        // A blank password is a logout, answered here and not sent to the server.
                        if (password == "")
                        {
                            LogoutPdaUser();
                            SendMessageToWx();
                            readRequestTXT.Close();
                            return false;
                        }

                        xmlMsg = "<PosRequest type=\"Login\"><RequestId>" + requestId
                            + "</RequestId><Waiter>" + XmlText(waiter) + "</Waiter><Password>" + XmlText(password) + "</Password></PosRequest>\0";

                        // Stored before the server answers, so ProcessResMessageToWx can echo it
                        // on result 210.
                        loginUserName = waiter;
                        break;
                    #endregion
                    case "KT":
                        #region 开台
                        requestType = "Register";
                        strTopTable = readRequestTXT.ReadLine();
                        // KT line layout: table number in 0–3, guest count in 4–5, waiter in 6–10.
                        // The line needs at least 11 characters.
                        string tableNo = strTopTable.Substring(0, 4).Trim();
                        string guestCount = strTopTable.Substring(4, 2).Trim();
                        waiter = strTopTable.Substring(6, 5).Trim();
                        xmlMsg = "<PosRequest type=\"Register\"><RequestId>" + requestId
                            + "</RequestId><Waiter>" + XmlText(waiter) + "</Waiter><TableNo>" + XmlText(tableNo)
                            + "</TableNo><GuestQuantity>" + XmlText(guestCount) + "</GuestQuantity></PosRequest>\0";
                        break;
                    #endregion
                    case "HT":
                        #region 换台

                        requestType = "MoveTable";
                        strTopTable = readRequestTXT.ReadLine();
                        // HT line layout: source table in 0–6 and target in 8–14, with column 7
                        // between them. The waiter stays the device number.
                        string fromTableNo = strTopTable.Substring(0, 7).Trim();
                        string toTableNo = strTopTable.Substring(8, 7).Trim();
                        xmlMsg = "<PosRequest type=\"MoveTable\"><RequestId>" + requestId + "</RequestId><Waiter>"
                            + XmlText(waiter) + "</Waiter><FromTableNo>"
                            + XmlText(fromTableNo) + "</FromTableNo><ToTableNo>" + XmlText(toTableNo) + "</ToTableNo></PosRequest>\0";
                        break;
                    #endregion
                    case "BT":
                        #region 并台
                        requestType = "UnionTable";
                        strTopTable = readRequestTXT.ReadLine();
                        string unionTable1 = strTopTable.Substring(0, 7).Trim();
                        string unionTable2 = strTopTable.Substring(8, 7).Trim();
                        // The second field on the line is written as the first UnionTableNo, and
                        // the first field as the second.
                        xmlMsg = "<PosRequest type=\"UnionTable\"><RequestId>" + requestId + "</RequestId><Waiter>"
                            + XmlText(waiter) + "</Waiter><UnionTableNo>"
                            + XmlText(unionTable2) + "</UnionTableNo><UnionTableNo>" + XmlText(unionTable1) + "</UnionTableNo></PosRequest>\0";
                        break;
                    #endregion
                    case "DC":
                        #region 点菜
                        requestType = "OrderDish";
                        xmlMsg = "<PosRequest type=\"OrderDish\"><RequestId>" + requestId + "</RequestId><Waiter>"
                            + XmlText(waiter) + "</Waiter>";
                        // The first line after the header is a column title and is skipped.
                        strLine = readRequestTXT.ReadLine();//读标题
                        // Reading stops at end of file or at the first empty line; later lines are
                        // not read. With no dish lines, the XML holds only the waiter.
                        while (!readRequestTXT.EndOfStream)//循环读取所有的点菜数据
                        {
                            strLine = readRequestTXT.ReadLine();//读取菜品信息
                            if (strLine == "")
                            {
                                break;
                            }
                            // Each dish line needs at least 36 characters: table 0–6, product code
                            // 8–12, quantity 14–17, and column 35 read separately.
                            string strTable = strLine.Substring(0, 7).Trim();//台号
                            string strProduct = strLine.Substring(8, 5).Trim();//菜品编码
                            // Every dish is sent with Price -1; no price is read from the line.
                            string price = "-1";//价格
                            string quantity = strLine.Substring(14, 4).Trim();//数量
                            // The taste field joins two slices of the line, columns 19–30 and
                            // 64–73 as passed to PdaUtil.bSubstring. GetDishTastes then turns them
                            // into text.
                            string strTastes = PdaUtil.bSubstring(strLine, 19, 12) + PdaUtil.bSubstring(strLine, 64, 10);//客户口味编码
                            logger.Info("tasteDemand=" + strTastes);
                            string specialPrice = strLine.Substring(35, 1);
                            string tastes = GetDishTastes(strTastes);

                            string note = "";//
                            //处理点菜的数据
                            xmlMsg = xmlMsg + "<TableNo>" + XmlText(strTable) + "</TableNo><OpenTable>true</OpenTable><Dish><ProductCode>" + XmlText(strProduct)
                                + "</ProductCode><Quantity>" + XmlText(quantity) + "</Quantity><Price>" + price + "</Price><Waiter>"
                                + XmlText(waiter) + "</Waiter><TasteDemand>" + XmlText(tastes) + "</TasteDemand><Note>" + XmlText(note) + "</Note></Dish>";
                        }
                        xmlMsg = xmlMsg + "</PosRequest>\0";
                        break;
                    #endregion
                    case "TC":
                        #region 退菜
                        requestType = "ReverseDish";
                        xmlMsg = "<PosRequest type=\"ReverseDish\"><RequestId>" + requestId + "</RequestId><Waiter>"
                            + XmlText(waiter) + "</Waiter>";
                        // Unlike DC, TC has no title line to skip: reading starts at the first
                        // data line.
                        while (!readRequestTXT.EndOfStream)
                        {
                            strLine = readRequestTXT.ReadLine();
                            if (strLine == "")
                            {
                                break;
                            }
                            // Each line needs at least 43 characters: table 0–6, product code
                            // 8–17, quantity 19–24, reason id 33–42.
                            string strTable = strLine.Substring(0, 7).Trim(); //台号
                            string strProduct = strLine.Substring(8, 10).Trim(); //菜品编码
                            string number = strLine.Substring(19, 6).Trim(); //数量
                            string noteId = strLine.Substring(33, 10).Trim(); //原因

                            // GetReverseReason returns the id unchanged, so Note carries the raw
                            // reason code.
                            string reason = GetReverseReason(noteId);
                            xmlMsg = xmlMsg + "<TableNo>" + XmlText(strTable) + "</TableNo><Dish><ProductCode>" + XmlText(strProduct) + "</ProductCode><Quantity>"
                                + XmlText(number) + "</Quantity><Note>" + XmlText(reason) + "</Note></Dish>";
                        }
                        xmlMsg = xmlMsg + "</PosRequest>\0";
                        break;
                    #endregion
                    case "LBKX":
                        #region 桌台查询
                        //执行操作
                        if (DirectWriteResponseToWx(requestFileName, responseFileName, "LBKX"))
                        {
                            SendMessageToWx();
                        }
                        requestType = "LBKX";
                        xmlMsg = ""; //不发送至RES处理
                        break;
                    #endregion
                    case "ZDCX":
                        #region 账单查询
                        //执行操作
                        if (DirectWriteResponseToWx(requestFileName, responseFileName, "ZDCX"))
                        {
                            SendMessageToWx();
                        }
                        requestType = "TableBill";
                        xmlMsg = ""; //不发送至RES处理
                        break;
                    #endregion
                    case "登录完成数据":   //数据还原成功后，通知服务端系统可恢复了
                        xmlMsg = "";//不用向服务端发送消息
                        break;
                    // An unmatched command leaves requestType and xmlMsg empty, and both are still
                    // passed to the manager.
                    default:
                        break;
                }
                if (readRequestTXT != null)
                {
                    readRequestTXT.Close();
                }
                //向RES发送请求
                PdaRequestMessage pdaMessage = new PdaRequestMessage();
                pdaMessage.RequestType = requestType;
                pdaMessage.RequestId = requestId;
                pdaMessage.RequestXmlMessage = xmlMsg;
                // What the manager does with an empty RequestXmlMessage depends on its own code.
                pdaMessageManager.CreatePdaMessage(pdaMessage);
                return true;
            }
            catch (Exception ex)
            {
                // On this path no response file is written and the station gets no notification.
                if (readRequestTXT != null)
                {
                    readRequestTXT.Close();
                }
                logger.Error("", ex);
                return false;
            }
        }
        ///// <summary>
        ///// 直接写文件至WX，无需请求服务端
        ///// 适用于处理获取账单列表等操作
        ///// </summary>
        ///// <param name="requestFileName"></param>
        ///// <param name="responseFileName"></param>
        ///// <param name="messageType"></param>
        ///// <returns></returns>
        private bool DirectWriteResponseToWx(string requestFileName, string responseFileName, string messageType)
        {
            try
            {
                // These parameters hide the fields of the same names. For both known queries, the
                // response is the header line followed by two line breaks.
                StreamReader readRequestTXT = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
                string strTopTable = "";//requestTXT第0行为机器号
                string strInfo = "";//requestTXT第1行为数据
                switch (messageType)
                {
                    case "LBKX":
                        #region 桌台列表
                        strTopTable = readRequestTXT.ReadLine();
                        strInfo = "\r\n\r\n";
                        #endregion
                        break;
                    case "ZDCX":
                        #region 账单查询
                        strTopTable = readRequestTXT.ReadLine();
                        strInfo = "\r\n\r\n";
                        #endregion
                        break;
                    default:
                        // With an unknown type the header stays empty, so the response holds only
                        // this text.
                        strInfo = "未知的操作命令";
                        break;
                }
                readRequestTXT.Close();

                //执行返回给WX的操作
                StreamWriter sw = new StreamWriter(responseFileName, false, Encoding.GetEncoding("GB2312"));
                if (strInfo == "")
                {
                    logger.Info("错误的操作,可能是因为菜品编号或桌台编号不正确引起的:" + messageType + " " + strInfo);
                    return false;
                }

                sw.Write(strTopTable + strInfo);
                sw.Close();
                logger.Info("执行返回给PDA的操作:" + strInfo);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
                return false;
            }

        }
        private string CreateRequestId()
        {
            // Produces a 17-digit string: four-digit year, then month, day, hour (24-hour),
            // minute, second and milliseconds.
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
        private static string XmlText(string value)
        {
            // Replaces <, >, &, " and ' with entities. For example, "A&B" becomes "A&amp;B"; null
            // becomes "".
            return value == null ? "" : SecurityElement.Escape(value);
        }
        /// <summary>
        /// 装载部分基础数据到TXT
        /// </summary>
        private bool InitBaseTxtData(string initData)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(initData);
            // FirstChild is the first node of the document, so the init XML must begin with its
            // root element: a leading XML declaration would become the node read here.
            XmlNode root = xmlDoc.FirstChild;

            string strTableData = "";
            int iChild = 0;
            // Sections are found by position: child 3 feeds the table file, child 5 the dish file
            // and child 4 the dish-kind file. A root with fewer than six children throws when a
            // section is reached. Nothing here catches it, and the files written before that point
            // stay rewritten.
            if (root.ChildNodes[3].HasChildNodes)
            {
                // For example, a table named "A1" gives "A1  " (4 wide), then "A1        " (10
                // wide), then "01", making the line "A1  A1        01".
                for (iChild = 0; iChild < (root.ChildNodes[3].ChildNodes.Count); iChild++)
                {
                    // Each table line is the name cut to 4 bytes, then the same name cut to 10
                    // bytes, then the literal "01"; the cuts count GB2312 bytes, as PadString pads.
                    strTableData = strTableData + PdaUtil.bSubstring(PadString(root.ChildNodes[3].ChildNodes[iChild].InnerText.Trim(), 4, ' ', false), 0, 4) + PdaUtil.bSubstring(PadString(root.ChildNodes[3].ChildNodes[iChild].InnerText.Trim(), 10, ' ', false), 0, 10) + "01\r\n";
                }
            }
            logger.Info("初始化桌台（包房）列表：" + Environment.NewLine + strTableData);
            // Each base file is overwritten in full, not merged with earlier content.
            StreamWriter sw = new StreamWriter(setting.WxFileDir + "\\TXT\\包房名称表.txt", false, Encoding.GetEncoding("GB2312"));
            sw.Write(strTableData);
            sw.Close();
            logger.Info("初始化桌台（包房）列表完成");

            //装载菜品数据
            string strDishListData = "";
            if (root.ChildNodes[5].HasChildNodes)
            {
                // For example, code "12", type "3" and price "12.5" start a line with "00012",
                // "03", and "12.50" right-aligned in 9 columns as "    12.50".
                for (iChild = 0; iChild < (root.ChildNodes[5].ChildNodes.Count); iChild++)
                {
                    // Dish line fields in order: code (5, zero-filled left), type id (2,
                    // zero-filled left), name (20 bytes), price with two decimals (9,
                    // right-aligned), unit written twice (4 each), a "0" flag, 45 blanks, and
                    // short name (10 bytes). Only code and short name are cut to width, so longer
                    // values shift every later column. decimal.Parse uses the current culture, and a
                    // missing child element makes Item(0) null, which throws.
                    strDishListData = strDishListData + PadString(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("ProductCode").Item(0).InnerText.Trim(), 5, '0', true).Substring(0, 5)
                        + PadString(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("ProductTypeId").Item(0).InnerText.Trim(), 2, '0', true)
                        + PadString(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("ProductName").Item(0).InnerText.Trim(), 20, ' ', false)
                        + PadString(decimal.Parse(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("Price").Item(0).InnerText.Trim()).ToString("0.00"), 9, ' ', true)
                        + PadString(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("Unit").Item(0).InnerText.Trim(), 4, ' ', false)
                        + PadString(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("Unit").Item(0).InnerText.Trim(), 4, ' ', false)
                        + "0"
                        + "".PadRight(45)
                        + PdaUtil.bSubstring(PadString(root.ChildNodes[5].ChildNodes[iChild].SelectNodes("ShortName").Item(0).InnerText.Trim(), 10, ' ', true), 0, 10)
                        + "\r\n";
                }
            }
            logger.Info("初始化菜品数据：" + Environment.NewLine + strDishListData);
            sw = new StreamWriter(setting.WxFileDir + "\\TXT\\菜品表.TXT", false, Encoding.GetEncoding("GB2312"));
            sw.Write(strDishListData);
            sw.Close();
            logger.Info("初始化菜品数据完成");
            //装载菜品类别数据
            string strDishKindData = "";
            if (root.ChildNodes[4].HasChildNodes)
            {
                for (int i = 0; i < (root.ChildNodes[4].ChildNodes.Count); i++)
                {
                    // For example, id "7" and name "Soup" give the line "07Soup      ".
                    strDishKindData = strDishKindData
                        + PadString(root.ChildNodes[4].ChildNodes[i].SelectNodes("Id").Item(0).InnerText.Trim(), 2, '0', true)
                        + PadString(root.ChildNodes[4].ChildNodes[i].SelectNodes("Name").Item(0).InnerText.Trim(), 10, ' ', false)
                        + "\r\n";
                }
            }
            logger.Info("初始化菜品类别：" + Environment.NewLine + strDishKindData);
            sw = new StreamWriter(setting.WxFileDir + "\\TXT\\菜品类别表.TXT", false, Encoding.GetEncoding("GB2312"));
            sw.Write(strDishKindData);
            sw.Close();
            logger.Info("初始化菜品类别完成");

            return true;
        }
        /// <summary>
        /// Three input forms. With a bar, the text before it is a note and the characters after it
        /// are codes whose names are joined with no separator. If the whole string is digits by
        /// PdaUtil.IsNumber, each 3-character code is looked up and followed by ";". Anything else
        /// is kept as a note. The result is the taste names followed by the note.
        /// </summary>
        private string GetDishTastes(string ids)
        {
            try
            {
                string tastes = "";
                string note = "";
                if (ids.Contains("|"))
                {
                    string[] idstaste = ids.Split('|');//备注在前,口味编码在后
                    note = idstaste[0];
                    int idsLength = idstaste[1].Trim().Length;
                    // Floors to whole codes: a 7-character code string gives 6, so two codes are
                    // looked up and the last character is ignored.
                    idsLength = idsLength / 3 * 3;
                    for (int idCount = 0; idCount < idsLength / 3; idCount++)
                    {
                        // The substring is taken from the original ids, not the trimmed part after
                        // the bar. The count is floored to whole 3-char codes, so "|001002" gives
                        // two lookups. A code missing from tastesDic throws KeyNotFoundException,
                        // and the catch passes the field on as free text.
                        tastes += tastesDic[ids.Substring(ids.IndexOf('|') + idCount * 3 + 1, 3)];  
                    }
                }
                else if (PdaUtil.IsNumber(ids.Trim()))
                {
                    int idsLength = ids.Trim().Length;
                    idsLength = idsLength / 3 * 3;
                    for (int idCount = 0; idCount < idsLength / 3; idCount++)
                    {
                        // For example, "001002" looks up "001" and "002" and gives "name1;name2;".
                        tastes = tastes + tastesDic[ids.Substring(idCount * 3, 3)] + ";";
                    }
                }
                else
                {
                    note = ids;
                }
                logger.Info("口味：" + tastes + note);
                return tastes + note;
            }
            catch(Exception e)
            {
                logger.Error("口味信息转化失败:"+e.Message);
                // On any failure the trimmed input itself is sent as the taste text.
                return ids.Trim();
            }
        }
        /// <summary>
        /// Filled once in the constructor. It is never null after that, because GetDic always
        /// returns a dictionary, possibly empty.
        /// </summary>
        private Dictionary<string, string> tastesDic = null;
        private Dictionary<string, string> GetTastesDic() 
        {
            string path = setting.WxFileDir + "\\TXT\\客户要求表.txt";
            return GetDic(path);
        }
        private Dictionary<string, string> GetDic(string path) 
        {
            // Any failure leaves only the entries added before it; a missing or empty file gives
            // an empty dictionary.
            Dictionary<string, string> d = new Dictionary<string, string>();
            StreamReader readTable = null;
            try
            {
                readTable = new StreamReader(path, Encoding.GetEncoding("GB2312"));
                while (!readTable.EndOfStream)
                {
                    string strReadLine = readTable.ReadLine();
                    // Each line needs at least 17 characters: a 3-character key, then a name in
                    // columns 3–16. A repeated key makes Add throw, which stops reading at that
                    // line.
                    d.Add(strReadLine.Substring(0, 3), strReadLine.Substring(3, 14).Trim());
                }
                readTable.Close();
            }
            catch (Exception ex)
            {
                logger.Error("", ex);
            }
            finally 
            {
                // Closing a reader that is already closed has no effect, so the extra Close after
                // the try is harmless.
                if(readTable!=null)
                    readTable.Close();
            }
            return d;
        }

        private string GetReverseReason(string noteId)
        {
            return noteId;
        }
        /// <summary>
        /// 能够自动判断得是中文还是英文，并采取相应措施，
        /// 每个中文或全角字符按两个字节宽度计算
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <param name="ch"></param>
        /// <param name="padLeft"></param>
        /// <returns></returns>
        private string PadString(string str, int length, char ch, bool padLeft)
        {
            // Returns the input unchanged when it is already long enough; it never truncates, so
            // callers that need a fixed width cut the result themselves.
            int wideCount = 0;

            foreach (char c in str)
            {
                // && binds tighter than ||, so a character counts as wide if it lies in either
                // range: U+4E00–U+9FA5 or U+FF00–U+FFEF.
                if (c >= 0x4E00 && c <= 0x9FA5 || c >= 0xFF00 && c <= 0xFFEF)
                    wideCount += 1;
            }

            if (padLeft)
            {
                // Each wide character takes two bytes in GB2312, so the target width is reduced by
                // one per wide character. For example, a single CJK character padded to 10 gets 8
                // fillers, 2+8=10 bytes. If the wide count exceeds the width, the padding width is
                // negative and the call throws.
                str = str.PadLeft(length - wideCount, ch);
            }
            else
            {
                str = str.PadRight(length - wideCount, ch);
            }
            return str;
        }

    }
}
