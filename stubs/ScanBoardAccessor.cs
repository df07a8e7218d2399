// Stand-in for the maker's scan board accessor: sends and reads packages on the VirtualScanner
// cards. A card that does not answer makes the call throw a ReadWriteException with ERR_TIMEOUT.
// Timeouts are not waited for: the stand-in has no timing.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using SI.ControllerNetworkLayer;
using Stubs;
using ThirdGenProtocolLib;

namespace ScanBoardAccessor
{
    public class SendScanBoardParameters
    {
        public static SendScanBoardParameters Instance
        {
            get { return Singleton.NormalSingleton<SendScanBoardParameters>.Instance; }
        }

        public ScanBoardDataAccessor Accessor { get; } = new ScanBoardDataAccessor();
    }

    public class ScanBoardDataAccessor
    {
        /// <summary>
        /// Writes what the bin page in DataThree holds to the targets, or by broadcast to every
        /// card of their controllers.
        /// </summary>
        public PackageResult SendBinData(PackageRequestV3 package, bool flag, List<AbstractEquipment> equipments, bool isBroadCast)
        {
            WriteBinPage(package.DataThree, Reach(equipments, isBroadCast, false));
            return PackageResult.SUCCESS;
        }

        /// <summary>
        /// Writes what the bin page in DataThree holds to one card, to every card of its port by
        /// port broadcast, or to every card of its controller by broadcast.
        /// </summary>
        public PackageResult SendDataByCard(PackageRequestV3 package, bool flag, AbstractEquipment equipment, bool isBroadCast, bool isPortBroadCast, int timeout)
        {
            WriteBinPage(package.DataThree, Reach(new[] { equipment }, isBroadCast, isPortBroadCast));
            return PackageResult.SUCCESS;
        }

        /// <summary>
        /// Writes DataThree at ScanboardAddr on the targets, or by broadcast on every card of their
        /// controllers.
        /// </summary>
        public PackageResult SendData(IPackage package, bool flag, List<AbstractEquipment> equipments, bool isBroadCast, int timeout, bool flag2)
        {
            var request = (PackageRequestV3)package;
            foreach (var card in Reach(equipments, isBroadCast, false))
            {
                card.Blocks[request.ScanboardAddr] = (byte[])request.DataThree.Clone();
            }
            return PackageResult.SUCCESS;
        }

        /// <summary>
        /// Reads up to Length bytes of the block stored at ScanboardAddr; ERR_READ_FAILED where the
        /// card holds none.
        /// </summary>
        public PackageReadResult ReadData(IPackage package, AbstractEquipment equipment, int timeout)
        {
            var request = (PackageRequestV3)package;
            if (!Reach(new[] { equipment }, false, false)[0].Blocks.TryGetValue(request.ScanboardAddr, out byte[] block))
            {
                return new PackageReadResult { State = PackageResult.ERR_READ_FAILED };
            }
            return new PackageReadResult { State = PackageResult.SUCCESS, Data = block.Take(request.Length).ToArray() };
        }

        /// <summary>
        /// The online cards that a package to the targets reaches. Throws ERR_TIMEOUT when a target
        /// itself does not answer.
        /// </summary>
        private static List<VirtualScanner> Reach(IEnumerable<AbstractEquipment> targets, bool isBroadCast, bool isPortBroadCast)
        {
            var reached = new List<VirtualScanner>();
            foreach (var target in targets)
            {
                var cards = VirtualScanner.All.FindAll(c => c.Online && c.IpAddress == target.IpAddress && (isBroadCast || c.OutputId == target.OutputId && (isPortBroadCast || c.Index == target.Index)));
                if (!cards.Exists(c => c.OutputId == target.OutputId && c.Index == target.Index))
                {
                    throw new ReadWriteException { State = PackageResult.ERR_TIMEOUT };
                }
                reached.AddRange(cards.Except(reached));
            }
            return reached;
        }

        private static void WriteBinPage(byte[] page, List<VirtualScanner> cards)
        {
            for (int at = 0; at < page.Length; )
            {
                uint address = BinaryPrimitives.ReadUInt32LittleEndian(page.AsSpan(at));
                int length = BinaryPrimitives.ReadInt32LittleEndian(page.AsSpan(at + 4));
                foreach (var card in cards)
                {
                    card.Blocks[address] = page.AsSpan(at + 8, length).ToArray();
                }
                at += 8 + length;
            }
        }
    }
}

namespace ScanBoardAccessor.Opration
{
    public class BinOperate
    {
        /// <summary>
        /// One page for the list: per package its address and data length (4 bytes each, low byte
        /// first), then the data.
        /// </summary>
        public byte[] GetBinPage(List<PackageRequestV3> packages)
        {
            var page = new List<byte>();
            foreach (var package in packages)
            {
                var head = new byte[8];
                BinaryPrimitives.WriteUInt32LittleEndian(head, package.ScanboardAddr);
                BinaryPrimitives.WriteInt32LittleEndian(head.AsSpan(4), package.DataThree.Length);
                page.AddRange(head);
                page.AddRange(package.DataThree);
            }
            return page.ToArray();
        }
    }
}
