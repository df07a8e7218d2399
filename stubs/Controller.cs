// Stand-ins for the maker's controller layer: the selected equipment, the equipment types and the
// controller's cabinet list. The cabinet list is that of the VirtualScanner cards.
using System.Collections.Generic;
using System.Linq;
using SI.ControllerMode.Equipment;
using Stubs;

namespace SI.ControllerMode
{
    public class SelectedEquipmentManager
    {
        public static SelectedEquipmentManager Instance
        {
            get { return Singleton.NormalSingleton<SelectedEquipmentManager>.Instance; }
        }

        public EquipmentConnectionMode SelectedEquipmentConnectionMode { get; set; }
        public List<AbstractEquipment> SelectedEquipmentList { get; set; } = new List<AbstractEquipment>();
        public bool IsUServer { get; set; }
    }
}

namespace SI.ControllerMode.Equipment
{
    public enum EquipmentConnectionMode
    {
        ApolloOld,
        Libra,
        Apollo,
        InScape,
        MultiDirect,
        SingleDirect
    }

    public abstract class AbstractEquipment
    {
        public string IpAddress { get; set; }
        public short OutputId { get; set; }
        public int Index { get; set; }
        public int ModelId { get; set; }
    }
}

namespace SI.ControllerMode.XxController
{
    public class JsonCabinetInfo
    {
        public short OutputId { get; set; }
        public int Index { get; set; }
    }

    public class XxControllerCabinetController
    {
        public static XxControllerCabinetController Instance
        {
            get { return Singleton.NormalSingleton<XxControllerCabinetController>.Instance; }
        }

        /// <summary>
        /// The last state op posted to each controller, by its IP address.
        /// </summary>
        public Dictionary<string, byte> LastStateOps { get; } = new Dictionary<string, byte>();

        /// <summary>
        /// Lists the online cards of the controller.
        /// </summary>
        public List<JsonCabinetInfo> GetCabinet(string ip)
        {
            return VirtualScanner.All.Where(c => c.IpAddress == ip && c.Online).Select(c => new JsonCabinetInfo { OutputId = c.OutputId, Index = c.Index }).ToList();
        }

        public void MxPostCabinetStateOp(string ip, byte op)
        {
            LastStateOps[ip] = op;
        }
    }
}
