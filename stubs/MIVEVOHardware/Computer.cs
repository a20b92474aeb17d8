// Stand-in for the sensor chips: the devices and their readings come from sensors.json beside
// the executable, an array of {Name, HardwareType, Sensors: [{Name, SensorType, Value}],
// SubHardware: [devices]}. Each Update() reads the file again.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace MIVEVOHardware.Hardware {
    public class Computer:IComputer {
        private List<Device> devices = new List<Device>();

        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool HDDEnabled { get; set; }
        public bool MainboardEnabled { get; set; }
        public bool FanControllerEnabled { get; set; }

        /// <summary>
        /// Only the devices whose kind is enabled now.
        /// </summary>
        public IHardware[] Hardware {
            get { return devices.Where(e => IsEnabled(e.HardwareType)).ToArray(); }
        }

        /// <summary>
        /// A missing or unreadable sensors.json throws, as a sensor tree that can't be opened.
        /// </summary>
        public void Open() {
            devices = Device.Load(new List<Device>());
        }

        public void Close() {
            devices = new List<Device>();
        }

        public void Accept(IVisitor visitor) {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor) {
            foreach(var e in Hardware) e.Accept(visitor);
        }

        private bool IsEnabled(HardwareType type) {
            switch(type) {
                case HardwareType.CPU: return CPUEnabled;
                case HardwareType.GpuNvidia:
                case HardwareType.GpuAti: return GPUEnabled;
                case HardwareType.RAM: return RAMEnabled;
                case HardwareType.HDD: return HDDEnabled;
                default: return MainboardEnabled;
            }
        }
    }

    internal class Device:IHardware {
        public string Name { get; set; }
        public HardwareType HardwareType { get; set; }
        public List<Sensor> Sensors { get; set; } = new List<Sensor>();
        public List<Device> SubHardware { get; set; } = new List<Device>();

        // How many devices of the same name and kind come before this one in the file.
        private int occurrence;

        ISensor[] IHardware.Sensors { get { return Sensors.ToArray(); } }
        IHardware[] IHardware.SubHardware { get { return SubHardware.ToArray(); } }

        /// <summary>
        /// Adds every device of the file, sub-devices included, to all in file order.
        /// </summary>
        public static List<Device> Load(List<Device> all) {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sensors.json");
            var devices = JsonConvert.DeserializeObject<List<Device>>(File.ReadAllText(path));
            devices.ForEach(e => e.SetOwner(all));
            return devices;
        }

        /// <summary>
        /// Takes the values of this device's sensors from the file as it is now, from the device
        /// of the same name, kind and occurrence. A device or sensor that the file no longer names
        /// keeps its last value.
        /// </summary>
        public void Update() {
            var all = new List<Device>();
            Load(all);
            Device fresh = all.FirstOrDefault(e => e.Name==Name&&e.HardwareType==HardwareType&&e.occurrence==occurrence);
            if(fresh==null) return;
            foreach(var e in Sensors) {
                var sensor = fresh.Sensors.FirstOrDefault(q => q.Name==e.Name&&q.SensorType==e.SensorType);
                if(sensor!=null) e.Value = sensor.Value;
            }
        }

        public void Accept(IVisitor visitor) {
            visitor.VisitHardware(this);
        }

        private void SetOwner(List<Device> all) {
            occurrence = all.Count(e => e.Name==Name&&e.HardwareType==HardwareType);
            all.Add(this);
            Sensors.ForEach(e => e.Hardware = this);
            SubHardware.ForEach(e => e.SetOwner(all));
        }
    }

    internal class Sensor:ISensor {
        public string Name { get; set; }
        public SensorType SensorType { get; set; }
        public float? Value { get; set; }
        [JsonIgnore]
        public IHardware Hardware { get; set; }
    }
}
