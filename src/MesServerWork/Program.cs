/*
 * Runs the MES server: the tables are created, then a TCP listener accepts clients forever and
 * gives each its own task, which reads UTF-8 lines and passes each one to a single shared
 * FunctionMES. Each client's stream is also registered in SendMessageFun.Clients while its
 * connection is being read, so broadcast lines reach it.
 */
using MesServerFunctions;
using MisDataFunDll;
using MyLog4Net;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MesServerWork
{
    /// <summary>
    /// MES服务：监听ListenPort，客户端发来的每一行交给FunWork
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One instance serves every client task, so FunWork may run on several threads at
            // once.
            FunctionMES functionMES = new FunctionMES();
            MesDb.CreateTables();
            // A missing ListenPort setting reads as null, which Convert.ToInt32 turns into 0, so
            // the listener would take a port chosen by the system.
            int port = Convert.ToInt32(ConfigurationManager.AppSettings["ListenPort"]);
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            MyLogHelper.Info("MesServer", "监听端口" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(functionMES, client));
            }
        }

        /// <summary>
        /// 接收客户端数据
        /// </summary>
        private static void Serve(FunctionMES functionMES, TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            stream.WriteTimeout = 5000;//客户端不再读时发送超时，移除该客户端，不挡住其他客户端
            // The stream is added before the first line is read, so the client also gets the
            // answers to its own lines. The lock is the same one AsyncSendMessage holds while it
            // writes.
            lock (SendMessageFun.Clients) SendMessageFun.Clients.Add(stream);
            using (client)
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string recData;
                while ((recData = reader.ReadLine()) != null)
                {
                    try
                    {
                        functionMES.FunWork(recData);
                    }
                    catch (Exception ex)
                    {
                        // A failing line is logged with its text and the loop goes on, so one bad
                        // line does not drop the connection.
                        MyLogHelper.Error("FunWork", recData + " " + ex.Message);
                    }
                }
            }
            lock (SendMessageFun.Clients) SendMessageFun.Clients.Remove(stream);
        }
    }
}
