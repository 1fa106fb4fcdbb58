using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Config;
using Xunit;

// The parts keep their state in singletons and the current folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdaRelay.Tests
{
    /// <summary>
    /// The folder the program runs in during the tests: BL47\TXT with the station's tables, and
    /// pda_setting.xml naming the Mivelia part for PdaManager.
    /// </summary>
    static class Station
    {
        public static readonly Encoding Gb2312 = Encoding.GetEncoding("GB2312");
        public static readonly string Dir;
        public static readonly string Txt;

        /// <summary>What the parts log, for the tests of their error paths.</summary>
        public static readonly MemoryAppender Log = new MemoryAppender();

        static Station()
        {
            BasicConfigurator.Configure(Log);
            Dir = Path.Combine(Path.GetTempPath(), "pda-relay-tests-" + Guid.NewGuid().ToString("N"));
            Txt = Path.Combine(Dir, "BL47", "TXT");
            Directory.CreateDirectory(Txt);
            Write("客户要求表.txt", "001少辣              \r\n002不要葱              \r\n");
            Write("LogonUserDic.txt", "001,0007\r\n");
            Write("退菜理由表.txt", "01太咸\r\n02上错菜\r\n");
            File.WriteAllText(Path.Combine(Dir, "pda_setting.xml"),
                "<PdaSetting><SocketTimeout>5</SocketTimeout>"
                + "<PdaType>DORLELIO.Client.Pda.Mivelia.MiveliaPda, DORLELIO.Client.Pda.Mivelia</PdaType></PdaSetting>");
            File.WriteAllText(Path.Combine(Dir, "restaurant_client_setting.xml"),
                "<Setting><PdaSetting><SocketTimeout>1</SocketTimeout></PdaSetting></Setting>");
            Enter();
        }

        /// <summary>Makes the station folder's parent the current folder again.</summary>
        public static void Enter()
        {
            Environment.CurrentDirectory = Dir;
        }

        public static void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(Txt, name), text, Gb2312);
        }

        /// <summary>Runs action with the setting file name in the folder holding xml, then removes it.</summary>
        public static void WithSetting(string name, string xml, Action action)
        {
            string file = Path.Combine(Dir, name);
            File.WriteAllText(file, xml);
            try
            {
                action();
            }
            finally
            {
                File.Delete(file);
            }
        }

        public static string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Txt, name), Gb2312);
        }

        /// <summary>A request's XML without its RequestId, which is the time.</summary>
        public static string WithoutId(string xml)
        {
            return Regex.Replace(xml, "<RequestId>[0-9]+</RequestId>", "");
        }

        /// <summary>The message the station posts: 0x0500 with the request number in lParam.</summary>
        public static Message Post(int lParam)
        {
            return Message.Create(IntPtr.Zero, 0x0500, IntPtr.Zero, new IntPtr(lParam));
        }
    }
}
