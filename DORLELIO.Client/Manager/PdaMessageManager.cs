/*
 * Holds the PDA request most recently passed to CreatePdaMessage, and GetPdaRequestMessage hands
 * it back. Each new call replaces the previous request, and until the first call the getter
 * returns null.
 */
using log4net;
using DORLELIO.Client.Message;
using DORLELIO.Client.Pda;

namespace DORLELIO.Client.Manager
{
    public class PdaMessageManager : IPdaMessageManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PdaMessageManager));
        private PdaRequestMessage pdaRequestMessage;

        #region IPdaMessageManager 接口

        public void CreatePdaMessage(PdaRequestMessage pdaRequestMessage)
        {
            this.pdaRequestMessage = pdaRequestMessage;
        }

        public PdaRequestMessage GetPdaRequestMessage()
        {
            return pdaRequestMessage;
        }

        #endregion
    }
}
