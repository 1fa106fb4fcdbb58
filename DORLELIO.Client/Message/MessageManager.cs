/*
 * Keeps one growing text log, locked because threads other than the UI thread add to it, and
 * raises MessageAdded after each append so the main window can show the whole log again.
 */
using System;
using System.Text;

namespace DORLELIO.Client.Message
{
    /// <summary>
    /// 保存运行消息，供主窗口显示；监听线程也会添加消息
    /// </summary>
    public class MessageManager
    {
        private static readonly MessageManager messageManager = new MessageManager();
        private readonly StringBuilder messages = new StringBuilder();

        /// <summary>
        /// 添加消息后触发，可能在非UI线程上
        /// </summary>
        public event EventHandler MessageAdded;

        private MessageManager()
        {
        }

        public static MessageManager GetInstance()
        {
            return messageManager;
        }

        public void AddMessage(string message)
        {
            lock (messages)
            {
                // No separator is added, so callers supply their own line breaks.
                messages.Append(message);
            }
            // Copied first, so a handler removed on another thread after the null check leaves no
            // null to call.
            EventHandler handler = MessageAdded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public string GetMessages()
        {
            lock (messages)
            {
                return messages.ToString();
            }
        }
    }
}
