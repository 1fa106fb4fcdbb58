namespace DORLELIO.Client.Pda.Oblarel
{
    /// <summary>
    /// Oblarel Pda接口配置
    /// </summary>
    public class OblarelSetting
    {
        private bool autoOpenTable = false;
        /// <summary>
        /// 点菜时桌台未开台则自动开台
        /// </summary>
        public bool AutoOpenTable
        {
            get { return autoOpenTable; }
            set { autoOpenTable = value; }
        }
    }
}
