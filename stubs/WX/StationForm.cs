// Stand-in for the base-station program (WX.exe) that the handhelds talk to: not the real
// station. It plays the handhelds' side for the relay: it posts each request file in TXT to the
// relay's window and prints the answer the PDA part writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace StationStandIn
{
    class StationForm : Form
    {
        /// <summary>WM_USER + 0x100, posted both ways between the station and the PDA part.</summary>
        private const int WM_PDA = 0x0500;
        /// <summary>The request number of the station login check, answered in DL.txt.</summary>
        private const int LOGIN = 10;
        private static readonly TimeSpan ReplyWait = TimeSpan.FromSeconds(40);
        private static readonly Encoding Gb2312 = Encoding.GetEncoding("GB2312");

        [DllImport("user32.dll")]
        private static extern bool PostMessage(int hWnd, int msg, int wParam, int lParam);

        private readonly int relayHandle;
        private readonly string txtDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TXT");
        private readonly HashSet<string> taken = new HashSet<string>();
        private readonly Timer timer = new Timer();
        private int pending = -1;
        private string pendingFile;
        private bool answered;
        private DateTime deadline;

        private StationForm(int relayHandle)
        {
            this.relayHandle = relayHandle;
            Text = "WX";
            // Beside the relay's window, not over it.
            StartPosition = FormStartPosition.Manual;
            Location = new System.Drawing.Point(340, 22);
            timer.Interval = 200;
            timer.Tick += Poll;
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new StationForm(args.Length > 0 ? int.Parse(args[0]) : 0));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The first message tells the PDA part this window's handle.
            PostMessage(relayHandle, WM_PDA, 0, Handle.ToInt32());
            timer.Start();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PDA && m.LParam.ToInt32() == pending)
            {
                answered = true;
            }
            // WM_CLOSE, posted by StopMonitor, closes the window and ends the program.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Ends the pending request once answered or timed out, then posts the next request file:
        /// each file once, the lowest number first.
        /// </summary>
        private void Poll(object sender, EventArgs e)
        {
            if (pending >= 0)
            {
                if (!answered && DateTime.Now < deadline)
                {
                    return;
                }
                string answer = pending == LOGIN ? "DL.txt" : "R" + pending + ".txt";
                Console.WriteLine(answered ? "<- " + answer + Environment.NewLine + Read(answer)
                    : "<- no answer to " + pendingFile);
                pending = -1;
            }

            string next = null;
            int nextNumber = int.MaxValue;
            foreach (string path in Directory.GetFiles(txtDir))
            {
                string name = Path.GetFileName(path);
                int number = RequestNumber(name);
                if (number >= 0 && number < nextNumber && !taken.Contains(name))
                {
                    next = name;
                    nextNumber = number;
                }
            }
            if (next == null)
            {
                return;
            }

            taken.Add(next);
            pending = nextNumber;
            pendingFile = next;
            answered = false;
            deadline = DateTime.Now + ReplyWait;
            Console.WriteLine("-> " + next + Environment.NewLine + Read(next));
            PostMessage(relayHandle, WM_PDA, 0, nextNumber);
        }

        /// <summary>T&lt;n&gt;.txt is request n, DL.txt the login check; other files are none.</summary>
        private static int RequestNumber(string name)
        {
            if (name == "DL.txt")
            {
                return LOGIN;
            }
            int number;
            if (name.StartsWith("T") && name.EndsWith(".txt")
                && int.TryParse(name.Substring(1, name.Length - 5), out number))
            {
                return number;
            }
            return -1;
        }

        private string Read(string name)
        {
            string path = Path.Combine(txtDir, name);
            return File.Exists(path) ? File.ReadAllText(path, Gb2312) : "(missing)";
        }
    }
}
