/*
 * Starts the real server Main on a background thread and checks it end to end through two TCP
 * clients on port 9000. It checks that the tables are created, that a bad line is survived, that
 * every client is answered, and that answers still reach one client while another stops reading.
 */
using MesServerWork;
using Microsoft.Data.Sqlite;
using MisDataFunDll;
using System;
using System.IO;
using System.Linq;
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
            using TcpClient sender = new TcpClient(), screen = new TcpClient();
            // Retries until Main's listener accepts a connection, for up to the default 5 s.
            Until(() => { try { sender.Connect("127.0.0.1", 9000); return true; } catch (SocketException) { return false; } });
            screen.Connect("127.0.0.1", 9000);
            // Three streams: LineTest's MemoryStream plus the two sockets.
            Until(() => { lock (SendMessageFun.Clients) return SendMessageFun.Clients.Count == 3; });

            using (SqliteConnection connection = new SqliteConnection(MesDb.ConnectionString))
            {
                connection.Open();
                Assert.Equal(9L, new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE name LIKE 'MIS_%'", connection).ExecuteScalar());
            }
            // The first line is expected to fail in FunWork without closing the connection, since
            // the second line still gets answered.
            byte[] lines = Encoding.UTF8.GetBytes("不完整的行\nWEB|checkWorkOver|OP10|1\n");
            sender.GetStream().Write(lines, 0, lines.Length);
            Assert.Equal("MES|checkWorkOverIsShow|OP10|0", new StreamReader(screen.GetStream()).ReadLine());
            StreamReader answers = new StreamReader(sender.GetStream());
            Assert.Equal("MES|checkWorkOverIsShow|OP10|0", answers.ReadLine());
            Assert.Equal("1", Tag(30));

            // screen不再读：它的缓冲满后，sender仍收到全部回答
            MesDb.Execute("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 100) INSERT INTO MIS_Material SELECT 'OP10', i, hex(zeroblob(5000)) FROM n");
            lines = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("WEB|IniSingalToWeb|OP10|1\n", 30)));
            sender.GetStream().Write(lines, 0, lines.Length);
            // A stuck read throws after 20 s instead of hanging the test.
            sender.ReceiveTimeout = 20000;
            for (int materialLists = 0; materialLists < 30;) if (answers.ReadLine().Contains("|MaterialList|")) materialLists++;
        }
    }
}
