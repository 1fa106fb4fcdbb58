namespace DORLELIO.Client.Pda
{
    /// <summary>
    /// 包含一条远程请求消息的信息
    /// </summary>
    public class PdaRequestMessage
    {
        #region 属性
        /// <summary>
        /// 请求消息编号（用于和响应消息配对）
        /// </summary>
        private string requestId;

        /// <summary>
        /// 请求消息编号（用于和响应消息配对）
        /// </summary>
        public string RequestId
        {
            // The id is copied onto the response so it can be matched back to this request; it is
            // not checked for null or uniqueness here.
            get { return requestId; }
            set { requestId = value; }
        }
        
        /// <summary>
        /// 请求类型
        /// </summary>
        private string requestType;

        /// <summary>
        /// 请求类型
        /// </summary>
        public string RequestType
        {
            get { return requestType; }
            set { requestType = value; }
        }

        /// <summary>
        /// 请求消息XML字符串
        /// </summary>
        private string requestXmlMessage;

        /// <summary>
        /// 请求消息XML字符串
        /// </summary>
        public string RequestXmlMessage
        {
            // Holds the raw XML text as given; nothing here parses or validates it.
            get { return requestXmlMessage; }
            set { requestXmlMessage = value; }
        }

        #endregion
    }
}
