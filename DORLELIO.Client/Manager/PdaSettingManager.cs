/*
 * Follows the same pattern as ClientSettingManager, but for the PdaSetting model. GetInstance
 * creates one shared instance on first call, and the base SettingManager is given pda_setting.xml
 * as the file name.
 */
namespace DORLELIO.Client.Manager
{
    public class PdaSettingManager : SettingManager<Model.PdaSetting>
    {
        private static PdaSettingManager settingManager;

        private PdaSettingManager()
        {
        }

        public static PdaSettingManager GetInstance()
        {
            if (settingManager == null)
            {
                settingManager = new PdaSettingManager();
            }

            return settingManager;
        }

        protected override string GetFileName()
        {
            return "pda_setting.xml";
        }
    }
}
