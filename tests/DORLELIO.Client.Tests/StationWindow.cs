using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DORLELIO.Client.Manager;
using DORLELIO.Client.Pda;

namespace PdaRelay.Tests
{
    /// <summary>A window in the station program's place: records the numbers posted back to it.</summary>
    sealed class StationWindow : Form
    {
        private readonly List<int> posted = new List<int>();

        public StationWindow()
        {
            CreateHandle();
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == 0x0500)
            {
                posted.Add(m.LParam.ToInt32());
            }
            base.WndProc(ref m);
        }

        /// <summary>Runs action, closing each modal box it opens on this thread.</summary>
        public static void DismissingDialogs(Action action)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
                    {
                        if (form.Modal)
                        {
                            form.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
        }

        /// <summary>Pumps this thread's messages until n is posted back, for up to two seconds.</summary>
        public bool Told(int n)
        {
            for (int i = 0; i < 100 && !posted.Contains(n); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return posted.Contains(n);
        }
    }

    /// <summary>
    /// A PDA part joined as the program joins it: with a PdaMessageManager, and told the station
    /// window's handle by the station's first message.
    /// </summary>
    sealed class Joined : IDisposable
    {
        public readonly IPda Pda;
        public readonly PdaMessageManager Messages = new PdaMessageManager();
        public readonly StationWindow Window = new StationWindow();

        public Joined(Func<IPda> create)
        {
            Station.Enter();
            Pda = create();
            Pda.SetPdaMessageManager(Messages);
            Pda.ProcessWxMessage(Station.Post(Window.Handle.ToInt32()));
        }

        /// <summary>The station's message for request n, after writing T&lt;n&gt;.txt.</summary>
        public bool Request(int n, string text)
        {
            Station.Write("T" + n + ".txt", text);
            return Pda.ProcessWxMessage(Station.Post(n));
        }

        /// <summary>The request XML that reaches the message manager, "" for none.</summary>
        public string Queued
        {
            get
            {
                PdaRequestMessage message = Messages.GetPdaRequestMessage();
                return message == null ? "" : message.RequestXmlMessage;
            }
        }

        public void Dispose()
        {
            Window.Dispose();
        }
    }
}
