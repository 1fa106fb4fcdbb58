/*
 * Connects a PDA base-station program, WX.exe in the BL47 folder, to a POS message channel through
 * GB2312 text files and window messages. WX first sends its window handle; after that, a message
 * number N makes ProcessWxMessage point at TXT\TN.txt for the request and TXT\RN.txt for the
 * reply. ProcessWxCommand parses the fixed-width request into a PosRequest XML string and hands it
 * to the IPdaMessageManager. When the POS answers, ProcessResResponse writes the reply file and
 * posts the stored number back to WX. Device logins live in userDic, mirrored to LogonUserDic.txt.
 * The taste and return-reason code tables are loaded once in the constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using System.Security;

namespace DORLELIO.Client.Pda.Oblarel
{
  /// <summary>
  /// One instance serves one WX process: the wxHandle captured from WX's first message is the
  /// target of every post to WX, including the close request.
  /// </summary>
  public class OblarelPda : IPda
  {
    /// <summary>
    /// Loaded once in the constructor; supplies the connection login id and password checked for
    /// message 10, and the AutoOpenTable value written into every dish order.
    /// </summary>
    OblarelSetting setting;
    /// <summary>
    /// Stays null until SetPdaMessageManager runs, so it must be set before ProcessWxCommand
    /// forwards a request or SendRequestToRes is called.
    /// </summary>
    IPdaMessageManager pdaMessageManager;

    /// <summary>
    /// Number from the latest WX message; it is both the suffix of the request and reply file names
    /// and the value posted back to WX. ProcessResResponse posts whatever number is stored when the
    /// POS answer arrives.
    /// </summary>
    private int messageParam;

    private String loginFileName;
    /// <summary>
    /// Overwritten on each numbered WX message, so a later POS answer is written against the paths
    /// of the most recent message.
    /// </summary>
    private String requestFileName;
    private String responseFileName;

    /// <summary>
    /// Zero until WX's first message arrives; that message's LParam is taken as WX's window handle.
    /// </summary>
    private int wxHandle;

    /// <summary>
    /// User id mapped to the device at the most recent login; it is echoed in the successful login
    /// reply "1 &lt;user&gt;".
    /// </summary>
    private String loginUserName;

    /// <summary>
    /// Maps a device number to its logged-in user id. Every request type except DL looks up its
    /// device here. A device with no entry makes the lookup throw KeyNotFoundException, which
    /// ProcessWxCommand catches and logs before returning false.
    /// </summary>
    System.Collections.Generic.Dictionary<string, string> userDic;
    /// <summary>
    /// Three-character taste code to taste text, read from 客户要求表.txt.
    /// </summary>
    System.Collections.Generic.Dictionary<string, string> tastesDic;
    /// <summary>
    /// Two-character return-reason code to reason text, read from 退菜理由表.txt.
    /// </summary>
    System.Collections.Generic.Dictionary<string, string> reverseReasonDic;

    [DllImport("User32.dll")]
    extern static int SendMessage(int hWnd, int Msg, int wParam, int lParam);

    /// <summary>
    /// Posting returns without waiting for WX to handle the message, so replies and the close
    /// request do not block this thread.
    /// </summary>
    [DllImport("user32.dll")]
    extern static bool PostMessage(int hWnd, int nBar, int wParam, int lParam);

    [DllImport("User32.dll")]
    extern static int FindWindow(string lpClassName, string lpWindowName);

    [DllImport("kernel32.dll")]
    extern static void Sleep(int dwMilliseconds);

    /// <summary>
    /// The window handle is declared as a string here because StartMonitor passes the host's handle
    /// text straight through.
    /// </summary>
    [DllImport("shell32.dll")]
    public static extern int ShellExecute(string hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

    //基站程序WX.exe的路径
    string WxFilePath = "";
    /// <summary>
    /// Folder of WX.exe; its TXT subfolder holds every file exchanged with WX and every code table.
    /// </summary>
    string WxFileDir = "";

    /// <summary>
    /// The order of steps matters: WxFileDir must be set before the three loaders, because each of
    /// them builds its file path from it.
    /// </summary>
    public OblarelPda()
    {
      // 调用OblarelSettingManager.GetInstance().LoadSetting() 获取配置信息
      setting = OblarelSettingManager.GetInstance().LoadSetting();

      // The path is built from the current working directory, not from the executable's folder, so
      // changing the working directory before construction moves every file this class uses.
      WxFilePath = System.Environment.CurrentDirectory + @"\BL47\WX.exe";
      // Cuts at the last backslash, so ...\BL47\WX.exe becomes ...\BL47.
      WxFileDir = WxFilePath.Substring(0, WxFilePath.LastIndexOf(@"\"));

      // A load failure shows a message box and leaves the dictionary empty or partial; the failure
      // then surfaces later, as a failed lookup for a single request.
      tastesDic = GetTastesDic();
      reverseReasonDic = GetReverseReasonDic();

      // This file is read and written as UTF-8, while every other exchange file uses GB2312.
      userDic = LoadLogonUserDic();
    }

    public void SetPdaMessageManager(IPdaMessageManager pdaMessageManager)
    {
      this.pdaMessageManager = pdaMessageManager;
    }

    /// <summary>
    /// 处理WX发送过来的消息,根据消息参数处理BL47\TXT目录下对应的请求文件
    /// </summary>
    /// <param name="m">WX发送过来的消息</param>
    public Boolean ProcessWxMessage(Message m)
    {
      // The first message only delivers WX's handle. The method returns true when a request was
      // forwarded or there was nothing to answer, and false when WX was already answered locally
      // or the request failed.
      if (wxHandle == 0)
      {
        wxHandle = m.LParam.ToInt32();
        return true;
      }

      messageParam = m.LParam.ToInt32();

      logger.Info("pdaRequestParam=" + messageParam);

      // Message 0 carries no request and is acknowledged without touching any file.
      if (messageParam == 0)
      {
        return true;
      }

      // Message 10 is the connection login check: DL.txt is rewritten in place with "1" or "0",
      // and 10 is posted straight back, without involving the POS.
      if (messageParam == 10)
      {
        loginFileName = WxFileDir + @"\TXT\DL.txt";
        ProcessWxLoginCommand(loginFileName);
        SendMessageToWx(messageParam);
        return false;
      }
      // Message 11 is echoed back at once without reading any file.
      if (messageParam == 11)
      {
        SendMessageToWx(messageParam);
        return false;
      }

      // For example, N = 3 gives TXT\T3.txt as the request file and TXT\R3.txt as the reply file.
      requestFileName = WxFileDir + @"\TXT\T" + messageParam.ToString() + ".txt";
      responseFileName = WxFileDir + @"\TXT\R" + messageParam.ToString() + ".txt";

      return ProcessWxCommand();
    }

    /// <summary>
    /// 启动数据监视线程
    /// </summary>
    public void StartMonitor(string appHandle)
    {
      try
      {
        // The host's handle text goes in as the hwnd argument and also as WX.exe's command-line
        // parameter; a show command of 1 opens the window normally.
        ShellExecute(appHandle, "open", WxFilePath, appHandle, null, 1);
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }
    }

    /// <summary>
    /// 停止数据监视线程
    /// </summary>
    public void StopMonitor()
    {
      try
      {
        // 0x10 is WM_CLOSE, asking WX's window to close.
        PostMessage(wxHandle, 0x10, 0, 0);
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }
    }

    /// <summary>
    /// 处理WX发送过来的数据，
    /// 数据的格式为TXT->XML 存放在 BL47\TXT\T文件中,
    /// 返回数据文件放在，BL47\TXT\R文件中
    /// </summary>
    private Boolean ProcessWxCommand()
    {
      // Built across both switch statements. DL, KT, HT, BT and ZDCX finish it in the first
      // switch; DC, JC and TC leave it open there, and the second switch appends their dishes and
      // closes it.
      String XmlRequestMessage = "";
      String userId = "";
      String passWord = "";
      String deviceId = "";


      StreamReader sr = null;
      try
      {
        sr = new StreamReader(this.requestFileName, Encoding.GetEncoding("GB2312"));

        // A 17-digit timestamp from year down to milliseconds; the same id goes into the XML and
        // onto the queued message.
        String requestId = CreateRequestId();

        string tmp = sr.ReadLine();
        // The first line is a fixed-width header: columns 0-3 hold the command type and columns
        // 5-7 the device number. A line shorter than 8 characters throws, and the catch below closes
        // the file, logs it and returns false without answering WX.
        string msgType = tmp.Substring(0, 4).Trim(); // 前四位是类型
        deviceId = tmp.Substring(5, 3).Trim(); // 第6到8是PDA的Device编号

        String requestType = "";
        String tastes = "";

        // The first switch reads the command's header line and opens the XML. The second switch
        // reads the remaining item lines, up to the first empty line.
        switch (msgType)
        {
          //登录 DL? :PDA|MAC 第6到8是PDA的Device编号,TXT中的第11到14是用户ID，第15到22是密码 
          case "DL":
            // The second line holds the user id in columns 10-13 and the password in columns
            // 14-21.
            requestType = "Login";
            tmp = sr.ReadLine();
            // Substring(14, 8) needs a line of at least 22 characters, so a logout line also needs
            // the padded password columns; a shorter line throws into the catch below.
            userId = tmp.Substring(10, 4).Trim();
            passWord = tmp.Substring(14, 8).Trim();
            //退出登录
            if (passWord == "")
            {
              // An empty password means logout: the reply file gets the logout text, and the
              // device's user is stored as "".
              this.LogoutPdaUser(deviceId);
              UpdateLogonUserDic(deviceId, "");
              SendMessageToWx(messageParam);
              // Answered here, so nothing is queued to the POS.
              sr.Close();
              return false;
            }
            // The device-to-user mapping is stored and written to LogonUserDic.txt before the POS
            // answers; the POS result code does not change it.
            UpdateLogonUserDic(deviceId, userId);
            loginUserName = userDic[deviceId];
            // The Waiter element carries the user id. Every finished request ends with a NUL
            // character.
            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>"
              + "<Password>" + XmlText(passWord) + "</Password></PosRequest>" + "\0";
            break;
          // 开台
          case "KT":
            requestType = "Register";
            tmp = sr.ReadLine();
            // Table number in columns 0-3 and guest count in columns 5-6, so the line needs at
            // least 7 characters.
            String tableNumber = tmp.Substring(0, 4).Trim();
            String numberOfPeople = tmp.Substring(5, 2).Trim();

            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>"
              + "<TableNo>" + XmlText(tableNumber) + "</TableNo>"
              + "<GuestQuantity>" + XmlText(numberOfPeople) + "</GuestQuantity></PosRequest>" + "\0";
            break;
          // 包房转移
          case "HT":
            requestType = "MoveTable";
            tmp = sr.ReadLine();

            // Two 7-character table fields separated by one column: the source table in columns
            // 0-6, the destination in columns 8-14.
            String fromTableNo = tmp.Substring(0, 7).Trim();
            String toTableNo = tmp.Substring(8, 7).Trim();

            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>"
              + "<FromTableNo>" + XmlText(fromTableNo) + "</FromTableNo>"
              + "<ToTableNo>" + XmlText(toTableNo) + "</ToTableNo></PosRequest>" + "\0";

            break;
          // 合台 - BT
          case "BT":
            requestType = "UnionTable";
            tmp = sr.ReadLine();

            // Both tables go into UnionTableNo elements, and only their order tells them apart:
            // the table from columns 8-14 is written first, the one from columns 0-6 second.
            String targetTableNo = tmp.Substring(0, 7).Trim();
            String originalTableNo = tmp.Substring(8, 7).Trim();

            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>"
              + "<UnionTableNo>" + XmlText(originalTableNo) + "</UnionTableNo>"
              + "<UnionTableNo>" + XmlText(targetTableNo) + "</UnionTableNo></PosRequest>" + "\0";

            break;
          // 关台后未有餐单；DC* 为前标识，
          case "DC":
            requestType = "OrderDish";
            // The element is left open; the dish elements and the closing tag are appended in the
            // second switch.
            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>";
            tmp = sr.ReadLine();

            // Taste codes in columns 19-30 of this line become text that is appended to every
            // dish's TasteDemand below. Because this line is consumed here, the loop below starts
            // at the next line.
            tastes = GetDishTastes(PdaUtil.bSubstring(tmp, 19, 12));
            break;
          // 关台后已有餐单；JC* 为前标识，
          case "JC":
            // JC has no extra header line, so every line after the header is read as a dish by the
            // loop below.
            requestType = "OrderDish";
            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>";
            break;
          // 退菜
          case "TC":
            requestType = "ReverseDish";
            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>";
            break;
          // 账单查询
          case "ZDCX":
            requestType = "TableBill";
            XmlRequestMessage = "<PosRequest type=\"" + requestType + "\"><RequestId>" + requestId + "</RequestId>"
              + "<Waiter>" + XmlText(userDic[deviceId]) + "</Waiter>";

            tmp = sr.ReadLine();

            // The table to query is in columns 0-6 of the second line.
            String tableNumber1 = tmp.Substring(0, 7).Trim();
            XmlRequestMessage += "<TableNo>" + XmlText(tableNumber1) + "</TableNo>";

            XmlRequestMessage += "</PosRequest>" + "\0";
            break;
          // ZZCC and DYDC read the table number but build no request; with requestType empty they
          // fall through to the "unsupported command" reply.
          case "ZZCC":
            tmp = sr.ReadLine();

            String tableNumber2 = tmp.Substring(0, 7).Trim();
            XmlRequestMessage = "";
            break;
          case "DYDC":
            tmp = sr.ReadLine();

            String tableNumber3 = tmp.Substring(0, 7).Trim();
            XmlRequestMessage = "";
            break;
          case "DX":
            // DX relays a PDA message. Since its type is excluded from forwarding below, it also
            // ends in the local unsupported-command reply and a post of messageParam.
            requestType = "DX";
            XmlRequestMessage = "";
            tmp = sr.ReadLine();

            // The line is a 3-character type, one separator, then text; for example "301 hello"
            // gives type "301" and message "hello".
            string type = tmp.Substring(0, 3);
            string message = tmp.Substring(4).Trim();

            if (type != "200")
            {
              // Writes "device type message" to DX.txt and posts 0 to WX, ahead of the reply that
              // follows below.
              this.ProcessMessageTransferCommand(deviceId + " " + type + " " + message);
              SendMessageToWx(0);
            }

            break;
          // These commands and any unknown one leave requestType empty, so WX receives the
          // unsupported-command reply.
          case "修改人数":
            break;
          case "估清查询":
            break;
          case "起菜":
            break;
          case "缓菜":
            break;
          case "出品":
            break;
          case "赠菜":
            break;
          case "菜品查询":
            break;
          case "房台查询":
            break;
          default:
            requestType = "";
            break;
        }

        // Only DC, JC and TC read further lines here.
        switch (msgType)
        {
          case "DL":
            break;
          case "KT":
            break;
          case "HT":
            break;
          case "BT":
            break;
          // 关台后未有餐单；DC* 为前标识，
          case "DC":
            // The loop stops at end of file or at the first empty line. A line holding only spaces
            // is not empty, so it is parsed and can throw.
            while (!sr.EndOfStream && (tmp = sr.ReadLine()) != "")
            {
              // DC dish layout: table in columns 0-6, product code in 8-12, quantity in 14-17,
              // taste codes in 19-30 and mode in column 35. The line must have at least 36
              // characters.
              string tableNo = tmp.Substring(0, 7).Trim();
              string productCode = tmp.Substring(8, 5).Trim();
              string tastePrice = "-1";
              string quantity = tmp.Substring(14, 4).Trim();

              string tastesCode = GetDishTastes(PdaUtil.bSubstring(tmp, 19, 12));

              // GetMode turns "0" or "2" into "1", "1" into "3", and anything else into "".
              string mode = GetMode(tmp.Substring(35, 1));

              string orderNote = "";

              // Each Dish element is preceded by its own TableNo and OpenTable elements, so one
              // request can carry dishes for different tables.
              XmlRequestMessage += "<TableNo>" + XmlText(tableNo) + "</TableNo><OpenTable>" + setting.AutoOpenTable.ToString() + "</OpenTable><Dish><ProductCode>"
                  + XmlText(productCode) + "</ProductCode><Quantity>"
                  + XmlText(quantity) + "</Quantity><Price>"
                  + XmlText(tastePrice) + "</Price><Waiter>"
                  + XmlText(userId) + "</Waiter><TasteDemand>"
                  + XmlText(tastesCode + tastes) + "</TasteDemand><SendStatus>"
                  + XmlText(mode) + "</SendStatus><Note>"
                  + XmlText(orderNote) + "</Note></Dish>";
            }
            XmlRequestMessage += "</PosRequest>\0";
            break;
          // 关台后已有餐单；JC* 为前标识，
          case "JC":
            // JC dish layout, all cut with bSubstring: table in columns 0-6, product code in 8-12,
            // note in 19-32, quantity in 34-37, price in 39-42 (left untrimmed), mode in column 44
            // and taste codes in 46-57.
            while (!sr.EndOfStream && (tmp = sr.ReadLine()) != "")
            {
              string tableNo = PdaUtil.bSubstring(tmp, 0, 7).Trim();
              string productCode = PdaUtil.bSubstring(tmp, 8, 5).Trim();
              string tastePrice = PdaUtil.bSubstring(tmp, 39, 4);
              string quantity = PdaUtil.bSubstring(tmp, 34, 4).Trim();
              string tastesCode = GetDishTastes(PdaUtil.bSubstring(tmp, 46, 12));
              string mode = GetMode(PdaUtil.bSubstring(tmp, 44, 1));
              mode = "";
              string orderNote = PdaUtil.bSubstring(tmp, 19, 14).Trim();

              XmlRequestMessage += "<TableNo>" + XmlText(tableNo) + "</TableNo><OpenTable>" + setting.AutoOpenTable.ToString() + "</OpenTable><Dish><ProductCode>"
                  + XmlText(productCode) + "</ProductCode><Quantity>"
                  + XmlText(quantity) + "</Quantity><Price>"
                  + XmlText(tastePrice) + "</Price><Waiter>"
                  + XmlText(userId) + "</Waiter><TasteDemand>"
                  + XmlText(tastesCode) + "</TasteDemand><SendStatus>"
                  + XmlText(mode) + "</SendStatus><Note>"
                  + XmlText(mode + orderNote) + "</Note></Dish>";
            }
            XmlRequestMessage += "</PosRequest>\0";
            break;
          // 退菜
          case "TC":
            // TC layout: table in columns 0-6, product code in 8-17, quantity in 19-24 and reason
            // codes in 33-42, so a line needs at least 43 characters.
            while (!sr.EndOfStream && (tmp = sr.ReadLine()) != "")
            {
              string tableNo = tmp.Substring(0, 7).Trim();
              string productCode = tmp.Substring(8, 10).Trim();
              string quantity = tmp.Substring(19, 6).Trim();
              // Reason codes are read two digits at a time; for example "0103" becomes the texts
              // for "01" and "03" joined with ";".
              string reasonCode = GetReverseReason(tmp.Substring(33, 10).Trim());

              XmlRequestMessage += "<TableNo>" + XmlText(tableNo) + "</TableNo><Dish><ProductCode>" + XmlText(productCode) + "</ProductCode><Quantity>" + XmlText(quantity)
                + "</Quantity><Note>" + XmlText(GetReverseReason(reasonCode)) + "</Note></Dish>";
            }
            XmlRequestMessage += "</PosRequest>\0";
            break;
          default:
            break;
        }


        // Closed before replying, because the reply helpers reopen the same request file to echo
        // its header.
        sr.Close();

        // Only a recognised POS request type is forwarded; empty types and DX go to the local
        // "unsupported command" reply.
        if (requestType != "" && requestType != "DX")
        {
          // XML发送到传输中心
          PdaRequestMessage requestMessage = new PdaRequestMessage();
          requestMessage.RequestType = requestType;
          requestMessage.RequestId = requestId;
          requestMessage.RequestXmlMessage = XmlRequestMessage;

          // Returns true because WX is still waiting; the reply file and the post to WX come
          // later, from ProcessResResponse, once the POS answers.
          pdaMessageManager.CreatePdaMessage(requestMessage);
          return true;
        }
        else
        {
          // This runs inside the try, so a failure to write the reply ends in the catch below.
          ProcessMessageIndependentRes();
          SendMessageToWx(messageParam);
          return false;
        }

      }
      catch (Exception ex)
      {
        // Exceptions thrown after the earlier Close also land here; closing an already closed
        // reader does nothing.
        if (sr != null)
        {
          sr.Close();
        }
        logger.Error("", ex);
        // Nothing is written or posted here, so WX gets no answer for the failed request.
        return false;
      }

    }

    /// <summary>
    /// 处理Windows 本身消息，PDA连接的时候要输入帐号密码
    /// </summary>
    private void ProcessWxLoginCommand(String loginFileName)
    {
      try
      {
        StreamReader sr;
        sr = new StreamReader(loginFileName, Encoding.GetEncoding("GB2312"));

        string msg = sr.ReadLine();
        sr.Close();
        // DL.txt holds the user id in columns 0-3 and the password from column 5; for example
        // "0001 abc" gives "0001" and "abc". A line shorter than 5 characters throws and leaves
        // the file unchanged, but the caller still posts 10 to WX.
        string userId = msg.Substring(0, 4).Trim();
        string passWord = msg.Substring(5).Trim();

        string result;
        if (userId == setting.LoginUserId && passWord == setting.LoginPassword)
        {
          result = "1"; // 帐号密码正确
        }
        else
        {
          result = "0";// 错误
        }

        // The answer replaces the request in the same file, as "1" for a match and "0" otherwise.
        StreamWriter sw = new StreamWriter(loginFileName, false, Encoding.GetEncoding("GB2312"));
        sw.Write(result);
        sw.Close();
      }
      catch (Exception ex)
      {
        logger.Error("", ex);
      }
    }

    /// <summary>
    /// 处理WX发送退出登录的消息
    /// </summary>
    /// <param name="deviceId">PDA的Device编号</param>
    private void LogoutPdaUser(string deviceId)
    {
      try
      {
        // The reply has the same shape as every other reply: the request's first line, a CRLF,
        // then the text.
        StreamReader sr = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
        string requestMsg = sr.ReadLine();
        sr.Close();

        //设定返回内容
        StreamWriter sw = new StreamWriter(responseFileName, false, Encoding.GetEncoding("GB2312"));
        string responseMsg = "\r\n  注销成功" + "\r\n";
        sw.Write(requestMsg + responseMsg);
        sw.Close();
      }
      catch (Exception ex)
      {
        logger.Error("WX注销登陆失败:", ex);
      }
    }

    /// <summary>
    /// 处理WX发送的消息提醒传输中心
    /// </summary>
    /// <param name="message">要写入的消息</param>
    private void ProcessMessageTransferCommand(string message)
    {
      try
      {
        StreamReader sr = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
        String msg = sr.ReadLine();
        sr.Close();

        //设定返回内容
        // DX.txt is overwritten with "device type message", so only the latest relayed message is
        // kept.
        String dxFileName = WxFileDir + @"\TXT\DX.txt";
        StreamWriter sw = new StreamWriter(dxFileName, false, Encoding.GetEncoding("GB2312"));
        sw.Write(message);
        sw.Close();
      }
      catch (Exception ex)
      {
        logger.Error("", ex);
      }
    }

    /// <summary>
    /// 处理无需通讯的命令
    /// </summary>
    private void ProcessMessageIndependentRes()
    {
      // There is no try here, so exceptions reach the caller's handler.
      StreamReader sr = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
      String requestMsg = sr.ReadLine();
      sr.Close();
      //设定返回内容
      StreamWriter sw = new StreamWriter(responseFileName, false, Encoding.GetEncoding("GB2312"));
      String responseMsg = "\r\n不支持的命令" + "\r\n";
      sw.Write(requestMsg + responseMsg);
      sw.Close();
      logger.Info("返回给PDA的TXT数据->" + Environment.NewLine + requestMsg + responseMsg);
    }

    /// <summary>
    /// 获取当前的请求ID
    /// </summary>
    private String CreateRequestId()
    {
      return DateTime.Now.ToString("yyyyMMddHHmmssfff");
    }

    /// <summary>
    /// 将文本转换为XML元素内容
    /// </summary>
    private static string XmlText(string value)
    {
      // SecurityElement.Escape turns <, >, &, " and ' into entities, for example "A&B" becomes
      // "A&amp;B", and null becomes "".
      return value == null ? "" : SecurityElement.Escape(value);
    }

    /// <summary>
    /// 初始化POS的基稿数据
    /// </summary>
    private void InitBaseTxtData(string initData)
    {
      try
      {
        // The class code appended to every table line.
        String className = "01";

        //读取并验证XML内容
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(initData);
        XmlNode rootNode = xmlDocument.DocumentElement;

        //生成包房名称表
        StringBuilder stringBuilder = new StringBuilder();
        // The // axes search the whole document. A TableNo without a code attribute throws, and
        // the catch below then reports the whole conversion as failed.
        XmlNodeList tableNoNodes = rootNode.SelectNodes("//TableNos//TableNo");

        foreach (XmlNode tableNoNode in tableNoNodes)
        {
          // Each table line is a 4-character code, a name cut to 10 columns, then the class code;
          // for example code "5" and name "VIP" give "5   VIP       01".
          stringBuilder.AppendLine(
            PdaUtil.PadString(tableNoNode.Attributes["code"].InnerText.Trim(), 4, ' ', false).Substring(0, 4) +
            PdaUtil.bSubstring(PdaUtil.PadString(tableNoNode.InnerText.Trim(), 10, ' ', false), 0, 10) + className
            );
        }
        logger.Info("初始化桌台（包房）列表：" + Environment.NewLine + stringBuilder);
        StreamWriter streamWriter = new StreamWriter(WxFileDir + "\\TXT\\包房名称表.txt", false, Encoding.GetEncoding("GB2312"));
        streamWriter.Write(stringBuilder);
        streamWriter.Close();
        logger.Info("初始化桌台（包房）列表完成");


        //生成菜品数据表
        stringBuilder = new StringBuilder();

        XmlNodeList dishNodes = rootNode.SelectNodes("//Dishes//Dish");
        foreach (XmlNode dishNode in dishNodes)
        {
          // Dish lines are fixed width: 5-digit zero-padded code, 2-digit type, 18-column name,
          // the price four times in 8 right-aligned columns, the unit four times in 4 columns, 30
          // blanks, then a short name cut to 4 bytes. For example price 12.5 is written "   12.50". A
          // missing element or a price that is not a number throws, and the catch reports the
          // whole conversion as failed even if earlier files were already written.
          stringBuilder.AppendLine(
            PdaUtil.PadString(dishNode.SelectSingleNode("ProductCode").InnerText.Trim(), 5, '0', true).Substring(0, 5) +	//编码
            PdaUtil.PadString(dishNode.SelectSingleNode("ProductTypeId").InnerText.Trim(), 2, '0', true) +
            PdaUtil.PadString(dishNode.SelectSingleNode("ProductName").InnerText.Trim(), 18, ' ', false) +
            PdaUtil.PadString(decimal.Parse(dishNode.SelectSingleNode("Price").InnerText.Trim()).ToString("0.00"), 8, ' ', true) +
            PdaUtil.PadString(decimal.Parse(dishNode.SelectSingleNode("Price").InnerText.Trim()).ToString("0.00"), 8, ' ', true) +
            PdaUtil.PadString(decimal.Parse(dishNode.SelectSingleNode("Price").InnerText.Trim()).ToString("0.00"), 8, ' ', true) +
            PdaUtil.PadString(decimal.Parse(dishNode.SelectSingleNode("Price").InnerText.Trim()).ToString("0.00"), 8, ' ', true) +
            PdaUtil.PadString(dishNode.SelectSingleNode("Unit").InnerText.Trim(), 4, ' ', false) +
            PdaUtil.PadString(dishNode.SelectSingleNode("Unit").InnerText.Trim(), 4, ' ', false) +
            PdaUtil.PadString(dishNode.SelectSingleNode("Unit").InnerText.Trim(), 4, ' ', false) +
            PdaUtil.PadString(dishNode.SelectSingleNode("Unit").InnerText.Trim(), 4, ' ', false) +
            "".PadRight(30) +
            PdaUtil.bSubstring(PdaUtil.PadString(dishNode.SelectSingleNode("ShortName").InnerText.Trim(), 4, ' ', false), 0, 4)  //缩写
            );
        }

        logger.Info("初始化菜品数据：" + Environment.NewLine + stringBuilder);
        streamWriter = new StreamWriter(WxFileDir + "\\TXT\\菜品表.TXT", false, Encoding.GetEncoding("GB2312"));
        streamWriter.Write(stringBuilder);
        streamWriter.Close();
        logger.Info("初始化菜品数据完成");

        // Category lines are the id padded with '0' to two characters, followed by the name padded
        // to ten.
        StringBuilder dishTypeStringBuilder = new StringBuilder();

        XmlNodeList productTypeNodes = rootNode.SelectNodes("//ProductTypes//ProductType");
        foreach (XmlNode productTypeNode in productTypeNodes)
        {
          dishTypeStringBuilder.AppendLine(
            PdaUtil.PadString(productTypeNode.SelectSingleNode("Id").InnerText.Trim(), 2, '0', true) +
            PdaUtil.PadString(productTypeNode.SelectSingleNode("Name").InnerText.Trim(), 10, ' ', false)
            );

        }

        logger.Info("初始化菜品类别：" + Environment.NewLine + dishTypeStringBuilder);
        streamWriter = new StreamWriter(WxFileDir + "\\TXT\\菜品类别表.TXT", false, Encoding.GetEncoding("GB2312"));
        streamWriter.Write(dishTypeStringBuilder);
        streamWriter.Close();
        logger.Info("初始化菜品类别完成");

        // This confirmation appears only after all three files have been written.
        MessageBox.Show("初始化基站TXT数据完成，请进一步检查数据无误后再进行下载", "提示", MessageBoxButtons.OK);
      }
      catch (Exception ex)
      {
        logger.Error("初始化数据转换失败:", ex);
        MessageBox.Show("初始化数据转换失败", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// A numeric string is read as consecutive 3-digit codes: "001002" becomes the texts for "001"
    /// and "002" joined with ";". Text that is not numeric is passed through unchanged. An unknown
    /// code throws KeyNotFoundException, and the catch returns the failure text in its place.
    /// </summary>
    private string GetDishTastes(string ids)
    {
      try
      {
        String tastes = "";
        if (PdaUtil.IsNumber(ids.Trim()))
        {
          int iTastesLength = ids.Trim().Length;
          // Drops trailing digits that do not make a whole code; for example a length of 7 becomes
          // 6, which gives 2 codes.
          iTastesLength = (iTastesLength / 3) * 3;
          for (int i = 0; i < (iTastesLength / 3); i++)
          {
            if (i > 0)
            {
              tastes += ";";
            }
            tastes += tastesDic[ids.Substring(i * 3, 3)];
          }
        }
        else
        {
          tastes = ids;
        }
        return tastes.Trim();
      }
      catch (Exception ex)
      {
        logger.Error("口味信息转化失败:" + ids + " 错误原因:" + ex.Message);
        return "口味处理失败";
      }
    }

    /// <summary>
    /// Each non-blank line is a 3-character code followed by text in columns 3-18. A duplicate code
    /// makes Add throw, and the dictionary keeps only the entries read before it.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> GetTastesDic()
    {
      String fileName = WxFileDir + "\\TXT\\客户要求表.txt";
      System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();

      StreamReader streamReader = null;

      try
      {
        streamReader = new StreamReader(fileName, Encoding.GetEncoding("GB2312"));
        while (!streamReader.EndOfStream)
        {
          string tmp = streamReader.ReadLine();
          if (tmp.Trim() != "")
          {
            result.Add(tmp.Substring(0, 3), PdaUtil.bSubstring(tmp, 3, 16).Trim());
          }
        }
        streamReader.Close();
      }
      catch (Exception ex)
      {
        logger.Error("口味列表加载不正确", ex);
        MessageBox.Show("口味列表加载不正确", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      finally
      {
        // Runs after the Close in the try as well; a second Close does nothing.
        if (streamReader != null)
          streamReader.Close();
      }
      return result;
    }

    /// <summary>
    /// Same approach as GetDishTastes, but with 2-digit codes: "0103" gives the reasons for "01"
    /// and "03" joined with ";".
    /// </summary>
    private string GetReverseReason(string ids)
    {
      try
      {
        String reasons = "";
        if (PdaUtil.IsNumber(ids.Trim()))
        {
          int len = ids.Trim().Length;
          len = (len / 2) * 2;
          for (int i = 0; i < (len / 2); i++)
          {
            if (i > 0)
            {
              reasons += ";";
            }
            reasons += reverseReasonDic[ids.Substring(i * 2, 2)];
          }
        }
        else
        {
          reasons = ids;
        }
        return reasons.Trim();
      }
      catch (Exception ex)
      {
        logger.Error("退菜理由转化失败:" + ids + " 错误原因:" + ex.Message);
        return "退菜理由转换失败";
      }
    }

    /// <summary>
    /// Each non-blank line is a 2-character code followed by the reason text. Duplicates stop
    /// loading the same way as in GetTastesDic.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> GetReverseReasonDic()
    {
      String fileName = WxFileDir + "\\TXT\\退菜理由表.txt";
      System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();

      StreamReader streamReader = null;

      try
      {
        streamReader = new StreamReader(fileName, Encoding.GetEncoding("GB2312"));
        while (!streamReader.EndOfStream)
        {
          string tmp = streamReader.ReadLine();
          if (tmp.Trim() != "")
          {
            result.Add(tmp.Substring(0, 2), tmp.Substring(2).Trim());
          }
        }
        streamReader.Close();
      }
      catch (Exception ex)
      {
        logger.Error("退菜理由列表加载不正确", ex);
        MessageBox.Show("退菜理由列表加载不正确", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      finally
      {
        if (streamReader != null)
          streamReader.Close();
      }
      return result;
    }

    private string GetMode(String modeId)
    {
      String mode = "";
      switch (modeId)
      {
        case "0":
          mode = "1";
          break;
        case "1":
          mode = "3";
          break;
        case "2":
          mode = "1";
          break;
        default:
          mode = "";
          break;
      }
      return mode;
    }

    /// <summary>
    /// Entry point for POS answers, matched by the type of the request that was sent. Each answer
    /// type except Init writes the reply file and posts the stored messageParam. Init writes the
    /// base-data files instead, and unknown types do nothing.
    /// </summary>
    public void ProcessResResponse(string requestType, string resRespXml)
    {
      switch (requestType)
      {
        case "Login":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "Register":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "MoveTable":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "UnionTable":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "OrderDish":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "ReverseDish":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "TableBill":
          ProcessResMessageToWx(requestType, resRespXml);
          SendMessageToWx(messageParam);
          break;
        case "Init":
          InitBaseTxtData(resRespXml);
          break;
      }
    }

    /// <summary>
    /// There is no try here, so malformed XML or a missing ResultCode throws to the caller of
    /// ProcessResResponse, and neither the reply file nor the post to WX happens.
    /// </summary>
    private void ProcessResMessageToWx(string requestType, string resRespXml)
    {
      String requestMsg = "";
      String responseMsg = "";

      XmlDocument xmlDocument = new XmlDocument();
      xmlDocument.LoadXml(resRespXml);
      XmlNode rootNode = xmlDocument.DocumentElement;
      String resultCode = rootNode.SelectSingleNode("ResultCode").InnerText.Trim();
      switch (requestType)
      {
        case "Login":
          // 210 produces "1 <user>", while 510 and 511 produce "0" with a reason. Any other code
          // leaves the text empty, so only the echoed header line is written.
          if (resultCode == "210")
          {
            responseMsg = "\r\n1 " + this.loginUserName + "\r\n";
          }
          else if (resultCode == "510")
          {
            responseMsg = "\r\n0 密码错误" + "\r\n";
          }
          else if (resultCode == "511")
          {
            responseMsg = "\r\n0 帐户错误" + "\r\n";
          }
          break;
        case "Register":// 开台
          if (resultCode == "220")
          {
            responseMsg = "\r\n开台成功!" + "\r\n";
          }
          else if (resultCode == "520")
          {
            responseMsg = "\r\n开台-桌台未到" + "\r\n";
          }
          else if (resultCode == "521")
          {
            responseMsg = "\r\n开台-桌台在用" + "\r\n";
          }
          else if (resultCode == "522")
          {
            responseMsg = "\r\n开台-桌台已经被预订" + "\r\n";
          }
          else if (resultCode == "523")
          {
            responseMsg = "\r\n开台-桌台未清" + "\r\n";
          }
          else
          {
            responseMsg = "\r\n开台失败" + "\r\n";
          }

          break;
        case "MoveTable":
          if (resultCode == "250") // 转台
          {
            responseMsg = "\r\n换台成功！" + "\r\n";
          }
          else if (resultCode == "550")
          {
            responseMsg = "\r\n转台-原始桌台不存在" + "\r\n";
          }
          else if (resultCode == "552")
          {
            responseMsg = "\r\n转台-原始桌台没有被使用" + "\r\n";
          }
          else if (resultCode == "551")
          {
            responseMsg = "\r\n转台-目标桌台不存在" + "\r\n";
          }
          else if (resultCode == "553")
          {
            responseMsg = "\r\n转台-目标桌台禁用中" + "\r\n";
          }
          else if (resultCode == "554")
          {
            responseMsg = "\r\n目标桌台在用，无法换桌" + "\r\n";
          }
          else
          {
            responseMsg = "\r\n换台失败" + "\r\n";
          }
          break;
        case "UnionTable":
          if (resultCode == "260") // 合台
          {
            responseMsg = "\r\n并台成功" + "\r\n ";
          }
          else if (resultCode == "562")
          {
            responseMsg = "\r\n并台-子桌台不存在" + "\r\n";
          }
          else if (resultCode == "563")
          {
            responseMsg = "\r\n并台-子桌台未被使用" + "\r\n";
          }
          else if (resultCode == "560")
          {
            responseMsg = "\r\n并台-目标桌台不存在" + "\r\n";
          }
          else if (resultCode == "561")
          {
            responseMsg = "\r\n并台-目标桌台未被使用" + "\r\n";
          }
          else
          {
            responseMsg = "\r\n并桌失败" + "\r\n";
          }
          break;
        case "OrderDish":
          if (resultCode == "230")
          {
            responseMsg = "\r\n点菜成功" + "\r\n";
          }
          else if (resultCode == "530")
          {
            responseMsg = "\r\n点菜-桌台不存在" + "\r\n";
          }
          else if (resultCode == "531")
          {
            responseMsg = "\r\n点菜-桌台没有客人消费" + "\r\n";
          }
          else if (resultCode == "532")
          {
            responseMsg = "\r\n点菜-商品编码错误" + "\r\n";
          }
          else if (resultCode == "533")
          {
            responseMsg = "\r\n点菜-商品已经禁用" + "\r\n";
          }
          else
          {
            responseMsg = "\r\n点菜失败" + "\r\n";
          }
          break;
        case "ReverseDish":
          if (resultCode == "240")
          {
            responseMsg = "\r\n退菜成功" + "\r\n";
          }
          else if (resultCode == "540")
          {
            responseMsg = "\r\n退菜-台号不存在" + "\r\n";
          }
          else if (resultCode == "541")
          {
            responseMsg = "\r\n退菜-台号错误" + "\r\n";
          }
          else if (resultCode == "542")
          {
            responseMsg = "\r\n要退的菜不存在" + "\r\n";
          }
          else if (resultCode == "543")
          {
            responseMsg = "\r\n要退的菜不存在" + "\r\n";
          }
          else if (resultCode == "544")
          {
            responseMsg = "\r\n没有足够数量可退的菜" + "\r\n";
          }
          else
          {
            responseMsg = "\r\n退菜失败" + "\r\n";
          }
          break;
        case "TableBill":
          // On code 200 the reply lists the total, then one line per Dish child of the root, as
          // quantity X name (price/份); for example quantity 2, name Tea and price 18 give
          // "2XTea(18/份)".
          if (resultCode == "200")
          {
            string balance = rootNode.SelectSingleNode("Balance").InnerText;

            responseMsg = responseMsg + Environment.NewLine + "  总消费￥: " + balance;



            XmlNodeList dishNodes = rootNode.SelectNodes("Dish");
            foreach (XmlNode dishNode in dishNodes)
            {
              string productName = dishNode.SelectSingleNode("ProductName").InnerText;
              string price = dishNode.SelectSingleNode("Price").InnerText;
              string number = dishNode.SelectSingleNode("Quantity").InnerText;
              responseMsg = responseMsg + Environment.NewLine + number + "X" + productName + "(" + price + "/份)";
            }
          }
          else if (resultCode == "580")
          {
            responseMsg = "\r\n查询的桌台不存在" + "\r\n";
          }
          else if (resultCode == "581")
          {
            responseMsg = "\r\n桌台没有消费" + "\r\n";
          }
          else
          {
            responseMsg = "\r\n账单查询失败，请重试！" + "\r\n";
          }
          break;
        default:
          responseMsg = "\r\n未知的操作命令" + "\r\n";
          break;
      }
      // The reply is the request file's first line followed by the result text, written over the
      // Rn reply file.
      StreamReader sr = new StreamReader(requestFileName, Encoding.GetEncoding("GB2312"));
      requestMsg = sr.ReadLine();
      sr.Close();
      //设定返回内容
      StreamWriter sw = new StreamWriter(responseFileName, false, Encoding.GetEncoding("GB2312"));
      sw.Write(requestMsg + responseMsg);
      sw.Close();
      logger.Info("返回给PDA的TXT数据->" + Environment.NewLine + requestMsg + responseMsg);
    }

    /// <summary>
    /// Only "Init" is handled; other values are ignored. The POS answer comes back with type "Init"
    /// and is converted by InitBaseTxtData.
    /// </summary>
    public void SendRequestToRes(string messageType)
    {
      switch (messageType)
      {
        case "Init":
          String requestId = CreateRequestId();
          String xmlRequestMessage = "<PosRequest type=\"Init\"><RequestId>" + requestId + "</RequestId></PosRequest>" + "\0";
          PdaRequestMessage requestMessage = new PdaRequestMessage();
          requestMessage.RequestType = messageType;
          requestMessage.RequestId = requestId;
          requestMessage.RequestXmlMessage = xmlRequestMessage;
          pdaMessageManager.CreatePdaMessage(requestMessage);
          break;
      }
    }

    /// <summary>
    /// 发送消息到PDA
    /// </summary>
    /// <param name="messageParam">发送给WX的消息参数</param>
    private Boolean SendMessageToWx(int messageParam)
    {
      // 1024 is WM_USER, so the message id is WM_USER + 0x100; the request number travels in
      // lParam. The result is true whatever PostMessage returns.
      PostMessage(this.wxHandle, 1024 + 0x100, 0, messageParam);

      return true;
    }

    /// <summary>
    /// 从LogonUserDic.txt 加载设备登陆相关信息
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> LoadLogonUserDic()
    {
      // Each line is "device,user". A line without a comma throws IndexOutOfRangeException, and a
      // repeated device makes Add throw; either way the load stops there and keeps the entries
      // read so far.
      String fileName = WxFileDir + "\\TXT\\LogonUserDic.txt";

      System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();

      try
      {
        String[] lines = File.ReadAllLines(fileName, Encoding.UTF8);
        foreach (String line in lines)
        {
          if (line != "")
          {
            String[] fields = line.Split(',');
            result.Add(fields[0], fields[1]);
          }
        }
      }
      catch (Exception ex)
      {
        logger.Error("用户登陆状态加载不正确", ex);
      }
      return result;
    }

    /// <summary>
    /// Updates memory first, then rewrites the whole file from the dictionary. A logout stores "",
    /// saved as "005,", which reloads as an empty user. A failed write is only logged, so memory
    /// and file can differ until the next successful write.
    /// </summary>
    private void UpdateLogonUserDic(String deviceId, String userId)
    {
      if (userDic.ContainsKey(deviceId))
      {
        userDic[deviceId] = userId;
      }
      else
      {
        userDic.Add(deviceId, userId);
      }

      String fileName = WxFileDir + "\\TXT\\LogonUserDic.txt";

      try
      {
        String saveValue = "";

        foreach (string key in userDic.Keys)
        {
          saveValue += key + "," + userDic[key] + Environment.NewLine;
        }

        File.WriteAllText(fileName, saveValue, Encoding.UTF8);
      }
      catch (Exception ex)
      {
        logger.Error("未能成功记录登陆状态", ex);
      }
    }

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(OblarelPda));
  }
}
