/*
 * Broadcasts text lines to every registered stream, each message as one UTF-8 line that starts
 * with "MES|". A stream whose write throws is dropped and closed.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MesServerWork
{
    /// <summary>
    /// 发送消息到客户端
    /// </summary>
    public static class SendMessageFun
    {
        /// <summary>
        /// Any Stream can be registered. Code that reads or changes the list locks on the list
        /// itself.
        /// </summary>
        public static List<Stream> Clients = new List<Stream>();//已连接的客户端

        /// <summary>
        /// 发送一行到所有客户端，发送失败的客户端移除并关闭
        /// </summary>
        /// <param name="taginfo"></param>
        public static void AsyncSendMessage(string taginfo)
        {
            byte[] data = Encoding.UTF8.GetBytes(taginfo + "\n");
            lock (Clients)
            {
                // Iterates over a copy so that a failed stream can be removed from the list inside
                // the loop.
                foreach (Stream client in Clients.ToArray())
                {
                    try
                    {
                        // Writes happen inside the lock, so a client that stops reading holds up
                        // every send until its write times out.
                        client.Write(data, 0, data.Length);
                    }
                    catch
                    {
                        Clients.Remove(client);
                        client.Close();//关闭连接，客户端重连后重新接收
                    }
                }
            }
        }

        /// <summary>
        /// 发送 MES|tagName|OpName|tagValue
        /// </summary>
        public static void SendInfomation(string tagName, string tagValue, string OpName)
        {
            // SendInfomation("checkWorkOverIsShow", "0", "OP10") sends
            // MES|checkWorkOverIsShow|OP10|0. OpName comes before the value, in a different order
            // from the arguments.
            AsyncSendMessage("MES|" + tagName + "|" + OpName + "|" + tagValue);
        }

        public static void SendMessage(string tagName, string tagValue, string OpName)
        {
            SendInfomation(tagName, tagValue, OpName);
        }

        /// <summary>
        /// 发送提示信息
        /// </summary>
        public static void AsyncSendMessage_Notice(string OpName, string content)
        {
            SendInfomation("Notice", content, OpName);
        }
    }
}
