/*
 * Binds SettingManager to mivelia_setting.xml, a relative name resolved against the current
 * directory; GetInstance creates the manager on first use and returns that same object on every
 * later call.
 */
namespace DORLELIO.Client.Pda.Mivelia
{
    public class MiveliaSettingManager : SettingManager<MiveliaSetting>
    {
        private static MiveliaSettingManager settingManager;

        private MiveliaSettingManager()
        {
        }

        public static MiveliaSettingManager GetInstance()
        {
            if (settingManager == null)
            {
                settingManager = new MiveliaSettingManager();
            }

            return settingManager;
        }

        protected override string GetFileName()
        {
            return "mivelia_setting.xml";
        }
    }
}
