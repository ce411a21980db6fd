/*
 * Routes all SQLite access through one lock. Each Query or Execute opens a fresh connection, binds
 * positional values as @p0, @p1…, runs the statement and disposes the connection. The first Open
 * for a given connection string runs the whole MesDb.sql script from the application folder, so
 * the tables exist before the first real statement. Assigning a different ConnectionString makes
 * the script run again on the next call.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Configuration;
using System.Data;
using System.IO;

namespace MisDataFunDll
{
    /// <summary>
    /// MES数据库（SQLite）访问，项目的所有数据库操作都经过这里
    /// </summary>
    public static class MesDb
    {
        #region 变量
        /// <summary>
        /// Read once, when the class is first used; a new value takes effect at the next Open,
        /// including a new schema script run.
        /// </summary>
        public static string ConnectionString = ConfigurationManager.AppSettings["MesDb"];//连接字符串
        /// <summary>
        /// Remembers which connection string has already run MesDb.sql; it is read and written only
        /// under lockDb.
        /// </summary>
        private static string createdConnectionString;//已建表的数据库
        /// <summary>
        /// Serializes all database work in the process, so statements never overlap each other or
        /// the schema script.
        /// </summary>
        private static readonly object lockDb = new object();
        #endregion

        /// <summary>
        /// 首次打开数据库时按MesDb.sql建表
        /// </summary>
        public static void CreateTables()
        {
            lock (lockDb)
            {
                // Opening is enough because Open runs the script on first use; the connection is
                // then closed at once.
                Open().Dispose();
            }
        }

        /// <summary>
        /// 查询，返回结果表
        /// </summary>
        /// <param name="sql">参数依次为@p0、@p1…</param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static DataTable Query(string sql, params object[] values)
        {
            lock (lockDb)
            {
                using (SqliteConnection connection = Open())
                using (SqliteCommand command = Command(connection, sql, values))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    // Columns keep the reader's names and the object type, so each value stays as
                    // SQLite returned it (long, double, string, byte[] or DBNull).
                    for (int i = 0; i < reader.FieldCount; i++) table.Columns.Add(reader.GetName(i), typeof(object));
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                    // The table is fully built before the reader and connection are disposed, so
                    // callers can keep using it after the lock is released.
                    return table;
                }
            }
        }

        /// <summary>
        /// 执行，返回影响行数
        /// </summary>
        /// <param name="sql">参数依次为@p0、@p1…</param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static int Execute(string sql, params object[] values)
        {
            lock (lockDb)
            {
                using (SqliteConnection connection = Open())
                using (SqliteCommand command = Command(connection, sql, values))
                {
                    // The affected-row count is what MisDataFun.MaterialRecord uses to tell
                    // whether a material code matched.
                    return command.ExecuteNonQuery();
                }
            }
        }

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(ConnectionString);
            connection.Open();
            if (createdConnectionString != ConnectionString)
            {
                // The schema script runs as one command text. The connection string is marked as
                // done only after the script succeeds, so a failing script runs again on the next
                // Open.
                using (SqliteCommand command = Command(connection, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MesDb.sql")))) command.ExecuteNonQuery();
                createdConnectionString = ConnectionString;
            }
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            // Null values become DBNull so that SQLite binds NULL; the parameter name comes from
            // the position, e.g. values[2] binds to @p2.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }
}
