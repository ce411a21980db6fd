using System;

namespace DeviceDriver_BasicData
{
    /// <summary>
    /// PLC驱动信号事件数据
    /// </summary>
    public class CustomeEvetnArgs : EventArgs
    {
        public string OpName { get; set; }//工位
        public object TagID { get; set; }//标签ID
        public object TagValue { get; set; }//标签值
        public object TagTypeCodeID { get; set; }//标签类型代码
    }
}
