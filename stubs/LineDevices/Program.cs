// 替身（stand-in）：启动电阻仪与外部生产系统两个替身，不是真实设备/系统。
// 参数：[电阻仪端口=9001] [生产系统端口=9002] [电阻Ω=0.000125] [测试电流A=10]
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace LineDevices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int meterPort = args.Length > 0 ? Convert.ToInt32(args[0]) : 9001;
            int jobPort = args.Length > 1 ? Convert.ToInt32(args[1]) : 9002;
            double resistance = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 0.000125;
            double current = args.Length > 3 ? double.Parse(args[3], CultureInfo.InvariantCulture) : 10;
            Task.Run(() => ResistanceMeter.Listen(meterPort, resistance, current));
            JobSystem.Listen(jobPort);
        }
    }
}
