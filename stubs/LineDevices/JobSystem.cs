// 替身（stand-in）：外部生产系统，不是真实系统。打印每个请求的路径和内容，回200。
using System;
using System.IO;
using System.Net;

namespace LineDevices
{
    public static class JobSystem
    {
        public static void Listen(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("生产系统替身 监听端口" + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
