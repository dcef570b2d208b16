/*
 * Supplies a UTC+8 clock that can be corrected against a network time server. The static
 * constructor measures the offset between network UTC and local UTC once. It measures it again in
 * the background whenever Windows reports a system time change. GetBeijingTimeNow applies the
 * offset only when it exceeds five minutes, then adds eight hours.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DradaVio.Utils
{
    public class EnvironmentHelper
    {
        /// <summary>
        /// Network UTC minus local UTC; set back to zero whenever a lookup fails.
        /// </summary>
        static TimeSpan diff = TimeSpan.Zero;
        static EnvironmentHelper()
        {
            //注册到系统时间更改中断
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            SetRealTimeDiff();
        }

        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // 网络对时可能阻塞数秒，不在系统事件线程上执行
            Task.Run(() => SetRealTimeDiff());
        }

        private static void SetRealTimeDiff()
        {
            if (GetNetworkTime(out DateTime time))
            {
                diff = time - DateTime.UtcNow;
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo($"成功获取网络时间，时间误差 {diff.TotalSeconds} 秒");
            }
            else
            {
                diff = TimeSpan.Zero;
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo($"获取网络时间失败,采用本地时间");
            }
        }

        /// <summary>
        /// 判断环境是否为UWP环境
        /// </summary>
        public static bool IsUWPEnvironment
        {
            get
            {
                // Tests only the OS major version.
                return Environment.OSVersion.Version.Major > 6;
            }
        }

        /// <summary>
        /// 获取逻辑时间
        /// </summary>
        public static DateTime GetBeijingTimeNow
        {
            get
            {
                // The result is UTC plus 8 hours, whatever the machine's time zone, and is then
                // labelled with Local kind.
                return DateTime.SpecifyKind(GetCorrectDateTime().AddHours(8), DateTimeKind.Local);
            }
        }

        /// <summary>
        /// 获取正确的时间
        /// </summary>
        /// <returns></returns>
        static DateTime GetCorrectDateTime()
        {
            // Small drifts are ignored: a clock 3 minutes off is used as is, while one 7 minutes
            // off is corrected by the full offset.
            if (Math.Abs(diff.TotalMinutes) > 5)
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo(
                        $"修正时间 本地时间{DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss.fff")}" +
                        $"  修正时间{(DateTime.UtcNow + diff).AddHours(8).ToString("yyyy-MM-dd HH:mm:ss.fff")}");

                return DateTime.UtcNow + diff;
            }
            return DateTime.UtcNow;
        }

        /// <summary>
        /// 获得当前时间网络值
        /// </summary>
        /// <param name="realTime"></param>
        /// <returns></returns>
        static bool GetNetworkTime(out DateTime realTime)
        {
            byte[] ntpData = new byte[48]; // 48 字节的数据，这个固定的

            ntpData[0] = 0x1B; // 设置协议头0x1B（27）

            ulong intPart, fractPart;

            // Uses the first address that DNS returns and the standard NTP port. Any failure in
            // lookup, send or the 3 s receive gives false and DateTime.MinValue.
            try
            {
                // NTP 服务器IP
                IPEndPoint ipEndPoint = new IPEndPoint(Dns.GetHostEntry("time.windows.com").AddressList[0], 123);

                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // 连接到服务器端
                    socket.Connect(ipEndPoint);
                    // 时间发送时间3秒超时
                    socket.ReceiveTimeout = 3000;
                    // 发送请求到NTP服务器
                    socket.Send(ntpData);
                    // 接受来自NTP服务器的数据回应

                    socket.Receive(ntpData);

                    socket.Close();
                }
            }
            catch (Exception)
            {
                realTime = DateTime.MinValue;
                return false;
            }


            // Bytes 40–47 hold the server's transmit timestamp: whole seconds since the 1900 epoch
            // and a 32-bit fraction of a second. Both are big-endian, so each is byte-swapped
            // after BitConverter reads it.
            intPart = BitConverter.ToUInt32(ntpData, 40);
            fractPart = BitConverter.ToUInt32(ntpData, 44);

            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // The fraction is scaled to milliseconds by ×1000 / 2^32; e.g. 0x80000000 gives 500
            // ms.
            var milliseconds = (intPart * 1000ul) + ((fractPart * 1000ul) / 0x100000000ul);

            realTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)milliseconds);
            return true;
        }

        /// <summary>
        /// Reverses the order of the low four bytes; e.g. 0x11223344 becomes 0x44332211.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
