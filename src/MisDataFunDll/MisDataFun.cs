/*
 * Applies the MES rules for work orders, workpiece numbers and materials on top of MesDb. The next
 * order for loading is the first one by OrderForm whose LoadCount is below PlanCount:
 * GetEngineType_Order reserves a unit by incrementing LoadCount, while Get_ReqEarlyFeedingData
 * only previews it. Both build the workpiece number from the order and the load count. Station
 * completions are counted in MIS_WorkOrderOp and checked by WorkOrderCheck. Scanned codes are
 * recorded in MIS_MaterialRecord when they start with a code configured in MIS_Material, and the
 * station's MIS_MOBY workpiece decides which records count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MisDataFunDll
{
    /// <summary>
    /// MES数据处理：机型、工单、物料
    /// </summary>
    public static class MisDataFun
    {
        /// <summary>
        /// MIS_MOBY表字段
        /// </summary>
        public enum MobyTagType { WorkStartIn, WorkStart, WorkStartOut, EngineTypeID, EngineType, EngineID, OrderForm, PartPallet_Code, EngineTypeID_MES, EngineType_MES, EngineID_MES, OrderForm_MES }

        /// <summary>
        /// Orders whose LoadCount has reached PlanCount are skipped; when none remain, the subquery
        /// yields NULL and the callers' WHERE matches no row.
        /// </summary>
        private const string NextOrderForm = "SELECT OrderForm FROM MIS_WorkOrder WHERE LoadCount < PlanCount ORDER BY OrderForm LIMIT 1";//第一个未上满的工单
        private const string NoOrder = "无可上线工单！";

        /// <summary>
        /// 拆分接收数据 Device|TagID|OpName|TagValue
        /// </summary>
        /// <param name="recData"></param>
        /// <returns></returns>
        public static List<string> GetCmdStringList(string recData)
        {
            // There is no field check: fewer than four fields just gives a shorter list, and a '|'
            // inside TagValue splits it into extra items.
            return recData.Split('|').ToList();
        }

        /// <summary>
        /// 写入工位MoBy信息
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="tagType"></param>
        /// <param name="value"></param>
        public static void OpName_MIS_MOBY_Insert(string OpName, MobyTagType tagType, string value)
        {
            // The enum member name is used as the column name, so each member must match a
            // MIS_MOBY column; it is concatenated into the SQL because column names cannot be
            // bound as parameters.
            string column = tagType.ToString();
            // For a new station this inserts a row with only this column set; for an existing
            // station it changes only this column.
            MesDb.Execute("INSERT INTO MIS_MOBY(OpName, " + column + ") VALUES(@p0, @p1) ON CONFLICT(OpName) DO UPDATE SET " + column + " = excluded." + column, OpName, value);
        }

        /// <summary>
        /// 套件上料：取工单下一台工件并计数
        /// </summary>
        public static void GetEngineType_Order(string OpName, out int identify, out string engineType, out string engineID, out string orderForm, out int ispartcount, out int ispartcountNum, out string resinfo)
        {
            // Choosing the order and incrementing it happen in one UPDATE…RETURNING statement
            // under MesDb's lock, so two calls cannot get the same unit. RETURNING gives the count
            // after the increment: a LoadCount of 4 becomes 5, and the workpiece number ends in
            // 0005.
            DataTable order = MesDb.Query("UPDATE MIS_WorkOrder SET LoadCount = LoadCount + 1 WHERE OrderForm = (" + NextOrderForm + ") RETURNING OrderForm, EngineTypeID, EngineType, LoadCount");
            // The outputs start as the failure result (ispartcountNum 2 and the no-order message)
            // and are overwritten only when a row comes back.
            identify = 0; engineType = ""; engineID = ""; orderForm = ""; ispartcount = 0;
            ispartcountNum = 2;
            resinfo = NoOrder;
            if (order.Rows.Count == 0) return;
            identify = Convert.ToInt32(order.Rows[0]["EngineTypeID"]);
            engineType = order.Rows[0]["EngineType"].ToString();
            engineID = EngineID(order.Rows[0]);
            orderForm = order.Rows[0]["OrderForm"].ToString();
            ispartcount = 1;
            ispartcountNum = 1;
            resinfo = "";
        }

        /// <summary>
        /// 提前上料：工单下一台工件，不计数
        /// </summary>
        /// <param name="OpName"></param>
        /// <returns>result(1成功 2失败), msg, 产品型号代码, 工件编号</returns>
        public static DataTable Get_ReqEarlyFeedingData(string OpName)
        {
            // This is only a SELECT, so LoadCount + 1 previews the number the next
            // GetEngineType_Order would assign without reserving it; a load in between can make
            // the two differ.
            DataTable order = MesDb.Query("SELECT OrderForm, EngineTypeID, LoadCount + 1 AS LoadCount FROM MIS_WorkOrder WHERE OrderForm = (" + NextOrderForm + ")");
            // Values must follow the order of the column list: result, msg, model code, workpiece
            // number.
            if (order.Rows.Count == 0) return Row("result,msg,产品型号代码,工件编号", 2, NoOrder, 0, "");
            return Row("result,msg,产品型号代码,工件编号", 1, "", order.Rows[0]["EngineTypeID"], EngineID(order.Rows[0]));
        }

        /// <summary>
        /// 工单校验
        /// </summary>
        /// <returns>result(1可生产 2工单不存在或机型不符 3工单已完成), msg</returns>
        public static DataTable WorkOrderCheck(string OpName, string engineID, string orderForm, string engineType)
        {
            // The LEFT JOIN keeps an order that was never finished at this station, and IFNULL
            // gives it a FinishCount of 0.
            DataTable order = MesDb.Query("SELECT w.EngineType, w.PlanCount, IFNULL(o.FinishCount, 0) AS FinishCount FROM MIS_WorkOrder w LEFT JOIN MIS_WorkOrderOp o ON o.OrderForm = w.OrderForm AND o.OpName = @p0 WHERE w.OrderForm = @p1", OpName, orderForm);
            if (order.Rows.Count == 0) return Row("result,msg", 2, "工单" + orderForm + "不存在！");
            // The model check is an exact string comparison, so a difference in case or a trailing
            // space gives result 2.
            if (order.Rows[0]["EngineType"].ToString() != engineType) return Row("result,msg", 2, "工件" + engineID + "机型" + engineType + "与工单" + orderForm + "不一致！");
            // The count is per station: with PlanCount 10 and this station's FinishCount 10 the
            // result is 3, even if other stations have finished fewer.
            if (Convert.ToInt32(order.Rows[0]["FinishCount"]) >= Convert.ToInt32(order.Rows[0]["PlanCount"])) return Row("result,msg", 3, "工单" + orderForm + "已完成计划数量！");
            return Row("result,msg", 1, "");
        }

        /// <summary>
        /// 工序完工：工单工序产量+1
        /// </summary>
        public static void WorkOrderOpWorkOver(string OpName, string engineID, string orderForm)
        {
            // Counts per order and station, not per workpiece: the first completion inserts 1, and
            // every later call adds 1.
            MesDb.Execute("INSERT INTO MIS_WorkOrderOp(OrderForm, OpName, FinishCount) VALUES(@p0, @p1, 1) ON CONFLICT(OrderForm, OpName) DO UPDATE SET FinishCount = FinishCount + 1", orderForm, OpName);
        }

        /// <summary>
        /// 物料校验（指定物料类型）
        /// </summary>
        /// <returns>result(1通过 2失败)</returns>
        public static DataTable XD_MaterialsVerify(string OpName, string engineID, string materialsCode, int materialsType)
        {
            // Returns 1 when a configured material of this type matched and a record was written,
            // and 2 otherwise.
            return Row("result", MaterialRecord(OpName, engineID, materialsCode, materialsType) ? 1 : 2);
        }

        /// <summary>
        /// 缸筒扫码结束
        /// </summary>
        /// <returns>result(1未指定扫描 2已配置扫描)</returns>
        public static DataTable Get_MaterialsScanOverRes(string OpName, string orderForm, string engineID, string materialsCode)
        {
            // A match of any material type gives 2 and no match gives 1, the reverse of the
            // mapping in XD_MaterialsVerify.
            return Row("result", MaterialRecord(OpName, engineID, materialsCode, null) ? 2 : 1);
        }

        /// <summary>
        /// 判断是否可装配：工位物料都已扫描
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="OperatorResult">1:开启装配 2:关闭装配</param>
        public static void MesServer_Judge_IsCanWork(string OpName, out int OperatorResult)
        {
            // A station with no configured materials has no missing scan and gets 1; a single
            // material without a ScanCode gives 2.
            OperatorResult = Get_MaterialList(OpName).Select("ScanCode IS NULL").Length == 0 ? 1 : 2;
        }

        /// <summary>
        /// 工位物料及当前工件已扫的物料码
        /// </summary>
        public static DataTable Get_MaterialList(string OpName)
        {
            // ScanCode is the newest record (highest rowid) of each material type at this station
            // whose EngineID equals the station's MIS_MOBY workpiece. Scans for earlier workpieces
            // are ignored, and without a MOBY row every ScanCode is NULL.
            return MesDb.Query("SELECT m.MaterialsType, m.MaterialsCode, (SELECT r.MaterialsCode FROM MIS_MaterialRecord r JOIN MIS_MOBY y ON y.OpName = r.OpName AND y.EngineID = r.EngineID WHERE r.OpName = m.OpName AND r.MaterialsType = m.MaterialsType ORDER BY r.rowid DESC LIMIT 1) AS ScanCode FROM MIS_Material m WHERE m.OpName = @p0", OpName);
        }

        /// <summary>
        /// 物料记录关联质量数据
        /// </summary>
        public static void Material_Insert(string OpName, int dtIndex)
        {
            // Links the station's material records to a quality row through the EngineID stored
            // there; a dtIndex with no quality row makes the subquery NULL, and then nothing is
            // updated.
            MesDb.Execute("UPDATE MIS_MaterialRecord SET DtIndex = @p1 WHERE OpName = @p0 AND EngineID = (SELECT EngineID FROM MIS_QualityData WHERE DtIndex = @p1)", OpName, dtIndex);
        }

        /// <summary>
        /// 质量数据写入上料时间
        /// </summary>
        public static void WorkStartInsert(string OpName, int dtIndex)
        {
            // Copies WorkStartIn from the station's MOBY row; if that row is missing, the column
            // is set to NULL.
            MesDb.Execute("UPDATE MIS_QualityData SET WorkStartIn = (SELECT WorkStartIn FROM MIS_MOBY WHERE OpName = @p0) WHERE DtIndex = @p1", OpName, dtIndex);
        }

        /// <summary>
        /// 物料码以工位配置的物料码开头则记录扫码
        /// </summary>
        /// <param name="materialsType">null:不限物料类型</param>
        /// <returns>是否匹配</returns>
        private static bool MaterialRecord(string OpName, string engineID, string materialsCode, int? materialsType)
        {
            // Prefix match: a configured code "ABC" accepts "ABC123", and an empty configured code
            // accepts every scan. When several configured codes match, LIMIT 1 records only one of
            // them, without a set order. A null materialsType accepts any type, and the method
            // returns true only when a row was inserted.
            return MesDb.Execute("INSERT INTO MIS_MaterialRecord(OpName, EngineID, MaterialsType, MaterialsCode) SELECT OpName, @p1, MaterialsType, @p2 FROM MIS_Material WHERE OpName = @p0 AND substr(@p2, 1, length(MaterialsCode)) = MaterialsCode AND (@p3 IS NULL OR MaterialsType = @p3) LIMIT 1", OpName, engineID, materialsCode, materialsType) > 0;
        }

        private static string EngineID(DataRow order)
        {
            // Order number, a dash, then the load count padded to four digits: order "W1" with
            // LoadCount 7 gives "W1-0007", and counts above 9999 simply get longer.
            return order["OrderForm"] + "-" + Convert.ToInt32(order["LoadCount"]).ToString("D4");
        }

        /// <summary>
        /// 单行结果表
        /// </summary>
        /// <param name="columns">逗号分隔的列名</param>
        private static DataTable Row(string columns, params object[] values)
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Split(',')) table.Columns.Add(column, typeof(object));
            // Values fill the columns in order: passing more values than columns throws, and
            // columns with no value are left DBNull.
            table.Rows.Add(values);
            return table;
        }
    }
}
