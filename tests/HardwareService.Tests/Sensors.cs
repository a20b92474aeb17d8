using System;
using System.IO;
using Xunit;

// Every test shares sensors.json and ServicesHelp's settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CydaTro.Tests {
    /// <summary>
    /// Writes the stand-in's sensors.json beside the tests.
    /// </summary>
    static class Sensors {
        public static string PathOf(string name) {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        public static void Write(params string[] devices) {
            File.WriteAllText(PathOf("sensors.json"), "[" + string.Join(",", devices) + "]");
        }

        public static void Delete() {
            File.Delete(PathOf("sensors.json"));
        }

        public static string Device(string name, string type, params string[] sensors) {
            // Doubled braces are literal braces in string.Format, and the sensors are joined into
            // the Sensors array.
            return string.Format("{{Name:'{0}',HardwareType:'{1}',Sensors:[{2}]}}", name, type, string.Join(",", sensors));
        }

        public static string Mainboard(params string[] sensors) {
            // The sensors go on a sub-device "Chip" of "Board", both of kind Mainboard, so they
            // sit in Board's SubHardware, not in its own Sensors.
            return "{Name:'Board',HardwareType:'Mainboard',SubHardware:[" + Device("Chip", "Mainboard", sensors) + "]}";
        }

        public static string Sensor(string name, string type, string value) {
            // The value is written unquoted, so passing "null" gives a sensor whose Value is null.
            return string.Format("{{Name:'{0}',SensorType:'{1}',Value:{2}}}", name, type, value);
        }

        /// <summary>
        /// The defaults give the tests' package means of 3700 for clock and 20 for load, and
        /// passing "null" for both clocks is the case where the tests expect the CPU to fail.
        /// </summary>
        public static string Cpu(string clock1 = "3600", string clock2 = "3800") {
            return Device("CPU", "CPU", Sensor("Core #1", "Clock", clock1), Sensor("Core #2", "Clock", clock2),
                Sensor("Core #1", "Load", "10"), Sensor("Core #2", "Load", "30"),
                Sensor("Core #1", "Temperature", "40"), Sensor("Core #2", "Temperature", "50"));
        }

        public static readonly string Gpu = Device("GTX", "GpuNvidia", Sensor("GPU Core", "Temperature", "52"), Sensor("GPU Core", "Load", "8"));
        public static readonly string Ram = Device("RAM", "RAM", Sensor("Memory", "Load", "41.5"));
        public static readonly string Disk = Device("Disk", "HDD", Sensor("Used Space", "Load", "60"), Sensor("Activity", "Load", "5"));
        public static readonly string Fan = Mainboard(Sensor("Fan #1", "Fan", "1250"));
    }
}
