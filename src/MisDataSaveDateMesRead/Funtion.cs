/*
 * Saves one quality record per call. It reads the model information from the PLC, then reads each
 * tag ID listed in the QualityTags_<station> setting. Both are inserted with the triggering tag
 * and the time into MIS_QualityData, and the new DtIndex is returned so that MisDataFun can link
 * materials and the start time to that record.
 */
using MesServerWork;
using MisDataFunDll;
using System;
using System.Configuration;
using System.Linq;

namespace MisDataSaveDateMesRead
{
    /// <summary>
    /// 质量数据采集
    /// </summary>
    public static class Funtion
    {
        /// <summary>
        /// 保存质量数据：机型信息及配置QualityTags_工位的PLC标签值
        /// </summary>
        /// <returns>质量数据DtIndex</returns>
        public static int MesRead(string OpName, string tagValue, string tagID, bool flag)
        {
            int engineTypeID;
            string engineType;
            string engineID;
            int partPallet_Code;
            string orderForm;
            MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
            string qualityTags = ConfigurationManager.AppSettings["QualityTags_" + OpName] ?? "";
            // The setting "21,30" gives "21=<value>;30=<value>"; a missing setting gives an empty
            // string, and a non-numeric ID throws FormatException.
            string qualityData = string.Join(";", qualityTags.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => id + "=" + MIS_BASE.ReadPLC(Convert.ToInt32(id), OpName)));
            // ReadTime is stored as local time, formatted by the current culture.
            return Convert.ToInt32(MesDb.Query("INSERT INTO MIS_QualityData(OpName, EngineID, EngineType, OrderForm, TagID, TagValue, MesReadFlag, QualityData, ReadTime) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) RETURNING DtIndex",
                OpName, engineID, engineType, orderForm, tagID, tagValue, flag, qualityData, DateTime.Now.ToString()).Rows[0][0]);
        }
    }
}
