using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
namespace CydaTro {
    /// <summary>
    /// Base of the hardware readers: keeps the latest readings in SystemData and reads the
    /// network adapters.
    /// </summary>
    public abstract class Hardware {
        private readonly string adapterName;
        private readonly int unit;
        private Dictionary<string, long[]> lastBytes = new Dictionary<string, long[]>();
        private DateTime lastTime;

        public HardwareDataInfo SystemData { get; private set; }

        /// <summary>
        /// adapterName: the one adapter to read, or null for every adapter. unit: the divisor of
        /// the byte rates, 1048576 for MB/s.
        /// </summary>
        protected Hardware(string adapterName, int unit) {
            this.adapterName = adapterName;
            this.unit = unit;
            SystemData = new HardwareDataInfo();
        }

        public abstract bool Start();
        public abstract void Stop();
        public abstract bool ReadRunData();

        /// <summary>
        /// One entry per adapter: "name", and "send" and "receive" in units per second since the
        /// previous call, "0.00" on the first. Null when the adapters can't be read.
        /// </summary>
        public List<Dictionary<string, object>> GetNetwork() {
            try {
                DateTime now = DateTime.Now;
                double seconds = (now-lastTime).TotalSeconds;
                List<Dictionary<string, object>> network = new List<Dictionary<string, object>>();
                Dictionary<string, long[]> bytes = new Dictionary<string, long[]>();
                foreach(var e in NetworkInterface.GetAllNetworkInterfaces()) {
                    if(adapterName!=null&&e.Name!=adapterName) continue;
                    IPv4InterfaceStatistics statistics = e.GetIPv4Statistics();
                    long[] now_bytes = { statistics.BytesSent, statistics.BytesReceived };
                    long[] last_bytes;
                    if(!lastBytes.TryGetValue(e.Name, out last_bytes)) {
                        last_bytes = now_bytes;
                    }
                    bytes[e.Name] = now_bytes;

                    Dictionary<string, object> info = new Dictionary<string, object>();
                    info.Add("name", e.Name);
                    info.Add("send", ((now_bytes[0]-last_bytes[0])/seconds/unit).ToString("0.00"));
                    info.Add("receive", ((now_bytes[1]-last_bytes[1])/seconds/unit).ToString("0.00"));
                    network.Add(info);
                }
                lastBytes = bytes;
                lastTime = now;
                return network;
            } catch(Exception e) {
                return null;
            }
        }
    }
}
