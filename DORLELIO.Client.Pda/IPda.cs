using System.Windows.Forms;

namespace DORLELIO.Client.Pda
{
    /// <summary>
    /// Pda接口
    /// </summary>
    public interface IPda
    {
        /// <summary>
        /// 开始监控(处理窗口消息)
        /// </summary>
        void StartMonitor(string param);
        
        /// <summary>
        /// 结束监控(处理窗口消息)
        /// </summary>
        void StopMonitor();
        
        /// <summary>
        /// 处理窗口消息
        /// </summary>
        /// <param name="m"></param>
        bool ProcessWxMessage(Message m);

        /// <summary>
        /// 发送请求消息
        /// </summary>
        /// <param name="requestXmlMsg"></param>
        void SendRequestToRes(string requestXmlMsg);

        /// <summary>
        /// 处理Resource服务的请求响应消息
        /// </summary>
        /// <param name="requestType">响应的请求类型</param>
        /// <param name="respXmlMsg">响应的XML字符串消息</param>
        void ProcessResResponse(string requestType, string respXmlMsg);

        /// <summary>
        /// 设置Pda客户消息管理对象
        /// </summary>
        /// <param name="pdaMessageManager"></param>
        void SetPdaMessageManager(IPdaMessageManager pdaMessageManager);
    }
}
