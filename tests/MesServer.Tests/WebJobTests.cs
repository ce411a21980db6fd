/*
 * Sends WEB commands to FunWork and checks the PLC tags and broadcast lines the tests expect. This
 * includes tags expected to pulse to 1 and fall back to 0, and commands that write to a second
 * station named OP10R.
 */
using MisDataFunDll;
using System.Threading;
using Xunit;

namespace MesServer.Tests
{
    public class WebJobTests : LineTest
    {
        [Theory]
        [InlineData("ConfirmOkGo", 51, 8)]
        [InlineData("FalseGO", 8, 51)]
        public void Release_PulsesOneSecond(string command, int pulsed, int other)
        {
            // ConfirmOkGo is expected to pulse 51 and clear 8, and FalseGO the reverse. The other
            // tag is preset so that its clearing can be seen.
            SetTags("OP10", other, true);
            Web(command, "1");
            Until(() => Tag(pulsed) == "1");
            Assert.Equal("0", Tag(other));
            // The pulse must end within 3 s.
            Until(() => Tag(pulsed) == "0", 3);
        }

        [Fact]
        public void StationModes_WriteTagsAndNotices()
        {
            Web("OnLineState", "2");
            Until(() => Said().Contains("MES|Notice|OP10|屏蔽MES！"));
            Assert.Equal("2", Tag(10));
            Web("OnLineState", "0");
            Until(() => Said().Contains("MES|Notice|OP10|启用MES！"));
            Web("NullWorkGo", "1");
            Until(() => Said().Contains("MES|Notice|OP10|开启空托盘放行！"));
            Assert.Equal("1", Tag(11));
            Web("NullWorkGo", "0");
            Until(() => Said().Contains("MES|Notice|OP10|关闭空托盘放行！"));
            Web("IsAutoGetEngineID", "5");
            Until(() => Tag(12) == "5");
            Web("Normal", "1");
            Until(() => Tag(15) == "1");
            Assert.Equal("0", Tag(16));
            Web("UnNormal", "1");
            Until(() => Tag(16) == "1");
            Assert.Equal("0", Tag(15));
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("3")]
        public void StationModes_BadOnLineState_WritesNothing(string value)
        {
            Web("OnLineState", value);
            // Nothing is expected to happen, so there is nothing to poll for and the test just
            // waits.
            Thread.Sleep(500);
            // Neither a non-number nor 3 is expected to write tag 10 or broadcast anything.
            Assert.Equal("0", Tag(10));
            Assert.Equal("", Said());
        }

        [Fact]
        public void Reset_ClearsMobyAndPulsesResetDevice()
        {
            MesDb.Execute("INSERT INTO MIS_MOBY(OpName, EngineID) VALUES('OP10', 'ORD1-0001')");
            Web("Reset", "1");
            Until(() => Tag(17) == "1");
            // Sql gives null only when there are no rows, so the MIS_MOBY row is expected to be
            // gone, not just emptied.
            Assert.Null(Sql("SELECT EngineID FROM MIS_MOBY"));
            // This also matches a longer value such as 11111, since the expected text is a prefix
            // of that line.
            Assert.Contains("MES|5123|OP10|1111", Said());
            Until(() => Tag(17) == "0", 3);

            Web("ResetDevice", "1");
            Until(() => Tag(17) == "1");
            Until(() => Tag(17) == "0", 3);
        }

        [Fact]
        public void Repair_WritesOpAndItsRepairOp()
        {
            Web("IsNeedRepaire", "1");
            Until(() => Tag(18) == "1");
            Assert.Equal("3", Tag(9));
            Web("IsNeedRepaire", "0");
            Until(() => Tag(33) == "1");
            Web("PalletGO", "1");
            Until(() => Tag(33, "OP10R") == "1");
            // Cleared by hand so the next wait proves that PartPalletGoOver writes OP10R's tag 33
            // again.
            SetTags("OP10R", 33, false);
            Web("PartPalletGoOver", "1");
            Until(() => Tag(33, "OP10R") == "1");
            Assert.Equal("1", Tag(13, "OP10R"));
            Web("RepairUplineMES", "1");
            Until(() => Tag(13) == "1");
        }

        [Fact]
        public void PalletCode_WritesCodeThenSignal()
        {
            Web("WritePartPalletCode", "7");
            Until(() => Tag(70) == "1", 3);
            // Tag 113 is read only after tag 70 is 1, so the code is expected to be in place by
            // the time the signal rises.
            Assert.Equal("7", Tag(113));
        }

        [Fact]
        public void ScreenOpen_SaysSignalsOnAndOpenAlarms()
        {
            // Two alarms that differ only in their last value: the one with 0 is expected to be
            // sent, the one with 1 not.
            MesDb.Execute("INSERT INTO MIS_Alarm VALUES('OP10', 'OP10_Stop', '1', 0), ('OP10', 'OP10_Old', '1', 1)");
            SetTags("OP10", 30, 1, 2, true, 43, true, 44, true, 3, true, 19, true, 20, true, 33, true, 21, 1);
            Web("IniSingalToWeb", "1");
            Until(() => Said().Contains("MES|Alarm|OP10_Stop|1"));
            foreach (string line in new[] { "checkWorkOverIsShow|OP10|1", "WorkStart|OP10|1", "PartLoad|OP10|1", "EngineTypeGetOverPLC|OP10|1", "FixAllow|OP10|1", "MesRead|OP10|1", "MesReadOver|OP10|1", "MaterialVerifyOver|OP10|1", "QualityMask|OP10|1", "PlcStatus|OP10|0", "PicShow|OP10|[]", "ProcessList|OP10|[]", "5|OP10|1", "MaterialList|OP10|[]" })
            {
                // Each line is matched together with its newline, so a value like 1 cannot match
                // the start of a longer value.
                Assert.Contains("MES|" + line + "\n", Said());
            }
            Assert.DoesNotContain("OP10_Old", Said());
        }

        [Fact]
        public void WorkOverAgainAndSkip()
        {
            Web("checkWorkOver", "1");
            Until(() => Tag(30) == "1");
            Assert.Contains("MES|checkWorkOverIsShow|OP10|0", Said());

            Web("againPartLoad", "1");
            Until(() => Said().Contains("MES|Notice|OP10|【OP10】当前无工件到位信号，请确认是否存在工件！"));
            // Without tag 2 on, the retry is refused and tag 35 is left at 0.
            Assert.Equal("0", Tag(35));
            SetTags("OP10", 2, true);
            Web("againPartLoad", "1");
            Until(() => Said().Contains("MES|Notice|OP10|【OP10】重新申请上线完成！"));
            Assert.Equal("1", Tag(35));

            Web("skipWork", "1");
            Until(() => Said().Contains("MES|Notice|OP10|【OP10】跳过交互完成！"));
            // skipWork is expected to set all five tags to 1 at once.
            Assert.Equal(new[] { "1", "1", "1", "1", "1" }, new[] { Tag(45), Tag(3), Tag(30), Tag(20), Tag(33) });
        }
    }
}
