/*
 * Reads CPU, GPU, RAM, disk and fan sensors from an opened Computer object and stores each
 * non-null group in SystemData as a typed DataItem. Start opens the Computer with every sensor
 * group enabled and runs UpdateVisitor over it. It then polls the CPU reader up to three times,
 * one second apart. ReadRunData holds a lock on SystemData, calls Start when no Computer is open,
 * and then runs each reader in turn. Each reader returns a list of string-keyed dictionaries, or
 * null when its read throws. Only a null CPU result makes ReadRunData return false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using MIVEVOHardware.Hardware;
namespace CydaTro {
    public class MIVEVOHardware:Hardware {
        /// <summary>
        /// Null while closed. Start sets it and Stop clears it, and ReadRunData takes null as the
        /// sign to open it again.
        /// </summary>
        private Computer computer;
        /// <summary>
        /// Reads every network adapter (null) and gives their rates in MB/s (1048576 bytes).
        /// </summary>
        public MIVEVOHardware():base(null, 1048576) {
        }

        public override bool Start() {
            try {
                // Closes any Computer left from an earlier Start, so a second call does not leave
                // the first one open.
                Stop();
                computer = new Computer();
                computer.Open();
                computer.CPUEnabled = true;
                computer.GPUEnabled = true;
                computer.RAMEnabled = true;
                computer.HDDEnabled = true;
                computer.MainboardEnabled = true;
                computer.FanControllerEnabled = true;
                // Updates every hardware node and its subhardware once before the first reads.
                computer.Accept(new UpdateVisitor());


                // Returns true as soon as a CPU read succeeds. After three failed tries, about
                // three seconds in all, it still returns true, so the result only reports whether
                // opening threw.
                for (int i=0;i<3;i++) {
                    // 倍频、总线需获取2次
                    if(GetCpuRunInfo()!=null) {
                        return true;
                    }

                    // CPU频率信息需要两次获取所以，需要等待1s
                    Thread.Sleep(1000);
                }
                return true;
            } catch(Exception e) {
                // Closes a partly opened Computer and clears the field, so the next ReadRunData
                // tries Start again.
                Stop();
                return false;
            }
        }

        public override void Stop() {
            // Does nothing when nothing is open, so Start can call it unconditionally.
            if(computer!=null) {
                computer.Close();
                computer = null;
            }
        }

        public override bool ReadRunData() {
            try {
                bool status = true;
                // The lock covers the lazy Start and every read, so other code that locks
                // SystemData waits until the whole set of items has been added.
                lock(SystemData) {
                    if(computer==null) {
                        // When Start fails, no items are added and the call returns true.
                        if(!Start()) {
                            return true;
                        }
                    }

                    var cpu_info = GetCpuRunInfo();
                    // A failed CPU read only sets the result to false, and the other readers still
                    // run.
                    if(cpu_info==null) {
                        status = false;
                    } else {
                        SystemData.AddSystemRunData(new HardwareDataInfo.DataItem( HardwareDataInfo.DataType.Cpu,cpu_info));
                    }
                   
                    var gpu_info = GetGpuRunInfo();
                    if(gpu_info!=null) {
                        SystemData.AddSystemRunData(new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.Gpu, gpu_info));
                    }

                    var ram_info = GetRAMRunInfo();
                    if(ram_info!=null) {
                        SystemData.AddSystemRunData(new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.Ram, ram_info));
                    }

                    var disk_drive_info = GetDiskDriveRunInfo();
                    if(disk_drive_info!=null) {
                        SystemData.AddSystemRunData(new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.HHD, disk_drive_info));
                    }

                    var fan_speed = GetFanSpeed();
                    if(fan_speed!=null) {
                        SystemData.AddSystemRunData(new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.Fan, fan_speed));
                    } else {
                        // GetFanSpeed gives null only when it throws. A board with no fan sensors
                        // yields an empty list, which is added without this log.
                        Log.WriteLog("未获取到风扇信息");
                    }

                    var network = GetNetwork();
                    if(network!=null) {
                        SystemData.AddSystemRunData(new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.Network, network));
                    }

                    return status;
                }
            } catch(Exception e) {
                // Any exception from the reads or from adding items ends the call with false.
                return false;
            }
        }


        /// <summary>
        /// Gathers sensors of one GPU type into entries keyed by device and sensor name. NVIDIA is
        /// tried first and AMD only when no entry has both temperature and load. The loop runs at
        /// most twice, and null means neither type gave a complete entry.
        /// </summary>
        public List<Dictionary<string, object>> GetGpuRunInfo() {
            try {
                // Entries are keyed by device and sensor name. A temperature and a load only merge
                // into one entry when both sensors have the same name, for example a temperature
                // and a load both named "GPU Core".
                Dictionary<(IHardware hardware, string name), object> gpu = new Dictionary<(IHardware hardware, string name), object>();
                Dictionary<string, object> gpu_info = null;
                List<Dictionary<string, object>> gpu_infos = new List<Dictionary<string, object>>();
                HardwareType hardware_type = HardwareType.GpuNvidia;
                // 风扇转速有专门的一个风扇控制设备去检测 这里统一放到这里
                float fan_speed = 0;

                while (true)
                {
                    foreach (var e in computer.Hardware)
                    {
                        // 只检测GPU有关
                        if (e.HardwareType != hardware_type) continue;

                        e.Update();
                        foreach (var q in e.Sensors)
                        {
                            if (q.SensorType == SensorType.Temperature && q.Value.HasValue)
                            {
                                if (gpu.ContainsKey((e, q.Name)))
                                {
                                    gpu_info = (gpu[(e, q.Name)] as Dictionary<string, object>);
                                }
                                else
                                {
                                    gpu_info = new Dictionary<string, object>();
                                    gpu.Add((e, q.Name), gpu_info);
                                }
                                // Add throws on a second temperature under the same name in one
                                // device, and the catch then makes the whole GPU read null.
                                gpu_info.Add("temperature", q.Value.Value);

                            }
                            else if (q.SensorType == SensorType.Load && q.Value.HasValue)
                            {
                                if (gpu.ContainsKey((e, q.Name)))
                                {
                                    gpu_info = (gpu[(e, q.Name)] as Dictionary<string, object>);
                                }
                                else
                                {
                                    gpu_info = new Dictionary<string, object>();
                                    gpu.Add((e, q.Name), gpu_info);
                                }
                                // As with temperature, a second load under the same device and
                                // sensor name makes Add throw and turns the whole result into
                                // null.
                                gpu_info.Add("load", q.Value.Value);
                            }
                            else if (q.Value.HasValue && q.SensorType == SensorType.Control)
                            {
                                fan_speed = q.Value.Value;
                            }
                            else if (q.Value.HasValue && q.SensorType == SensorType.Clock)
                            {
                                // The clock goes into whichever entry gpu_info last pointed to.
                                // The first clock is kept, and only a later sensor named "GPU
                                // Core" overwrites it.
                                if (gpu_info.ContainsKey("clock"))
                                {
                                    if (q.Name == "GPU Core")
                                    {
                                        gpu_info["clock"] = q.Value.Value;
                                    }
                                }
                                else
                                {
                                    gpu_info["clock"] = q.Value.Value;
                                }
                            }
                        }
                    }

                    // Only entries that have both temperature and load receive name and fan and
                    // are returned. Incomplete entries stay in gpu and are skipped again on the
                    // next pass.
                    foreach (var pName in gpu.Keys)
                    {
                        gpu_info = (gpu[pName]) as Dictionary<string, object>;
                        if (!gpu_info.ContainsKey("temperature")) continue;
                        if (!gpu_info.ContainsKey("load")) continue;

                        gpu_info.Add("name", pName.name);
                        // 风扇转速有专门的一个风扇控制设备去检测 这里统一放到这里
                        gpu_info.Add("fan", fan_speed);
                        gpu_infos.Add(gpu_info);
                    }


                    // Returns at the end of the NVIDIA pass if any entry was complete, and
                    // otherwise repeats the scan for GpuAti.
                    if (gpu_infos.Count > 0)
                    {
                        return gpu_infos;
                    }
                    else if (hardware_type == HardwareType.GpuNvidia)
                    {
                        // 再尝试获取AMD的
                        hardware_type = HardwareType.GpuAti;
                        continue;
                    }
                    else if (hardware_type == HardwareType.GpuAti)
                    {
                        break;
                    }
                }
                return null;
            } catch(Exception e) {
                return null;
            }
        }

        /// <summary>
        /// Reports the highest voltage among mainboard subhardware sensors whose trimmed,
        /// lower-cased name contains "core". For example, sensors at 1.20 and 1.35 give 1.35. The
        /// voltage stays 0 when none match. A matching sensor without a value throws and returns
        /// false, keeping the highest value found before it.
        /// </summary>
        private bool GetCpuVoltage(out float voltage) {
            voltage = 0;
            try {
                foreach(var e in computer.Hardware) {
                    if(e.HardwareType!=HardwareType.Mainboard) continue;
                    foreach(var i in e.SubHardware) {
                        i.Update();
                        foreach(var q in i.Sensors) {
                            if(q.SensorType==SensorType.Voltage&&q.Name.Trim().ToLower().IndexOf("core")>=0) {
                                if(q.Value.Value>voltage) {
                                    voltage = q.Value.Value;
                                }
                            }
                        }
                    }
                }
                return true;
            } catch(Exception e) {
                return false;
            }
        }

        /// <summary>
        /// Builds a list that starts with one package entry, followed by one entry per core name.
        /// Core names are sensor names containing '#'. Clock and load averages are stored as
        /// strings with two decimals, while direct sensor values stay floats. If no per-core clock
        /// or load exists, it throws, logs and returns null, which is the result Start retries on.
        /// </summary>
        public List<Dictionary<string, object>> GetCpuRunInfo() {
            try {
                List<Dictionary<string, object>> cpu_infos = new List<Dictionary<string, object>>();
                Dictionary<string, object> cpu_info = new Dictionary<string, object>();
                Dictionary<string,object> pCpu_clock = new Dictionary<string, object>();
                Dictionary<string, object> pCpu_temperature = new Dictionary<string, object>();
                Dictionary<string, object> pCpu_load = new Dictionary<string, object>();
                Dictionary<string, object> pCpu_power = new Dictionary<string, object>();
                // Core names are gathered from every sensor type in first-seen order without
                // repeats. A core that has only a load sensor still gets an entry, with clock "0".
                List<string> cpuNames = new List<string>();

                // CPU整体信息
                cpu_info.Add("name", "packge");
                
                foreach(var e in computer.Hardware) {
                    if(e.HardwareType==HardwareType.CPU) {
                        e.Update();
                        foreach(var q in e.Sensors) {
                            // 保存核心名称
                            if(q.Name.IndexOf('#')>=0&&!cpuNames.Contains(q.Name.Trim())) {
                                cpuNames.Add(q.Name.Trim());
                            }

                            if(q.SensorType==SensorType.Clock&&q.Value.HasValue) {
                                // Clock sensors whose names lack '#' are ignored and never reach
                                // the package entry.
                                if(q.Name.IndexOf('#')<0) continue;
                                if(pCpu_clock.ContainsKey(q.Name)) {
                                    pCpu_clock[q.Name] = q.Value.Value;
                                } else {
                                    pCpu_clock.Add(q.Name, q.Value.Value);
                                }
                            } else if(q.SensorType==SensorType.Temperature&&q.Value.HasValue) {
                                if(q.Name.IndexOf('#')>=0) {
                                    if(pCpu_temperature.ContainsKey(q.Name)) {
                                        pCpu_temperature[q.Name] = q.Value.Value;
                                    } else {
                                        pCpu_temperature.Add(q.Name, q.Value.Value);
                                    }
                                } else {
                                    // A temperature without '#' becomes the package temperature.
                                    // If several exist, the last one read wins.
                                    cpu_info["temperature"] = q.Value.Value;
                                }
                            } else if(q.SensorType==SensorType.Load&&q.Value.HasValue) {
                                if(q.Name.IndexOf('#')>=0) {
                                    if(pCpu_load.ContainsKey(q.Name)) {
                                        pCpu_load[q.Name] = q.Value.Value;
                                    } else {
                                        pCpu_load.Add(q.Name, q.Value.Value);
                                    }
                                } else {
                                    cpu_info["load"] = q.Value.Value;
                                }
                            } else if(q.SensorType==SensorType.Power&&q.Value.HasValue) {
                                if(q.Name.ToLower().IndexOf("package")>=0) {
                                    // Only power sensors whose name contains "package" are kept,
                                    // under the key "powers".
                                    cpu_info["powers"] = q.Value.Value;
                                }
                            }

                        }
                    }
                }

                // 频率信息计算 原来监控的频率 不准确 
                float cpu_clock = 0;
                // Sums the per-core clocks for the average below. For example, cores at 3600 and
                // 3800 give 7400 / 2 = "3700.00".
                if(pCpu_clock.Values.Count>0) {
                    foreach(var e in pCpu_clock.Values) {
                        cpu_clock += float.Parse(e.ToString());
                    }
                } else {
                    throw new Exception("CPU clock 信息获取失败,权限不够");
                }

                // The package entry never gets a clock earlier in this method, so the clock is
                // always the per-core average.
                if(!cpu_info.ContainsKey("clock")) {
                    cpu_info.Add("clock", (cpu_clock/pCpu_clock.Values.Count).ToString("0.00"));
                }

                // 负载信息
                float cpu_load = 0;
                if(pCpu_load.Values.Count>0) {
                    foreach(var e in pCpu_load.Values) {
                        cpu_load += float.Parse(e.ToString());
                    }
                } else {
                    throw new Exception("CPU load 信息获取失败,权限不够");
                }
                // A load sensor without '#' takes precedence. Only when there is none does the
                // per-core average become the package load.
                if(!cpu_info.ContainsKey("load")) {
                    cpu_info.Add("load", (cpu_load/pCpu_load.Values.Count).ToString("0.00"));
                }

                // 温度计算 
                float cpu_temperature = 0;
                // No core temperatures does not throw. If there is also no package temperature, 0
                // / 0 yields NaN, which is formatted as the package temperature.
                if(pCpu_temperature.Values.Count>0) {
                    foreach(var e in pCpu_temperature.Values) {
                        cpu_temperature += float.Parse(e.ToString());
                    }
                }
                if(!cpu_info.ContainsKey("temperature")) {
                    cpu_info.Add("temperature", (cpu_temperature/pCpu_temperature.Values.Count).ToString("0.00"));
                }

                float voltage;
                // The success flag is ignored, so a failed or empty scan stores the voltage found
                // so far, or 0.
                GetCpuVoltage(out voltage);
                cpu_info.Add("voltage",voltage);

                // 汇总数据
                cpu_infos.Add(cpu_info);
               
                // 输出每个核心信息 
                foreach(string e in cpuNames) {
                    // Values missing for a core are stored as the string "0", next to float values
                    // for cores that have them.
                    cpu_info = new Dictionary<string, object>();
                    cpu_info.Add("name", e);
                    if(pCpu_clock.ContainsKey(e)) {
                        cpu_info.Add("clock", pCpu_clock[e]);
                    } else {
                        cpu_info.Add("clock", "0");
                    }
                    if(pCpu_temperature.ContainsKey(e)) {
                        cpu_info.Add("temperature", pCpu_temperature[e]);
                    } else {
                        cpu_info.Add("temperature", "0");
                    }
                    if(pCpu_load.ContainsKey(e)) {
                        cpu_info.Add("load", pCpu_load[e]);
                    } else {
                        cpu_info.Add("load", "0");
                    }
                    // 添加CPU核心信息
                    cpu_infos.Add(cpu_info);
                }
                

                return cpu_infos;
            } catch(Exception e) {
                // Logs the declaring type and method name together with the full exception text.
                Log.WriteLog(string.Format("{0}.{1}:\r\n\t{2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Makes one entry per disk name that has at least one load sensor. Each entry holds the
        /// value of the last load sensor read for that disk.
        /// </summary>
        public List<Dictionary<string, object>> GetDiskDriveRunInfo() {
            try {
                List<Dictionary<string, object>> disk_infos = new List<Dictionary<string, object>>();
                Dictionary<string, object> disk_info =null;
                foreach(var e in computer.Hardware) {
                    if(e.HardwareType!=HardwareType.HDD) continue;
                    e.Update();
                    foreach(var q in e.Sensors) {
                        if(q.SensorType==SensorType.Load&&q.Value.HasValue) {
                            disk_info = null;
                            string hardName = q.Hardware.Name;
                            // Linear search by name. disk_info is reset after each mismatch so
                            // that it is null when no entry matches.
                            foreach(var disk in disk_infos) {
                                disk_info = disk;
                                if(disk_info["name"].ToString()==hardName) {
                                    break;
                                }
                                disk_info = null;
                            }

                            if(disk_info==null) {
                                disk_info = new Dictionary<string, object>();
                                disk_info.Add("name", hardName);
                                disk_infos.Add(disk_info);
                            }

                            if(disk_info.ContainsKey("load")) {
                                disk_info["load"] = q.Value.Value;
                            } else {
                                disk_info.Add("load", q.Value.Value);
                            }
                        }
                    }
                }

                // Null here makes ReadRunData skip the disk item, the same as when the read
                // throws.
                if(disk_infos.Count==0) {
                    return null;
                }

                return disk_infos;
            } catch(Exception e) {
                return null;
            }
        }

        /// <summary>
        /// Lists every Fan sensor under mainboard subhardware as name and speed, without merging
        /// repeated names. A fan sensor without a value throws and makes the whole result null.
        /// </summary>
        public List<Dictionary<string, object>> GetFanSpeed() {
            try {
                List<Dictionary<string, object>> fan_speed = new List<Dictionary<string, object>>();
                Dictionary<string,object> speed = new Dictionary<string, object>();
                foreach(var e in computer.Hardware) {
                    if(e.HardwareType!=HardwareType.Mainboard) continue;
                    foreach(var mb in e.SubHardware) {
                        mb.Update();
                        foreach(var sen in mb.Sensors) {
                            if(sen.SensorType==SensorType.Fan) {
                                speed = new Dictionary<string, object>();
                                speed.Add("name", sen.Name.Trim());
                                speed.Add("speed", (sen.Value.Value));
                                 
                                fan_speed.Add(speed);
                            }
                        }
                    }
                }
                return fan_speed;
            } catch(Exception e) {
                return null;
            }
        }

        /// <summary>
        /// Merges the sensors of all RAM devices into one dictionary keyed by sensor name. A
        /// repeated name throws and returns null. Without RAM hardware it still returns a list
        /// holding one empty dictionary.
        /// </summary>
        public List<Dictionary<string, object>> GetRAMRunInfo() {
            try {
                Dictionary<string, object> info = new Dictionary<string, object>();
                foreach(var e in computer.Hardware) {
                    if(e.HardwareType!=HardwareType.RAM) continue;
                    e.Update();
                    foreach(var i in e.Sensors) {
                        if(!i.Value.HasValue) continue;
                        info.Add(i.Name, i.Value.Value);
                    }
                    
                }
                return new List<Dictionary<string, object>> { info };
            } catch(Exception e) {
                return null;
            }
        }

        //信息更新者
        public class UpdateVisitor:IVisitor {
            public void VisitComputer(IComputer computer) {
                computer.Traverse(this);
            }
            public void VisitHardware(IHardware hardware) {
                // 更新属性
                hardware.Update();
                // 访问子属性
                foreach(IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
            }
            public void VisitParameter(IParameter parameter) { }
            public void VisitSensor(ISensor sensor) { }
        }
    }
}
