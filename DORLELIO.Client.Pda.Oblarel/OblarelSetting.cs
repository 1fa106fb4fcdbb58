/*
 * Holds the Oblarel PDA settings as public read-write properties that XmlSerializer fills from
 * oblarel_setting.xml through OblarelSettingManager; a property missing from the XML keeps its
 * field initializer.
 */
namespace DORLELIO.Client.Pda.Oblarel
{
    /// <summary>
    /// Oblarel Pda接口配置
    /// </summary>
    public class OblarelSetting
    {
        /// <summary>
        /// False in a newly created file until the XML is edited to true.
        /// </summary>
        private bool autoOpenTable = false;
        /// <summary>
        /// 点菜时桌台未开台则自动开台
        /// </summary>
        public bool AutoOpenTable
        {
            get { return autoOpenTable; }
            set { autoOpenTable = value; }
        }

        private string loginUserId = "0000";
        /// <summary>
        /// 基站登录检查的帐号
        /// </summary>
        public string LoginUserId
        {
            get { return loginUserId; }
            set { loginUserId = value; }
        }

        private string loginPassword = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// 基站登录检查的密码
        /// </summary>
        public string LoginPassword
        {
            get { return loginPassword; }
            set { loginPassword = value; }
        }
    }
}
