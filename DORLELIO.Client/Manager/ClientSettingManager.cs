/*
 * Gives the program one shared SettingManager for the Setting model, with
 * restaurant_client_setting.xml as its file name. The constructor is private, so GetInstance is
 * the only way to get it; the first call creates it and later calls return the same object.
 */
using DORLELIO.Client.Model;

namespace DORLELIO.Client.Manager
{
    public class ClientSettingManager : SettingManager<Model.Setting>
    {
        private static ClientSettingManager settingManager;

        private ClientSettingManager()
        {
        }

        public static ClientSettingManager GetInstance()
        {
            if (settingManager == null)
            {
                settingManager = new ClientSettingManager();
            }

            return settingManager;
        }

        protected override string GetFileName()
        {
            return "restaurant_client_setting.xml";
        }
    }
}
