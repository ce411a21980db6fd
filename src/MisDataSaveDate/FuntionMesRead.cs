/*
 * Reads a station's unreset alarms from MIS_Alarm into a table keyed by tag name, and forwards
 * single alarms to the web side as "Alarm" messages.
 */
using MesServerWork;
using MisDataFunDll;
using System.Collections;
using System.Data;

namespace MisDataSaveDate
{
    /// <summary>
    /// 安灯报警
    /// </summary>
    public static class FuntionMesRead
    {
        /// <summary>
        /// 工位未复位的报警 TagName → TagValue
        /// </summary>
        public static void Alarm_InitAlarm_Send(string OpName, out Hashtable hashtable)
        {
            hashtable = new Hashtable();
            foreach (DataRow row in MesDb.Query("SELECT TagName, TagValue FROM MIS_Alarm WHERE OpName = @p0 AND IsReset = 0", OpName).Rows)
            {
                // If a TagName appears more than once, the last row returned wins.
                hashtable[row["TagName"]] = row["TagValue"];
            }
        }

        /// <summary>
        /// 发送报警 MES|Alarm|tagName|value
        /// </summary>
        public static void Send_AlarmMsg(string tagName, string value)
        {
            // The tag name goes in the slot where the other senders pass the station name.
            SendMessageFun.SendInfomation("Alarm", value, tagName);
        }
    }
}
