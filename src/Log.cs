using System;
using System.IO;
namespace CydaTro {
    public static class Log {
        private static readonly object locker = new object();

        /// <summary>
        /// Appends a time-stamped line to HardwareService.log beside the executable.
        /// </summary>
        public static void WriteLog(string message) {
            lock(locker) {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HardwareService.log"), string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}\r\n", DateTime.Now, message));
            }
        }
    }
}
