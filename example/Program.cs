/*
 * Runs one read-then-write round on virtual cards. It builds a loaded source card and two empty
 * target cards on the same controller, selects the source in Libra mode, reads its packages
 * through BrushCommon's brush and writes them to the targets. It then checks each target's Blocks
 * against every package read. The exit code is 0 only when the write reports success and every
 * target holds every block, byte for byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using Stubs;
using ThirdGenProtocolLib;

namespace FormatBrush.Example
{
    /// <summary>
    /// The caller's part: a controller at 127.0.0.1 with a source card and two target cards; the
    /// source is read and its blocks are written to the targets.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // VirtualScanner.All collects every card created in the process; clearing it first
            // keeps earlier cards off the controller's cabinet list and out of broadcasts.
            VirtualScanner.All.Clear();
            VirtualScanner source = SourceCard.Create("127.0.0.1");
            var targets = new List<AbstractEquipment>
            {
                new VirtualScanner { IpAddress = "127.0.0.1", OutputId = 1, Index = 1 },
                new VirtualScanner { IpAddress = "127.0.0.1", OutputId = 2, Index = 0 },
            };
            SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode = EquipmentConnectionMode.Libra;
            // Only the source is selected; the targets are passed to the write call instead.
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<AbstractEquipment> { source };

            Action<double, bool> progress = (percent, ok) => Console.WriteLine("progress {0:0.#} {1}", percent, ok);
            List<IPackage> packages = BrushCommon.Instance.FormatBrush.ReadData(source, progress);
            Console.WriteLine("read: {0}", packages == null ? "failed" : packages.Count + " packages");
            // A null list means the read failed, and nothing is written then.
            if (packages == null)
            {
                return 1;
            }
            bool written = BrushCommon.Instance.FormatBrush.BrushData(packages, targets, false, progress);
            Console.WriteLine("write: {0}", written ? "succeeded" : "failed");
            bool allHold = true;
            foreach (VirtualScanner target in targets)
            {
                // Each package read is cast to PackageRequestV3; a target holds it when its block
                // at ScanboardAddr equals DataThree. Blocks the write adds at other addresses are
                // not checked.
                bool holds = packages.Cast<PackageRequestV3>().All(p => target.Blocks.TryGetValue(p.ScanboardAddr, out byte[] block) && block.SequenceEqual(p.DataThree));
                Console.WriteLine("target {0}-{1} holds every block read: {2}", target.OutputId, target.Index, holds);
                allHold &= holds;
            }
            return written && allHold ? 0 : 1;
        }
    }
}
