/*
 * Appends one row to MIS_MesLog holding the station, the log type's name (such as ServerError),
 * the text, and the local time formatted by the current culture.
 */
using MisDataFunDll;
using System;

namespace MisDataSaveDate.Helper
{
    /// <summary>
    /// MES日志类型
    /// </summary>
    public enum MesLogType { ServerError }

    /// <summary>
    /// MES日志
    /// </summary>
    public static class ApiLogHelper
    {
        /// <summary>
        /// 写入MIS_MesLog
        /// </summary>
        public static void SaveMesLog(string OpName, string content, MesLogType logType)
        {
            MesDb.Execute("INSERT INTO MIS_MesLog(OpName, LogType, Content, LogTime) VALUES(@p0, @p1, @p2, @p3)", OpName, logType.ToString(), content, DateTime.Now.ToString());
        }
    }
}
