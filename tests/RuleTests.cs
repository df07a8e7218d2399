/*
 * xunit tests of the rules the brush applies, built on BrushFixture's fresh source card and Libra
 * selection. They call CalcPkgLength directly on a hand-made config block and point
 * FormatBrushFolderPath at a temporary V3.txt or at a missing folder. They also edit the source
 * card's blocks before a read, feed hand-built package lists to both write methods and take a
 * target offline. Each test checks the resulting packages, target Blocks, progress reports or
 * console output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Configuration.DataModel;
using FormatBrush;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using Stubs;
using ThirdGenProtocolLib;
using Xunit;

namespace FormatBrush.Tests
{
    /// <summary>
    /// The rules and error paths that reading and writing rest on, with short package lists.
    /// </summary>
    public class RuleTests : BrushFixture
    {
        private List<PackageRequestV3> Read()
        {
            return Brush.ReadData(source, null).Cast<PackageRequestV3>().ToList();
        }

        /// <summary>
        /// A package of another type; the package placed after it in the list is expected to keep
        /// its Length.
        /// </summary>
        private class OtherPackage : IPackage
        {
        }

        [Fact]
        public void CalcPkgLengthDerivesTheLengthsFromTheConfigBlock()
        {
            var data = new byte[0x200];
            data[29] = 0x00;
            data[30] = 0x02;
            data[33] = 0x10;
            data[34] = 2;
            data[31] = 0x00;
            data[32] = 0x01;
            data[13] = 3;
            data[251] = 0x10;
            data[23] = 100;
            data[25] = 10;
            var packages = new List<IPackage>();
            foreach (uint address in new uint[] { 0x3000000, 0x3004000, 0x4000000, 0x2C000000 })
            {
                packages.Add(new PackageRequestV3 { ScanboardAddr = address, Length = 7 });
            }
            var afterOther = new PackageRequestV3 { ScanboardAddr = 0x3000000, Length = 7 };
            packages.Add(new OtherPackage());
            packages.Add(afterOther);

            // CalcPkgLength rewrites Length and SleepTime on the packages in place, matched by
            // ScanboardAddr.
            new BrushV3().CalcPkgLength(data, packages);

            // 0x3000000: bytes 29–30 give 0x0200 units × 2 = 1024. 0x3004000: byte 33's upper
            // nibble is 1, so Length stays 7. 0x4000000: 2 × 0x0100 × 3 × 4 = 6144, the × 4
            // because bit 4 of byte 251 is set. 0x2C000000: 100 × 10 × 4 = 4000.
            Assert.Equal(new[] { 1024, 7, 6144, 4000 }, packages.Take(4).Select(p => ((PackageRequestV3)p).Length));
            // SleepTime is expected to follow the same × 4 factor used for 0x2C000000.
            Assert.Equal(4, ((PackageRequestV3)packages[3]).SleepTime);
            Assert.Equal(7, afterOther.Length);

            // With byte 33's upper nibble zero, 0x3004000 gets 4096; with bit 4 of byte 251 clear,
            // 0x4000000 gets 2 × 256 × 3 × 2 = 3072.
            data[33] = 0x00;
            data[251] = 0x00;
            new BrushV3().CalcPkgLength(data, packages);
            Assert.Equal(4096, ((PackageRequestV3)packages[1]).Length);
            Assert.Equal(3072, ((PackageRequestV3)packages[2]).Length);
        }

        [Fact]
        public void ReadDataAppendsTheCommandLinesOfV3Txt()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // Each line starts with a hex address. On the third line, the fields are expected to
            // become SleepTime 5, Timeout 3000, AfterTimeout 200 and the data bytes 0x0A, 0xFF and
            // 0x01, the one-digit byte read as 0x01.
            File.WriteAllLines(Path.Combine(folder, "V3.txt"), new[] { "2000800\t100", "6000200\t200", "1000090\t1\t5\t3000\t200\t0A FF 1" });
            ApplicationConstants.FormatBrushFolderPath = folder;

            List<PackageRequestV3> packages = Read();

            // The first twelve packages come ahead of V3.txt's lines; from the thirteenth on, the
            // list follows the file.
            Assert.Equal(new uint[] { 0x2000800, 0x6000200, 0x1000090 }, packages.Skip(12).Select(p => p.ScanboardAddr));
            PackageRequestV3 command = packages.Last();
            Assert.Equal((5, 3000, 200), (command.SleepTime, command.Timeout, command.AfterTimeout));
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x01 }, command.DataThree);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReadDataDropsThe2000800BlockWithoutItsFlag()
        {
            // 0xEF clears bit 4 (0x10) of byte 17, and the block itself is removed, so any read of
            // it would fail.
            source.Blocks[0x2000220][17] = 0xEF;
            source.Blocks.Remove(0x2000800);

            List<PackageRequestV3> packages = Read();

            // The read still succeeds, so the 0x2000800 package is dropped without being read.
            Assert.Equal(new uint[] { 0x2000000, 0x3000000, 0x3004000, 0x4000000, 0x2C000000, 0x6000200 }, packages.Skip(12).Select(p => p.ScanboardAddr));
        }

        [Fact]
        public void ReadDataGivesTheStartCommandsTheStageBytes()
        {
            // With stage byte 0x05, the start commands are expected to carry ModelId, then 0x55,
            // 0xAA and the second stage byte.
            source.Blocks[0x3000780] = new byte[] { 0x05, 0x07 };

            List<PackageRequestV3> packages = Read();

            // Packages 1 and 3, at 0x1000082 and 0x100000C, both carry it.
            Assert.Equal(new byte[] { 0x34, 0x12, 0x55, 0xAA, 0x07 }, packages[1].DataThree);
            Assert.Equal(new byte[] { 0x34, 0x12, 0x55, 0xAA, 0x07 }, packages[3].DataThree);
        }

        [Fact]
        public void ReadDataFailsOnTheFirstFailedRead()
        {
            // Without V3.txt there is nothing to clone the parameters from.
            string shipped = ApplicationConstants.FormatBrushFolderPath;
            // A folder that does not exist, so there is no V3.txt.
            ApplicationConstants.FormatBrushFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.Null(Brush.ReadData(source, Report));
            // A failed read is expected to report 100 and then 101, both false, and to return
            // null.
            Assert.Equal(new[] { (100d, false), (101d, false) }, progress);
            ApplicationConstants.FormatBrushFolderPath = shipped;

            // Without this block, the stub's read of 0x19000000 returns ERR_READ_FAILED.
            source.Blocks.Remove(0x19000000);

            Assert.Null(Brush.ReadData(source, Report));
            Assert.Equal(new[] { (100d, false), (101d, false) }, progress.TakeLast(2));
        }

        [Fact]
        public void TheWritesSkipTheFlaggedPackagesUnlessTheirBlocksAllowThem()
        {
            var config = new byte[0x200];
            var date = new byte[0x200];
            var packages = new List<IPackage>
            {
                new PackageRequestV3 { ScanboardAddr = 0x2000000, DataThree = config },
                new PackageRequestV3 { ScanboardAddr = 0x6000200, DataThree = date },
                new PackageRequestV3 { ScanboardAddr = 0x5000000, ScanBoardIndex = 0x010000A8, DataThree = new byte[] { 1 } },
                new PackageRequestV3 { ScanboardAddr = 0x5000100, ScanBoardIndex = 0x2E, DataThree = new byte[] { 2 } },
            };
            // Both write methods run over the same packages and checks; the empty port list holds
            // no output of the target.
            var writes = new Func<VirtualScanner, bool>[]
            {
                target => Brush.BrushData(packages, new List<AbstractEquipment> { target }, false, null),
                target => Brush.BrushDataM3(packages, new List<AbstractEquipment> { target }, false, new List<short>(), null),
            };
            foreach (var write in writes)
            {
                // With byte 82 of the config block at 0x03 and byte 334 of the 0x6000200 block at
                // 0x00, the package flagged 0x010000A8 is expected to be written and the one
                // flagged 0x2E skipped.
                config[82] = 0x03;
                date[334] = 0x00;
                var target = Target(2, 0);
                Assert.True(write(target));
                Assert.True(target.Blocks.ContainsKey(0x5000000));
                Assert.False(target.Blocks.ContainsKey(0x5000100));

                // Swapping the two bytes swaps which flagged package is written.
                config[82] = 0x00;
                date[334] = 0x05;
                target.Blocks.Clear();
                Assert.True(write(target));
                Assert.False(target.Blocks.ContainsKey(0x5000000));
                Assert.True(target.Blocks.ContainsKey(0x5000100));
                // Removed so that the next round's new card at output 2, index 0 is the only one
                // there.
                VirtualScanner.All.Remove(target);
            }
        }

        [Fact]
        public void AnOfflineTargetFailsTheWrites()
        {
            var target = Target(2, 0);
            // Offline, the target makes every stub send or read aimed at it throw
            // ReadWriteException with ERR_TIMEOUT.
            target.Online = false;
            var targets = new List<AbstractEquipment> { target };
            List<IPackage> packages = Brush.ReadData(source, null);
            // The failure is written to the console, so output is captured here and restored in
            // finally.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.False(Brush.BrushData(packages, targets, false, Report));
                Assert.Equal((101d, false), progress.Last());
                // The logged text is expected to include the state name ERR_TIMEOUT.
                Assert.Contains("格式刷参数失败,ERR_TIMEOUT", output.ToString());

                progress.Clear();
                Assert.False(Brush.BrushDataM3(packages, targets, false, new List<short>(), Report));
                Assert.Equal((101d, false), progress.Last());

                // The one-call overload is expected to return false as well.
                Assert.False(Brush.BrushData(source, targets, false));
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
