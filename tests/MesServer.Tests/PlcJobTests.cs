/*
 * Feeds PLC signal lines to FunWork and checks the tags, table rows, broadcast lines and printed
 * requests the tests expect when each signal is turned on and, in some tests, off again. Most
 * checks poll with Until because the tests expect results to appear after FunWork returns.
 * PalletPrint_SaysWritePallet checks at once.
 */
using MisDataFunDll;
using Xunit;

namespace MesServer.Tests
{
    public class PlcJobTests : LineTest
    {
        /// <summary>
        /// Returns null when OP10 has no MIS_MOBY row, and empty text when the column is NULL.
        /// </summary>
        private static string Moby(string column) { return Sql("SELECT " + column + " FROM MIS_MOBY WHERE OpName = 'OP10'"); }

        [Fact]
        public void WorkpieceInAndOut()
        {
            Plc(2, true);
            Until(() => Moby("WorkStart") == "1");
            Assert.NotEqual("", Moby("WorkStartIn"));

            // These tags are set to nonzero values first so the test can see the off signal clear
            // each of them.
            SetTags("OP10", 96, 1001, 97, "V8", 98, "ORD1-0001", 99, "ORD1", 20, true, 51, true, 3, true, 45, true, 33, true, 115, 1, 30, 1, 35, 1);
            Plc(2, false);
            Until(() => Tag(35) == "0");
            Assert.NotNull(Moby("WorkStartOut"));
            // Tag 96 is expected back at 0, while tags 97 to 99 are expected as empty text.
            Assert.Equal(new[] { "0", "", "", "" }, new[] { Tag(96), Tag(97), Tag(98), Tag(99) });
            Assert.Equal(new[] { "0", "0", "0", "0", "0", "0", "0" }, new[] { Tag(20), Tag(51), Tag(3), Tag(45), Tag(33), Tag(115), Tag(30) });
            Assert.Contains("MES|checkWorkOverIsShow|OP10|0", Said());
        }

        [Fact]
        public void PartLoad_TakesNextEngineOfFirstOpenOrder()
        {
            OrderAndMaterial();
            // ORD0 gets 1 for both of its last two values. The test expects ORD0 to be passed over
            // and ORD1's first engine ORD1-0001 to be loaded, with ORD1's LoadCount going from 0
            // to 1.
            MesDb.Execute("INSERT INTO MIS_WorkOrder VALUES('ORD0', 1000, 'V6', 1, 1)");
            Plc(43, true);
            Until(() => Tag(45) == "1");
            Assert.Equal(new[] { "1001", "V8", "ORD1-0001", "ORD1", "1" }, new[] { Tag(96), Tag(97), Tag(98), Tag(99), Tag(115) });
            Assert.Equal("ORD1-0001", Moby("EngineID_MES"));
            Assert.Equal("1", Sql("SELECT LoadCount FROM MIS_WorkOrder WHERE OrderForm = 'ORD1'"));
        }

        [Fact]
        public void PartLoad_NoOpenOrder_NoticesAndLogs()
        {
            MesDb.Execute("INSERT INTO MIS_WorkOrder VALUES('ORD0', 1000, 'V6', 1, 1)");
            Plc(43, true);
            // With only ORD0 present, the test expects a notice, a MesLog row, and tag 45 still at
            // 0.
            Until(() => Sql("SELECT Content FROM MIS_MesLog") != null);
            Assert.Contains("MES|Notice|OP10|【OP10】无可上线工单！", Said());
            Assert.Equal("0", Tag(45));
        }

        [Fact]
        public void EngineCheck_MaterialsScanned_AllowsFixAndStartsJob()
        {
            EngineOnLine();
            // A scan record for this engine whose type 1 and code CYL123 fit OP10's material. Its
            // last column is left NULL.
            MesDb.Execute("INSERT INTO MIS_MaterialRecord VALUES('OP10', 'ORD1-0001', 1, 'CYL123', NULL)");
            Plc(44, true);
            Until(() => Tag(3) == "1");
            Assert.Equal("ORD1-0001", Moby("EngineID"));
            Assert.Equal("ORD1", Moby("OrderForm"));
            Until(() => Said().Contains("MES|5123|OP10|11111"));
            Assert.Contains("MES|ShowMoby|OP10|[{\"OpName\":\"OP10\"", Said());
            Assert.Contains("MES|PicShow|OP10|[{\"StepNo\":1,\"PicPath\":\"pic/1.png\"}]", Said());
            Assert.Contains("MES|ProcessList|OP10|[{\"StepNo\":1,\"StepName\":\"装缸筒\"}]", Said());
            Assert.Contains("MES|MaterialList|OP10|[{\"MaterialsType\":1,\"MaterialsCode\":\"CYL\",\"ScanCode\":\"CYL123\"}]", Said());
            Until(() => printed.ToString().Contains("POST /JobStart {\"OpName\":\"OP10\",\"EngineID\":\"ORD1-0001\",\"OrderForm\":\"ORD1\"}"));

            Plc(44, false);
            Until(() => Tag(3) == "0");
        }

        [Fact]
        public void EngineCheck_MaterialsNotScanned_AsksToScan()
        {
            EngineOnLine();
            // Reaches the check through WEB ContinueMatch. With no scan record, the test expects
            // the 5123 line, a scan notice, and tag 3 left at 0.
            Web("ContinueMatch", "1");
            Until(() => Said().Contains("MES|5123|OP10|11111"));
            Assert.Contains("MES|Notice|OP10|请扫描物料！", Said());
            Assert.Equal("0", Tag(3));
        }

        [Fact]
        public void EngineCheck_PlcAndMesDiffer_Notices()
        {
            EngineOnLine();
            // Only tag 98 is changed, so it no longer matches tag 6.
            SetTags("OP10", 98, "ORD1-0002");
            Plc(44, true);
            Until(() => Said().Contains("MES|Notice|OP10|【OP10】PLC与MES信息不一致！"));
            Assert.Null(Moby("EngineID"));
        }

        [Theory]
        [InlineData(7, 99, "ORD9", "工单ORD9不存在！")]
        [InlineData(5, 97, "V6", "工件ORD1-0001机型V6与工单ORD1不一致！")]
        public void EngineCheck_OrderMissingOrOtherType_NoticesAndStops(int plcTag, int mesTag, string value, string notice)
        {
            EngineOnLine();
            // Both tags get the same value, so the two sides agree. Either ORD9 has no order row,
            // or V6 differs from ORD1's V8.
            SetTags("OP10", plcTag, value, mesTag, value);
            Plc(44, true);
            Until(() => Said().Contains("MES|Notice|OP10|【OP10】" + notice));
            Assert.Null(Moby("EngineID"));
            Assert.DoesNotContain("5123", Said());
        }

        [Fact]
        public void EngineCheck_OrderCountReached_NoticesAndGoesOn()
        {
            EngineOnLine();
            // ORD1 at OP10 already has 2, which equals its plan count. The test expects a notice
            // while the engine is still taken.
            MesDb.Execute("INSERT INTO MIS_WorkOrderOp VALUES('ORD1', 'OP10', 2)");
            Plc(44, true);
            Until(() => Said().Contains("MES|5123|OP10|11111"));
            Assert.Contains("MES|Notice|OP10|【OP10】工单ORD1已完成计划数量！", Said());
            Assert.Equal("ORD1-0001", Moby("EngineID"));
        }

        [Fact]
        public void EngineCheck_MesReadStillOn_AsksReset()
        {
            EngineOnLine();
            // With tag 19 already on before the check, the test expects AskReset and no MIS_MOBY
            // row.
            SetTags("OP10", 19, true);
            Plc(44, true);
            Until(() => Said().Contains("MES|AskReset|OP10|1"));
            Assert.Null(Moby("EngineID"));
        }

        [Fact]
        public void QualityRead_SavesRecordCountsAndFinishesJob()
        {
            EngineOnLine();
            MesDb.Execute("INSERT INTO MIS_MOBY(OpName, WorkStartIn) VALUES('OP10', '08:00'); INSERT INTO MIS_MaterialRecord VALUES('OP10', 'ORD1-0001', 1, 'CYL123', NULL)");
            // Tags 202 to 204 are expected to become the quality text 202=12.5;203=10;204=125,
            // joined by semicolons in tag order.
            SetTags("OP10", 202, 12.5, 203, 10, 204, 125, 33, true);
            Plc(19, true);
            Until(() => Tag(20) == "1");
            // The columns of record 1 joined by |, with WorkStartIn copied from the MIS_MOBY row.
            Assert.Equal("OP10|ORD1-0001|19|202=12.5;203=10;204=125|08:00", Sql("SELECT OpName || '|' || EngineID || '|' || TagID || '|' || QualityData || '|' || WorkStartIn FROM MIS_QualityData WHERE DtIndex = 1"));
            Assert.Equal("1", Sql("SELECT DtIndex FROM MIS_MaterialRecord"));
            // FinishCount is expected at 1 even though no MIS_WorkOrderOp row was inserted
            // beforehand.
            Assert.Equal("1", Sql("SELECT FinishCount FROM MIS_WorkOrderOp WHERE OrderForm = 'ORD1' AND OpName = 'OP10'"));
            Assert.Contains("MES|ShowTimelyQuality|OP10|1&1", Said());
            Until(() => Said().Contains("MES|ActuallyCount|OP10|1"));
            Until(() => printed.ToString().Contains("POST /JobFinished {\"OpName\":\"OP10\",\"EngineID\":\"ORD1-0001\",\"OrderForm\":\"ORD1\"}"));

            Plc(19, false);
            Until(() => Tag(33) == "0");
            Assert.Equal("0", Tag(20));
        }

        [Fact]
        public void CylinderScanOver_MatchRecordsElseOne()
        {
            OrderAndMaterial();
            SetTags("OP10", 6, "ORD1-0001", 40, "CYL123");
            Plc(49, true);
            // CYL123 begins with OP10's material code CYL and is expected to give 2 in tag 95 plus
            // a record. XCYL123 only contains CYL and is expected to give 1.
            Until(() => Tag(95) == "2");
            Assert.Equal("ORD1-0001|1|CYL123", Sql("SELECT EngineID || '|' || MaterialsType || '|' || MaterialsCode FROM MIS_MaterialRecord"));

            SetTags("OP10", 40, "XCYL123");
            Plc(49, true);
            Until(() => Tag(95) == "1");

            // These tags are set first so the test can see the off signal clear 98 to empty text
            // and 96 and 33 to 0.
            SetTags("OP10", 96, 1001, 33, true, 98, "ORD1-0001");
            Plc(49, false);
            Until(() => Tag(98) == "");
            Assert.Equal(new[] { "0", "0" }, new[] { Tag(96), Tag(33) });
        }

        [Fact]
        public void MaterialCheck_TypeAndCodeMatchOrLog()
        {
            OrderAndMaterial();
            // Tag 201 at 1 equals the type of OP10's material, so tag 95 is expected at 1. Tag 201
            // at 2 fits no material and is expected to give 2 and a ServerError log.
            SetTags("OP10", 6, "ORD1-0001", 40, "CYL123", 201, 1);
            Plc(65, true);
            Until(() => Tag(95) == "1");
            Assert.Equal("CYL123", Sql("SELECT MaterialsCode FROM MIS_MaterialRecord WHERE EngineID = 'ORD1-0001'"));

            SetTags("OP10", 201, 2);
            Plc(65, true);
            Until(() => Tag(95) == "2");
            Until(() => Sql("SELECT LogType FROM MIS_MesLog") == "ServerError");

            Plc(65, false);
            Until(() => Tag(95) == "0");
        }

        [Fact]
        public void PalletPrint_SaysWritePallet()
        {
            SetTags("OP10", 48, true, 70, true);
            Plc(48, true);
            // Checked without waiting, so the test expects this work to be done before FunWork
            // returns.
            Assert.Contains("MES|writePallet|OP10|1", Said());
            Assert.Equal("0", Tag(70));
        }

        [Fact]
        public void EarlyFeeding_WritesNextEngineOrNotices()
        {
            OrderAndMaterial();
            Plc(63, true);
            Until(() => Tag(33) == "1");
            Assert.Equal(new[] { "1001", "ORD1-0001" }, new[] { Tag(96), Tag(98) });
            // Unlike in the part-load test, LoadCount stays at 0 here.
            Assert.Equal("0", Sql("SELECT LoadCount FROM MIS_WorkOrder"));

            Plc(63, false);
            Until(() => Tag(33) == "0");
            Assert.Equal("0", Tag(96));

            // Marks every order as fully loaded, so none can go on line. This notice has no
            // station prefix, unlike the part-load one.
            MesDb.Execute("UPDATE MIS_WorkOrder SET LoadCount = PlanCount");
            SetTags("OP10", 33, true);
            Plc(63, true);
            Until(() => Sql("SELECT Content FROM MIS_MesLog") != null);
            Assert.Contains("MES|Notice|OP10|无可上线工单！", Said());
            Assert.Equal("0", Tag(33));
        }

        [Fact]
        public void ResistanceTest_WritesMeterReading()
        {
            Plc(64, true);
            Plc(64, true, "OP20");//两个工位同时测试，结果各写各的工位
            // Waits up to 20 s here instead of the default 5.
            Until(() => Tag(34) == "1", 20);
            // With the default 0.000125 Ω and 10 A, the test expects 10 × 0.000125 = 0.00125 in
            // 202, 10 in 203, and 125 (a million times the resistance) in 204. OP20 is expected to
            // be done with its 202 still at 0.
            Assert.Equal(new[] { "0.00125", "10", "125" }, new[] { Tag(202), Tag(203), Tag(204) });
            Assert.Equal(new[] { "1", "0" }, new[] { Tag(34, "OP20"), Tag(202, "OP20") });

            Plc(64, false);
            Until(() => Tag(34) == "0");
            Assert.Equal(new[] { "0", "0", "0" }, new[] { Tag(202), Tag(203), Tag(204) });
        }

        [Fact]
        public void ResistanceTest_NoMeter_WritesZerosAndDone()
        {
            // Presetting 1.5 shows that zeros are actually written, rather than read back as the
            // unwritten default.
            SetTags("OP20", 202, 1.5);
            Plc(64, true, "OP20");
            Until(() => Tag(34, "OP20") == "1");
            Assert.Equal(new[] { "0", "0", "0" }, new[] { Tag(202, "OP20"), Tag(203, "OP20"), Tag(204, "OP20") });
        }
    }
}
