/*
 * Base class for the line tests. Its static constructor starts the device programs once per
 * process and captures console output. Each test instance points MesDb at a new SQLite file and
 * makes a MemoryStream the only broadcast client. Helpers feed PLC and WEB lines straight to
 * FunWork on the test thread, read and write PLC tags, query SQL and poll with a deadline, and
 * Said returns everything broadcast so far. Test parallelization is off because all tests share
 * the static client list and the connection string.
 */
using MesServerFunctions;
using MesServerWork;
using MisDataFunDll;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MesServer.Tests
{
    /// <summary>
    /// 每个测试一个新的SQLite文件，收集发给客户端的行；电阻仪和生产系统替身在进程内启动一次
    /// </summary>
    public abstract class LineTest
    {
        /// <summary>
        /// This writer is never cleared, so it also holds output from every earlier test.
        /// </summary>
        protected static readonly StringWriter printed = new StringWriter();//替身打印的内容
        protected readonly FunctionMES functionMES = new FunctionMES();
        private readonly MemoryStream said = new MemoryStream();

        static LineTest()
        {
            Console.SetOut(TextWriter.Synchronized(printed));
            Task.Run(() => LineDevices.Program.Main(new string[0]));
            // Waits at most 10 s for both listen messages. SpinUntil returns false on timeout
            // instead of throwing.
            SpinWait.SpinUntil(() => printed.ToString().Contains("监听端口9001") && printed.ToString().Contains("监听端口9002"), 10000);
        }

        protected LineTest()
        {
            MesDb.ConnectionString = "Data Source=" + Path.Combine(AppContext.BaseDirectory, Guid.NewGuid() + ".db");
            lock (SendMessageFun.Clients)
            {
                SendMessageFun.Clients.Clear();
                SendMessageFun.Clients.Add(said);
            }
        }

        protected void Plc(int code, bool value, string op = "OP10")
        {
            // Plc(2, true) gives
            // PLC|2|OP10|{"OpName":"OP10","TagID":"2","TagValue":"True","TagTypeCodeID":"2"}. The
            // JSON keys are the properties of CustomeEvetnArgs, and a bool prints as True or
            // False.
            functionMES.FunWork("PLC|" + code + "|" + op + "|{\"OpName\":\"" + op + "\",\"TagID\":\"" + code + "\",\"TagValue\":\"" + value + "\",\"TagTypeCodeID\":\"" + code + "\"}");
        }

        protected void Web(string command, string value, string op = "OP10")
        {
            functionMES.FunWork("WEB|" + command + "|" + op + "|" + value);
        }

        protected static string Tag(int id, string op = "OP10") { return MIS_BASE.ReadPLC(id, op).ToString(); }

        protected static void SetTags(string op, params object[] idValues)
        {
            // Arguments come in id, value pairs, and each id must be a boxed int for the cast to
            // succeed.
            for (int i = 0; i < idValues.Length; i += 2) MIS_BASE.WritePLC((int)idValues[i], op, idValues[i + 1]);
        }

        /// <summary>
        /// 第一行第一列，无行时为null
        /// </summary>
        protected static string Sql(string sql, params object[] values)
        {
            DataTable table = MesDb.Query(sql, values);
            // A NULL cell prints as an empty string, so null means there was no row at all.
            return table.Rows.Count == 0 ? null : table.Rows[0][0].ToString();
        }

        protected string Said()
        {
            lock (SendMessageFun.Clients) return Encoding.UTF8.GetString(said.ToArray());
        }

        /// <summary>
        /// 等待后台处理完成
        /// </summary>
        protected static void Until(Func<bool> done, int seconds = 5)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "等待超时");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// 工单ORD1(V8, 1001, 计划2台)，工位OP10物料缸筒(类型1, CYL)及工艺
        /// </summary>
        protected static void OrderAndMaterial()
        {
            MesDb.Execute("INSERT INTO MIS_WorkOrder VALUES('ORD1', 1001, 'V8', 2, 0); INSERT INTO MIS_Material VALUES('OP10', 1, 'CYL'); INSERT INTO MIS_Process VALUES('OP10', 'V8', 1, '装缸筒', 'pic/1.png')");
        }

        /// <summary>
        /// 工件ORD1-0001在OP10：PLC与MES机型信息一致
        /// </summary>
        protected static void EngineOnLine()
        {
            OrderAndMaterial();
            // Tags 4 to 7 get the same four values as tags 96 to 99.
            SetTags("OP10", 4, 1001, 5, "V8", 6, "ORD1-0001", 7, "ORD1", 96, 1001, 97, "V8", 98, "ORD1-0001", 99, "ORD1");
        }
    }
}
