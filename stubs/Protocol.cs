// Stand-ins for the maker's protocol libraries: the brush interface, the package types, the
// read/write error and the polling of a card's state.
using System;
using System.Collections.Generic;
using ProtocalLibComomon;
using ScanBoardAccessor;
using SI.ControllerMode.Equipment;
using SI.ControllerNetworkLayer;
using ThirdGenProtocolLib;
using Nova.SampleFrameWork.Utilities;

namespace ProtocalLibComomon
{
    public interface IFormatBrush
    {
        bool BrushData(List<IPackage> packages, List<AbstractEquipment> equipments, bool isBroadCast, Action<double, bool> Pencent);

        bool BrushDataM3(List<IPackage> packages, List<AbstractEquipment> equipments, bool isBroadCast, List<short> selecPortCount, Action<double, bool> Pencent);

        bool BrushData(AbstractEquipment SourceEquipment, List<AbstractEquipment> equipments, bool isBroadCast);

        List<IPackage> ReadData(AbstractEquipment equipment, Action<double, bool> Pencent);
    }

    public interface IPackage
    {
    }

    public enum PackageResult
    {
        SUCCESS,
        ERR_READ_FAILED,
        /// <summary>A card that does not answer.</summary>
        ERR_TIMEOUT
    }

    public class PackageReadResult
    {
        public PackageResult State { get; set; }
        public byte[] Data { get; set; }
    }
}

namespace ThirdGenProtocolLib
{
    public class PackageRequestV3 : IPackage
    {
        public uint ScanboardAddr { get; set; }
        public int ScanBoardIndex { get; set; }
        public int Length { get; set; }
        public int PortIndex { get; set; }
        public int SleepTime { get; set; }
        public int Timeout { get; set; }
        public int AfterTimeout { get; set; }
        public byte[] DataThree { get; set; }
    }
}

namespace SI.ControllerNetworkLayer
{
    public class ReadWriteException : Exception
    {
        public PackageResult State { get; set; }
    }
}

namespace SI.ControllerNetworkLayer.Protocol.RequsetPackage.XxController
{
    public static class CabinetStateOpConstants
    {
        public const byte Open = 1;
    }
}

namespace ProtocalLibComomon.Logic
{
    public class PollingScannerLogic
    {
        /// <summary>
        /// Waits firstWaitMs, then asks the card up to times times, intervalMs apart; true once it
        /// answers.
        /// </summary>
        public bool CheckOneScannerState(int times, int intervalMs, int firstWaitMs, AbstractEquipment equipment)
        {
            ThreadNewUtils.Delay(firstWaitMs, 20);
            for (int i = 0; i < times; i++)
            {
                if (i > 0)
                {
                    ThreadNewUtils.Delay(intervalMs, 20);
                }
                try
                {
                    SendScanBoardParameters.Instance.Accessor.ReadData(new PackageRequestV3 { Length = 1 }, equipment, intervalMs);
                    return true;
                }
                catch (ReadWriteException)
                {
                }
            }
            return false;
        }
    }
}
