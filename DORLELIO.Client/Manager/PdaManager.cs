/*
 * Creates, on first use, the PDA part named by the PdaType setting and one PdaMessageManager that
 * is handed to that part and also exposed here.
 */
using System;
using DORLELIO.Client.Pda;

namespace DORLELIO.Client.Manager
{
    /// <summary>
    /// 按pda_setting.xml创建Pda接口，并把Pda消息管理器交给它
    /// </summary>
    public class PdaManager
    {
        private static PdaManager pdaManager;
        private IPda pda;
        private PdaMessageManager pdaMessageManager;

        private PdaManager()
        {
            string pdaType = PdaSettingManager.GetInstance().LoadSetting().PdaType;
            // With true, Type.GetType throws if the assembly-qualified name cannot be resolved;
            // Activator needs a public parameterless constructor, and the cast throws
            // InvalidCastException when the class does not implement IPda.
            pda = (IPda)Activator.CreateInstance(Type.GetType(pdaType, true));
            pdaMessageManager = new PdaMessageManager();
            pda.SetPdaMessageManager(pdaMessageManager);
        }

        public static PdaManager GetInstance()
        {
            if (pdaManager == null)
            {
                pdaManager = new PdaManager();
            }
            return pdaManager;
        }

        public IPda Pda
        {
            get { return pda; }
        }

        public PdaMessageManager PdaMessageManager
        {
            get { return pdaMessageManager; }
        }
    }
}
