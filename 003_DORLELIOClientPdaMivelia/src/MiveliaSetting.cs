namespace DORLELIO.Client.Pda.Mivelia
{
    /// <summary>
    /// Mivelia Pda接口配置
    /// </summary>
    public class MiveliaSetting
    {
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
    }
}
