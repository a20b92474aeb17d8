/*
 * Runs the service class for one start and stop against a written sensors.json and checks the JSON
 * file it leaves, then checks ServicesHelp's install, path and control calls. Each ServicesHelp
 * test restores the static setting it changes in a finally block, since the other tests read those
 * settings too.
 */
using Microsoft.Win32;
using System.IO;
using System.Threading;
using Xunit;
using static CydaTro.Tests.Sensors;

namespace CydaTro.Tests {
    public class HardwareServiceTests {
        private class Service:HardwareService {
            public void Cycle() {
                OnStart(null);
                string path = PathOf("HardwareData.json");
                // Waits up to 50 × 100 ms = 5 s for the first timer read to write the file, and
                // stops as soon as the file exists.
                for(int i = 0; i<50&&!File.Exists(path); i++) Thread.Sleep(100);
                OnStop();
            }
        }

        [Fact]
        public void ServiceWritesTheReadingsToHardwareDataJson() {
            // Without this delete, a file left by an earlier run would end the wait loop at once
            // and the assertions would read old data.
            File.Delete(PathOf("HardwareData.json"));
            Write(Cpu(), Ram);
            new Service().Cycle();
            string json = File.ReadAllText(PathOf("HardwareData.json"));
            // Type comes out as the enum name "Cpu", not a number, and "3700.00" is the mean of
            // Cpu()'s core clocks 3600 and 3800.
            Assert.Contains("{\"Type\":\"Cpu\",\"Data\":[{\"name\":\"packge\",\"clock\":\"3700.00\"", json);
            Assert.Contains("{\"Type\":\"Ram\",\"Data\":[{\"Memory\":41.5}]}", json);
        }

        [Fact]
        public void InstallWithoutTheExecutableFails() {
            string folder = ServicesHelp.ServiceFilePath;
            ServicesHelp.ServiceFilePath = Path.GetTempPath();
            try {
                Assert.False(ServicesHelp.Install());
                Assert.NotNull(ServicesHelp.LastException);
            } finally {
                ServicesHelp.ServiceFilePath = folder;
            }
        }

        [Fact]
        public void ServiceFilePathIsTheFolderOfTheImagePath() {
            // A test-only service key, so the real service's key is not touched here; the finally
            // block deletes it.
            string key = @"SYSTEM\CurrentControlSet\Services\HardwareServiceTest";
            using(var reg = Registry.LocalMachine.CreateSubKey(key)) {
                reg.SetValue("ImagePath", "\"/opt/Hardware Service/HardwareService.exe\"");
            }
            ServicesHelp.ServiceName = "HardwareServiceTest";
            try {
                // The quoted path with a space must come back as the folder alone, with the quotes
                // and HardwareService.exe dropped.
                Assert.Equal("/opt/Hardware Service", ServicesHelp.GetServiceFilePath());
            } finally {
                ServicesHelp.ServiceName = "HardwareService";
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void QueryAndControlFailWithoutAServiceManager() {
            Assert.False(ServicesHelp.IsInstall());
            Assert.NotNull(ServicesHelp.LastException);
            Assert.False(ServicesHelp.Start());
            Assert.False(ServicesHelp.Stop());
        }
    }
}
