using MesServerWork;
using Microsoft.Data.Sqlite;
using MisDataFunDll;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MesServer.Tests
{
    public class StartTest : LineTest
    {
        [Fact]
        public void Start_CreatesTablesAndAnswersEveryClient()
        {
            new Thread(() => Program.Main(new string[0])) { IsBackground = true }.Start();
            TcpClient sender = new TcpClient(), screen = new TcpClient();
            Until(() => { try { sender.Connect("127.0.0.1", 9000); return true; } catch (SocketException) { return false; } });
            screen.Connect("127.0.0.1", 9000);
            Until(() => { lock (SendMessageFun.Clients) return SendMessageFun.Clients.Count == 3; });

            using (SqliteConnection connection = new SqliteConnection(MesDb.ConnectionString))
            {
                connection.Open();
                Assert.Equal(9L, new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE name LIKE 'MIS_%'", connection).ExecuteScalar());
            }
            byte[] lines = Encoding.UTF8.GetBytes("不完整的行\nWEB|checkWorkOver|OP10|1\n");
            sender.GetStream().Write(lines, 0, lines.Length);
            Assert.Equal("MES|checkWorkOverIsShow|OP10|0", new StreamReader(screen.GetStream()).ReadLine());
            Assert.Equal("MES|checkWorkOverIsShow|OP10|0", new StreamReader(sender.GetStream()).ReadLine());
            Assert.Equal("1", Tag(30));
            sender.Close();
            screen.Close();
        }
    }
}
