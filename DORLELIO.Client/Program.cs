/*
 * Configures log4net console logging, then runs MainForm on the STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace DORLELIO.Client
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // 日志写到控制台
            log4net.Config.BasicConfigurator.Configure();
            Application.Run(new MainForm());
        }
    }
}
