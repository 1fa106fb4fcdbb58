/*
 * Builds the client's window and links the PDA part, the socket server and the message log. OnLoad
 * shows logged messages, starts PdaSocketServer, then gives the window handle to the PDA part's
 * StartMonitor. WndProc passes each WM_PDA message to the PDA part and, when it reports a new PDA
 * message, has the server process it; the Init button sends an Init request and does the same.
 * OnFormClosing undoes these steps.
 */
using System;
using System.Windows.Forms;
using DORLELIO.Client.Manager;
using DORLELIO.Client.Message;

namespace DORLELIO.Client
{
    /// <summary>
    /// 主窗口：启动Pda接口与监听服务器，把基站程序的消息交给Pda接口，并显示运行消息
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// 基站程序与Pda接口互发的消息(WM_USER + 0x100)
        /// </summary>
        private const int WM_PDA = 0x0500;

        private TextBox messageTextBox;
        private Button initButton;

        public MainForm()
        {
            Text = ClientSettingManager.GetInstance().LoadSetting().MainFormTitle;

            messageTextBox = new TextBox();
            messageTextBox.Multiline = true;
            messageTextBox.ReadOnly = true;
            messageTextBox.ScrollBars = ScrollBars.Vertical;
            messageTextBox.Dock = DockStyle.Fill;

            initButton = new Button();
            initButton.Text = "初始化";
            initButton.Dock = DockStyle.Top;
            initButton.Click += InitButton_Click;

            Controls.Add(messageTextBox);
            Controls.Add(initButton);

            // Removed in OnFormClosing; MessageManager is a singleton, so a subscription left
            // behind would keep calling this closed form.
            MessageManager.GetInstance().MessageAdded += MessageManager_MessageAdded;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowMessages();
            PdaSocketServer.GetInstance().Start();
            // IntPtr.ToString gives the handle as a decimal number.
            PdaManager.GetInstance().Pda.StartMonitor(Handle.ToString());
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The && means ProcessWxMessage sees only WM_PDA; every message still goes on to
            // base.WndProc.
            if (m.Msg == WM_PDA && PdaManager.GetInstance().Pda.ProcessWxMessage(m))
            {
                PdaSocketServer.GetInstance().ProcessNewPdaMessage();
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            MessageManager.GetInstance().MessageAdded -= MessageManager_MessageAdded;
            PdaManager.GetInstance().Pda.StopMonitor();
            PdaSocketServer.GetInstance().Stop();
            base.OnFormClosing(e);
        }

        private void InitButton_Click(object sender, EventArgs e)
        {
            // 从POS下载基础数据
            PdaManager.GetInstance().Pda.SendRequestToRes("Init");
            PdaSocketServer.GetInstance().ProcessNewPdaMessage();
        }

        private void MessageManager_MessageAdded(object sender, EventArgs e)
        {
            // BeginInvoke needs a window handle; messages added before it exists are shown by the
            // ShowMessages call in OnLoad.
            if (IsHandleCreated)
            {
                // MessageAdded may fire on a non-UI thread, so the redraw is posted to the UI
                // thread without waiting for it.
                BeginInvoke(new MethodInvoker(ShowMessages));
            }
        }

        private void ShowMessages()
        {
            messageTextBox.Text = MessageManager.GetInstance().GetMessages();
            // After the whole text is replaced, moving the caret to the end and scrolling keeps
            // the newest message in view.
            messageTextBox.SelectionStart = messageTextBox.TextLength;
            messageTextBox.ScrollToCaret();
        }
    }
}
