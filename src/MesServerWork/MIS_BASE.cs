/*
 * Gateway between the MES service and station PLC tags. Nearly every member passes a fixed tag
 * type number and the station name to PlcDriver.Read or Write, converting reads to bool, int or
 * string. It also holds per-station caches (model ID, model, workpiece number, work order, repair
 * layer) that InitHashtable_MesServerCode builds from configuration; they must be built before
 * callers use them. Model information comes in two groups of tags: one the PLC reports (4–7, 113)
 * and one MES writes back (96–99).
 */
using DeviceDriver_BasicData;
using System;
using System.Collections;
using System.Configuration;

namespace MesServerWork
{
    /// <summary>
    /// 工位PLC信号读写
    /// </summary>
    public static class MIS_BASE
    {
        #region 变量
        /// <summary>
        /// All five tables stay null until InitHashtable_MesServerCode runs; their keys are the
        /// station names from the OpNames setting.
        /// </summary>
        public static Hashtable hashtable_EngineGetOver_EngineTypeID = null;//工位机型ID
        public static Hashtable hashtable_EngineGetOver_EngineType = null;//工位机型
        public static Hashtable hashtable_EngineGetOver_EngineID = null;//工位工件编号
        public static Hashtable hashtable_EngineGetOver_OrderForm = null;//工位工单
        /// <summary>
        /// Holds a key only for stations that have an OpNameRepair_&lt;station&gt; setting; other
        /// stations have no entry at all.
        /// </summary>
        public static Hashtable hashtable_OpNameRepair = null;//工位对应补焊层
        #endregion

        /// <summary>
        /// 按配置OpNames初始化工位缓存
        /// </summary>
        public static void InitHashtable_MesServerCode()
        {
            // New tables are filled completely before any is assigned to a field, so a reader of a
            // field never sees a half-filled table; calling again replaces all cached values with
            // defaults.
            Hashtable engineTypeID = new Hashtable(), engineType = new Hashtable(), engineID = new Hashtable(), orderForm = new Hashtable(), opNameRepair = new Hashtable();
            // Split on ',' without trimming, so "OP10, OP20" yields the key " OP20"; a missing
            // OpNames setting makes Split throw a NullReferenceException.
            foreach (string OpName in ConfigurationManager.AppSettings["OpNames"].Split(','))
            {
                // Every configured station starts with model ID 0 and empty strings until real
                // values are cached.
                engineTypeID[OpName] = 0;
                engineType[OpName] = "";
                engineID[OpName] = "";
                orderForm[OpName] = "";
                // An absent setting returns null, and such a station is simply left out of the
                // repair table.
                string repair = ConfigurationManager.AppSettings["OpNameRepair_" + OpName];
                if (repair != null) opNameRepair[OpName] = repair;
            }
            hashtable_OpNameRepair = opNameRepair;
            hashtable_EngineGetOver_EngineType = engineType;
            hashtable_EngineGetOver_EngineID = engineID;
            hashtable_EngineGetOver_OrderForm = orderForm;
            hashtable_EngineGetOver_EngineTypeID = engineTypeID;//最后赋值：调用方以它判断是否已初始化
        }

        #region PLC读写
        /// <summary>
        /// All PLC traffic in this class passes through these two methods: the tag type number
        /// selects the signal and OpName selects the station.
        /// </summary>
        public static void WritePLC(int TagTypeID, string OpName, object value) { PlcDriver.Write(TagTypeID, OpName, value); }
        public static object ReadPLC(int TagTypeID, string OpName) { return PlcDriver.Read(TagTypeID, OpName); }
        public static void Write_TagTypeID(int TagTypeID, string OpName, object value) { WritePLC(TagTypeID, OpName, value); }
        /// <summary>
        /// The raw PLC value is returned as text through the out parameter.
        /// </summary>
        public static void Read_TagTypeID(int TagTypeID, string OpName, out string value) { value = ReadPLC(TagTypeID, OpName).ToString(); }
        /// <summary>
        /// Convert.ToBoolean and Convert.ToInt32 turn null into false or 0; a value that cannot be
        /// converted throws FormatException or InvalidCastException.
        /// </summary>
        private static bool ReadBool(int TagTypeID, string OpName) { return Convert.ToBoolean(ReadPLC(TagTypeID, OpName)); }
        private static int ReadInt(int TagTypeID, string OpName) { return Convert.ToInt32(ReadPLC(TagTypeID, OpName)); }
        #endregion

        #region 机型信息
        /// <summary>
        /// PLC机型信息
        /// </summary>
        public static void GetEngineTypeFromPLC(string OpName, out int engineTypeID, out string engineType, out string engineID, out int partPallet_Code, out string orderForm)
        {
            // The five tags are read one after another, not as one snapshot, so if the PLC changes
            // them during the call the values can come from different moments.
            engineTypeID = ReadInt(4, OpName);
            engineType = ReadPLC(5, OpName).ToString();
            engineID = ReadPLC(6, OpName).ToString();
            partPallet_Code = ReadInt(113, OpName);
            orderForm = ReadPLC(7, OpName).ToString();
        }
        /// <summary>
        /// MES下发的机型信息
        /// </summary>
        public static void GetEngineTypeFromPLC_MES(string OpName, out int engineTypeID, out string engineType, out string engineID, out string orderForm)
        {
            // These are the same tag types (96–99) that the Write_*_MES methods below write.
            engineTypeID = ReadInt(96, OpName);
            engineType = ReadPLC(97, OpName).ToString();
            engineID = ReadPLC(98, OpName).ToString();
            orderForm = ReadPLC(99, OpName).ToString();
        }
        public static void Write_EngineTypeID_MES(string OpName, int value) { WritePLC(96, OpName, value); }
        public static void Write_EngineType_MES(string OpName, string value) { WritePLC(97, OpName, value); }
        public static void Write_EngineID_MES(string OpName, string value) { WritePLC(98, OpName, value); }
        public static void Write_OrderForm_MES(string OpName, string value) { WritePLC(99, OpName, value); }

        /// <summary>
        /// 清空工位MoBy信息
        /// </summary>
        public static void Write_ClearMesMoby(string OpName) { MisDataFunDll.MesDb.Execute("DELETE FROM MIS_MOBY WHERE OpName = @p0", OpName); }
        #endregion

        #region 工位信号
        /// <summary>
        /// Some signals are both read and written on the same tag type (3, 9, 20, 33), so a read
        /// can return what MES itself wrote.
        /// </summary>
        public static void Read_WorkStart(string OpName, out bool value) { value = ReadBool(2, OpName); }
        public static void Write_FixAllow(string OpName, bool value) { WritePLC(3, OpName, value); }
        public static void Read_FixAllow(string OpName, out bool value) { value = ReadBool(3, OpName); }
        public static void Write_FalseGO(string OpName, bool value) { WritePLC(8, OpName, value); }
        public static void Write_PalletInfo(string OpName, int value) { WritePLC(9, OpName, value); }
        public static void Read_PalletInfo(string OpName, out int value) { value = ReadInt(9, OpName); }
        public static void Write_OnLineState(string OpName, int value) { WritePLC(10, OpName, value); }
        public static void Write_PartPalletGoOver(string OpName, int value) { WritePLC(11, OpName, value); }
        public static void Write_IsAutoGetEngineID(string OpName, int value) { WritePLC(12, OpName, value); }
        public static void Write_RepairUpline_MES(string OpName, bool value) { WritePLC(13, OpName, value); }
        public static void Write_Normal(string OpName, int value) { WritePLC(15, OpName, value); }
        public static void Write_UnNormal(string OpName, int value) { WritePLC(16, OpName, value); }
        public static void Write_ResetDevice(string OpName, bool value) { WritePLC(17, OpName, value); }
        public static void Write_UpdatePalletOK(string OpName, bool value) { WritePLC(18, OpName, value); }
        public static void Read_QualityData_Read_CF(string OpName, out bool value) { value = ReadBool(19, OpName); }
        public static void Write_MesReadOver(string OpName, bool value) { WritePLC(20, OpName, value); }
        public static void Read_MesReadOver(string OpName, out bool value) { value = ReadBool(20, OpName); }
        public static void Read_QualityMask(string OpName, out int value) { value = ReadInt(21, OpName); }
        public static void Write_MaterialVerifyOver(string OpName, bool value) { WritePLC(33, OpName, value); }
        public static void Read_MaterialVerifyOver(string OpName, out bool value) { value = ReadBool(33, OpName); }
        public static void Read_PartLoad(string OpName, out bool value) { value = ReadBool(43, OpName); }
        public static void Read_EngineGetOver_PLC(string OpName, out bool value) { value = ReadBool(44, OpName); }
        public static void Write_EngineTypeGetOver_MES(string OpName, bool value) { WritePLC(45, OpName, value); }
        public static void Write_ConfirmOkGo(string OpName, bool value) { WritePLC(51, OpName, value); }
        #endregion
    }
}
