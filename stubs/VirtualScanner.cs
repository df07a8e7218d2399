// Device stand-in: one receiving card behind a controller. It holds what was written to it, block
// by block; it does not restart and has no timing.
using System.Collections.Generic;
using SI.ControllerMode.Equipment;

namespace Stubs
{
    public class VirtualScanner : AbstractEquipment
    {
        /// <summary>
        /// Every card created, on every controller; tests and the example clear it.
        /// </summary>
        public static List<VirtualScanner> All { get; } = new List<VirtualScanner>();

        public VirtualScanner()
        {
            All.Add(this);
        }

        /// <summary>
        /// The card's memory: the block stored at each address.
        /// </summary>
        public Dictionary<uint, byte[]> Blocks { get; } = new Dictionary<uint, byte[]>();

        /// <summary>
        /// A card that is offline answers nothing.
        /// </summary>
        public bool Online { get; set; } = true;
    }
}
