/*
 * Takes command strings from barcode, web and PLC sources, picks a handler by source and PLC tag
 * type code, and runs most handlers on the thread pool. Those handlers read and write station tags
 * through MIS_BASE, store data through MisDataFunDll and notify the web client.
 * EngineTypeGetOver_PLC depends on PartLoad: it only allows assembly when the PLC's engine data
 * equals the MES copy that PartLoad wrote. WorkStart with value 0 clears the flags the other
 * handlers set, and WebSubmit lets an operator set or pulse those flags by hand. Resistance tests
 * talk to a meter over TCP, sharing the station name through an AsyncLocal and a per-station
 * result flag.
 */
using DeviceDriver_BasicData;
using MesServerWork;
using MyLog4Net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ExternalDataSync;

namespace MesServerFunctions
{
    public class FunctionMES
    {
        #region 变量
        private object lockFunWork = null;
        public static int SubLineLoadPartCount = 2;//套件线上料完成个数
        public static int SubLineLoadPartCountMatch = 0;//套件线装配完成个数
        /// <summary>
        /// Set by ReqTestResistor on its pool thread. Task.Run copies the current execution
        /// context, so the Read loop and DataAnalysis started from TestResistor see the same
        /// station name and write that station's tags.
        /// </summary>
        private readonly AsyncLocal<string> _testOpName = new AsyncLocal<string>();//电阻测试的工位，各测试线程各自一份
        /// <summary>
        /// Reads and writes the AsyncLocal, so each flow sees only the station it set itself. A
        /// flow that never set it gets null.
        /// </summary>
        private string _opName { get { return _testOpName.Value; } set { _testOpName.Value = value; } }

        private object lockBarcode = new object();
        private object lockBarcodeEngineTypeGetOver = new object();
        private object lockMesRead = new object();

        /// <summary>
        /// Used twice: as the connect timeout, and as the fixed wait between sending the start
        /// command and starting to poll. A test can therefore spend up to 7 s connecting and always
        /// waits 7 s before the first query.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 7000; // 默认超时时间，单位为毫秒
        /// <summary>
        /// Each retry is one query sent after a 1 s pause. Polling gives the meter about 10 s after
        /// the 7 s wait before the test is reported as timed out.
        /// </summary>
        private const int MAX_RETRY_COUNT = 10; // 最大重试次数
        /// <summary>
        /// Guards each group of resistor tag writes (202 to 204 and 34), so a reset, an error write
        /// and a result write do not interleave. One object serves every station in this instance.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// A value set in a child flow, such as the Read task, does not flow back to the caller
        /// through an AsyncLocal. The result flag therefore lives here, keyed by station name,
        /// where both TestResistor's polling loop and the reader can see it.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _testOkByOp = new ConcurrentDictionary<string, bool>();//各工位电阻测试是否完成
        /// <summary>
        /// A station with no entry reads as not tested. Both accessors use _opName as the key, so
        /// it must be set first; ConcurrentDictionary throws ArgumentNullException for a null key.
        /// </summary>
        private bool _isTestOk { get { return _testOkByOp.TryGetValue(_opName, out bool ok) && ok; } set { _testOkByOp[_opName] = value; } }
        /// <summary>
        /// Length of the hex text of one result frame. n bytes render as 2n digits plus n−1 spaces,
        /// so 3n−1 = 113 gives n = 38 bytes.
        /// </summary>
        private const int RESULT_LENGTH = 113;
        #endregion

        private void aa()
        {
            
        }
        #region 工站功能
        /// <summary>
        /// 工站功能
        /// </summary>
        /// <param name="recData"></param>
        public void FunWork(string recData)
        {
            lockFunWork = new object();
            lock (lockFunWork)
            {
                // The list must hold at least four entries, read below as device, tag ID, station
                // and tag value in that order; fewer entries make the indexing throw.
                List<string> tags = MisDataFunDll.MisDataFun.GetCmdStringList(recData);
                string ConDevice = tags[0].ToString();
                string ConTagID = tags[1].ToString();
                string ConOpName = tags[2].ToString();
                string ConTagValue = tags[3].ToString();
                CustomeEvetnArgs customeEvetn = new CustomeEvetnArgs();
                string resValue;
                // Only BarCode, WEB and PLC are handled; any other device name falls through and
                // the message is dropped.
                switch (ConDevice)
                {
                    case "BarCode":
                        customeEvetn.OpName = ConOpName;
                        customeEvetn.TagValue = ConTagValue;
                        fun_Barcode(customeEvetn);
                        break;
                    case "WEB":
                        customeEvetn.OpName = ConOpName;
                        // WebSubmit later splits this back on '|' and needs exactly two parts,
                        // e.g. tag ID OnLineState with value 2 becomes OnLineState|2. A value that
                        // itself contains '|' yields three parts and is ignored there.
                        customeEvetn.TagValue = ConTagID + "|" + ConTagValue;
                        fun_WebSubmit(customeEvetn);
                        break;
                    case "PLC":
                        // For PLC messages the fourth field is a JSON CustomeEvetnArgs. Its own
                        // OpName, TagValue and TagTypeCodeID drive the handler, while ConOpName
                        // from the outer message is used only by the tag-48 branch.
                        customeEvetn = JsonConvert.DeserializeObject<CustomeEvetnArgs>(ConTagValue);
                        string curOpName = customeEvetn.TagID.ToString();
                        // Boolean tag values arrive as text. Mapping true/false in any case to 1/0
                        // lets every handler parse TagValue with Convert.ToInt32; other values
                        // pass through unchanged.
                        switch (customeEvetn.TagValue.ToString().ToLower())
                        {
                            case "false":
                                resValue = "0";
                                break;
                            case "true":
                                resValue = "1";
                                break;
                            default:
                                resValue = customeEvetn.TagValue.ToString();
                                break;
                        }
                        customeEvetn.TagValue = resValue;
                        // Codes not listed are ignored. Handlers that do work are queued to the
                        // thread pool, so FunWork returns before they run, and signals for the
                        // same or different stations can be processed concurrently. Code 48 is the
                        // exception and runs inline.
                        switch (customeEvetn.TagTypeCodeID.ToString())
                        {

                            case "2":
                                fun_WorkStart(customeEvetn);
                                break;
                            case "19":
                                fun_MesRead(customeEvetn);
                                break;
                            case "20":
                                fun_MesReadOver(customeEvetn);
                                break;
                            case "43":
                                PartLoad(customeEvetn);
                                break;
                            case "44":
                                fun_EngineTypeGetOverPLC(customeEvetn);
                                break;
                            case "51":
                                fun_ConfirmOkGo(customeEvetn);
                                break;
                            case "8":
                                fun_FalseGo(customeEvetn);
                                break;
                            case "14":
                                fun_HeartBeatMIS(customeEvetn);
                                break;
                            case "49"://缸筒扫码结束
                                fun_MaterislaScanOver(customeEvetn);
                                break;
                            case "65"://物料检查
                                fun_MaterialsVerify(customeEvetn);
                                break;
                            case "48"://打印条码
                                string printres;
                                // Reads tag 48 itself rather than using the JSON value. When it
                                // reads true or 1, the web client is told to print a pallet label.
                                // Tag 70 is written false either way; it is the same tag that
                                // WritePartPalletCode in WebSubmit sets true.
                                MIS_BASE.Read_TagTypeID(48, ConOpName, out printres);
                                if (printres.ToLower() == "true" || printres.ToLower() == "1") SendMessageFun.SendInfomation("writePallet", "1", ConOpName);
                                MIS_BASE.WritePLC(70, ConOpName, false);

                                break;
                            case "63"://提前上料
                                fun_ReqEarlyFeeding(customeEvetn);
                                break;
                            case "64"://电阻测试
                                fun_ReqTestResistor(customeEvetn);
                                break;


                        }
                        break;

                }
             }

        }
        /// <summary>
        /// Each fun_ wrapper that has a body only queues the matching handler on the thread pool,
        /// passing the event args as the state object; the handler casts it back to
        /// CustomeEvetnArgs.
        /// </summary>
        public void fun_Barcode(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Barcode), e);
        }
        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(EngineTypeGetOver_PLC), e);
        }
        public void fun_ConfirmOkGo(CustomeEvetnArgs e)
        {
        }

        public void fun_ReqEarlyFeeding(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReqEarlyFeeding), e);
        }

        public void fun_ReqTestResistor(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReqTestResistor), e);
        }

        public void fun_FalseGo(CustomeEvetnArgs e)
        {

        }
        public void fun_MesReadOver(CustomeEvetnArgs e)
        {


        }
        public void fun_MaterislaScanOver(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MaterialsScanOver), e);
        }
        public void fun_MaterialsVerify(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MaterialsVerify), e);
        }
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(MesRead), e);
        }
        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkStart), e);
        }
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(WebSubmit), e);
        }
        /// <summary>
        /// Returns the static counter, which is shared by every FunctionMES instance; nothing in
        /// this class changes it.
        /// </summary>
        public int fun_SubLineLoadPartCountMatch()
        {
            return SubLineLoadPartCountMatch;
        }

        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
        }
        public void fun_HeartBeatPLC(CustomeEvetnArgs e)
        {
        }

        #endregion

        #region 工站功能处理

        /// <summary>
        /// 获取条码开始装配
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="EngineTypeID"></param>
        /// <param name="EngineType"></param>
        /// <param name="EngineID"></param>
        /// <param name="PartPallet_Code"></param>
        /// <param name="OrderForm"></param>
        private void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code, string OrderForm)
        {
            // Set by MesServer_Judge_IsCanWork. Only 1 opens assembly; any other value leaves the
            // fixture closed.
            int OperatorResult;//0:未操作  1:开启装配  2:关闭装配  
            int workResult = 0;
            int faillResult = 1;
            // Rejects an empty handoff: a zero or negative type ID, or an empty engine ID or type,
            // stops here with a logged error and a notice, before anything is displayed or
            // authorized.
            if (EngineTypeID <= 0 || EngineID.Length == 0 || EngineType.Length == 0)
            {
                string logContent = "【" + OpName + "】PLC传递机型为空！";
                MyLog4Net.MyLogHelper.Error("EngineTypeGetOver", logContent);
                SendMessageFun.AsyncSendMessage_Notice(OpName, "PLC传递机型为空");
                return;
            }
            // Refreshes the station's web views (engine data, picture, process and material lists)
            // before authorization, so the operator sees the new workpiece even if assembly is
            // refused.
            SendMessage.ShowMoby_FirstOpName(OpName);
            SendMessage.PicShow_FirstOpName(OpName);
            SendMessage.ProcessList_FirstOpName(OpName);
            SendMessage.MaterialList_FirstOpName(OpName);
            MisDataFunDll.MisDataFun.MesServer_Judge_IsCanWork(OpName, out OperatorResult);

            // On 1 the fixture-allow flag is set and the external job-start interface is called
            // with the engine ID and order. Otherwise the operator is prompted to scan materials
            // and no flag is written.
            if (OperatorResult == 1)//开启装配授权
            {
                MIS_BASE.Write_FixAllow(OpName, true);
                WebApi.CALL_Inerface_DataHandle.CALL_Inerface_JobStart(OpName, EngineID, OrderForm);
            }
            else
            {
                SendMessageFun.AsyncSendMessage_Notice(OpName, "请扫描物料！");
            }
         }

        /// <summary>
        /// 保存机型信息
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="engineTypeID"></param>
        /// <param name="engineType"></param>
        private void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null) MIS_BASE.InitHashtable_MesServerCode();

            if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID.ContainsKey(OpName)) MIS_BASE.hashtable_EngineGetOver_EngineTypeID[OpName] = engineTypeID;

            if (MIS_BASE.hashtable_EngineGetOver_EngineType.ContainsKey(OpName)) MIS_BASE.hashtable_EngineGetOver_EngineType[OpName] = engineType;

            if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(OpName)) MIS_BASE.hashtable_EngineGetOver_EngineID[OpName] = engineID;

            if (MIS_BASE.hashtable_EngineGetOver_OrderForm.ContainsKey(OpName)) MIS_BASE.hashtable_EngineGetOver_OrderForm[OpName] = orderForm;
        }


        /// <summary>
        /// 补焊上线成功
        /// </summary>
        /// <param name="OpName"></param>
        private void IsNeedRepaire_OK(string OpName)
        {
        }

        /// <summary>
        /// 匹配 补焊机型
        /// </summary>
        /// <param name="e"></param>
        private void Match(string opName, string engineID, int engineTypeID, string engineType, int PartPallet_Code)
        {

            try
            {
                bool engineTypeGetOver;//补焊层装配机型获取完成
                int palletinfo;//0：未获取 1：已获取无标识 2：已上线
                string opnameRepair;//对应补焊层
                string orderForm;
                string isrepair;
                int palletStatus;//工件材料匹配状态0未匹配 1已匹配 2不确定
                opnameRepair = "";
                if (MIS_BASE.hashtable_OpNameRepair == null) MIS_BASE.InitHashtable_MesServerCode();
                if (MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName)) opnameRepair = MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                if (opnameRepair == "") return;
                MIS_BASE.Read_EngineGetOver_PLC(opnameRepair, out engineTypeGetOver);//扫码完成
                if (!engineTypeGetOver) return;

                MIS_BASE.Read_PalletInfo(opnameRepair, out palletinfo);
                if (palletinfo == 2) return;


                string ss;
                MIS_BASE.GetEngineTypeFromPLC(opnameRepair, out engineTypeID, out engineType, out engineID, out PartPallet_Code, out ss);

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// 强制匹配
        /// </summary>
        /// <param name="OpName"></param>
        private void ForceMatch(string opName)
        {

            try
            {


            }
            catch
            {


            }
        }
        #endregion

        #region 多线程事件处理
        /// <summary>
        /// 条码获取信号处理
        /// </summary>
        /// <param name="e"></param>
        public void Barcode(Object e)
        {
            lock (lockBarcode)
            {
                try
                {

                }
                catch (Exception)
                {
                    return;
                }
            }



        }
        /// <summary>
        /// 从PLC读取机型信息处理
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC(Object e)
        {
            // One lock for all stations in this instance, so the comparison and record inserts for
            // two stations never run at the same time. A slow database call delays every other
            // station's handoff.
            lock (lockBarcodeEngineTypeGetOver)
            {
                try
                {
                    CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                    string curOpName = Convert.ToString(custome.OpName);

                    // 1 means the PLC has finished taking over the engine data; any other value
                    // withdraws the fixture permission in the else branch.
                    int engineTypeGetOverHandIn = Convert.ToInt32(custome.TagValue);
                    if (engineTypeGetOverHandIn == 1)
                    {
                        bool isNeedClear = false;
                        // Drops the MES ready flag that PartLoad raised before the data is
                        // checked, whatever the outcome below.
                        MIS_BASE.Write_EngineTypeGetOver_MES(curOpName, false);
                        // If the quality-data read signal is still set, the station is asked to
                        // reset and the handoff stops here without comparing anything.
                        MIS_BASE.Read_QualityData_Read_CF(curOpName, out isNeedClear);
                        if (isNeedClear)
                        {
                            string resinfo = "【" + curOpName + "】未能清空MesRead信号，请求复位！";
                            SendMessageFun.SendInfomation("AskReset", "1", curOpName);
                            MyLog4Net.MyLogHelper.Error("EngineTypeGetOver", resinfo);
                            return;
                        }
                        int engineTypeID;
                        string engineType;
                        string engineID;
                        int partPallet_Code;
                        string orderForm;
                        MIS_BASE.GetEngineTypeFromPLC(curOpName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);

                        int engineTypeIDMES;
                        string engineTypeMES;
                        string engineIDMES;
                        string orderFormMES;
                        MIS_BASE.GetEngineTypeFromPLC_MES(curOpName, out engineTypeIDMES, out engineTypeMES, out engineIDMES, out orderFormMES);
                        // All four fields read back from the PLC must equal the MES copies
                        // PartLoad wrote; the pallet code is read but not compared. Example: PLC
                        // type ID 12 with MES type ID 12, plus matching type, engine ID and order,
                        // passes. Any single difference goes to the mismatch notice.
                        if (engineTypeID == engineTypeIDMES && engineID == engineIDMES && engineType == engineTypeMES && orderForm == orderFormMES)
                        {
                            // Matching alone is not enough, because both sides are 0 or empty
                            // after WorkStart's reset. Such an empty handoff is rejected here.
                            if (engineTypeID != 0 && (engineID != "") && (engineType != "" && orderForm != ""))
                            {
                                // WorkOrderCheck returns a row with result and msg. Result 2 stops
                                // the handoff, 3 is logged and shown but work continues, and any
                                // other value continues silently. An empty table throws on
                                // Rows[0], and the catch ends the handler without a message.
                                DataTable dataTable = MisDataFunDll.MisDataFun.WorkOrderCheck(curOpName, engineIDMES, orderFormMES, engineTypeMES);
                                int isCanWork = Convert.ToInt32(dataTable.Rows[0]["result"]);
                                string msg = dataTable.Rows[0]["msg"].ToString();
                                if (isCanWork == 2)
                                {
                                    string logInfo = "【" + curOpName + "】" + msg;
                                    MyLog4Net.MyLogHelper.Error("EngineTypeGetOver", logInfo);
                                    SendMessage.AsyncSendMessage_Notice(curOpName, logInfo);
                                    return;
                                }
                                else if (isCanWork == 3)
                                {
                                    string logInfo = "【" + curOpName + "】" + msg;
                                    MyLog4Net.MyLogHelper.Error("EngineTypeGetOver", logInfo);
                                    SendMessage.AsyncSendMessage_Notice(curOpName, logInfo);
                                }
                                // Records the PLC's values in the station's moby table before
                                // EngineTypeGetOver_PLC_Work decides on authorization, so they are
                                // stored whether or not assembly is opened.
                                MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.EngineTypeID, engineTypeID.ToString());
                                MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.EngineType, engineType);
                                MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.EngineID, engineID);
                                MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.OrderForm, orderForm);
                                MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.PartPallet_Code, partPallet_Code.ToString());
                                EngineTypeGetOver_PLC_Work(curOpName, engineTypeID, engineType, engineID, partPallet_Code, orderForm);
                                SendMessageFun.SendMessage("5123", "11111", curOpName);
                            }
                            else
                            {
                                string logInfo = "【" + curOpName + "】传递机型数据为空！";
                                MyLog4Net.MyLogHelper.Error("EngineTypeGetOver", logInfo);
                                SendMessage.AsyncSendMessage_Notice(curOpName, logInfo);
                            }
                            return;
                        }
                        else
                        {
                            string logInfo = "【" + curOpName + "】PLC与MES信息不一致！";
                            MyLog4Net.MyLogHelper.Error("EngineTypeGetOver", logInfo);
                            SendMessage.AsyncSendMessage_Notice(curOpName, logInfo);
                        }
                    }
                    else
                    {
                        // Any value other than 1 closes the fixture for this station.
                        MIS_BASE.Write_FixAllow(curOpName, false);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// 物料扫描完成信号处理
        /// </summary>
        /// <param name="e"></param>
        private void MaterialsScanOver(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string curOpName = Convert.ToString(custome.OpName);

                // 1 starts a scan check; any other value resets this station's material-related
                // tags.
                int materialsScanOver = Convert.ToInt32(custome.TagValue);
                if (materialsScanOver == 1)
                {
                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    string orderForm;
                    MIS_BASE.GetEngineTypeFromPLC(curOpName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
                    // Tag 40 holds the scanned material code. It is checked together with the
                    // engine ID and order read from the PLC, not the MES copies.
                    string MaterialsCode = MIS_BASE.ReadPLC(40, curOpName).ToString();
                    DataTable dataTable = MisDataFunDll.MisDataFun.Get_MaterialsScanOverRes(curOpName, orderForm, engineID, MaterialsCode);
                    int rs = Convert.ToInt32(dataTable.Rows[0]["result"]);
                    // Result 1 writes 1 and result 2 writes 2 to tag 95; any other result writes
                    // nothing.
                    if (rs == 1)//未指定扫描
                    {
                        MIS_BASE.WritePLC(95, curOpName, 1);
                    }
                    else if (rs == 2)//已配置扫描
                    {
                        MIS_BASE.WritePLC(95, curOpName, 2);
                    }
                }
                else
                {
                    // Clears tag 96, sets tag 33 false and blanks the MES engine ID, undoing
                    // exactly what ReqEarlyFeeding writes on success.
                    MIS_BASE.WritePLC(96, curOpName, 0);
                    MIS_BASE.WritePLC(33, curOpName, false);//缸筒物料校验失败
                    MIS_BASE.Write_EngineID_MES(curOpName, "");//工件编号
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 物料验证
        /// </summary>
        /// <param name="e"></param>
        public void MaterialsVerify(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string curOpName = Convert.ToString(custome.OpName);

                // Same start/reset convention as MaterialsScanOver, but the reset only writes tag
                // 95 back to 0.
                int materialsScanOver = Convert.ToInt32(custome.TagValue);
                if (materialsScanOver == 1)
                {
                    int engineTypeID;
                    string engineID;
                    string engineType;
                    int partPallet_Code;
                    string orderForm;
                    MIS_BASE.GetEngineTypeFromPLC(curOpName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);
                    // Tag 201 gives the material type and tag 40 the code; both go to
                    // XD_MaterialsVerify with the PLC engine ID.
                    int MaterialsType = Convert.ToInt32(MIS_BASE.ReadPLC(201, curOpName));
                    string MaterialsCode = MIS_BASE.ReadPLC(40, curOpName).ToString();
                    DataTable dataTable = MisDataFunDll.MisDataFun.XD_MaterialsVerify(curOpName, engineID, MaterialsCode, MaterialsType);
                    int result = Convert.ToInt32(dataTable.Rows[0]["result"]);
                    // Unlike MaterialsScanOver, every result other than 1 counts as failure: tag
                    // 95 gets 2, and the engine ID, code and type are written to the MES log.
                    if (result == 1) MIS_BASE.WritePLC(95, curOpName, 1);
                    else
                    {
                        MIS_BASE.WritePLC(95, curOpName, 2);
                        string logContent = "【" + curOpName + "】产品:" + engineID + " | 物料码:" + MaterialsCode + " | 物料类型:" + MaterialsType + " 物料校验失败！";
                        MisDataSaveDate.Helper.ApiLogHelper.SaveMesLog(curOpName, "MaterialsVerify " + logContent, MisDataSaveDate.Helper.MesLogType.ServerError);
                    }
                }
                else
                {
                    MIS_BASE.WritePLC(95, curOpName, 0);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// MEsRead信号处理
        /// </summary>
        /// <param name="e"></param>
        private void MesRead(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(custome.OpName);

                // 1 means the station finished and its data should be stored. Any other value
                // clears the MES-read-over and material-verified flags for the next cycle.
                int mesReadValue = Convert.ToInt32(custome.TagValue);
                if (mesReadValue == 1)
                {

                    int engineTypeID;
                    string engineType;
                    string engineID;
                    int partPallet_Code;
                    string orderForm;
                    MIS_BASE.GetEngineTypeFromPLC(OpName, out engineTypeID, out engineType, out engineID, out partPallet_Code, out orderForm);

                    // Saves the station's quality data and returns a row index. The next two
                    // inserts receive that index, so this call must run first.
                    int dtIndex = MisDataSaveDateMesRead.Funtion.MesRead(OpName, mesReadValue.ToString(), custome.TagID.ToString(), false);

                    //更新物料回退
                    MisDataFunDll.MisDataFun.Material_Insert(OpName, dtIndex);
                    MisDataFunDll.MisDataFun.WorkStartInsert(OpName, dtIndex);
                    //工单产量
                    MisDataFunDll.MisDataFun.WorkOrderOpWorkOver(OpName, engineID, orderForm);
                    // The web client gets 1& followed by the row index, e.g. 1&57 when MesRead
                    // returned 57, to show that record's quality data.
                    SendMessageFun.SendInfomation("ShowTimelyQuality", "1&" + dtIndex.ToString(), OpName);
                    // MES-read-over is set only after the records are written. If any call above
                    // throws, the catch swallows it and the flag is never set.
                    MIS_BASE.Write_MesReadOver(OpName, true);
                    SendMessage.SendActuallyCount(OpName, mesReadValue);
                    //调用产量回传接口
                    WebApi.CALL_Inerface_DataHandle.CALL_Inerface_JobFinished(OpName, engineID, orderForm);
                }
                else
                {
                    MIS_BASE.Write_MesReadOver(OpName, false);
                    MIS_BASE.Write_MaterialVerifyOver(OpName, false);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 电阻测试
        /// </summary>
        /// <param name="e"></param>
        private void ReqTestResistor(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                // Sets the AsyncLocal station for this work item. Everything TestResistor starts
                // from here, including the reader task, inherits it.
                _opName = Convert.ToString(custome.OpName);

                int resistorValue = Convert.ToInt32(custome.TagValue);
                if (resistorValue == 1)
                {
                    // Blocks this pool thread until the whole test ends. That can take up to 7 s
                    // to connect, a fixed 7 s wait and up to 10 one-second polls.
                    TestResistor().GetAwaiter().GetResult();

                }
                else
                {
                    // A value other than 1 zeroes the measured values and clears tag 34.
                    ResetPLCValues();
                }
            }
            catch (Exception ex)
            {
                MyLogHelper.Error("电阻测试", $"测试过程发生错误: {ex.Message}");
                ErrPLCValues();
            }

        }
        /// <summary>
        /// 电阻测试
        /// </summary>
        /// <returns></returns>
        private async Task TestResistor()
        {
            TcpClient tcpClient = null;
            // Clears this station's flag before connecting, so a result left from an earlier test
            // does not end the polling loop at once.
            _isTestOk = false;
            try
            {
                // The meter address is looked up per station (ResistorDeviceIP_ followed by the
                // station name), while the port is one setting for all stations. A missing IP key
                // gives null, and the connect attempt then fails into the catch.
                string IP = System.Configuration.ConfigurationManager.AppSettings["ResistorDeviceIP_" + _opName];
                string Port = System.Configuration.ConfigurationManager.AppSettings["ResistorDevicePort"];
                using (tcpClient = new TcpClient())
                {
                    Task connectTask = tcpClient.ConnectAsync(IP, Convert.ToInt32(Port));
                    // Races the connect against a 7 s delay. If the delay wins, a TimeoutException
                    // goes to the catch, which logs it and writes the error values; the connect
                    // task itself is not cancelled.
                    if (await Task.WhenAny(connectTask, Task.Delay(DEFAULT_TIMEOUT)) != connectTask)
                    {
                        throw new TimeoutException($"{_opName}连接电阻仪超时");
                    }

                    if (tcpClient.Connected)
                    {
                        MyLogHelper.Info($"{_opName}电阻测试", "电阻仪链接成功！");
                        //发送启动测试命令
                        await SendCommand(tcpClient, "01 09 64 00 05 00 00 00 00 00 73");
                        await Task.Delay(DEFAULT_TIMEOUT);
                        // The reader runs on its own task and loops until DataAnalysis sets the
                        // station's flag. It shares the client with this method, which keeps
                        // sending queries meanwhile.
                        Task readTask = Task.Run(() => Read(tcpClient));
                        int count = 0;
                        // 循环查询测试结果
                        while (!_isTestOk && count < MAX_RETRY_COUNT)
                        {
                            await Task.Delay(1000);
                            await SendCommand(tcpClient, "03 01 04");
                            count++;
                        }

                        // Only reaching the retry limit without a result counts as a timeout; a
                        // result that arrives during the tenth wait still passes.
                        if (count >= MAX_RETRY_COUNT && !_isTestOk)
                        {
                            MyLogHelper.Error($"{_opName}电阻测试", "测试超时，未收到有效结果");
                            ErrPLCValues();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyLogHelper.Error($"{_opName}电阻测试", $"测试过程发生错误: {ex.Message}");
                ErrPLCValues();
            }
            finally
            {
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    MyLogHelper.Info($"{_opName}电阻测试", "电阻仪链接关闭");
                }
            }
        }

        /// <summary>
        /// 重置PLC电阻测试值
        /// </summary>
        private void ResetPLCValues()
        {
            lock (_lockObject)
            {
                // Zeros in the three measurement tags and false in tag 34 put the station back to
                // its no-test state.
                MIS_BASE.WritePLC(202, _opName, 0);
                MIS_BASE.WritePLC(203, _opName, 0);
                MIS_BASE.WritePLC(204, _opName, 0);
                MIS_BASE.WritePLC(34, _opName, false);
            }
        }
        /// <summary>
        /// 重置PLC电阻测试值(NG)
        /// </summary>
        private void ErrPLCValues()
        {
            lock (_lockObject)
            {
                // Same zeroing as ResetPLCValues, but tag 34 is left true, the value DataAnalysis
                // also writes after a good result.
                MIS_BASE.WritePLC(202, _opName, 0);
                MIS_BASE.WritePLC(203, _opName, 0);
                MIS_BASE.WritePLC(204, _opName, 0);
                MIS_BASE.WritePLC(34, _opName, true);
            }
        }

        /// <summary>
        /// 电阻测试send
        /// </summary>
        /// <param name="tcpClient"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        private async Task SendCommand(TcpClient tcpClient, string command)
        {
            try
            {
                // Parses the command as space-separated hex tokens, e.g. 03 01 04 becomes the
                // three bytes 0x03, 0x01, 0x04. A token that is not hex throws FormatException,
                // which is logged and rethrown to TestResistor's catch.
                string[] hexValues = command.Split(new char[] { ' ' });
                byte[] commandbyte = new byte[hexValues.Length];
                for (int i = 0; i < hexValues.Length; i++)
                {
                    commandbyte[i] = Convert.ToByte(hexValues[i], 16);
                }
                // Sends the bytes on the raw socket without waiting for a reply; answers are
                // picked up by the separate Read loop.
                await tcpClient.Client.SendAsync(new ArraySegment<byte>(commandbyte), SocketFlags.None);
                MyLogHelper.Info($"{_opName}电阻测试Send", $"发送命令: {command}");
            }
            catch (Exception err)
            {
                MyLogHelper.Error($"{_opName}电阻测试Send", $"发送命令失败: {err.Message}");
                throw;
            }
        }

        /// <summary>
        /// 电阻测试read
        /// </summary>
        /// <param name="tcpClient"></param>
        private void Read(TcpClient tcpClient)
        {
            try
            {
                // Loops until this station's flag is set. Each Receive blocks until data arrives
                // and returns at most 1024 bytes.
                while (!_isTestOk)
                {
                    if (tcpClient != null && tcpClient.Connected)
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead = tcpClient.Client.Receive(buffer); // 返回113位
                        // Turns the bytes into text such as 01 0A FF; a 38-byte reply gives 113
                        // characters. A reply split across two receives, or merged with other
                        // data, gives a different length and is skipped.
                        string hexString = BitConverter.ToString(buffer, 0, bytesRead).Replace("-", " ");
                        if (hexString.Length == RESULT_LENGTH)
                        {
                            DataAnalysis(hexString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyLogHelper.Error($"{_opName}电阻测试Read", ex.Message);
            }
        }
        private void DataAnalysis(string hexString)
        {
            try
            {
                // 将16进制字符串转换回字节数组
                byte[] arr = HexStringToByteArray(hexString.Replace(" ", ""));
                // 解析命令代码
                int start = 2;
                // Fields start at byte 2: a 4-byte command code, then three 8-byte doubles at
                // bytes 6, 14 and 22, a 2-byte year at 30, and single bytes for month through
                // second at 32 to 36, all within the 38-byte frame. BitConverter reads them in the
                // machine's byte order.
                int commandCode = BitConverter.ToInt32(arr.Skip(start).Take(4).ToArray(), 0);
                // Only frames whose code reads as 2 carry a result; others are ignored and the
                // reader keeps waiting.
                if (commandCode != 2) return;
                // 解析浮点数
                double voltage = BitConverter.ToDouble(arr.Skip(start + 4).Take(8).ToArray(), 0);
                //V
                double current = BitConverter.ToDouble(arr.Skip(start + 12).Take(8).ToArray(), 0);
                //A
                double resistance = (BitConverter.ToDouble(arr.Skip(start + 20).Take(8).ToArray(), 0) * 1000000) ;
                // µΩ

                // 解析日期时间
                ushort year = BitConverter.ToUInt16(arr.Skip(start + 28).Take(2).ToArray(), 0);
                byte month = arr[start + 30];
                byte day = arr[start + 31];
                byte hour = arr[start + 32];
                byte minute = arr[start + 33];
                byte second = arr[start + 34];
                string dateTime = $"{year}-{month}-{day} {hour}:{minute}:{second}";
                // The three values and tag 34 are written under the shared lock, and the station
                // flag is set last. Setting it ends both the Read loop and TestResistor's polling.
                lock (_lockObject)
                {
                    MIS_BASE.WritePLC(202, _opName, voltage);
                    MIS_BASE.WritePLC(203, _opName, current);
                    MIS_BASE.WritePLC(204, _opName, resistance);
                    MIS_BASE.WritePLC(34, _opName, true);
                    _isTestOk = true;
                }
                MyLogHelper.Info($"{_opName}电阻测试", $"电阻结果写入完毕 【电压】{voltage}【电流】{current}【电阻】{resistance}");
            }
            catch (Exception ex)
            {
                MyLogHelper.Error($"{_opName}电阻测试DataAnalysis", $"数据分析错误: {ex.Message}");
            }
        }
        public static byte[] HexStringToByteArray(string hex)
        {
            // Two hex digits per byte, so an odd length cannot be split and throws. For example,
            // 0A1B gives {0x0A, 0x1B}; Convert.ToByte accepts upper or lower case.
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("十六进制字符串长度必须是偶数");
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// 提前上料prdType
        /// </summary>
        /// <param name="e"></param>
        private void ReqEarlyFeeding(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(custome.OpName);

                // 1 asks MES for the next workpiece to feed early; any other value clears tags 96
                // and 33.
                int resistorValue = Convert.ToInt32(custome.TagValue);
                if (resistorValue == 1)
                {
                    // The query returns a row holding result, msg, a product model code and a
                    // workpiece number. Result, msg and the model code are all converted before
                    // result is examined.
                    DataTable table = MisDataFunDll.MisDataFun.Get_ReqEarlyFeedingData(OpName);
                    int result = Convert.ToInt32(table.Rows[0]["result"]);
                    string msg = table.Rows[0]["msg"].ToString();
                    int prdType = Convert.ToInt32(table.Rows[0]["产品型号代码"]);
                    if (result == 1)
                    {
                        // 获取产品型号代码并写入PLC
                        MIS_BASE.WritePLC(96, OpName, prdType);
                        // The product code is written to tag 96 and read straight back; the feed
                        // is confirmed only if the read-back equals what was written. Example:
                        // writing 5 and reading 5 passes, while reading 0 logs a mismatch and
                        // returns with tag 33 untouched. The zero check after it is reached only
                        // when both codes match, so it in effect rejects a product code of 0 from
                        // MES.
                        MIS_BASE.Write_EngineID_MES(OpName, table.Rows[0]["工件编号"].ToString());
                        int mesPrdTypeCode = Convert.ToInt32(MIS_BASE.ReadPLC(96, OpName));
                        if (prdType != mesPrdTypeCode)
                        {
                            MisDataSaveDate.Helper.ApiLogHelper.SaveMesLog(OpName, "ReqEarlyFeeding 写入提前上料机型" + prdType.ToString() + " 与 读取到的" + mesPrdTypeCode.ToString() + "不一致", MisDataSaveDate.Helper.MesLogType.ServerError);
                            return;
                        }
                        // 校验机型数据一致性
                        if (prdType == 0 || mesPrdTypeCode == 0)
                        {
                            MisDataSaveDate.Helper.ApiLogHelper.SaveMesLog(OpName, "ReqEarlyFeeding 写入提前上料机型" + prdType.ToString() + " 与 读取到的" + mesPrdTypeCode.ToString() + " 其中存在空值", MisDataSaveDate.Helper.MesLogType.ServerError);
                            return;
                        }
                        //机型匹配成功
                        MIS_BASE.WritePLC(33, OpName, true);
                    }
                    else if (result == 2)
                    {
                        // Result 2 means MES refused the early feed: tag 33 is cleared and the
                        // message is shown and logged. Other results write nothing.
                        MIS_BASE.WritePLC(33, OpName, false);
                        string logContent = "【" + OpName + "】" + msg;
                        SendMessage.AsyncSendMessage_Notice(OpName, msg);
                        MisDataSaveDate.Helper.ApiLogHelper.SaveMesLog(OpName, "ReqEarlyFeeding " + logContent, MisDataSaveDate.Helper.MesLogType.ServerError);
                        return;
                    }
                }
                else
                {
                    MIS_BASE.WritePLC(96, OpName, 0);
                    MIS_BASE.WritePLC(33, OpName, false);
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        #endregion

        #region 切换工序功能
        /// <summary>
        /// 套件上料处理
        /// </summary>
        /// <param name="e"></param>
        private void PartLoad(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string OpName = Convert.ToString(custome.OpName);

                // 1 means the workpiece is in place and MES should supply its order data; any
                // other value only clears the MES engine-type-ready flag.
                int partLoadValue = Convert.ToInt32(custome.TagValue);

                int identify = 0;
                string engineType = "";
                string engineID = "";
                string orderForm = "";
                string workcenterID = "";
                int ispartcount = 0;
                int ispartcountNum = 0;
                string resinfo = "";
                if (partLoadValue == 1)
                {
                    // GetEngineType_Order fills the MES-side type ID, type, engine ID and order
                    // for the station, plus a part count and a status. Status 2 stops here with a
                    // notice and a log entry, leaving the ready flag unset.
                    MisDataFunDll.MisDataFun.GetEngineType_Order(OpName, out identify, out engineType, out engineID, out orderForm, out ispartcount, out ispartcountNum, out resinfo);
                    if (ispartcountNum == 2)//计量异常
                    {
                        string logContent = "【" + OpName + "】" + resinfo;
                        SendMessage.AsyncSendMessage_Notice(OpName, logContent);
                        MisDataSaveDate.Helper.ApiLogHelper.SaveMesLog(OpName, "PartLoad " + logContent, MisDataSaveDate.Helper.MesLogType.ServerError);
                        return;
                    }
                    // Stores the data both in the moby table and in the MES tags.
                    // EngineTypeGetOver_PLC later compares the PLC's echo against these MES tags.
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFunDll.MisDataFun.MobyTagType.EngineTypeID_MES, identify.ToString());
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFunDll.MisDataFun.MobyTagType.EngineType_MES, engineType);
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFunDll.MisDataFun.MobyTagType.EngineID_MES, engineID);
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(OpName, MisDataFunDll.MisDataFun.MobyTagType.OrderForm_MES, orderForm);
                    MIS_BASE.Write_EngineTypeID_MES(OpName, identify);
                    MIS_BASE.Write_EngineType_MES(OpName, engineType);
                    MIS_BASE.Write_EngineID_MES(OpName, engineID);
                    MIS_BASE.Write_OrderForm_MES(OpName, orderForm);
                    MIS_BASE.WritePLC(115, OpName, ispartcount);
                    // The ready flag is raised last, after all data and tag 115 are written, so it
                    // goes up only once the values are in place.
                    MIS_BASE.Write_EngineTypeGetOver_MES(OpName, true);
                }
                else MIS_BASE.Write_EngineTypeGetOver_MES(OpName, false);
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// MesRead信号处理
        /// </summary>
        /// <param name="e"></param>
        private void MesReadOver(Object e)
        {
            try
            {

            }
            catch (Exception)
            {

            }
        }

        #endregion
        #region WEB下传

        /// <summary>
        /// Web下传任务处理
        /// </summary>
        /// <param name="e"></param>
        private void WebSubmit(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(custome.OpName);
                string TagValue = Convert.ToString(custome.TagValue);
                string opNameRepair = "";
                string engineID = "";
                // TagValue arrives from FunWork as name|value; anything else returns. The value
                // may hold several entries joined by '&', and cases that take a single value
                // return when there is more than one.
                string[] web_tagValues = TagValue.Split('|');
                if (web_tagValues.Length != 2) return;
                string web_tagName = web_tagValues[0].ToString();
                string web_tagValue = web_tagValues[1].ToString();
                string[] barcodeArrays = web_tagValue.Split(new char[] { '&' });
                int barcodeArraysLength = barcodeArrays.Length;
                // Both lookups initialize the station tables on first use. opNameRepair stays
                // empty when this station has no paired repair station, and cases that target it
                // then pass an empty name.
                if (MIS_BASE.hashtable_EngineGetOver_EngineTypeID == null) MIS_BASE.InitHashtable_MesServerCode();
                if (MIS_BASE.hashtable_EngineGetOver_EngineID.ContainsKey(opName)) engineID = MIS_BASE.hashtable_EngineGetOver_EngineID[opName].ToString();
                if (MIS_BASE.hashtable_OpNameRepair == null) MIS_BASE.InitHashtable_MesServerCode();
                if (MIS_BASE.hashtable_OpNameRepair.ContainsKey(opName)) opNameRepair = MIS_BASE.hashtable_OpNameRepair[opName].ToString();
                CustomeEvetnArgs customeEvetn = new CustomeEvetnArgs();
                customeEvetn.OpName = opName;
                customeEvetn.TagValue = web_tagValue;

                // Names not listed, as well as FixAllow, CancelRepair and PartPalletCode, do
                // nothing.
                switch (web_tagName)
                {
                    case "Barcode":
                        if (barcodeArraysLength > 1) return;
                        fun_Barcode(customeEvetn);
                        break;
                    case "ConfirmOkGo":
                        // ConfirmOkGo, FalseGO and NgGO each pulse one flag for one second after
                        // clearing the other, so only one of the pair is high during the pulse;
                        // NgGO behaves exactly like FalseGO. The sleep holds this pool thread for
                        // that second.
                        MIS_BASE.Write_ConfirmOkGo(opName, true);
                        MIS_BASE.Write_FalseGO(opName, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ConfirmOkGo(opName, false);
                        break;
                    case "FalseGO":
                        MIS_BASE.Write_FalseGO(opName, true);
                        MIS_BASE.Write_ConfirmOkGo(opName, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(opName, false);
                        break;
                    case "NgGO":
                        MIS_BASE.Write_FalseGO(opName, true);
                        MIS_BASE.Write_ConfirmOkGo(opName, false);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_FalseGO(opName, false);
                        break;

                    case "OnLineState":
                        try
                        {
                            if (barcodeArraysLength > 1) return;
                            int onLineState = Convert.ToInt32(web_tagValue);
                            // Accepts any value up to 2. Values 2 and 0 also show a notice, while
                            // a non-number throws into the local catch and returns.
                            if (onLineState <= 2)
                            {
                                MIS_BASE.Write_OnLineState(opName, Convert.ToInt32(web_tagValue));
                                if (onLineState == 2) SendMessage.AsyncSendMessage_Notice(opName, "屏蔽MES！");
                                if (onLineState == 0) SendMessage.AsyncSendMessage_Notice(opName, "启用MES！");
                            }
                        }
                        catch
                        {
                            return;
                        }
                        break;
                    case "NullWorkGo":
                        try
                        {
                            // 1 turns on empty-pallet release and any other number turns it off; a
                            // non-number returns.
                            int partPallet_CodeGoOver = Convert.ToInt32(web_tagValue);
                            MIS_BASE.Write_PartPalletGoOver(opName, partPallet_CodeGoOver);
                            if (partPallet_CodeGoOver == 1)
                            { SendMessage.AsyncSendMessage_Notice(opName, "开启空托盘放行！"); }
                            else { SendMessage.AsyncSendMessage_Notice(opName, "关闭空托盘放行！"); }
                        }
                        catch
                        {
                            return;
                        }
                        break;
                    case "Reset":
                        // Reset and SetMoby both clear the station through SetMoby.
                        SetMoby(opName);
                        break;
                    case "FixAllow":
                        break;
                    case "IsAutoGetEngineID":
                        if (barcodeArraysLength > 1) return;
                        MIS_BASE.Write_IsAutoGetEngineID(opName, Convert.ToInt32(web_tagValue));
                        break;
                    case "PartPalletGoOver":
                        // Acts on the paired repair station, not on opName; with no pair, the name
                        // passed is empty.
                        MIS_BASE.Write_RepairUpline_MES(opNameRepair, true);
                        MIS_BASE.Write_MaterialVerifyOver(opNameRepair, true);
                        break;
                    case "SetMoby":
                        SetMoby(opName);
                        break;

                    case "RepairUplineMES":
                        MIS_BASE.Write_RepairUpline_MES(opName, true);
                        break;
                    case "CancelRepair":
                        break;
                    case "PartPalletCode":
                        break;
                    case "WritePartPalletCode":
                        if (barcodeArraysLength > 1) return;
                        // Writes the pallet code to tag 113, waits half a second, then sets tag
                        // 70, so the code is in place before tag 70 rises. FunWork's tag-48 branch
                        // writes tag 70 back to false.
                        MIS_BASE.WritePLC(113, opName, Convert.ToInt32(web_tagValue));
                        System.Threading.Thread.Sleep(500);
                        MIS_BASE.WritePLC(70, opName, true);
                        break;
                    case "Normal":
                        MIS_BASE.Write_Normal(opName, 1);
                        MIS_BASE.Write_UnNormal(opName, 0);
                        break;
                    case "UnNormal":
                        MIS_BASE.Write_Normal(opName, 0);
                        MIS_BASE.Write_UnNormal(opName, 1);
                        break;
                    case "ResetDevice":
                        MIS_BASE.Write_ResetDevice(opName, true);
                        System.Threading.Thread.Sleep(1000);
                        MIS_BASE.Write_ResetDevice(opName, false);
                        break;
                    case "IsNeedRepaire":
                        // 1 marks the pallet as handled (status 3) and signals the update; 0
                        // instead sets material-verified. Other numbers do nothing, and a
                        // non-number throws into the outer catch.
                        if (Convert.ToInt32(web_tagValue) == 1)
                        {
                            MIS_BASE.Write_PalletInfo(opName, 3);//已处理
                            MIS_BASE.Write_UpdatePalletOK(opName, true);//信号到MoBy表+2表1
                            IsNeedRepaire_OK(opName);
                        }
                        else if (Convert.ToInt32(web_tagValue) == 0)
                        {
                            MIS_BASE.Write_MaterialVerifyOver(opName, true);// 信号到PLC  
                        }
                        break;
                    case "ForceMatch":
                        if (Convert.ToInt32(web_tagValue) == 1)
                        {
                            ForceMatch(opName);//通知匹配
                        }
                        break;
                    case "PalletGO":
                        if (Convert.ToInt32(web_tagValue) == 1)
                        {
                            MIS_BASE.Write_MaterialVerifyOver(opNameRepair, true);//通知匹配
                        }
                        break;
                    case "ContinueMatch":
                        // Re-runs the PLC handoff check with the web value as the signal.
                        // ContinueMatch|1 repeats the comparison, and any other value closes the
                        // fixture.
                        fun_EngineTypeGetOverPLC(customeEvetn);
                        break;
                    case "IniSingalToWeb":
                        InitializeSingalToWeb(opName);
                        break;
                    case "checkWorkOver":
                        // Sets tag 30 and tells the web client to hide its work-over check with
                        // value 0. InitOpPosion later reports tag 30 to a newly opened page.
                        MIS_BASE.WritePLC(30, opName, 1);
                        string taginfo = "MES|checkWorkOverIsShow|" + opName + "|" + 0.ToString();
                        SendMessage.AsyncSendMessage(taginfo);
                        break;

                    case "againPartLoad":
                        bool res1;
                        // Tag 35 is set to request loading again only while a workpiece is present
                        // (WorkStart true); otherwise the operator is told no workpiece is
                        // detected.
                        MIS_BASE.Read_WorkStart(opName, out res1);
                        if (res1)
                        {
                            MIS_BASE.WritePLC(35, opName, 1);
                            taginfo = "【" + opName + "】重新申请上线完成！";
                            SendMessage.AsyncSendMessage_Notice(opName, taginfo);
                        }
                        else
                        {
                            taginfo = "【" + opName + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opName, taginfo);
                        }
                        break;
                    case "skipWork":
                        MIS_BASE.Read_WorkStart(opName, out res1);
                        if (res1)
                        {
                            // Skipping raises every MES-side handshake flag at once (engine data
                            // ready, fixture allow, tag 30, MES read over and material verified),
                            // so the station proceeds without the normal exchanges. WorkStart with
                            // 0 clears them again.
                            MIS_BASE.Write_EngineTypeGetOver_MES(opName, true);
                            MIS_BASE.Write_FixAllow(opName, true);
                            MIS_BASE.WritePLC(30, opName, 1);
                            MIS_BASE.Write_MesReadOver(opName, true);
                            MIS_BASE.Write_MaterialVerifyOver(opName, true);//跳过缸筒扫码
                            taginfo = "【" + opName + "】跳过交互完成！";
                            SendMessage.AsyncSendMessage_Notice(opName, taginfo);
                        }
                        else
                        {
                            taginfo = "【" + opName + "】当前无工件到位信号，请确认是否存在工件！";
                            SendMessage.AsyncSendMessage_Notice(opName, taginfo);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        /// <param name="OpName"></param>
        private void SetMoby(string OpName)
        {
            try
            {
                // Clears the station's moby data, sends message 5123 to the client, then pulses
                // the device reset for one second; any failure is swallowed.
                MIS_BASE.Write_ClearMesMoby(OpName);
                SendMessageFun.SendMessage("5123", "1111", OpName);//机型下发
                MIS_BASE.Write_ResetDevice(OpName, true);
                System.Threading.Thread.Sleep(1000);
                MIS_BASE.Write_ResetDevice(OpName, false);
            }
            catch
            { }
        }

        /// <summary>
        /// 打开客户端界面时的功能
        /// </summary>
        /// <param name="Opname"></param>
        private void InitializeSingalToWeb(string Opname)
        {
            // Runs when a client page opens. It replays the station's current flags, then the
            // picture, process and material views and any unreset alarms, so the page starts in
            // step with the PLC.
            InitOpPosion(Opname);
            SendMessage.PicShow_FirstOpName(Opname);
            SendMessage.ProcessList_FirstOpName(Opname);
            SendMessageFun.SendMessage("5", "1", Opname);//发送工艺信息
            SendMessage.MaterialList(Opname);//物料信息
            InitAlarm(Opname);//发送安灯报错信息
        }


        /// <summary>
        /// 信号发送到Web
        /// </summary>
        /// <param name="OpName"></param>
        /// <param name="tagValue"></param>
        /// <param name="Command"></param>
        private void sendmessage(string OpName, int tagValue, string Command)
        {
            string taginfo = "MES|" + Command + "|" + OpName + "|" + tagValue.ToString();
            SendMessageFun.AsyncSendMessage(taginfo);
        }


        /// <summary>
        /// 查询安灯未复位项目
        /// </summary>
        private void InitAlarm(string Opname)
        {
            // Alarm_InitAlarm_Send returns the unreset alarms as a hashtable; each key is sent as
            // the tag name together with its value.
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(Opname, out Hashtable ha);
            foreach (DictionaryEntry col in ha)
            {
                string tagName = col.Key.ToString();
                string value = col.Value.ToString();
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(tagName, value);
            }
        }
        //关闭页面时将界面开关打开 
        private void InitOpPosion(string Opname)
        {
            // Tag 30 is sent whatever its value. The flags below are sent only when set, so a new
            // page receives nothing for flags that are off.
            int res = Convert.ToInt32(MIS_BASE.ReadPLC(30, Opname));
            string taginfo = "MES|checkWorkOverIsShow|" + Opname + "|" + res.ToString();
            SendMessage.AsyncSendMessage(taginfo);


            //发送上料信息
            bool WorkStart;
            MIS_BASE.Read_WorkStart(Opname, out WorkStart);
            if (WorkStart)
            {
                SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart)), Opname);
            }
            //发送上线允许
            bool partLoad;
            MIS_BASE.Read_PartLoad(Opname, out partLoad);
            if (partLoad)
            {
                SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(partLoad)), Opname);
            }
            //发送机型任务
            bool engineTypeGetOverPLC;
            MIS_BASE.Read_EngineGetOver_PLC(Opname, out engineTypeGetOverPLC);
            if (engineTypeGetOverPLC)
            {
                SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(engineTypeGetOverPLC)), Opname);
                SendMessage.ShowMoby_FirstOpName(Opname);
                SendMessage.MaterialList_FirstOpName(Opname);
            }

            //发送MoBY信息
            bool fixAllow;
            MIS_BASE.Read_FixAllow(Opname, out fixAllow);
            if (fixAllow)
            {
                SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(fixAllow)), Opname);
            }

            //发送数据质量采集完成信号
            bool qualityDataReadCF;
            MIS_BASE.Read_QualityData_Read_CF(Opname, out qualityDataReadCF);
            if (qualityDataReadCF)
            {
                SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(qualityDataReadCF)), Opname);
            }
            //发送mes数据采集完成信号
            bool mesReadOver;
            MIS_BASE.Read_MesReadOver(Opname, out mesReadOver);
            if (mesReadOver)
            {
                SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(mesReadOver)), Opname);
            }
            //发送物料校验完成
            bool materialVerifyOver;
            MIS_BASE.Read_MaterialVerifyOver(Opname, out materialVerifyOver);
            if (materialVerifyOver)
            {
                SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(materialVerifyOver)), Opname);
            }



            //发送质量采集屏蔽信号          
            int qualityMask;
            // The quality mask is an integer and is reported only when it equals 1.
            MIS_BASE.Read_QualityMask(Opname, out qualityMask);
            if (qualityMask == 1) SendMessageFun.SendInfomation("QualityMask", Convert.ToString(Convert.ToInt32(qualityMask)), Opname);
             
            string plcStatus = "false";
            if (plcStatus.ToLower() == "false")
            {
                SendMessageFun.SendInfomation("PlcStatus", "0", Opname);
            }
            else
            {
                SendMessageFun.SendInfomation("PlcStatus", "1", Opname);
            }
        }


        /// <summary>
        /// 上料工序处理
        /// </summary>
        /// <param name="e"></param>
        private void WorkStart(Object e)
        {
            try
            {
                CustomeEvetnArgs custome = (CustomeEvetnArgs)e;
                string curOpName = Convert.ToString(custome.OpName);

                // 1 records the workpiece arrival time; any other value records its leave time and
                // returns the station to idle.
                int workStartValue = Convert.ToInt32(custome.TagValue);
                if (workStartValue == 1)
                {
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.WorkStartIn, DateTime.Now.ToString());
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.WorkStart, workStartValue.ToString());
                }
                else
                {
                    MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert(curOpName, MisDataFunDll.MisDataFun.MobyTagType.WorkStartOut, DateTime.Now.ToString());
                    // Clears the MES engine data and the handshake flags set by PartLoad,
                    // EngineTypeGetOver_PLC_Work, MesRead, the material checks and skipWork.
                    // Zeroed MES data is then caught by EngineTypeGetOver_PLC's empty check. Tags
                    // 115, 30 and 35 go back to 0, and the web client hides its work-over check.
                    MIS_BASE.Write_EngineTypeID_MES(curOpName, 0);
                    MIS_BASE.Write_EngineType_MES(curOpName, "");
                    MIS_BASE.Write_EngineID_MES(curOpName, "");
                    MIS_BASE.Write_OrderForm_MES(curOpName, "");
                    MIS_BASE.Write_MesReadOver(curOpName, false);
                    MIS_BASE.Write_ConfirmOkGo(curOpName, false);
                    MIS_BASE.Write_FixAllow(curOpName, false);
                    MIS_BASE.Write_EngineTypeGetOver_MES(curOpName, false);
                    MIS_BASE.Write_MaterialVerifyOver(curOpName, false);

                    MIS_BASE.WritePLC(115, curOpName, 0);
                    MIS_BASE.Write_TagTypeID(30, curOpName, 0);
                    string taginfo = "MES|checkWorkOverIsShow|" + curOpName + "|" + 0.ToString();
                    SendMessage.AsyncSendMessage(taginfo);
                    MIS_BASE.WritePLC(35, curOpName, 0);
                }
            }
            catch (Exception)
            {
                return;
            }
        }


        #endregion
    }
}
