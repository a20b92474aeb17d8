using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static CydaTro.Tests.Sensors;

namespace CydaTro.Tests {
    public class MIVEVOHardwareTests {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test starts with
        /// its own unopened hardware.
        /// </summary>
        private readonly MIVEVOHardware hardware = new MIVEVOHardware();

        [Fact]
        public void StartOpensStopClosesAndReadRunDataReopens() {
            Write(Cpu());
            Assert.True(hardware.Start());
            Assert.NotNull(hardware.GetCpuRunInfo());
            hardware.Stop();
            Assert.Null(hardware.GetCpuRunInfo());
            Assert.True(hardware.ReadRunData());
            Assert.NotNull(hardware.GetCpuRunInfo());

            Delete();
            hardware.Stop();
            Assert.False(hardware.Start());
        }

        [Fact]
        public void StartTriesTheCpuThreeTimesAndOnlyTheCpuFailsARead() {
            Write(Cpu("null", "null"), Ram);
            var watch = Stopwatch.StartNew();
            Assert.True(hardware.Start());
            // Null core clocks make the CPU fail, and the test expects at least 3000 ms to pass
            // before Start returns.
            Assert.True(watch.ElapsedMilliseconds >= 3000);

            Assert.False(hardware.ReadRunData());
            // No Cpu item, yet Fan and Network are still added, though the file has no fan device.
            Assert.Equal(new[] { "Ram", "Fan", "Network" }, hardware.SystemData.Items.Select(e => e.Type.ToString()));
        }

        [Fact]
        public void CpuGivesPackageSummaryThenEachCore() {
            Write(Cpu(), Device("Package", "CPU", Sensor("CPU Package", "Temperature", "60"), Sensor("CPU Package", "Power", "35")),
                Mainboard(Sensor("CPU Core", "Voltage", "1.2"), Sensor("VCore", "Voltage", "1.35"), Sensor("+12V", "Voltage", "12")));
            hardware.Start();
            var cpu = hardware.GetCpuRunInfo();

            Assert.Equal(3, cpu.Count);
            Assert.Equal("packge", cpu[0]["name"]);
            // Package clock and load are the means of the cores: (3600+3800)/2 = 3700 and
            // (10+30)/2 = 20. The voltage 1.35 comes from VCore, not from the "CPU Core" sensor at
            // 1.2.
            Assert.Equal("3700.00", cpu[0]["clock"]);
            Assert.Equal("20.00", cpu[0]["load"]);
            Assert.Equal(60f, cpu[0]["temperature"]);
            Assert.Equal(35f, cpu[0]["powers"]);
            Assert.Equal(1.35f, cpu[0]["voltage"]);
            // A core entry holds its name, clock, temperature and load in that order: Core #2 is
            // 3800, 50 and 30.
            Assert.Equal(new object[] { "Core #2", 3800f, 50f, 30f }, cpu[2].Values);

            Write(Cpu("null", "null"));
            Assert.Null(hardware.GetCpuRunInfo());
        }

        [Fact]
        public void GpuTakesNvidiaFirstAndAmdWhenNvidiaIsIncomplete() {
            string amd = Device("Radeon", "GpuAti", Sensor("GPU Core", "Temperature", "70"), Sensor("GPU Core", "Load", "90"),
                Sensor("GPU Core", "Clock", "1200"), Sensor("GPU Fan", "Control", "40"));
            Write(Cpu(), Gpu, amd);
            hardware.Start();
            Assert.Equal(52f, hardware.GetGpuRunInfo().Single()["temperature"]);

            Write(Cpu(), Device("GTX", "GpuNvidia", Sensor("GPU Core", "Temperature", "null"), Sensor("GPU Core", "Load", "null")), amd);
            var gpu = hardware.GetGpuRunInfo().Single();
            // The Nvidia card's null readings move the result to the AMD card, and its name is the
            // sensor name "GPU Core", not the device name.
            Assert.Equal(new object[] { 70f, 90f, 1200f, "GPU Core", 40f }, gpu.Values);
            Assert.Equal(new[] { "temperature", "load", "clock", "name", "fan" }, gpu.Keys);

            Write(Cpu(), Gpu, Device("GTX", "GpuNvidia", Sensor("GPU Core", "Temperature", "66"), Sensor("GPU Core", "Load", "77")));
            hardware.Start();
            // Start again because the device set changed; the two GTX devices get occurrences 0
            // and 1 and come back in file order, 52 then 66.
            Assert.Equal(new object[] { 52f, 66f }, hardware.GetGpuRunInfo().Select(e => e["temperature"]));
        }

        [Fact]
        public void RamDiskAndFanReadings() {
            Write(Cpu(), Ram, Disk, Fan);
            hardware.Start();
            Assert.Equal(41.5f, hardware.GetRAMRunInfo().Single()["Memory"]);
            var disk = hardware.GetDiskDriveRunInfo().Single();
            Assert.Equal("Disk", disk["name"]);
            Assert.Equal(5f, disk["load"]);
            Assert.Equal(1250f, hardware.GetFanSpeed().Single()["speed"]);

            Write(Cpu(), Mainboard(Sensor("Fan #1", "Fan", "null")));
            hardware.Start();
            Assert.Null(hardware.GetFanSpeed());
            Assert.Null(hardware.GetDiskDriveRunInfo());
        }

        [Fact]
        public void NetworkGivesLoopbackRateSinceThePreviousCall() {
            // The first call has no earlier byte counts, so each count is diffed with itself and
            // the rate is "0.00".
            Assert.Equal("0.00", Loopback()["receive"]);

            using(var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using(var sender = new UdpClient()) {
                byte[] data = new byte[60000];
                // 20 datagrams of 60000 bytes, 1,200,000 bytes in all, pass through the adapter
                // named "lo" before the second call.
                for(int i = 0; i<20; i++) sender.Send(data, data.Length, (IPEndPoint)receiver.Client.LocalEndPoint);
            }

            Assert.True(double.Parse((string)Loopback()["receive"]) > 0);
        }

        private Dictionary<string, object> Loopback() {
            return hardware.GetNetwork().Single(e => (string)e["name"]=="lo");
        }

        [Fact]
        public void ReadRunDataKeepsTheLatestItemOfEachType() {
            Write(Cpu(), Gpu, Ram, Disk, Fan);
            Assert.True(hardware.ReadRunData());
            Write(Cpu("4000"), Gpu, Ram, Disk, Fan);
            Assert.True(hardware.ReadRunData());

            var items = hardware.SystemData.Items;
            Assert.Equal(new[] { "Cpu", "Gpu", "Ram", "HHD", "Fan", "Network" }, items.Select(e => e.Type.ToString()));
            // The second read's Cpu("4000") gives (4000+3800)/2 = 3900, and that item replaced the
            // first Cpu item in its place at index 0.
            Assert.Equal("3900.00", ((List<Dictionary<string, object>>)items[0].Data)[0]["clock"]);

            var fresh = new MIVEVOHardware();
            Delete();
            Assert.True(fresh.ReadRunData());
            // A never-started instance with no sensors.json still reports true and adds nothing.
            Assert.Empty(fresh.SystemData.Items);
        }
    }
}
