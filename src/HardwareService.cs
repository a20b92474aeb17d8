using Newtonsoft.Json;
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
namespace CydaTro {
    /// <summary>
    /// Reads the sensors every second and writes the latest readings to HardwareData.json beside
    /// the executable.
    /// </summary>
    public class HardwareService:ServiceBase {
        private MIVEVOHardware hardware;
        private Timer timer;

        public HardwareService() {
            ServiceName = ServicesHelp.ServiceName;
        }

        protected override void OnStart(string[] args) {
            hardware = new MIVEVOHardware();
            hardware.Start();
            timer = new Timer(Read, null, 0, 1000);
        }

        /// <summary>
        /// Ends the timer under the SystemData lock, so no read runs or starts the sensors again
        /// after Stop.
        /// </summary>
        protected override void OnStop() {
            lock(hardware.SystemData) {
                timer.Dispose();
                timer = null;
                hardware.Stop();
            }
        }

        private void Read(object state) {
            try {
                lock(hardware.SystemData) {
                    if(timer==null) return;
                    hardware.ReadRunData();
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HardwareData.json"), JsonConvert.SerializeObject(hardware.SystemData));
                }
            } catch(Exception e) {
                Log.WriteLog(e.ToString());
            }
        }

        /// <summary>
        /// No argument runs the service; install, uninstall, start, stop and status control it.
        /// </summary>
        public static int Main(string[] args) {
            if(args.Length==0) {
                ServiceBase.Run(new HardwareService());
                return 0;
            }
            bool result;
            switch(args[0]) {
                case "install": result = ServicesHelp.Install(); break;
                case "uninstall": result = ServicesHelp.UnInstall(); break;
                case "start": result = ServicesHelp.Start(); break;
                case "stop": result = ServicesHelp.Stop(); break;
                case "status": result = ServicesHelp.IsInstall(); break;
                default:
                    Console.WriteLine("Usage: HardwareService.exe [install|uninstall|start|stop|status]");
                    return 1;
            }
            Console.WriteLine(result);
            return result ? 0 : 1;
        }
    }
}
