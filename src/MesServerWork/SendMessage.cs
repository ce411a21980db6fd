/*
 * Pushes station data to the web side. Each method runs a query or lookup, serializes the result
 * to JSON and passes it to SendMessageFun.SendInfomation with a message name and the station. The
 * picture and step messages find the model through the station's MIS_MOBY row, so they send an
 * empty list when that row is missing or its EngineType matches no process rows.
 */
using MisDataFunDll;
using Newtonsoft.Json;

namespace MesServerWork
{
    /// <summary>
    /// 发送工位信息到Web
    /// </summary>
    public static class SendMessage
    {
        /// <summary>
        /// Both methods pass straight through to SendMessageFun.
        /// </summary>
        public static void AsyncSendMessage(string taginfo) { SendMessageFun.AsyncSendMessage(taginfo); }
        public static void AsyncSendMessage_Notice(string OpName, string content) { SendMessageFun.AsyncSendMessage_Notice(OpName, content); }

        /// <summary>
        /// 发送MoBy信息
        /// </summary>
        public static void ShowMoby_FirstOpName(string OpName)
        {
            // Sends every MIS_MOBY column for the station; at most one row exists because
            // OpName_MIS_MOBY_Insert upserts on OpName.
            SendQuery("ShowMoby", OpName, "SELECT * FROM MIS_MOBY WHERE OpName = @p0");
        }

        /// <summary>
        /// 发送当前机型的工艺图片
        /// </summary>
        public static void PicShow_FirstOpName(string OpName)
        {
            SendQuery("PicShow", OpName, "SELECT p.StepNo, p.PicPath FROM MIS_Process p JOIN MIS_MOBY m ON m.OpName = p.OpName AND m.EngineType = p.EngineType WHERE p.OpName = @p0 ORDER BY p.StepNo");
        }

        /// <summary>
        /// 发送当前机型的工步
        /// </summary>
        public static void ProcessList_FirstOpName(string OpName)
        {
            SendQuery("ProcessList", OpName, "SELECT p.StepNo, p.StepName FROM MIS_Process p JOIN MIS_MOBY m ON m.OpName = p.OpName AND m.EngineType = p.EngineType WHERE p.OpName = @p0 ORDER BY p.StepNo");
        }

        /// <summary>
        /// 发送物料信息
        /// </summary>
        public static void MaterialList(string OpName)
        {
            SendMessageFun.SendInfomation("MaterialList", JsonConvert.SerializeObject(MisDataFun.Get_MaterialList(OpName)), OpName);
        }

        /// <summary>
        /// Does the same thing as MaterialList.
        /// </summary>
        public static void MaterialList_FirstOpName(string OpName) { MaterialList(OpName); }

        /// <summary>
        /// 发送工位实际产量
        /// </summary>
        public static void SendActuallyCount(string OpName, int value)
        {
            // The sum covers all work orders at the station, and IFNULL makes a station with no
            // rows send "0" instead of an empty value.
            SendMessageFun.SendInfomation("ActuallyCount", MesDb.Query("SELECT IFNULL(SUM(FinishCount), 0) FROM MIS_WorkOrderOp WHERE OpName = @p0", OpName).Rows[0][0].ToString(), OpName);
        }

        private static void SendQuery(string tagName, string OpName, string sql)
        {
            // Newtonsoft serializes the DataTable as a JSON array with one object per row, keyed
            // by column name.
            SendMessageFun.SendInfomation(tagName, JsonConvert.SerializeObject(MesDb.Query(sql, OpName)), OpName);
        }
    }
}
