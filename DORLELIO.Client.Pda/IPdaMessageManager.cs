/*
 * Declares the callback each module implements to build its own message objects from a
 * PdaRequestMessage.
 */
namespace DORLELIO.Client.Pda
{
    /// <summary>
    /// Pda请求消息管理器类接口，实现本接口的类将根据pda模块的要求创建pda消息类，
    /// 并且将消息对象创建完成后通知对应的模块操作类
    /// 不同的模块，都应该实现该接口
    /// </summary>
    public interface IPdaMessageManager
    {
        void CreatePdaMessage(PdaRequestMessage pdaRequestMessage);
    }
}
