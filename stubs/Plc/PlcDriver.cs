// 替身（stand-in）：产线PLC及其驱动，不是真实设备。
// 每个PLC标签是MES数据库PLC_Tag表的一行(OpName, TagTypeID, TagValue)；写入替换值并保留类型（bool存为1/0、数字、文本），未写过的标签读为0。
// 用户可直接改表来扮演PLC，如：sqlite3 mes.db "insert or replace into PLC_Tag values('OP10',4,1001)"
using MisDataFunDll;
using System.Data;

namespace DeviceDriver_BasicData
{
    public static class PlcDriver
    {
        private const string CreateTable = "CREATE TABLE IF NOT EXISTS PLC_Tag (OpName TEXT, TagTypeID INTEGER, TagValue, PRIMARY KEY (OpName, TagTypeID));";

        public static void Write(int TagTypeID, string OpName, object value)
        {
            MesDb.Execute(CreateTable + "INSERT OR REPLACE INTO PLC_Tag VALUES(@p0, @p1, @p2)", OpName, TagTypeID, value);
        }

        public static object Read(int TagTypeID, string OpName)
        {
            DataTable table = MesDb.Query(CreateTable + "SELECT TagValue FROM PLC_Tag WHERE OpName = @p0 AND TagTypeID = @p1", OpName, TagTypeID);
            return table.Rows.Count == 0 ? 0 : table.Rows[0][0];
        }
    }
}
