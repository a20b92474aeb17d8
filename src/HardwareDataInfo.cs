using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
namespace CydaTro {
    /// <summary>
    /// The latest readings, at most one item of each type.
    /// </summary>
    public class HardwareDataInfo {
        public enum DataType { Cpu, Gpu, Ram, HHD, Fan, Network }

        public class DataItem {
            [JsonConverter(typeof(StringEnumConverter))]
            public DataType Type { get; private set; }
            public object Data { get; private set; }

            public DataItem(DataType type, object data) {
                Type = type;
                Data = data;
            }
        }

        public List<DataItem> Items { get; } = new List<DataItem>();

        /// <summary>
        /// A later item replaces the earlier one of its type in its place.
        /// </summary>
        public void AddSystemRunData(DataItem item) {
            int index = Items.FindIndex(e => e.Type==item.Type);
            if(index>=0) {
                Items[index] = item;
            } else {
                Items.Add(item);
            }
        }
    }
}
