/*
 * Creates one shared instance on first use and picks an IFormatBrush implementation from the
 * currently selected equipment connection mode. Callers read FormatBrush. Calling SetCommand again
 * rereads the mode and replaces it.
 */
using Singleton;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;

namespace FormatBrush
{
    public class BrushCommon
    {
        private static readonly object syncRoot = new object();
        private static BrushCommon instance;

        public static BrushCommon Instance
        {
            get
            {
                // The outer null check skips the lock once the instance exists. The inner check
                // stops two threads that both saw null from each constructing an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new BrushCommon();
                        }
                    }
                }

                return instance;
            }
        }
        public ProtocalLibComomon.IFormatBrush FormatBrush = null;

        private BrushCommon()
        {
            if (this.FormatBrush == null)
            {
                SetCommand();
            }
        }

        public void SetCommand()
        {
            EquipmentConnectionMode mode = NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentConnectionMode;
            // A mode matched by no case leaves FormatBrush unchanged, so it stays null on first
            // construction.
            switch (mode)
            {
                case EquipmentConnectionMode.ApolloOld:
                case EquipmentConnectionMode.Libra:
                    {
                        this.FormatBrush = new BrushV3();
                        break;
                    }
                case EquipmentConnectionMode.Apollo:
                case EquipmentConnectionMode.InScape:
                    {
                        this.FormatBrush = new BrushV4();
                        break;
                    }
            }
        }
    }
}
