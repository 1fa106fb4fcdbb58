/*
 * Holds the Mivelia PDA settings as public read-write properties, the form XmlSerializer needs, so
 * MiveliaSettingManager can load them from XML; each field initializer is the value kept when the
 * file or one of its elements is absent.
 */
namespace DORLELIO.Client.Pda.Mivelia
{
    /// <summary>
    /// Mivelia Pda接口配置
    /// </summary>
    public class MiveliaSetting
    {
        /// <summary>
        /// Built when an instance is created, from the process's current directory at that moment
        /// rather than the program's own folder, joined with Windows backslash separators.
        /// </summary>
        private string wxFilePath = System.Environment.CurrentDirectory + @"\BL47\WX.exe";
        /// <summary>
        /// 基站程序WX.exe的路径
        /// </summary>
        public string WxFilePath
        {
            get { return wxFilePath; }
            set { wxFilePath = value; }
        }

        private string wxFileDir = System.Environment.CurrentDirectory + @"\BL47";
        /// <summary>
        /// 基站程序所在目录（其下的TXT目录存放请求和返回文件）
        /// </summary>
        public string WxFileDir
        {
            get { return wxFileDir; }
            set { wxFileDir = value; }
        }

        private string loginPassword = "0000";
        /// <summary>
        /// 基站登录检查的密码（DL.txt的前4位）
        /// </summary>
        public string LoginPassword
        {
            get { return loginPassword; }
            set { loginPassword = value; }
        }

        private string loginUserId = "demo_user";
        /// <summary>
        /// 基站登录检查的帐号（DL.txt第6位起）
        /// </summary>
        public string LoginUserId
        {
            get { return loginUserId; }
            set { loginUserId = value; }
        }
    }
}
