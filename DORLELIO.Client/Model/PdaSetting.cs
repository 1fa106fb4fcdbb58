/*
 * Holds the client's PDA settings for XML serialization; each field initializer is the default.
 */
namespace DORLELIO.Client.Model
{
    /// <summary>
    /// Pda接口配置
    /// </summary>
    public class PdaSetting
    {
        private int socketTimeout = 30;
        /// <summary>
        /// 与餐娱客户端通讯的超时时间（秒）
        /// </summary>
        public int SocketTimeout
        {
            get { return socketTimeout; }
            set { socketTimeout = value; }
        }

        /// <summary>
        /// Format is "namespace.class, assembly"; the default selects the Oblarel part, which
        /// PdaManager loads with Type.GetType.
        /// </summary>
        private string pdaType = "DORLELIO.Client.Pda.Oblarel.OblarelPda, DORLELIO.Client.Pda.Oblarel";
        /// <summary>
        /// 使用的Pda接口类（类名, 程序集名）
        /// </summary>
        public string PdaType
        {
            get { return pdaType; }
            set { pdaType = value; }
        }
    }
}
