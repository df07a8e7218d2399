/*
 * Copies scan-board parameters from one piece of equipment to others. ReadData loads an
 * address/length list from V3.txt and reads each block from a source equipment. It sizes some
 * blocks from the block at 0x2000000 and then reads FPGA, MCU and further image blocks. It returns
 * one ordered list in which those blocks are mixed with command packages. BrushData and
 * BrushDataM3 write that list to targets in list order. Each write run is framed by fixed writes
 * to 0x10000C6U, 0x2000100 and 0x2000102, and the run pauses for scanner and cabinet checks after
 * writes to 0x1000080 or 0x100000B. Progress goes to an (percent, ok) callback, where 101 marks
 * the end of a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Log;
using Configuration.DataModel;
using Controls.MessageBox;
using ProtocalLibComomon;
using ProtocalLibComomon.Logic;
using ScanBoardAccessor;
using ScanBoardAccessor.Opration;
using Singleton;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerNetworkLayer;
using SI.ControllerNetworkLayer.Protocol.RequsetPackage.XxController;
using SI.ControllerMode.XxController;
using ThirdGenProtocolLib;
using Nova.DMLayer.Common;
using Nova.SampleFrameWork.Common;
using Nova.SampleFrameWork.Utilities;
using static ProtocalLibComomon.IFormatBrush;

namespace FormatBrush
{
    public class BrushV3 : AbstractService<BrushV3>, IFormatBrush
    {
        /// <summary>
        /// Writes a package list, normally the one built by ReadData, to all given equipments at
        /// once through SendBinData, wrapping every payload with GetBinPackage. Returns false on
        /// the first failed write or check, and on any exception, after sending (101, false) to the
        /// callback. Only item failures, check failures and exceptions show a message box. A failed
        /// framing write returns without one.
        /// </summary>
        public bool BrushData(List<IPackage> packages, List<AbstractEquipment> equipments, bool isBroadCast, Action<double, bool> Pencent)
        {
            try
            {
                double percent = 0;
                // Four extra slots are reserved for the framing writes. Example: 16 packages give
                // step 100/20 = 5. The first report is 5, percent itself starts at 0, and after
                // all 16 items it has reached 80.
                double step = 100d / (packages.Count + 4);
                Pencent?.Invoke(step, true);
                // Opening frame: 0x00 to 0x10000C6U with sleep 50, then 0xff to 0x2000100 and
                // 0x2000102. After the loop these are written back in reverse as 0x00, 0x00 and
                // finally 0x01. An early return skips that closing frame, so the targets keep the
                // opening values.
                if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(new byte[] { 0x0 }, 0x10000C6U, 50), false, equipments, isBroadCast) != PackageResult.SUCCESS)
                {
                    // Progress value 101 tells the callback the run is over, and the bool says
                    // whether it succeeded. Every exit path in this class uses this convention.
                    Pencent?.Invoke(101, false);
                    return false;
                };
                if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(new byte[] { 0xff }, 0x2000100), false, equipments, isBroadCast) != PackageResult.SUCCESS)
                {
                    Pencent?.Invoke(101, false);
                    return false;
                };
                if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(new byte[] { 0xff }, 0x2000102), false, equipments, isBroadCast) != PackageResult.SUCCESS)
                {
                    Pencent?.Invoke(101, false);
                    return false;
                };
                // Find casts every element to PackageRequestV3, so any other IPackage type throws
                // and ends in the generic catch below. Only the first block at each address is
                // used, and a missing block gives null.
                PackageRequestV3 scanConfig = packages.Find(r => ((PackageRequestV3)r).ScanboardAddr == 0x2000000) as PackageRequestV3;
                PackageRequestV3 acnDate = packages.Find(r => ((PackageRequestV3)r).ScanboardAddr == 0x6000200) as PackageRequestV3;
                bool screenFreshen = false;
                bool DateFreshen = false;
                if (scanConfig != null)
                {
                    // Items with ScanBoardIndex 0x010000A8 are sent only when byte 82 of the
                    // 0x2000000 block is 0x03. If that block is absent, the flag stays false and
                    // those items are skipped. The block must hold at least 83 bytes, or the index
                    // throws.
                    screenFreshen = scanConfig.DataThree[82] == 0x03;
                }
                if (acnDate != null)
                {
                    // Items with ScanBoardIndex 0x2E are sent only when byte 334 of the 0x6000200
                    // block is 0x05. A shorter block throws, and the exception is caught below.
                    DateFreshen = acnDate.DataThree[334] == 0X05;
                }
                foreach (PackageRequestV3 item in packages)
                {
                    // Progress advances before the skip checks, so skipped items still use up
                    // their share of the bar.
                    percent += step;
                    if (percent > 100) percent = 100;
                    Pencent?.Invoke(percent, true);
                    if (item.ScanBoardIndex == 0x010000A8 && screenFreshen == false)
                    {
                        continue;
                    }
                    if (item.ScanBoardIndex == 0x2E && DateFreshen == false)
                    {
                        continue;
                    }
                    // Bytes 256 and 258 are set to 0x0F in the caller's own array. The change
                    // therefore stays in the package list for any later call that reuses it. The
                    // block must be at least 259 bytes long.
                    if (item.ScanboardAddr == 0x2000000)
                    {
                        item.DataThree[256] = 0x0F;
                        item.DataThree[258] = 0x0F;
                    }
                    // A copy is sent because GetBinPackage replaces DataThree on the object it
                    // gets. Passing newItem keeps item's raw data in the list, so the same list
                    // can be written again.
                    var newItem = new PackageRequestV3 { AfterTimeout = item.AfterTimeout, DataThree = item.DataThree, Length = item.Length, PortIndex = item.PortIndex, ScanboardAddr = item.ScanboardAddr, ScanBoardIndex = item.ScanBoardIndex, SleepTime = item.SleepTime, Timeout = item.Timeout };
                    // The result is checked only after the scanner handling below, so a failed
                    // write to 0x1000080 or 0x100000B still goes through the waits first.
                    var result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(newItem), false, equipments, isBroadCast);
                    // After a write to either of these addresses, the scanner state is polled with
                    // (60, 1000, 300), and that result is ignored here. A Delay(10000, 20)
                    // follows. In the two direct connection modes the cabinet of the first
                    // selected equipment is then switched to Open.
                    if(newItem.ScanboardAddr == 0x1000080 || newItem.ScanboardAddr == 0x100000B)
                    {
                        Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(60, 1000, 300, equipments[0]);
                        ThreadNewUtils.Delay(10000, 20);
                        if (SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.MultiDirect || SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.SingleDirect)
                        {
                            // 开启收卡
                            XxControllerCabinetController.Instance.MxPostCabinetStateOp(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress, (byte)CabinetStateOpConstants.Open);
                        }
                    }
                    // The cabinet list is fetched from the first target equipment for every item.
                    // It is only used by EquipsExist in the direct-mode branch below, which
                    // refreshes it in place through ref.
                    List<JsonCabinetInfo> cabinetInfoList = Singleton.NormalSingleton<XxControllerCabinetController>.Instance.GetCabinet(equipments[0].IpAddress);
                    // The write to 0x1000080 is always checked. The write to 0x100000B is checked
                    // only when the selected equipment is not a UServer.
                    if (newItem.ScanboardAddr == 0x1000080 || (newItem.ScanboardAddr == 0x100000B && !SelectedEquipmentManager.Instance.IsUServer))
                    {
                        // Outside the direct modes this stays true, so only the scanner check
                        // below decides the outcome.
                        var checkConnectState = true;
                        if (SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.MultiDirect || SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.SingleDirect)
                        {
                            // 等待收卡成功
                            checkConnectState = EquipsExist(equipments, ref cabinetInfoList);
                        }

                        //  只需要下控制器网口参数的时候需要检测扫描板
                        if (!checkConnectState)
                        {
                            // The message shows the send result even though the failure here comes
                            // from the cabinet wait.
                            NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", result), NovaMessageBoxImage.Information);
                            Pencent?.Invoke(101, false);
                            return false;
                        }


                        // This second poll, with (20, 1000, 0) and no initial wait, is the one
                        // whose result decides the outcome.
                        var checkScanState = Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(20, 1000, 0, equipments[0]);
                        if (!checkScanState)
                        {
                            NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", result), NovaMessageBoxImage.Information);
                            Pencent?.Invoke(101, false);
                            return false;
                        }
                    }
                    // A failed send is reported only here, after any scanner waits for the two
                    // special addresses have finished.
                    if (result != PackageResult.SUCCESS)
                    {
                        NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", result), NovaMessageBoxImage.Information);
                        Pencent?.Invoke(101, false);
                        return false;
                    }



                }
                //开启收卡
                Singleton.NormalSingleton<XxControllerCabinetController>.Instance.MxPostCabinetStateOp(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress, (byte)CabinetStateOpConstants.Open);
                //刷新参数
                if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(new byte[] { 0x00 }, 0x2000100), false, equipments, isBroadCast) != PackageResult.SUCCESS)
                {
                    // Closing frame failures return false without a message box, just like the
                    // opening frame.
                    Pencent?.Invoke(101, false);
                    return false;
                };
                if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(new byte[] { 0x00 }, 0x2000102), false, equipments, isBroadCast) != PackageResult.SUCCESS)
                {
                    Pencent?.Invoke(101, false);
                    return false;
                };
                //deCodeAddr1、）	设置解码地址标志1为1
                if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendBinData(GetBinPackage(new byte[] { 0x01 }, 0x10000C6U, 50), false, equipments, isBroadCast) != PackageResult.SUCCESS)
                {
                    Pencent?.Invoke(101, false);
                    return false;
                };
            }
            catch (ReadWriteException ex)
            {
                // ReadWriteException shows its State code. Any other exception shows its message
                // with an error icon. Both report (101, false).
                NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", ex.State), NovaMessageBoxImage.Information);
                Pencent?.Invoke(101, false);
                return false;
            }
            catch (Exception ex)
            {
                NovaMessageBox.Show("格式刷参数失败," + ex.Message, Controls.MessageBox.NovaMessageBoxImage.Error);
                Pencent?.Invoke(101, false);
                return false;
            }

            // Success reports 100, waits briefly, then reports 101 with true, so the callback sees
            // a full bar before the end signal.
            Pencent?.Invoke(100, true);

            ThreadNewUtils.Delay(100, 20);
            Pencent?.Invoke(101, true);
            return true;
        }

        /// <summary>
        /// Like BrushData, but each target is written in its own pass through
        /// ExecuteBrushParameters, using per-card sends. The passes share one progress value
        /// through ref. The first failed pass ends the run with (101, false) and no message from
        /// this method. ExecuteBrushParameters shows a message only for item and scanner failures.
        /// </summary>
        public bool BrushDataM3(List<IPackage> packages, List<AbstractEquipment> equipments, bool isBroadCast, List<short> selecPortCount, Action<double, bool> Pencent)
        {
            try
            {
                double percent = 0;
                double step;
                if (isBroadCast)
                {
                    // One broadcast pass covers every target, so the bar is split over a single
                    // package list.
                    step = 100d / (packages.Count + 4);
                }
                else
                {
                    // Per-target passes split the bar over all passes. Example: 16 packages and 2
                    // equipments give 100/(20*2) = 2.5, and each pass adds 16*2.5 = 40, so
                    // progress reaches 80. In the port branch fewer passes may run than
                    // equipments.Count, so the bar ends lower before the final 100.
                    step = 100d / ((packages.Count + 4) * equipments.Count);
                }
                Pencent?.Invoke(step, true);
                if (isBroadCast)
                {
                    Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo { Caption = "DeviceManagerWindowViewModel.BrushM3", Content = "广播", ErrLevel = ErrLevel.Info });
                    // Broadcast uses only the first equipment as the send target, with port
                    // broadcast off. The list must not be empty, or the index throws into the
                    // catch below.
                    var needContinue = ExecuteBrushParameters(packages, equipments[0], isBroadCast, false, step, ref percent, Pencent);
                    if (needContinue == false)
                    {
                        Pencent?.Invoke(101, false);
                        return false;
                    }
                }
                else if (!isBroadCast && selecPortCount.Count > 0)
                {
                    // One representative per selected output port, the first equipment found with
                    // that OutputId, is sent with port broadcast on. Example: equipments on
                    // outputs 1, 1 and 2 with selection {1} give one port pass (the first on
                    // output 1) and one plain pass for the equipment on 2.
                    var portEquipment = equipments.Where(c => selecPortCount.Contains(c.OutputId)).GroupBy(c => c.OutputId).Select(g => g.First()).ToList();
                    // Equipments on unselected ports are written one by one without port
                    // broadcast. Equipments on selected ports other than the representative get no
                    // pass of their own.
                    var notPortEquipment = equipments.Where(c => !selecPortCount.Contains(c.OutputId)).ToList();
                    Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo { Caption = "DeviceManagerWindowViewModel.BrushM3", Content = string.Format("网口广播-{0}-{1}", portEquipment.Count, notPortEquipment.Count), ErrLevel = ErrLevel.Info });
                    for (int i = 0; i < portEquipment.Count; i++)
                    {
                        var needContinue = ExecuteBrushParameters(packages, portEquipment[i], isBroadCast, true, step, ref percent, Pencent);
                        if (needContinue == false)
                        {
                            Pencent?.Invoke(101, false);
                            return false;
                        }
                    }
                    for (int i = 0; i < notPortEquipment.Count; i++)
                    {
                        var needContinue = ExecuteBrushParameters(packages, notPortEquipment[i], isBroadCast, false, step, ref percent, Pencent);
                        if (needContinue == false)
                        {
                            Pencent?.Invoke(101, false);
                            return false;
                        }
                    }
                }
                else
                {
                    // With no broadcast and no port selection, every equipment gets its own plain
                    // pass in list order.
                    for (int i = 0; i < equipments.Count; i++)
                    {
                        var needContinue = ExecuteBrushParameters(packages, equipments[i], isBroadCast, false, step, ref percent, Pencent);
                        if (needContinue == false)
                        {
                            Pencent?.Invoke(101, false);
                            return false;
                        }
                    }
                }
            }
            catch (ReadWriteException ex)
            {
                // ExecuteBrushParameters catches its own exceptions. These handlers therefore only
                // see failures raised here, such as an empty equipment list or a null port
                // selection.
                NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", ex.State), NovaMessageBoxImage.Information);
                Pencent?.Invoke(101, false);
                return false;
            }
            catch (Exception ex)
            {
                NovaMessageBox.Show("格式刷参数失败," + ex.Message, Controls.MessageBox.NovaMessageBoxImage.Error);
                Pencent?.Invoke(101, false);
                return false;
            }

            // The success ending is the same as in BrushData: 100, a short delay, then 101 with
            // true.
            Pencent?.Invoke(100, true);

            ThreadNewUtils.Delay(100, 20);
            Pencent?.Invoke(101, true);
            return true;
        }

        /// <summary>
        /// Runs the same opening frame, filtered item loop and closing frame as BrushData, but for
        /// a single target. It uses SendDataByCard with a 30000 timeout and the given
        /// port-broadcast flag. There is no cabinet wait through EquipsExist and no cabinet Open
        /// after the loop. Any exception is swallowed and reported as false, without a message.
        /// </summary>
        private bool ExecuteBrushParameters(List<IPackage> packages, AbstractEquipment equipment, bool isBroadCast, bool isPortBroadCast, double step, ref double currentPercent, Action<double, bool> progressCallback)
        {
            // Stays false unless the final framing write succeeds, so every earlier exit or
            // exception returns false.
            bool checkState = false;
            try
            {
                var result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(new byte[] { 0x0 }, 0x10000C6U, 50), false, equipment, isBroadCast, isPortBroadCast, 30000);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(new byte[] { 0xff }, 0x2000100), false, equipment, isBroadCast, isPortBroadCast, 30000);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(new byte[] { 0xff }, 0x2000102), false, equipment, isBroadCast, isPortBroadCast, 30000);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };

                // The same flag rules as in BrushData decide whether the 0x010000A8 and 0x2E items
                // are sent, and they are checked again on every pass.
                PackageRequestV3 scanConfig = packages.Find(r => ((PackageRequestV3)r).ScanboardAddr == 0x2000000) as PackageRequestV3;
                PackageRequestV3 acnDate = packages.Find(r => ((PackageRequestV3)r).ScanboardAddr == 0x6000200) as PackageRequestV3;
                bool screenFreshen = false;
                bool DateFreshen = false;
                if (scanConfig != null)
                {
                    screenFreshen = scanConfig.DataThree[82] == 0x03;
                }
                if (acnDate != null)
                {
                    DateFreshen = acnDate.DataThree[334] == 0X05;
                }

                foreach (PackageRequestV3 item in packages)
                {
                    // currentPercent belongs to the caller, so progress keeps growing across
                    // passes instead of restarting for each equipment.
                    currentPercent += step;
                    if (currentPercent > 100) currentPercent = 100;
                    progressCallback?.Invoke(currentPercent, true);
                    if (item.ScanBoardIndex == 0x010000A8 && screenFreshen == false)
                    {
                        continue;
                    }
                    if (item.ScanBoardIndex == 0x2E && DateFreshen == false)
                    {
                        continue;
                    }
                    if (item.ScanboardAddr == 0x2000000)
                    {
                        // This writes into the shared list, so later passes send these bytes as
                        // 0x0F as well. That is harmless because the value is the same each time.
                        item.DataThree[256] = 0x0F;
                        item.DataThree[258] = 0x0F;
                    }
                    // Copied for the same reason as in BrushData: GetBinPackage replaces DataThree
                    // on the object it gets.
                    var newItem = new PackageRequestV3 { AfterTimeout = item.AfterTimeout, DataThree = item.DataThree, Length = item.Length, PortIndex = item.PortIndex, ScanboardAddr = item.ScanboardAddr, ScanBoardIndex = item.ScanBoardIndex, SleepTime = item.SleepTime, Timeout = item.Timeout };
                    result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(newItem), false, equipment, isBroadCast, isPortBroadCast, 30000);
                    // The cabinet Open is posted to the first selected equipment, not to the
                    // equipment of this pass.
                    if (newItem.ScanboardAddr == 0x1000080 || newItem.ScanboardAddr == 0x100000B)
                    {
                        Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(60, 1000, 300, equipment);
                        ThreadNewUtils.Delay(10000, 20);
                        if (SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.MultiDirect || SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.SingleDirect)
                        {
                            // 开启收卡
                            XxControllerCabinetController.Instance.MxPostCabinetStateOp(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress, (byte)CabinetStateOpConstants.Open);
                        }

                    }

                    List<JsonCabinetInfo> cabinetInfoList = Singleton.NormalSingleton<XxControllerCabinetController>.Instance.GetCabinet(equipment.IpAddress);
                    // Only the scanner poll gates these addresses here, and a 0x100000B write is
                    // skipped for UServer equipment.
                    if (newItem.ScanboardAddr == 0x1000080 || (newItem.ScanboardAddr == 0x100000B && !SelectedEquipmentManager.Instance.IsUServer))
                    {
                        var checkScanState = Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(20, 1000, 0, equipment);
                        if (!checkScanState)
                        {
                            NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", result), NovaMessageBoxImage.Information);
                            return false;
                        }
                    }
                    if (result != PackageResult.SUCCESS)
                    {
                        NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", result), NovaMessageBoxImage.Information);
                        return false;
                    }
                }
                //deCodeAddr1、）	设置解码地址标志1为1
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(new byte[] { 0x0 }, 0x2000100), false, equipment, isBroadCast, isPortBroadCast, 30000);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(new byte[] { 0x0 }, 0x2000102), false, equipment, isBroadCast, isPortBroadCast, 30000);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendDataByCard(GetBinPackage(new byte[] { 0x01 }, 0x10000C6U, 50), false, equipment, isBroadCast, isPortBroadCast, 30000);
                // The pass succeeds only if this last write succeeds. Earlier closing writes
                // already returned on failure.
                checkState = (result == PackageResult.SUCCESS);
            }
            catch (Exception)
            {
                // A timeout or read/write exception in any send becomes a plain false, and the
                // caller turns that into (101, false).
                checkState = false;
            }

            return checkState;
        }

        /// <summary>
        /// Polls the cabinet list until every equipment has an entry with matching OutputId and
        /// Index. The refreshed list is handed back through ref. Each round waits Delay(500, 10)
        /// before checking, and the list is re-fetched from the first equipment only between
        /// rounds. An empty equipment list counts as found after the first wait.
        /// </summary>
        private static bool EquipsExist(List<AbstractEquipment> equipments, ref List<JsonCabinetInfo> cabinetInfoList)
        {
            var isExist = false;
            // The for header refreshes the list only after a round, so the first check uses the
            // list the caller passed in.
            for (int i = 0; !isExist; cabinetInfoList = Singleton.NormalSingleton<XxControllerCabinetController>.Instance.GetCabinet(equipments[0].IpAddress), i++)
            {
                isExist = true;
                ThreadUtils.Delay(500, 10);
                foreach (var item in equipments)
                {
                    // 比较屏体个数
                    if (!cabinetInfoList.Exists(r => r.OutputId == item.OutputId && r.Index == item.Index))
                    {
                        // One missing equipment is enough to fail the round, and the check moves
                        // on to the next refresh.
                        isExist = false;
                        break;
                    }
                }
                // The limit is tested before the success test, so the check runs 101 times at
                // most. A match found in the last round still returns true but skips the settle
                // delay below.
                if (i == 100)
                {
                    break;
                }
                if (isExist)
                {
                    // 连接权限需要等待时间处理,sdk是顺序处理连接，但是下发启动是broadcast，还没有确认收到开电命令时，然后开始刷新具体屏体，particle有可能还没有连接上
                    ThreadNewUtils.Delay(2000, 20);
                    break;
                }
            }
            return isExist;
        }

        /// <summary>
        /// Reads the parameters directly from SourceEquipment and writes them to the targets with
        /// SendData. Payloads are not wrapped into bin pages, and the timeout is 30000. Unlike the
        /// other overloads this one does not write 0x10000C6U, does not wait for scanners and
        /// reports no progress. It returns false on any failure.
        /// </summary>
        public bool BrushData(AbstractEquipment SourceEquipment, List<AbstractEquipment> equipments, bool isBroadCast)
        {
            try
            {
                // ReadData returns null on any read failure. Find below then throws, and the
                // generic catch reports that as a failed brush.
                List<IPackage> packages = ReadData(SourceEquipment, null);
                // Opening frame without the 0x10000C6U write. GetPackage sends the byte as it is.
                PackageResult result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(GetPackage(new byte[] { 0xff }, 0x2000100), false, equipments, isBroadCast, 30000, false);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(GetPackage(new byte[] { 0xff }, 0x2000102), false, equipments, isBroadCast, 30000, false);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                PackageRequestV3 scanConfig = packages.Find(r => ((PackageRequestV3)r).ScanboardAddr == 0x2000000) as PackageRequestV3;
                PackageRequestV3 acnDate = packages.Find(r => ((PackageRequestV3)r).ScanboardAddr == 0x6000200) as PackageRequestV3;
                bool screenFreshen = false;
                bool DateFreshen = false;
                if (scanConfig != null)
                {
                    screenFreshen = scanConfig.DataThree[82] == 0x03;
                }
                if (acnDate != null)
                {
                    DateFreshen = acnDate.DataThree[334] == 0X05;
                }
                foreach (PackageRequestV3 item in packages)
                {
                    if (item.ScanBoardIndex == 0x010000A8 && screenFreshen == false)
                    {
                        continue;
                    }
                    if (item.ScanBoardIndex == 0x2E && DateFreshen == false)
                    {
                        continue;
                    }
                    if (item.ScanboardAddr == 0x2000000)
                    {
                        item.DataThree[256] = 0x0F;
                        item.DataThree[258] = 0x0F;
                    }

                    // Items are sent as they are, without a copy, since nothing here replaces
                    // their DataThree. Command packages from ReadData are sent through this same
                    // path.
                    result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(item, false, equipments, isBroadCast, 30000, false);
                    if (result != PackageResult.SUCCESS)
                    {
                        NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", result), NovaMessageBoxImage.Information);
                        return false;
                    }
                }
                //开启收卡
                XxControllerCabinetController.Instance.MxPostCabinetStateOp(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress, (byte)CabinetStateOpConstants.Open);
                //刷新参数
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(GetPackage(new byte[] { 0x00 }, 0x2000100), false, equipments, isBroadCast, 30000, false);
                // Closing frame: 0x00 is written back to the two addresses set to 0xff before the
                // loop.
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(GetPackage(new byte[] { 0x00 }, 0x2000102), false, equipments, isBroadCast, 30000, false);
                if (result != PackageResult.SUCCESS)
                {
                    return false;
                };
            }
            catch (ReadWriteException ex)
            {
                NovaMessageBox.Show(string.Format("格式刷参数失败,{0}", ex.State), NovaMessageBoxImage.Information);
                return false;
            }
            catch (Exception ex)
            {
                NovaMessageBox.Show("格式刷参数失败," + ex.Message, Controls.MessageBox.NovaMessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public List<IPackage> ReadData(AbstractEquipment equipment, Action<double, bool> Pencent)
        {
            // Builds the full write list for one equipment. Each read uses a 30000 timeout, and
            // any failed read returns null after reporting (100, false) and then (101, false). The
            // returned order decides the write order in BrushData: MCU image, its command, FPGA
            // image, its command, the 0x20000000 image, a command, the 0x19000000 image, a
            // command, the 0x2000220 block, a command, the 0x1000080 and 0x100000B commands, the
            // config blocks and then the scanning commands from V3.txt.
            Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo() { Caption = "BrushV3.ReadData Start", ErrLevel = ErrLevel.Info });
            var configsPkg = ReadConfigFile();
            if (configsPkg.ConfigPkg == null)
            {
                Pencent?.Invoke(100, false);
                ThreadNewUtils.Delay(100, 20);
                Pencent?.Invoke(101, false);
                return null;
            }
            double percent = 0;
            // Two extra slots are for the FPGA and MCU images. Example: 8 config entries give step
            // 10, and the loop can bring percent to 80. FPGA then reports 90 and success reports
            // 100. Skipped entries do not add to percent.
            double step = 100d / (configsPkg.ConfigPkg.Count + 2);
            PackageReadResult result = new PackageReadResult { State = PackageResult.ERR_READ_FAILED };


            // The 64-byte block at 0x2000220 is read first. Any other returned length counts as
            // failure. Bit 4 of byte 17 sets a10m. For example, byte 0x35 has 0x10 set, so a10m is
            // true. The block is kept as it was read, to be written back later.
            var env_Esr_Scan2 = new PackageRequestV3() { Length = 64, ScanboardAddr = 0X2000220 };
            bool a10m = false;
            result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(env_Esr_Scan2, equipment: equipment, timeout: 30000);
            if (result.State == PackageResult.SUCCESS && result.Data.Length == 64)
            {
                a10m = ((result.Data[17] & 0x10) >> 4) == 1;
                env_Esr_Scan2.DataThree = result.Data;
            }
            else
            {
                LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail function", ErrLevel = ErrLevel.Error, Content = env_Esr_Scan2.ScanboardAddr.ToString("X") });
                Pencent?.Invoke(100, false);
                ThreadNewUtils.Delay(100, 20);
                Pencent?.Invoke(101, false);
                return null;
            }

            foreach (PackageRequestV3 item in configsPkg.ConfigPkg)
            {
                // Without that bit, entries at 0x2000800 are neither read nor counted in the
                // progress.
                if (!a10m && item.ScanboardAddr == 0X2000800)
                {
                    continue;
                }
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(item, equipment: equipment, timeout: 30000);
                // Success needs a non-empty reply. The data read replaces the entry's DataThree in
                // the config list itself.
                if (result.State == PackageResult.SUCCESS && result.Data.Length != 0)
                {
                    item.DataThree = result.Data;

                    // CalcPkgLength changes lengths in the same list being walked. Only entries
                    // after 0x2000000 in file order are read with the new length. Entries before
                    // it were already read with their file length.
                    if (item.ScanboardAddr == 0x2000000)
                    {
                        CalcPkgLength(item.DataThree, configsPkg.ConfigPkg);
                    }
                }
                else
                {
                    LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail", ErrLevel = ErrLevel.Error, Content = item.ScanboardAddr.ToString("X") });
                    Pencent?.Invoke(100, false);
                    ThreadNewUtils.Delay(100, 20);
                    Pencent?.Invoke(101, false);
                    return null;
                }
                percent += step;
                if (percent > 100) percent = 100;
                Pencent?.Invoke(percent, true);
            }
            // The first 256 bytes of the FPGA image start with a little-endian length. Example: 00
            // 10 00 00 gives 0x1000 = 4096, so 4352 bytes are then read in a single second read.
            var fpga = new PackageRequestV3() { Length = 256, ScanboardAddr = 0x8000000 };
            result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(fpga, equipment: equipment, timeout: 30000);
            if (result.State != PackageResult.SUCCESS)
            {
                Pencent?.Invoke(100, false);
                ThreadNewUtils.Delay(100, 20);
                Pencent?.Invoke(101, false);
                return null;
            }
            else
            {
                fpga.Length = ((result.Data[3] << 24) | (result.Data[2] << 16) | (result.Data[1] << 8) | result.Data[0]) + 256;
                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(fpga, equipment: equipment, timeout: 30000);
                if (result.State != PackageResult.SUCCESS)
                {
                    LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail FPGA", ErrLevel = ErrLevel.Error, Content = fpga.ScanboardAddr.ToString("X") });
                    Pencent?.Invoke(100, false);
                    ThreadNewUtils.Delay(100, 20);
                    Pencent?.Invoke(101, false);
                    return null;
                }
                else
                {
                    fpga.DataThree = result.Data;
                    // This report goes one step past the loop's last value and is not stored back
                    // into percent.
                    Pencent?.Invoke(percent + step, true);

                    var mcu = new PackageRequestV3() { Length = 256, ScanboardAddr = 0x9000000 };
                    result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(mcu, equipment: equipment, timeout: 30000);
                    if (result.State != PackageResult.SUCCESS)
                    {
                        Pencent?.Invoke(100, false);
                        ThreadNewUtils.Delay(100, 20);
                        Pencent?.Invoke(101, false);
                        return null;
                    }
                    else
                    {
                        // The MCU image is sized the same way as the FPGA image: the little-endian
                        // length in its first four bytes plus 256.
                        mcu.Length = (result.Data[3] << 24 | result.Data[2] << 16 | result.Data[1] << 8 | result.Data[0]) + 256;
                        result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(mcu, equipment: equipment, timeout: 30000);
                        if (result.State != PackageResult.SUCCESS)
                        {
                            LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail Mcu", ErrLevel = ErrLevel.Error, Content = mcu.ScanboardAddr.ToString("X") });
                            Pencent?.Invoke(100, false);
                            ThreadNewUtils.Delay(100, 20);
                            Pencent?.Invoke(101, false);
                            return null;
                        }
                        else
                        {
                            // 16-bit checksum: it starts at 0x5555, adds every byte and wraps at
                            // 65536. It is appended low byte first. Example: data 01 02 gives
                            // 0x5558, so 58 55 is added at the end.
                            ushort sum = 0x5555;
                            foreach (var item in result.Data)
                            {
                                sum += item;
                            }
                            // The copy needs the returned data to be no longer than mcu.Length.
                            // ReadData has no try block, so a longer reply would throw to the
                            // caller.
                            var addCheck_Len = mcu.Length + 2;
                            var addCheck = new byte[addCheck_Len];
                            result.Data.CopyTo(addCheck, 0);
                            addCheck[addCheck_Len - 2] = (byte)sum;
                            addCheck[addCheck_Len - 1] = (byte)(sum >> 8);
                            mcu.Length = addCheck_Len;
                            mcu.DataThree = addCheck;

                            #region 固件升级
                            // A fixed 8192 bytes are read at 0x19000000. Unlike FPGA and MCU, no
                            // length prefix is used.
                            var fgaStarPkg = new PackageRequestV3() { Length = 8192, ScanboardAddr = 0x19000000 };
                            result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(fgaStarPkg, equipment: equipment, timeout: 30000);
                            if (result.State != PackageResult.SUCCESS)
                            {
                                LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail Mcu", ErrLevel = ErrLevel.Error, Content = fgaStarPkg.ScanboardAddr.ToString("X") });
                                Pencent?.Invoke(100, false);
                                ThreadNewUtils.Delay(100, 20);
                                Pencent?.Invoke(101, false);
                                return null;

                            }
                            else
                            {
                                fgaStarPkg.DataThree = result.Data;

                                // A fixed 25 × 1024 = 25600 bytes are read at 0x20000000.
                                var stm32Pkg1 = new PackageRequestV3() { Length = 1024 * 25, ScanboardAddr = 0x20000000 };
                                result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(stm32Pkg1, equipment: equipment, timeout: 30000);
                                if (result.State != PackageResult.SUCCESS)
                                {
                                    LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail Mcu", ErrLevel = ErrLevel.Error, Content = stm32Pkg1.ScanboardAddr.ToString("X") });
                                    Pencent?.Invoke(100, false);
                                    ThreadNewUtils.Delay(100, 20);
                                    Pencent?.Invoke(101, false);
                                    return null;
                                }
                                else
                                {
                                    stm32Pkg1.DataThree = result.Data;
                                    // Two bytes at 0x3000780 choose the command payloads below.
                                    // When the first byte is 0x05, the second byte is passed on
                                    // inside those commands.
                                    var stm32Pkg1StarPkg = new PackageRequestV3() { Length = 2, ScanboardAddr = 0x3000780 };
                                    result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(stm32Pkg1StarPkg, equipment: equipment, timeout: 30000);
                                    if (result.State != PackageResult.SUCCESS)
                                    {
                                        LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadData Fail Mcu", ErrLevel = ErrLevel.Error, Content = stm32Pkg1StarPkg.ScanboardAddr.ToString("X") });
                                        Pencent?.Invoke(100, false);
                                        ThreadNewUtils.Delay(100, 20);
                                        Pencent?.Invoke(101, false);

                                        return null;

                                    }
                                    else
                                    {
                                        var gjStage = result.Data;

                                        var r = new List<IPackage>();
                                        r.Add(mcu);//MCU
                                        // The payload starts with ModelId little-endian. Example:
                                        // ModelId 0x1234 gives 34 12. When the stage byte is 0x05,
                                        // the payload becomes 5 bytes: 34 12 55 AA plus the second
                                        // stage byte.
                                        if (gjStage[0] == 0x05)
                                        {
                                            r.Add(new PackageRequestV3() { DataThree = new byte[] { (byte)equipment.ModelId, (byte)(equipment.ModelId >> 8), 0X55, 0XAA, gjStage[1] }, ScanboardAddr = 0x1000082, Timeout = 20000, AfterTimeout = 2000 });
                                        }
                                        else
                                        {
                                            r.Add(new PackageRequestV3() { DataThree = new byte[] { (byte)equipment.ModelId, (byte)(equipment.ModelId >> 8) }, ScanboardAddr = 0x1000082, Timeout = 20000, AfterTimeout = 2000 });//MCU决定进入升级还是启动
                                        }
                                        r.Add(fpga);
                                        if (gjStage[0] == 0x05)
                                        {
                                            // The command after the FPGA image is built with the
                                            // same rule, but gets a longer Timeout of 40000.
                                            r.Add(new PackageRequestV3() { DataThree = new byte[] { (byte)equipment.ModelId, (byte)(equipment.ModelId >> 8), 0X55, 0XAA, gjStage[1] }, ScanboardAddr = 0x100000C, Timeout = 40000, AfterTimeout = 2000 });
                                        }
                                        else
                                        {
                                            r.Add(new PackageRequestV3() { DataThree = new byte[] { (byte)equipment.ModelId, (byte)(equipment.ModelId >> 8) }, ScanboardAddr = 0x100000C, Timeout = 40000, AfterTimeout = 2000 });
                                        }
                                        r.Add(stm32Pkg1);

                                        // Each of these single-byte 0x05 commands directly follows
                                        // the image or block it comes after in the list. Writes
                                        // run in list order, so that pairing is kept.
                                        r.Add(new PackageRequestV3() { DataThree = new byte[] { 0x05 }, ScanboardAddr = 0X10000A2, Timeout = 10000, AfterTimeout = 2000 });
                                        r.Add(fgaStarPkg);
                                        r.Add(new PackageRequestV3() { DataThree = new byte[] { 0x05 }, ScanboardAddr = 0X1000089, Timeout = 10000, AfterTimeout = 2000 });
                                        r.Add(env_Esr_Scan2);
                                        r.Add(new PackageRequestV3() { DataThree = new byte[] { 0x05 }, ScanboardAddr = 0X10000A0, Timeout = 10000, AfterTimeout = 2000 });
                                        // These two addresses are the ones after which BrushData
                                        // and ExecuteBrushParameters wait for the scanner and
                                        // possibly check cabinets.
                                        r.Add(new PackageRequestV3() { DataThree = new byte[] { 0 }, ScanboardAddr = 0X1000080, Timeout = 40000, AfterTimeout = 2000 });
                                        r.Add(new PackageRequestV3() { DataThree = new byte[] { 0 }, ScanboardAddr = 0X100000B, Timeout = 20000, AfterTimeout = 2000 });
                                        #endregion
                                        // When a10m is false, the first config entry is dropped
                                        // from the result. The loop above left 0x2000800 entries
                                        // unread, so this keeps such a block out of the write list
                                        // when it is the first entry in V3.txt.
                                        if (!a10m)
                                        {
                                            configsPkg.ConfigPkg.RemoveAt(0);
                                        }
                                        // The config blocks now hold the data read from the
                                        // source. The scanning commands keep the bytes given in
                                        // V3.txt.
                                        r.AddRange(configsPkg.ConfigPkg);
                                        r.AddRange(configsPkg.ScaningPkg);
                                        Pencent?.Invoke(100, true);
                                        ThreadNewUtils.Delay(100, 20);
                                        Pencent?.Invoke(101,  true);

                                        return r;
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 计算包长
        /// </summary>
        public void CalcPkgLength(byte[] data, List<IPackage> packages)
        {
            // Sets lengths, and for one address the sleep time, of config entries using fields of
            // the 0x2000000 block. With no data nothing changes.
            if (data == null)
            {
                return;
            }
            foreach (IPackage item in packages)
            {
                // The first entry that is not a PackageRequestV3 stops the whole pass, so entries
                // after it keep their file lengths.
                PackageRequestV3 p = item as PackageRequestV3;
                if (p == null)
                {
                    return;
                }
                if (p.ScanboardAddr == 0x3000000)
                {
                    // 16-bit little-endian value from bytes 29 and 30, times 2. Example: 00 02
                    // gives 512, so the length is 1024.
                    p.Length = (data[29] | data[30] << 8) * 2;
                }
                if (p.ScanboardAddr == 0x3004000)
                {
                    // Set to 4096 only when the high nibble of byte 33 is zero. Otherwise the
                    // length from V3.txt is kept.
                    if (data[33] >> 4 == 0)
                    {
                        p.Length = 4096;
                    }
                }
                if (p.ScanboardAddr == 0x4000000)
                {
                    // Byte 34 × little-endian word at 31–32 × byte 13, times 4 when bit 4 of byte
                    // 251 is set and times 2 otherwise. Example: 2 × 256 × 4 gives 2048, so the
                    // length is 8192 or 4096.
                    if ((data[251] & 0x10) == 0x10)
                    {
                        p.Length = (data[34] * (data[31] | data[32] << 8) * data[13]) * 4;
                    }
                    else
                    {
                        p.Length = (data[34] * (data[31] | data[32] << 8) * data[13]) * 2;
                    }
                }
                if (p.ScanboardAddr == 0x2C000000)
                {
                    // Bytes 23–24 and 25–26 are two little-endian words. Their product × 4 is the
                    // length.
                    var dataStart = data[23] | data[24] << 8;
                    var eChip = data[25] | data[26] << 8;
                    p.Length = dataStart * eChip * 4;
                    // Integer division happens before each multiply. Example: words 256 and 16
                    // give 4096 × 16 = 65536. 65536/65535 = 1, times 380 = 380. 65536/255 = 257,
                    // times 0.3 = 77.1, cut to 77. Then (380 + 77)/4 = 114.
                    p.SleepTime = ((dataStart * eChip * 16 / 65535 * 380) + (int)(dataStart * eChip * 16 / 255 * 0.3)) / 4;
                }
            }
        }

        private (List<IPackage> ConfigPkg, List<IPackage> ScaningPkg) ReadConfigFile()
        {
            // The file is read again on every ReadData call, so edits apply to the next read. File
            // order is kept, with commands going to ScaningPkg and all other lines to ConfigPkg.
            string fileName = Path.Combine(ApplicationConstants.FormatBrushFolderPath, "V3.txt");

            var configpkg = new List<IPackage>();
            var scaningpkg = new List<IPackage>();
            try
            {
                // Each line has the address and length in hex, separated by tabs. A line with more
                // columns is a command, and it adds sleep, timeout and after-timeout in decimal
                // plus space-separated hex data bytes. Any parse or file error is logged, and both
                // lists are returned as null.
                string[] list = System.IO.File.ReadAllLines(fileName);
                for (int i = 0; i < list.Length; i++)
                {
                    string[] line = list[i].Split('\t');
                    PackageRequestV3 pkg = new PackageRequestV3();
                    // A blank line or a bad hex value throws here and fails the whole file, not
                    // just that line.
                    pkg.ScanboardAddr = uint.Parse(line[0], System.Globalization.NumberStyles.HexNumber);
                    pkg.Length = int.Parse(line[1], System.Globalization.NumberStyles.HexNumber);

                    // Any line with more than two columns must have all six. A line with three to
                    // five columns throws on the missing index.
                    if (line.Length > 2)
                    {
                        pkg.SleepTime = int.Parse(line[2]);
                        pkg.Timeout = int.Parse(line[3]);
                        pkg.AfterTimeout = int.Parse(line[4]);
                        // Bytes must be separated by single spaces. A doubled space makes an empty
                        // token, and byte.Parse throws on it.
                        string[] data = line[5].Split(' ');
                        byte[] pkgdata = new byte[data.Length];
                        for (int u = 0; u < data.Length; u++)
                        {
                            pkgdata[u] = byte.Parse(data[u], System.Globalization.NumberStyles.HexNumber);
                        }
                        pkg.DataThree = pkgdata;

                        scaningpkg.Add(pkg);
                    }
                    else
                    {
                        configpkg.Add(pkg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(new MsgInfo { Caption = "BrushV3.ReadConfigFile Fail", ErrLevel = ErrLevel.Error, Content = ex.Message });
                return (null, null);
            }
            return (configpkg, scaningpkg);
        }

        /// <summary>
        /// Builds a plain request whose payload is sent as it is. Length keeps its default, since
        /// only the SendData path in BrushData uses this.
        /// </summary>
        private PackageRequestV3 GetPackage(byte[] data, uint tag, int sleepTime = 0, int timeout = 0, int afterTimeOut = 0, int scanboardindex = 0)
        {
            PackageRequestV3 request = new PackageRequestV3
            {
                DataThree = data,
                ScanboardAddr = tag,
                Timeout = timeout,
                SleepTime = sleepTime,
                ScanBoardIndex = scanboardindex,
                AfterTimeout = afterTimeOut,
            };
            return request;
        }

        /// <summary>
        /// Same fields as GetPackage, but DataThree is then replaced by the bin page that
        /// BinOperate builds from this single request.
        /// </summary>
        private PackageRequestV3 GetBinPackage(byte[] data, uint tag, int sleepTime = 0, int timeout = 0, int afterTimeOut = 0, int scanboardindex = 0)
        {
            PackageRequestV3 request = new PackageRequestV3
            {
                DataThree = data,
                ScanboardAddr = tag,
                Timeout = timeout,
                SleepTime = sleepTime,
                ScanBoardIndex = scanboardindex,
                AfterTimeout = afterTimeOut,
            };
            request.DataThree = new BinOperate().GetBinPage(new List<PackageRequestV3>() { request });
            return request;
        }
        /// <summary>
        /// Changes the given package in place and returns the same object. That is why the brush
        /// loops pass a copy and not the list item.
        /// </summary>
        private PackageRequestV3 GetBinPackage(PackageRequestV3 pkg)
        {
            pkg.DataThree = new BinOperate().GetBinPage(new List<PackageRequestV3>() { pkg });
            return pkg;
        }
    }
}
