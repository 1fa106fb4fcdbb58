/*
 * A settings model with default values for the main form title, a password and a nested
 * PdaSetting. The PdaSetting is created along with the object, so it is only null if a caller sets
 * it to null.
 */
namespace DORLELIO.Client.Model
{
    public class Setting
    {
        private string mainFormTitle = "Northwind iPMS无线点餐接口";
        public string MainFormTitle
        {
            get { return mainFormTitle; }
            set { mainFormTitle = value; }
        }

        private string password = "CHANGE_ME";
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private PdaSetting pdaSetting = new PdaSetting();
        public PdaSetting PdaSetting
        {
            get { return pdaSetting; }
            set { pdaSetting = value; }
        }
    }
}
