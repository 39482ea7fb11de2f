/*
 * Decodes raw status byte arrays from access-control panels into door, output, reader, input,
 * camera-recording and panel-level state. Each changed item is persisted through DB.Instance and
 * broadcast through srvRemoting. There are two overload families: one for the generic Panel layout
 * (single-byte output bitmaps, 4-bit reader nibbles) and one for Ac825Panel, whose wider bitmaps
 * sit at fixed byte offsets. When an 825 input that ends up MASKED has changed,
 * OnInputStatusChanged walks the panel's global links and uses OpenOutputs to queue manual output
 * operations on the networks in dctNetworks. SendSystemStatus separately tallies network, panel
 * and Hlx network states and stamps dLastStatusSent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using c_Commands = Brarenix.Musketeer.Server.AC215Commands;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Brarenix.Musketeer.Shared.VitraxLib;
using Wcf_LPRClients;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// In OnInputStatusChanged, a link source above this count is read as a reference to a
        /// group of eight inputs. Ac825Panel uses 48 and every other panel type uses 32.
        /// </summary>
        const int I_PANEL825_INOUT_COUNT = 48;
        const int I_PANEL215_INOUT_COUNT = 32;
        
        /// <summary>
        /// Walks bit positions 0..7 of status[0] (state) and status[2] (manual flag) in lockstep.
        /// Each position goes to the current door if its IdOutput equals position+1, and otherwise
        /// to the next output. Only the current door index is checked, so Doors must be ordered by
        /// IdOutput. Example: doors with IdOutput 1 and 2 and status[0]=0x05 give door1=1, door2=0,
        /// Outputs[0]=1.
        /// </summary>
        void SavePanelOutputsStatus(Panel pnl, IList<byte> status)
        {
            try
            {

                byte wVal = status[0];               // door 1 , door 2 , aux1 , aux2 , lock 1 , lock 2 , aux3 , aux4
                byte bMan = status[2];               // door 1 , door 2 , rfu  , rfu  , rfu    , rfu    , rfu  ,rfu
                // The cap of 8 matches the single byte of bits. The second bound stops early when
                // the panel has fewer doors plus outputs.
                for (int i = 0, i_door = 0, i_out = 0; i < 8 && i < pnl.Doors.Length + pnl.Outputs.Length; i++)
                {
                    // If the current door does not match and outputs are exhausted, neither branch
                    // runs, but the bit is still consumed by the shift below.
                    if (i_door < pnl.Doors.Length && pnl.Doors[i_door].IdOutput == i + 1)
                    {
                        DoorInfo door = pnl.Doors[i_door];
                        byte oldStatus = door.wStatus;
                        door.wStatus = (byte)(wVal & 1);
                        byte oldManual = door.wStatusManual;
                        door.wStatusManual = (byte)(bMan & 1);

                        // Only a real change writes to the DB, logs and fires an event. The
                        // comparison is against whatever the in-memory object held before this
                        // report.
                        if (oldStatus != door.wStatus || oldManual != door.wStatusManual)
                        {
                            DB.Instance.UpdateDoorStatus(door);
                            RILCommonDebug.DBG("DoorStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + door.tDesc + " " + door.wStatus);
                            srvRemoting.FireDoorStatusEvent(c_Commands.DRV_STATUS, door);
                        }
                        i_door++;
                    }
                    else if (i_out < pnl.Outputs.Length)
                    {
                        InOutInfo iOut = pnl.Outputs[i_out];
                        byte oldStatus = iOut.wStatus;
                        iOut.wStatus = (byte)(wVal & 1);
                        byte oldManual = iOut.wStatusManual;
                        iOut.wStatusManual = (byte)(bMan & 1);
                        if (oldStatus != iOut.wStatus || oldManual != iOut.wStatusManual)
                        {
                            DB.Instance.UpdateOutputStatus(iOut);
                            RILCommonDebug.DBG("OutputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + iOut.tDesc + " " + (eInOutStatus)iOut.wStatus);
                            srvRemoting.FireOutputStatusEvent(c_Commands.DRV_STATUS, iOut);
                        }
                        i_out++;
                    }
                    // Shifting after every position keeps bit 0 aligned with position i, whichever
                    // branch ran.
                    wVal >>= 1;
                    bMan >>= 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a status list shorter than 3 bytes, is logged and
                // swallowed. Items updated before the failure keep their new values.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reader i takes its operation mode from the low 3 bits of nibble i of the little-endian
        /// 32-bit value in bytes 12..15, and its manual flag from bit i of status[16]. Example:
        /// bytes 12..15 = 0x21,0,0,0 give reader0 mode 1 and reader1 mode 2.
        /// </summary>
        void SavePanelReadersStatus(Panel pnl, byte[] status)
        {
            try
            {
                byte wVal = status[16];               // reader 1 , reader 2 , reader 3 , reader 4 , rfu// 
                byte[] sta = new byte[4];
                Array.Copy(status, 12, sta, 0, sta.Length);
                // BitConverter reads in host order, so reversing on big-endian hosts makes the
                // four bytes decode as little-endian everywhere.
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(sta);
                int val = BitConverter.ToInt32(sta, 0);
                // val moves one nibble per reader. Masking with 7 discards the fourth bit of each
                // nibble and any sign bits brought in by the arithmetic shift.
                for (int i = 0; i < 8 && i < pnl.Readers.Length; i++, val >>= 4)
                {

                    ReaderInfo rdr = pnl.Readers[i];
                    byte opMode = (byte)(val & 7);
                    // Shift binds tighter than &, so this extracts bit i of status[16].
                    byte manOpMode = (byte)(wVal >> i & 1);
                    // The change test has to happen before the fields are overwritten on the next
                    // two lines.
                    bool isChange = rdr.wStatus != opMode || !(rdr.wStatusManual == manOpMode);
                    rdr.wStatus = opMode;
                    rdr.wStatusManual = manOpMode;
                    if (isChange)
                    {
                        DB.Instance.UpdateReaderStatus(rdr);
                        RILCommonDebug.DBG("ReaderStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + rdr.tDesc + " " + (eOperationMode)rdr.wStatus + " " + rdr.wStatusManual);
                        srvRemoting.FireReaderStatusEvent(c_Commands.DRV_STATUS, rdr);
                    }
                }


            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// For each camera on the panel's network, tests a mask against status[4]: 0x0A for the
        /// first camera, 0xA0 for the second. Either set bit counts as recording active.
        /// </summary>
        void SavePanelCameraStatus(Panel pnl, IList<byte> status) // ac
        {
            try
            {
                // Only entries that are a Network are handled here, because the camera list is
                // read from that type.
                if (dctNetworks.ContainsKey(pnl.NetInfo.ID) && dctNetworks[pnl.NetInfo.ID] is Network)
                {
                    Network net = (Network)dctNetworks[pnl.NetInfo.ID];
                    for (int i = 0, val = 0x0A; i < net.Cameras.Length; i++, val <<= 4)
                    {
                        CameraViTraxInfo camera = net.Cameras[i];
                        if (dctVitrax.ContainsKey(camera.ServerVitraxId))
                        {
                            // The as cast yields null when the looked-up object is not an
                            // Ac525CameraObject, and such cameras are skipped.
                            Ac525CameraObject oCam = dctVitrax[camera.ServerVitraxId][camera.tCameraIdent] as Ac525CameraObject;
                            if (oCam != null)
                            {
                                bool isActive = !((status[4] & val) == 0);
                                // The state must differ. A camera recording without timelapse may
                                // only be switched off here. SetRecording is evaluated last by
                                // short-circuit, so it is called only when the earlier tests pass.
                                // bRecordStatus is updated only if SetRecording returns true, so a
                                // refused change is attempted again on the next report.
                                if (camera.bRecordStatus != isActive && (!oCam.RecordingWithoutTimelapse || !isActive) && oCam.SetRecording(isActive, pnl.BaseInfo.ID))
                                {
                                    camera.bRecordStatus = isActive;
                                    RILCommonDebug.DBG("CameraRecordMotionChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + camera.tDesc + " " + isActive);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The sounder mode is the low 3 bits of status[17], and the manual flag is bit 7 kept as 0
        /// or 128, not 0 or 1. The comparison reads pnl.Info, the new values go into pnl.BaseInfo,
        /// and pnl.Info is what gets persisted.
        /// </summary>
        void SavePanelStatus(Panel pnl, IList<byte> status)
        {
            try
            {
                byte wSounder = (byte)(status[17] & 7);
                byte wSounderManual = (byte)(status[17] & 128);
                if (pnl.Info.wSounder != wSounder || pnl.Info.wSounderManual != wSounderManual)
                {
                    pnl.BaseInfo.wSounder = wSounder;
                    pnl.BaseInfo.wSounderManual = wSounderManual;
                    DB.Instance.UpdatePanelStatus(pnl.Info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Each 825 input has a 2-bit state packed four per byte from byte 9, an armed bit at byte
        /// 17+i/8 and a manual bit at byte 21+i/8. Example: i=5 reads status[10]&gt;&gt;2&amp;3,
        /// plus bit 5 of status[17] and status[21].
        /// </summary>
        void SavePanelInputsStatus(Ac825Panel pnl, byte[] status)   // 825
        {
            try
            {
                for (int i = 0; i < pnl.Inputs.Length; i++)
                {
                    InOutInfo inp = pnl.Inputs[i];
                    byte oldStatus = inp.wStatus;
                    // (i<<1)&7 selects bit offset 0, 2, 4 or 6 within the byte. The value 3
                    // matches no case, so wStatus keeps its previous value.
                    switch (status[9 + (i >> 2)] >> ((i << 1) & 0x07) & 3)
                    {
                        case 0:
                            inp.wStatus = 0;
                            break;
                        case 1:
                            inp.wStatus = 1;
                            break;
                        case 2:
                            inp.wStatus = 2;
                            break;
                    }
                    byte oldArmed = inp.wInputArmed;
                    inp.wInputArmed = (byte)(status[17 + (i >> 3)] >> (i & 0x07) & 1);
                    byte oldManual = inp.wStatusManual;
                    inp.wStatusManual = (byte)(status[21 + (i >> 3)] >> (i & 0x07) & 1);
                    if (inp.wStatus != oldStatus || inp.wInputArmed != oldArmed || inp.wStatusManual != oldManual)
                    {
                        DB.Instance.UpdateInputStatus(inp);
                        RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + inp.tDesc + " " + (eInOutStatus)inp.wStatus);
                        // DoorId is looked up after the DB update and before the event fires, so
                        // listeners receive it filled in.
                        inp.DoorId = DB.Instance.GetDoorID(inp.ID);
                        srvRemoting.FireInputStatusEvent(c_Commands.DRV_STATUS, inp);
                        // Link evaluation runs for every changed input whose resulting state is
                        // MASKED. This includes a change only to the armed or manual flag while
                        // the input is already masked.
                        if(inp.wStatus==(byte)eInOutStatus.MASKED)
                        {
                            OnInputStatusChanged(pnl, inp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        
        /// <summary>
        /// 825 outputs use one bit per item, with no cap of 8. The state bitmap is in bytes 0..3
        /// and the manual bitmap in bytes 4..7. Example: position 10 reads bit 2 of status[1] and
        /// bit 2 of status[5]. Doors are matched by IdOutput in array order, as in the generic
        /// overload.
        /// </summary>
        void SavePanelOutputsStatus(Ac825Panel pnl, IList<byte> status)  // 825
        {
            try
            {
                for (int i = 0, iDoor = 0, iOutput = 0; i < pnl.Doors.Length + pnl.Outputs.Length; i++)
                {
                    byte val = (byte)(status[i >> 3] >> (i & 0x07) & 1);
                    byte valMan = (byte)(status[(i >> 3) + 4] >> (i & 0x07) & 1);
                    if (iDoor < pnl.Doors.Length && pnl.Doors[iDoor].IdOutput == i + 1)
                    {
                        DoorInfo door = pnl.Doors[iDoor];
                        byte oldStatus = door.wStatus;
                        door.wStatus = val;
                        byte oldManual = door.wStatusManual;
                        door.wStatusManual = valMan;
                        if (oldStatus != door.wStatus || oldManual != door.wStatusManual)
                        {
                            DB.Instance.UpdateDoorStatus(door);
                            RILCommonDebug.DBG("DoorStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + door.tDesc + " " + door.wStatus);
                            srvRemoting.FireDoorStatusEvent(c_Commands.DRV_STATUS, door);
                        }
                        iDoor++;
                        // continue skips the output branch, so a position claimed by a door never
                        // consumes an output slot.
                        continue;
                    }
                    if (iOutput < pnl.Outputs.Length)
                    {
                        InOutInfo iOut = pnl.Outputs[iOutput];
                        byte oldStatus = iOut.wStatus;
                        iOut.wStatus = val;
                        byte oldManual = iOut.wStatusManual;
                        iOut.wStatusManual = valMan;
                        if (oldStatus != iOut.wStatus || oldManual != iOut.wStatusManual)
                        {
                            DB.Instance.UpdateOutputStatus(iOut);
                            RILCommonDebug.DBG("OutputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + iOut.tDesc + " " + (eInOutStatus)iOut.wStatus);
                            srvRemoting.FireOutputStatusEvent(c_Commands.DRV_STATUS, iOut);
                        }
                        iOutput++;
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reader modes are packed two per byte from byte 25: even readers use the low nibble and
        /// odd readers the high nibble, 3 bits each. The manual flag is bit i%8 of byte 29+i/8.
        /// Example: i=3 reads status[26]&gt;&gt;4&amp;7 and bit 3 of status[29].
        /// </summary>
        void SavePanelReadersStatus(Ac825Panel pnl, byte[] status)   // 825
        {
            try
            {
                for (int i = 0; i < pnl.Readers.Length; i++)
                {
                    ReaderInfo rdr = pnl.Readers[i];
                    byte oldStatus = rdr.wStatus;
                    rdr.wStatus = (byte)(status[25 + (i >> 1)] >> ((i & 1) << 2) & 0x7);    // rdr.OperationMode returns Disable for 825
                    byte oldManual = rdr.wStatusManual;
                    rdr.wStatusManual = (byte)(status[29 + (i >> 3)] >> (i & 0x07) & 1);
                    if (rdr.wStatus != oldStatus || rdr.wStatusManual != oldManual)
                    {
                        DB.Instance.UpdateReaderStatus(rdr);
                        RILCommonDebug.DBG("ReaderStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " + rdr.tDesc + " " + (eOperationMode)rdr.wStatus + " " + rdr.wStatusManual);
                        srvRemoting.FireReaderStatusEvent(c_Commands.DRV_STATUS, rdr);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reads the sounder from status[30] and six fault flags from bits 0..5 of status[8], in
        /// the order of the comment below. Unlike the generic overload, the old sounder values are
        /// saved first and the new ones are written straight into pnl.Info.
        /// </summary>
        void SavePanelStatus(Ac825Panel pnl, IList<byte> status)    // 825
        {
            try
            {
                byte wSounder = pnl.Info.wSounder;
                byte wSounderManual = pnl.Info.wSounderManual;
                pnl.Info.wSounder = (byte)(status[30] & 7);
                pnl.Info.wSounderManual = (byte)(status[30] & 128);
                byte bytVoltages = pnl.Info.bytVoltageStatus;
                //CaseTamper = 0,VoutReplaceFuse,VInReplaceFuse,BatteryReplaceFuse,AuxReplaceFuse,ReaderPowerReplaceFuse
                pnl.Info.bCaseTamper = !((status[8] & 1) == 0);
                pnl.Info.bVOutStatus = !((status[8] >> 1 & 1) == 0);
                pnl.Info.bVInStatus = !((status[8] >> 2 & 1) == 0);
                pnl.Info.bBatteryStatus = !((status[8] >> 3 & 1) == 0);
                pnl.Info.bAuxStatus = !((status[8] >> 4 & 1) == 0);
                pnl.Info.bReadersVoltage = !((status[8] >> 5 & 1) == 0);
                // The panel is persisted if bytVoltageStatus, read before and after the six flags
                // are set, differs, or if either sounder value changed.
                if (bytVoltages != pnl.Info.bytVoltageStatus || pnl.Info.wSounder != wSounder || pnl.Info.wSounderManual != wSounderManual)
                {
                    DB.Instance.UpdatePanelStatus(pnl.Info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        /// <summary>
        /// Acts only if the link ID is registered in this panel's GlobalLinks. It queues operation
        /// code 2 on every output of group wDestination at the link's dtTime, then records a
        /// fire-input-alarm message for the panel.
        /// </summary>
        void SendGlobalLink(IPanel pnl, LinksPanelInfo link)
        {
            try
            {
                if (pnl.GlobalLinks.ContainsKey(link.ID))
                {
                    IEnumerable<InOutPanelInfo> res = DB.Instance.GetOutputPanelByGroup(link.wDestination);
                    DateTime open = link.dtTime;
                    OpenOutputs(res, open, 2);
                    MessageInfo msg = new MessageInfo(Strings.strFireInputAlarm, Strings.GetEngByName("strFireInputAlarm"), pnl.BaseInfo.ID, true,
                  Strings.strOpen_all_Outputs_of_selected_Output_group, Strings.GetEngByName("strOpen_all_Outputs_of_selected_Output_group"), "Server", "AxTraxNG");
                    DB.Instance.InsertMessage(msg);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// A link applies if its wSource is this panel's ID, or if it is above the panel's count
        /// and (wSource-count-1)&gt;&gt;3 equals (input.ID-1)&gt;&gt;3. Example on an 825 panel:
        /// wSource 57 gives (57-48-1)&gt;&gt;3 = 1, which matches inputs with IDs 9..16.
        /// </summary>
        void OnInputStatusChanged(IPanel pnl, InOutInfo input)
        {
            int panel = pnl is Ac825Panel ? I_PANEL825_INOUT_COUNT : I_PANEL215_INOUT_COUNT;
            foreach (LinksPanelInfo link in pnl.GlobalLinks.Values.Where((wk) => { return wk.wSource == pnl.BaseInfo.ID || (wk.wSource > panel && ((wk.wSource - panel - 1) >> 3) == (input.ID - 1 >> 3)); }))
            {
                int i_op = 0;
                // open stays default(DateTime) for every link here, whereas SendGlobalLink passes
                // the link's own time.
                DateTime open = new DateTime();
                // An i_op of 0 means no operation is sent. The group operations pick 1 or 3 from
                // the input state, with the mapping reversed for BYLOGIC. The event operations
                // depend on CheckSource.
                switch (link.eOperation)
                {
                    case eOperationLink.OPEN_OUTPUTS_OF_GROUP:
                        {
                            switch ((eInOutStatus)input.wStatus)
                            {
                                case eInOutStatus.SECURE:
                                    i_op = 1;
                                    break;
                                case eInOutStatus.ALARM:
                                    i_op = 3;
                                    break;
                            }
                        }
                        break;
                    case eOperationLink.OPEN_OUTPUTS_OF_GROUP_BYLOGIC:
                        {
                            switch ((eInOutStatus)input.wStatus)
                            {
                                case eInOutStatus.SECURE:
                                    i_op = 3;
                                    break;
                                case eInOutStatus.ALARM:
                                    i_op = 1;
                                    break;
                            }
                        }
                        break;
                    case eOperationLink.OPEN_OUTPUTS_BY_EVENT:
                        {
                            if (CheckSource(input, link))
                                i_op = 1;
                        }
                        break;
                    case eOperationLink.OPEN_OUTPUTS_BY_EVENT_BYLOGIC:
                        {
                            if (CheckSource(input, link))
                                i_op = 3;
                        }
                        break;
                    case eOperationLink.OPEN_WHILE_ALARM:
                        {
                            if (CheckSource(input, link))
                            {
                                // Alternates on each matching event. It sends 3 while ToggleClose
                                // is false, then 1, and so on. The toggle lives on the link object
                                // in GlobalLinks, so it persists between calls.
                                i_op = link.ToggleClose ? 1 : 3;
                                link.ToggleClose = !link.ToggleClose;
                            }
                        }
                        break;
                }
                if (i_op != 0)
                {
                    IEnumerable<InOutPanelInfo> res = DB.Instance.GetOutputPanelByGroup(link.wDestination);
                    OpenOutputs(res, open, i_op);
                }
            }
        }

        /// <summary>
        /// Returns true only for an InOutInfo whose wStatus equals the status named by the link's
        /// event type. Any other event type returns false.
        /// </summary>
        static bool CheckSource(BaseEntityInfo src, LinksPanelInfo link)
        {
            switch (link.eEvent)
            {
                case eEventType.INPUT_ALARM:
                    return src is InOutInfo && ((InOutInfo)src).wStatus == (byte)eInOutStatus.ALARM;
                case eEventType.INPUT_SECURE:
                    return src is InOutInfo && ((InOutInfo)src).wStatus == (byte)eInOutStatus.SECURE;
                case eEventType.INPUT_MASKED:
                    return src is InOutInfo && ((InOutInfo)src).wStatus == (byte)eInOutStatus.MASKED;
                default: return false;
            }
        }

        /// <summary>
        /// Groups outputs by panel ID so that each panel receives one manual operation listing all
        /// of its outputs. Example: (panel 4, out 1), (4, 3), (7, 2) become panel 4 with [1, 3] and
        /// panel 7 with [2]. Panels whose network is not in dctNetworks are skipped.
        /// </summary>
        void OpenOutputs(IEnumerable<InOutPanelInfo> outs, DateTime time, int op)
        {
            try
            {
                Dictionary<int, List<int>> res = new Dictionary<int, List<int>>();
                foreach (InOutPanelInfo item in outs)
                {
                    if (res.ContainsKey(item.IdPanel))
                        res[item.IdPanel].Add(item.IdInOut);
                    else
                        res.Add(item.IdPanel, new List<int>() { item.IdInOut });
                }
                foreach (int pnl in res.Keys)
                {
                    // This is one DB lookup per panel. An exception on any panel is caught below,
                    // and the remaining panels are not queued.
                    BasePanelInfo pnlInfo = DB.Instance.GetPanelsById(pnl);
                    if (dctNetworks.ContainsKey(pnlInfo.IdNetwork))
                    {
                        dctNetworks[pnlInfo.IdNetwork].AddManualOperation(new ManualOperaionInfo() { arrId = res[pnl].ToArray(), iType = op, dtTime = time, ManualType=eManual.ONEOUTPUT2, }, pnlInfo.IdHardware);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Each count array has one slot per enum value and is indexed by the status cast to int,
        /// so statuses must fall within 0..count-1. An out-of-range status throws, the exception is
        /// logged, and nothing is sent.
        /// </summary>
        void SendSystemStatus()
        {
            try
            {
                int[] netStatus = new int[Enum.GetValues(typeof(eNetworkStatus)).Length];
                int[] pnlStatus = new int[Enum.GetValues(typeof(ePanelStatus)).Length];
                int[] hlxStatus = new int[Enum.GetValues(typeof(eHlxStatus)).Length];
                foreach (IAcNetwork net in dctNetworks.Values)
                {
                    netStatus[(int)net.Info.wStatus]++;
                    foreach (IPanel pnl in net.Panels)
                    {
                        pnlStatus[(int)pnl.BaseInfo.wStatus]++;
                    }
                }

                foreach (HlxNetwork net in dctHlxNetworks.Values)
                {
                    hlxStatus[(int)net.Info.wStatus]++;
                }
                srvRemoting.FireSystemStatus(DB.Instance.GetDownloadsNumber(""), netStatus, pnlStatus, hlxStatus);
                RILCommonDebug.DBG("SendSystemStatus nets=" + netStatus.Sum() + " pnls=" + pnlStatus.Sum() + " hlxs=" + hlxStatus.Sum());
                // The timestamp is set only after the status has been fired successfully, so a
                // failed attempt leaves the previous time in place.
                dLastStatusSent = DateTime.Now;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
