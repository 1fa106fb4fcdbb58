/*
 * Binds SettingManager to oblarel_setting.xml in the current directory; GetInstance creates the
 * manager once and returns it afterwards, while each LoadSetting call reads the file again.
 */
namespace DORLELIO.Client.Pda.Oblarel
{
    public class OblarelSettingManager : SettingManager<OblarelSetting>
    {
        private static OblarelSettingManager settingManager;

        private OblarelSettingManager()
        {
        }

        public static OblarelSettingManager GetInstance()
        {
            if (settingManager == null)
            {
                settingManager = new OblarelSettingManager();
            }

            return settingManager;
        }

        protected override string GetFileName()
        {
            return "oblarel_setting.xml";
        }
    }
}
