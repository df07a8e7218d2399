/*
 * xunit tests of the brush that BrushCommon returns, run against VirtualScanner cards.
 * BrushFixture rebuilds the shared singleton state in its constructor, which runs for each test.
 * It empties the card list and the posted state ops, restores the V3.txt folder, creates the
 * loaded source card, selects it and picks the Libra brush. The tests read the source and write
 * the packages to targets made through Target. They then check the targets' Blocks, the state op
 * posted for the controller and the last progress report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.DataModel;
using FormatBrush;
using FormatBrush.Example;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer.Protocol.RequsetPackage.XxController;
using Stubs;
using ThirdGenProtocolLib;
using Xunit;

// The brush and the stand-ins are singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FormatBrush.Tests
{
    /// <summary>
    /// A controller at 127.0.0.1 with a loaded source card, selected in Libra mode.
    /// </summary>
    public abstract class BrushFixture
    {
        protected const string Ip = "127.0.0.1";
        /// <summary>
        /// Captured once, when the type is initialised and before any test changes the path; the
        /// constructor restores it so a test that points elsewhere does not leak into the next.
        /// </summary>
        private static readonly string shippedFolder = ApplicationConstants.FormatBrushFolderPath;
        /// <summary>
        /// Every call of Report, in order; the tests expect a finished call to report 101 last,
        /// paired with its outcome.
        /// </summary>
        protected readonly List<(double Percent, bool Ok)> progress = new List<(double Percent, bool Ok)>();
        protected readonly VirtualScanner source;

        protected BrushFixture()
        {
            // Cards from earlier tests would otherwise stay in VirtualScanner.All, online, and be
            // reached by broadcasts or listed as cabinets.
            VirtualScanner.All.Clear();
            XxControllerCabinetController.Instance.LastStateOps.Clear();
            ApplicationConstants.FormatBrushFolderPath = shippedFolder;
            source = SourceCard.Create(Ip);
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<AbstractEquipment> { source };
            // Select also calls SetCommand, so the brush matches the mode before each test starts.
            Select(EquipmentConnectionMode.Libra);
        }

        protected static IFormatBrush Brush
        {
            get { return BrushCommon.Instance.FormatBrush; }
        }

        protected static void Select(EquipmentConnectionMode mode)
        {
            SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode = mode;
            BrushCommon.Instance.SetCommand();
        }

        protected void Report(double percent, bool ok)
        {
            progress.Add((percent, ok));
        }

        /// <summary>
        /// The VirtualScanner constructor adds the card to VirtualScanner.All, so the card is
        /// online on the controller as soon as it exists, with empty Blocks.
        /// </summary>
        protected static VirtualScanner Target(short outputId, int index)
        {
            return new VirtualScanner { IpAddress = Ip, OutputId = outputId, Index = index };
        }
    }

    public class BrushTests : BrushFixture
    {
        private static void AssertHolds(VirtualScanner card, IEnumerable<IPackage> packages)
        {
            foreach (PackageRequestV3 package in packages)
            {
                Assert.Equal(package.DataThree, card.Blocks[package.ScanboardAddr]);
            }
        }

        private static void AssertClosed(VirtualScanner card)
        {
            Assert.Equal(new byte[] { 0x00 }, card.Blocks[0x2000100]);
            Assert.Equal(new byte[] { 0x00 }, card.Blocks[0x2000102]);
        }

        [Fact]
        public void SetCommandPicksTheBrushByConnectionMode()
        {
            // The fixture selected Libra, so Brush starts as BrushV3; Apollo and MultiDirect both
            // give BrushV4.
            Assert.IsType<BrushV3>(Brush);
            Select(EquipmentConnectionMode.Apollo);
            Assert.IsType<BrushV4>(Brush);
            Select(EquipmentConnectionMode.MultiDirect);
            Assert.IsType<BrushV4>(Brush);
        }

        [Fact]
        public void ReadDataReturnsThePackagesInWriteOrder()
        {
            // An MCU image of 4 bytes after the header: the checksum wraps past 0xFFFF.
            byte[] mcu = Enumerable.Repeat((byte)0xFF, 260).ToArray();
            new byte[] { 4, 0, 0, 0 }.CopyTo(mcu, 0);
            source.Blocks[0x9000000] = mcu;

            List<PackageRequestV3> packages = Brush.ReadData(source, Report).Cast<PackageRequestV3>().ToList();

            // Nineteen packages, with blocks the source holds interleaved with packages at
            // 0x10000xx addresses that the source card does not hold. The 0x2000800 block is
            // present because SourceCard sets bit 4 of byte 17 at 0x2000220.
            Assert.Equal(new uint[] { 0x9000000, 0x1000082, 0x8000000, 0x100000C, 0x20000000, 0x10000A2, 0x19000000, 0x1000089, 0x2000220, 0x10000A0, 0x1000080, 0x100000B, 0x2000800, 0x2000000, 0x3000000, 0x3004000, 0x4000000, 0x2C000000, 0x6000200 }, packages.Select(p => p.ScanboardAddr));
            // Packages 14 to 17 are the length-derived blocks. From SourceCard's config they get
            // 0x100 × 2 = 512, 4096, 2 × 16 × 2 × 2 = 128 and 4 × 4 × 4 = 64.
            Assert.Equal(new[] { 512, 4096, 128, 64 }, packages.Skip(14).Take(4).Select(p => p.Length));
            // The MCU package is the whole stored 260-byte block plus two bytes, so its Length is
            // 262.
            Assert.Equal(mcu.Concat(new byte[] { 0x59, 0x54 }), packages[0].DataThree);
            Assert.Equal(262, packages[0].Length);
            Assert.Equal(source.Blocks[0x8000000], packages[2].DataThree);
            // 0x1000082 carries ModelId 0x1234 low byte first, with nothing after it, because the
            // source's stage byte at 0x3000780 is 0x01.
            Assert.Equal(new byte[] { 0x34, 0x12 }, packages[1].DataThree);
            Assert.Equal((101d, true), progress.Last());
        }

        [Fact]
        public void BrushDataWritesTheSourceBlocksToTheTargets()
        {
            List<IPackage> packages = Brush.ReadData(source, null);
            var targets = new List<VirtualScanner> { Target(1, 1), Target(2, 0) };

            Assert.True(Brush.BrushData(packages, targets.ToList<AbstractEquipment>(), false, Report));

            foreach (VirtualScanner target in targets)
            {
                AssertHolds(target, packages);
                // Bytes 256 and 258 of the config block are random on the source but expected as
                // 0x0F on every target.
                Assert.Equal(0x0F, target.Blocks[0x2000000][256]);
                Assert.Equal(0x0F, target.Blocks[0x2000000][258]);
                AssertClosed(target);
                // 0x10000C6 is expected to hold 0x01 after a write, although no package read has
                // that address.
                Assert.Equal(new byte[] { 0x01 }, target.Blocks[0x10000C6]);
            }
            // The fixture cleared LastStateOps, so Open must have been posted for the controller's
            // address during this write.
            Assert.Equal(CabinetStateOpConstants.Open, XxControllerCabinetController.Instance.LastStateOps[Ip]);
            Assert.Equal((101d, true), progress.Last());
        }

        [Fact]
        public void BrushDataM3WritesCardByCardAndByPortBroadcast()
        {
            List<IPackage> packages = Brush.ReadData(source, null);
            // Two cards on output 1 and two on output 2; only output 1 is in the port list passed
            // below.
            VirtualScanner portTarget = Target(1, 1), portNeighbour = Target(1, 2), cardTarget = Target(2, 0), cardNeighbour = Target(2, 1);

            // portTarget's output is in the list, so its neighbour on the same output is expected
            // to be written too; cardTarget's output is not.
            Assert.True(Brush.BrushDataM3(packages, new List<AbstractEquipment> { portTarget, cardTarget }, false, new List<short> { 1 }, Report));

            foreach (VirtualScanner card in new[] { portTarget, portNeighbour, cardTarget })
            {
                AssertHolds(card, packages);
                Assert.Equal(new byte[] { 0x01 }, card.Blocks[0x10000C6]);
            }
            // In the stub, a write that is neither a broadcast nor a port broadcast reaches only
            // the named card, so the neighbour on output 2 stays empty.
            Assert.Empty(cardNeighbour.Blocks);
            Assert.Equal((101d, true), progress.Last());
        }

        [Fact]
        public void BrushDataClonesTheSourceInOneCall()
        {
            List<IPackage> expected = Brush.ReadData(source, null);
            byte[] config = expected.Cast<PackageRequestV3>().Single(p => p.ScanboardAddr == 0x2000000).DataThree;
            // The one-call write is expected to give the same two 0x0F bytes as BrushData does, so
            // the expected config is patched before comparing.
            config[256] = 0x0F;
            config[258] = 0x0F;
            var targets = new List<VirtualScanner> { Target(1, 1), Target(2, 0) };

            Assert.True(Brush.BrushData(source, targets.ToList<AbstractEquipment>(), false));

            foreach (VirtualScanner target in targets)
            {
                AssertHolds(target, expected);
                AssertClosed(target);
            }
            Assert.Equal(CabinetStateOpConstants.Open, XxControllerCabinetController.Instance.LastStateOps[Ip]);
        }
    }
}
