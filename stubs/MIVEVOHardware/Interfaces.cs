// Stand-in for the sensor library: the types that CydaTro.MIVEVOHardware calls, over the
// devices described in sensors.json instead of the machine's sensor chips.
namespace MIVEVOHardware.Hardware {
    public enum HardwareType { CPU, GpuNvidia, GpuAti, RAM, HDD, Mainboard }

    public enum SensorType { Clock, Temperature, Load, Power, Voltage, Control, Fan }

    public interface IComputer {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware {
        string Name { get; }
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        IHardware[] SubHardware { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
        IHardware Hardware { get; }
    }

    public interface IParameter {
    }

    public interface IVisitor {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }
}
