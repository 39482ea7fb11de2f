/*
 * Decodes raw panel event and status buffers into event fields, card and employee records and
 * input states, and keeps car-parking occupancy counters that are pushed to panels as full-area
 * messages. SendCarParkingStatus moves an area-wide or per-user-group counter up or down according
 * to the reader's direction, saves it, notifies subscribers and then calls SendFullAreaMessage,
 * which queues one message per panel on the network that owns it. The static helpers read fixed
 * offsets of an event buffer: date fields in bytes 0–4, code and facility bytes from 8 on, and
 * user and card slots in bytes 12–15. Most methods catch exceptions, log them through
 * RILCommonDebug.ErrorLog and return a fallback such as null, "0", 0, an unknown card or
 * UNKNOWN_DATE instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// All access control logic sits in this class.
    /// </summary>
    internal sealed partial class MainEngine
    {
        #region Access Logic

        /// <summary>
        /// Sends car parking messages.
        /// </summary>
        /// <param name="evnt_pnl"></param>
        /// <param name="emp"></param>
        private void SendCarParkingStatus(EventPanelInfo evnt_pnl, EmployeeInfo emp)
        {
            // Any exception is logged at the catch and the method returns; areas handled before
            // the failure keep their changed counters and messages.
            try
            {
                // Events without reader info change no counter.
                if (evnt_pnl.ReaderInfo != null)
                {
                    //get all car parkings
                    foreach (AccAreaInfo acc in this.dctCarParkings.Values)
                    {
                        // An area is affected only when one of its readers is the event's reader;
                        // the first matching reader decides the direction through bExit.
                        AccAreaReaderInfo ari = acc.AreaReaders.FirstOrDefault(r => r.IdReader == evnt_pnl.IdReader);
                        if (ari != null)
                        {

                            // These defaults are sent when no group applies; if the area counts by
                            // group but emp is null, neither branch runs and a not-full message
                            // for sub-group 0 is still sent.
                            byte usergroupcp = 0;
                            bool iscarparkingfull = false;
                            // Area-wide counting: an exit reader decrements, any other reader
                            // increments, and the result is clamped to the range 0 to max. With
                            // max 50 and current 50, an entry keeps 50 and reports full; an exit
                            // then gives 49 and not full.
                            if (!acc.bCarParkingByGroup)
                            {
                                if (ari.bExit)
                                {
                                    acc.iCarParkingCurrCounter--;
                                    if (acc.iCarParkingCurrCounter < 0)
                                        acc.iCarParkingCurrCounter = 0;
                                }
                                else
                                {
                                    acc.iCarParkingCurrCounter++;
                                    if (acc.iCarParkingCurrCounter > acc.iCarParkingMaxCounter)
                                        acc.iCarParkingCurrCounter = acc.iCarParkingMaxCounter;
                                }
                                // Full means the clamped counter has reached the maximum; with a
                                // maximum of 0 every event reports full.
                                iscarparkingfull = acc.iCarParkingCurrCounter >= acc.iCarParkingMaxCounter;
                                RILCommonDebug.DBG("SendCarParkingStatus " + acc.tDescCarParking + " " + acc.iCarParkingCurrCounter + "/" + acc.iCarParkingMaxCounter, false);
                                //Update database
                                DB.Instance.UpdateAccessAreaCounter(acc, true);
                                //Fire changes to subscribers
                                srvRemoting.FireEntitiesChanged(new EntitiesChangedEventArgs(new[] { acc }, EntityType.etAccessArea, EntityAction.eaEdit, false, false));

                            }
                            else if (emp != null)
                            {
                                //check if user have permissions for this area
                                UserGroupCarParkingInfo ugcp = acc.UserGroupCarParkings.FirstOrDefault(i => i.tDesc == emp.tCarParking);
                                // The group is found by comparing the employee's tCarParking text
                                // with each group's tDesc, and the first match is used.
                                if (ugcp != null)
                                {
                                    // Same clamped increment and decrement as the area-wide
                                    // branch, applied to the group's own counter.
                                    if (ari.bExit)
                                    {
                                        ugcp.iCarParkingCurrCount--;
                                        if (ugcp.iCarParkingCurrCount < 0)
                                            ugcp.iCarParkingCurrCount = 0;
                                    }
                                    else
                                    {
                                        ugcp.iCarParkingCurrCount++;
                                        if (ugcp.iCarParkingCurrCount > ugcp.iCarParkingMaxCount)
                                            ugcp.iCarParkingCurrCount = ugcp.iCarParkingMaxCount;
                                    }
                                    iscarparkingfull = ugcp.iCarParkingCurrCount >= ugcp.iCarParkingMaxCount;
                                    RILCommonDebug.DBG("SendCarParkingStatus " + ugcp.tDesc + " " + ugcp.iCarParkingCurrCount + "/" + ugcp.iCarParkingMaxCount, false);
                                    //Update database
                                    DB.Instance.UpdateUserGroupCarParkingCounter(ugcp, true);
                                    srvRemoting.FireEntitiesChanged(new EntitiesChangedEventArgs(new[] { ugcp },
                                       EntityType.etUserGroupCarParking, EntityAction.eaEdit, false, false));
                                    // The cast keeps only the low 8 bits of the group ID, so an ID
                                    // of 257 is sent as sub-group 1.
                                    usergroupcp = (byte)ugcp.ID;
                                }
                                else
                                {
                                    // An employee without a matching group skips this area through
                                    // continue, so no message is sent for it, while the remaining
                                    // areas are still checked.
                                    RILCommonDebug.DBG("Employee " + emp.tFirstName + " " + emp.tLastName + " doesn't have valid user group for access area " + acc.tDesc, false);
                                    continue;
                                }
                            }
                            //send messages
                            SendFullAreaMessage(acc, usergroupcp, iscarparkingfull);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Sends current area status.
        /// </summary>
        /// <param name="acc"></param>
        private void SendFullAreaStatus(AccAreaInfo acc)
        {
            // Resends the current state without changing any counter; the area is looked up again
            // by ID in dctCarParkings, so acc.ID must be a key there or the indexer throws
            // KeyNotFoundException.
            if (acc.bCarParkingByGroup)
            {
                // For group counting, sub-group 0 is first reported as not full, then each group
                // gets its own message.
                SendFullAreaMessage(this.dctCarParkings[acc.ID], 0, false);
                foreach (var carparking in acc.UserGroupCarParkings)
                {
                    // A group is reported full only when its count equals its maximum exactly and
                    // the area's IsParking is set; its ID is cast to byte as in
                    // SendCarParkingStatus.
                    SendFullAreaMessage(this.dctCarParkings[acc.ID], (byte)carparking.ID, carparking.iCarParkingCurrCount == carparking.iCarParkingMaxCount && acc.IsParking);
                }
            }
            else
            {
                // Area-wide counting sends a single sub-group 0 message, full under the same
                // equality and IsParking test.
                SendFullAreaMessage(this.dctCarParkings[acc.ID], (byte)0, this.dctCarParkings[acc.ID].iCarParkingCurrCounter == this.dctCarParkings[acc.ID].iCarParkingMaxCounter && acc.IsParking);
            }
        }

        /// <summary>
        /// Sends full area message to panels.
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="subgrp"></param>
        /// <param name="full"></param>
        private void SendFullAreaMessage(AccAreaInfo acc, byte subgrp, bool full)
        {
            // The full flag and sub-group are passed unchanged to every panel serving the area.
            RILCommonDebug.DBG("SendFullAreaMessage " + acc.tDescCarParking + " " + subgrp + " " + full, false);
            // Distinct panel IDs ensure that a panel with several readers in the area gets one
            // message per call.
            int[] panels = (acc.AreaReaders.Select(r => r.IdPanel)).Distinct().ToArray();
            foreach (int pnlid1 in panels)
            {
                // The owning network is the one whose panel list holds a panel with this ID whose
                // IdNetwork equals that network's ID; panels found on no loaded network are
                // skipped.
                IAcNetwork nt = dctNetworks.Values.FirstOrDefault(n => n.Panels.Any(p => p.BaseInfo.ID == pnlid1 && p.BaseInfo.IdNetwork == n.Info.ID));
                if (nt != null)
                {
                    // First cannot fail here, because nt was selected for containing such a panel.
                    IPanel pnl = nt.Panels.First(p => p.BaseInfo.ID == pnlid1);
                    nt.AddFullAreaMessage(pnl.BaseInfo.IdHardware, subgrp, full, acc);
                }
            }
        }

        #endregion

        #region Parsing Events

        /// <summary>
        /// Turns bytes from offset 8 up to the first zero byte into hex digits without padding,
        /// then replaces every 'A' with '0'. Bytes 0x01, 0x0A, 0x05, 0x00 give "1A5" and then
        /// "105"; a zero at offset 8 gives an empty string.
        /// </summary>
        private static string PINCode(byte[] evnt)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                for (int i = 8; i < evnt.Length; i++)
                {
                    if (evnt[i] == 0)
                        break;
                    // Format "X" writes one digit for values below 16 and two digits otherwise, so
                    // 0x12 appends "12".
                    sb.Append(evnt[i].ToString("X"));
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }

            return sb.Replace("A", "0").ToString();
        }

        /// <summary>
        /// Only a positive card slot is looked up, by slot and panel; its card and site codes are
        /// copied into the event. Otherwise, or when the lookup or property access throws, the
        /// event is left as it was and null is returned.
        /// </summary>
        private static CardInfo CardNumber(ref EventPanelInfo evnt_pnl)
        {
            try
            {
                if (evnt_pnl.IdCardSlot > 0)
                {
                    CardInfo ci = DB.Instance.GetCardByPanelAndSlot(evnt_pnl.IdCardSlot, evnt_pnl.IdPanel);
                    evnt_pnl.iCardCode = ci.iCardCode;
                    evnt_pnl.iSiteCode = ci.iSiteCode;
                    return ci;
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return null;
        }

        /// <summary>
        /// Packed layout: day is the low 5 bits of byte 0; month is the high nibble of byte 1; year
        /// is 2000 plus byte 0's top 3 bits shifted right by one (a multiple of 16) plus byte 1's
        /// low nibble. Hour, minute and second are the low bits of bytes 4, 3 and 2. Byte 0 of 0x2F
        /// gives day 15 and adds 16 to the year.
        /// </summary>
        private static DateTime EventDate(IList<byte> evnts)
        {
            try
            {
                return new DateTime((((evnts[0] & 0xe0) >> 1) + (evnts[1] & 0x0f)) + 2000, (evnts[1] & 0xf0) >> 4, (evnts[0] & 0x1f), (evnts[4] & 0x1f),
                                  (evnts[3] & 0x3f), (evnts[2] & 0x3f));
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                // Values the DateTime constructor rejects, such as month 0 or hour 24, are logged
                // a second time as decoded year.month.day h:m:s text before the fallback date is
                // returned.
                RILCommonDebug.ErrorLog(new Exception((((evnts[0] & 0xe0) >> 1) + (evnts[1] & 0x0f)) + 2000 + "." + ((evnts[1] & 0xf0) >> 4) + "." + (evnts[0] & 0x1f) + " " + (evnts[4] & 0x1f) + ":" + (evnts[3] & 0x3f) + ":" + (evnts[2] & 0x3f)));
                return EventPanelInfo.UNKNOWN_DATE;
            }
        }

        private void FullAreaParkingDescription(ref EventPanelInfo evnt_pnl)
        {
            try
            {
                // Only sub-type 128 gets a parking suffix; other events keep their description.
                if (evnt_pnl.iEventSubType == 128)
                {
                    // A positive sub-group appends that group's description, loaded from the
                    // database.
                    if (evnt_pnl.wCarParkingSubGroup > 0)
                    {
                        evnt_pnl.tDesc += "-" + DB.Instance.GetUserGroupCarParkingById(evnt_pnl.wCarParkingSubGroup).tDesc;
                    }
                    else
                    {
                        // Otherwise the suffix is every car-parking area whose first reader is the
                        // event's reader; areas that match only through a later reader add
                        // nothing.
                        var read = evnt_pnl.IdReader;
                        foreach (var acc in this.dctCarParkings.Values.Where(i => i.AreaReaders.First().IdReader == read))
                        {
                            evnt_pnl.tDesc += "-" + acc.tDescCarParking;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Reads the employee slot from bytes 12–13 and the card slot from bytes 14–15 as
        /// big-endian 16-bit values, with the high byte first, so 0x01, 0x2C gives 300. It then
        /// resolves the employee number from the slot and panel and loads the employee. Both slots
        /// are written to the event before any lookup, so they stay set even when null is returned.
        /// </summary>
        private static EmployeeInfo EventUser(ref EventPanelInfo evnt_pnl, byte[] evnts, int id_pnl, bool grant)
        {
            try
            {
                byte[] temp = new byte[2];
                Array.Copy(evnts, 12, temp, 0, 2);
                // Reversal on little-endian hosts makes BitConverter read the buffer as
                // big-endian.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(temp);

                evnt_pnl.IdEmpSlot = BitConverter.ToInt16(temp, 0);

                Array.Copy(evnts, 14, temp, 0, 2);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(temp);

                evnt_pnl.IdCardSlot = BitConverter.ToInt16(temp, 0);

                evnt_pnl.IdEmpNum = DB.Instance.GetUserIdBySlot(evnt_pnl.IdEmpSlot, id_pnl);

                EmployeeInfo emp = DB.Instance.GetEmployeeByNumber(evnt_pnl.IdEmpNum, false);

                evnt_pnl.tFullName = emp.tLastName + " " + emp.tFirstName;

                // An extended-time-zone grant stands only if the employee's access group has a
                // nonzero time-zone number for this reader; otherwise the event becomes
                // PC_DNY_ILLEGAL_GRP.
                if (evnt_pnl.iEventSubType == (byte)eEventPanelType.PC_GRNT_EXT_TZ)
                {
                    evnt_pnl.iEventSubType = DB.Instance.GetReadresTZNumByAccessGroupReader(emp.UserAccGrp.ID, evnt_pnl.IdReader) != 0
                        ? (byte)eEventPanelType.PC_GRNT_EXT_TZ
                        : (byte)eEventPanelType.PC_DNY_ILLEGAL_GRP;
                }

                evnt_pnl.cColor = emp.cColor;

                // Granted events of visitors with an enabled area are checked; only the first row
                // returned for that area and reader is tested for bExit.
                if (emp.UserDepartment.ID == DepartmentInfo.VisitorsId && emp.iVisitorEnableArea > 0 && grant)
                {
                    AccAreaReaderInfo[] dr = DB.Instance.GetAreaReaderByAreaReader(emp.iVisitorEnableArea, evnt_pnl.IdReader);
                    if (dr.Length > 0 && dr[0].bExit)
                    {
                        switch (emp.eVisitorDisable)
                        {
                            case eVisitorDisable.DisableUser:
                                // The access group ID is replaced with 1000000 and saved;
                                // EventUserUnknown tests this same value.
                                emp.UserAccGrp.ID = 1000000;
                                DB.Instance.UpdateEmployee(emp);
                                break;
                            case eVisitorDisable.DisableCard:
                                // Each of the visitor's cards is set to Disabled and saved one by
                                // one; other eVisitorDisable values change nothing.
                                foreach (CardInfo t in emp.UserCards)
                                {
                                    t.wStatus = (byte)eCardStatus.Disabled;
                                    DB.Instance.UpdateCard(t);
                                }
                                break;
                        }
                    }
                }
                // The returned employee includes any visitor changes made above.
                return emp;
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return null;
            }
        }

        /// <summary>
        /// Chooses an unknown-user sub-type from the card status. Only when the access group ID is
        /// 1000000, the value EventUser writes for DisableUser, is the event type forced to
        /// PC_USER_CODE and a lost card recognised. Statuses not listed keep the existing sub-type,
        /// and a null card or employee is logged and leaves the event unchanged.
        /// </summary>
        private static void EventUserUnknown(ref EventPanelInfo evnt_pnl, CardInfo card, EmployeeInfo emp)
        {
            try
            {
                if (emp.UserAccGrp.ID == 1000000)
                {
                    evnt_pnl.iEventType = (byte)eEventPanelType.PC_USER_CODE;

                    switch ((eCardStatus)card.wStatus)
                    {
                        case eCardStatus.MissingOrDamaged:
                            evnt_pnl.iEventSubType = (byte)eEventPanelType.PC_UNKN_USER_CODE; //UNKNOWN USER
                            break;
                        case eCardStatus.Lost:
                            evnt_pnl.iEventSubType = (byte)eEventPanelType.PC_UNKN_LOSTCARD_CODE; //LOST CARD
                            break;
                        case eCardStatus.Disabled:
                            evnt_pnl.iEventSubType = (byte)eEventPanelType.PC_UNKN_DISABLE_CODE; //DISABLED CARD
                            break;
                    }
                }
                else
                {
                    switch ((eCardStatus)card.wStatus)
                    {
                        case eCardStatus.MissingOrDamaged:
                            evnt_pnl.iEventSubType = (byte)eEventPanelType.PC_UNKN_MISSCARD_CODE; //UNKNOWN USERCODE
                            break;
                        case eCardStatus.Disabled:
                            evnt_pnl.iEventSubType = (byte)eEventPanelType.PC_UNKN_DISABLE_CODE; //DISABLED CARD
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        /// <summary>
        /// Writes bytes 8–15 (allbytes) or 10–15 as two uppercase hex digits each, giving 16 or 12
        /// characters. Bytes 00 00 00 01 E2 40 at 10–15 give "00000001E240", which parses as hex to
        /// 123456. A buffer shorter than 16 items throws and yields "0".
        /// </summary>
        private static string GetCodeId(IList<byte> evnts, bool allbytes)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = allbytes ? 0 : 2; i < 8; i++)
                {
                    sb.Append(evnts[8 + i].ToString("X2"));
                }
                return sb.Length == 0 ? "0" : sb.ToString();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return "0";
            }
        }

        /// <summary>
        /// Bytes 8–9 form a big-endian 16-bit value, so 0x01, 0x02 gives 258; with bcd, each byte
        /// is passed through BaseEntityInfo.FromBcd before being combined. These two bytes are the
        /// ones GetCodeId skips when allbytes is false.
        /// </summary>
        private static int GetFacility(byte[] evnts, bool bcd)
        {
            try
            {
                return bcd ? (BaseEntityInfo.FromBcd(evnts[8]) << 8) + BaseEntityInfo.FromBcd(evnts[9]) : (evnts[8] << 8) + evnts[9];
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return 0;
            }
        }

        /// <summary>
        /// Builds a card from the event code using the primary or secondary reader type; type 0
        /// returns an unsaved unknown card. The format for that type decides whether bytes 8–9 are
        /// a facility (site) and 10–15 the code, or all of bytes 8–15 are the code. If savecard is
        /// set and no card with that code and site exists, the card is inserted and receives its
        /// new ID.
        /// </summary>
        private CardInfo EventDesc(byte[] evnts, ReaderInfo rdr, bool savecard, bool bcd, bool primary)
        {
            try
            {
                byte rdr_type = primary ? rdr.eReader : rdr.eReader2;

                if (rdr_type == 0)
                    return new CardInfo { eCardType = 0, tDesc = Resources.Strings.strUnknown };

                //fix invalid codes
                CardInfo c = new CardInfo { eCardType = rdr_type };

                // Indexed by card type; a type missing from ReaderFormats throws and falls to the
                // outer catch, which returns the unknown card.
                ReaderFormatInfo rdr_format = NetworkBase.ReaderFormats[c.eCardType];

                if (rdr_format.bFasility)
                {
                    string cardCodeStr;
                    try
                    {
                        c.iSiteCode = GetFacility(evnts, bcd);

                        // With bcd the hex text is parsed with NumberStyles.Number, which accepts
                        // only decimal digits, so any A–F digit throws and the code becomes 0;
                        // otherwise the text is read as hex.
                        c.iCardCode = ulong.Parse(GetCodeId(evnts, false), bcd ? NumberStyles.Number : NumberStyles.HexNumber);
                        cardCodeStr = c.iCardCode.ToString(CultureInfo.InvariantCulture);
                        // Values above the format's limits are only recorded as a message in the
                        // database; the card is still returned and may be saved with them.
                        if (c.iSiteCode > rdr_format.iMaxFasility)
                        {
                            //Add wrong code message
                            MessageInfo m = new MessageInfo(Resources.Strings.strWrongCode + " - " + rdr_format.tDesc, Resources.Strings.GetEngByName("strWrongCode"), Resources.Strings.strCard, Resources.Strings.GetEngByName("strCard"),
                                                                  c.iSiteCode + ", " + c.iCardCode, c.iSiteCode + ", " + c.iCardCode, 0, "Server", 0, "AxTraxNG");
                            //insert it into database

                            DB.Instance.InsertMessage(m);
                        }

                        if (c.iCardCode > rdr_format.iMaxCardID)
                        {
                            //Add wrong code message
                            MessageInfo m = new MessageInfo(Resources.Strings.strWrongCode + " - " + rdr_format.tDesc, Resources.Strings.GetEngByName("strWrongCode"), Resources.Strings.strCard, Resources.Strings.GetEngByName("strCard"),
                                                                  cardCodeStr, cardCodeStr, 0, "Server", 0, "AxTraxNG");
                            //insert it into database

                            DB.Instance.InsertMessage(m);
                        }
                    }
                    catch
                    {
                        // On a parse failure the code is 0 and the range checks are skipped, while
                        // a site code already read is kept.
                        c.iCardCode = 0;
                        cardCodeStr = c.iCardCode.ToString(CultureInfo.InvariantCulture);
                    }

                    // Site 258 and code 123456 give "258, 000000000123456".
                    c.tDesc = c.iSiteCode + ", " + cardCodeStr.PadLeft(15, '0');
                }
                else
                {
                    try
                    {
                        c.iCardCode = ulong.Parse(GetCodeId(evnts, true), bcd ? NumberStyles.Number : NumberStyles.HexNumber);
                    }
                    catch
                    {
                        c.iCardCode = 0;
                    }
                    // Padding to 20 digits fits the longest ulong value; a site code of -1 marks
                    // cards without a facility in the existence check and insert.
                    c.tDesc = c.iCardCode.ToString(CultureInfo.InvariantCulture).PadLeft(20, '0');
                    c.iSiteCode = -1;
                }

                //save card if new
                if (savecard && !DB.Instance.CardExist(c.iCardCode, c.iSiteCode))
                {
                    // The save time uses the server's local clock.
                    c.dtSaved = DateTime.Now;
                    c.ID = DB.Instance.InsertCard(c);
                }

                return c;
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                return new CardInfo { eCardType = 0, tDesc = Resources.Strings.strUnknown };
            }
        }

        #endregion

        #region Panel Status

        /// <summary>
        /// Bytes 5–7 hold 2-bit states for up to 12 inputs, four per byte with the lowest bits
        /// first; bytes 8–9 and 10–11 are little-endian masks with one bit per input for the armed
        /// and manual flags. Only inputs whose value changes are saved and broadcast, and an
        /// exception stops processing, leaving the inputs already handled updated.
        /// </summary>
        private void SavePanelInputsStatus(Panel pnl, byte[] status)
        {
            try
            {
                byte old_status;

                short in_status;
                byte[] arr = new byte[2];

                for (int j = 0; j < 3; j++)
                {
                    // Byte 5 of 0x24 gives input 0 closed, input 1 open, input 2 shorted and input
                    // 3 closed; the state value 3 matches no case and keeps the stored status.
                    in_status = status[j + 5];

                    // Index 4j+i runs over inputs 0–11, and the Inputs.Length bound stops early on
                    // panels with fewer inputs.
                    for (int i = 0; i < 4 && (j << 2) + i < pnl.Inputs.Length; i++)
                    {
                        InOutInfo iin = (InOutInfo)pnl.Inputs[(j << 2) + i];

                        old_status = iin.wStatus;

                        switch (in_status & 0x03)
                        {
                            case 0:
                                iin.wStatus = (byte)eInOutStatus.InOutStatusClosed;
                                break;
                            case 1:
                                iin.wStatus = (byte)eInOutStatus.InOutStatusOpen;
                                break;
                            //10b Status is Shorted (Open & Closed at the same time)
                            case 2:
                                iin.wStatus = (byte)eInOutStatus.InOutStatusShort;
                                break;
                        }

                        // The door ID is refreshed before broadcasting; a change to shorted also
                        // calls OnInputStatusChanged.
                        if (iin.wStatus != old_status)
                        {
                            //update status
                            DB.Instance.UpdateInputStatus(iin);
                            RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " +
                                            iin.tDesc + " " + ((eInOutStatus)iin.wStatus), false);
                            //send message
                            iin.DoorId = DB.Instance.GetDoorID(iin.ID);
                            srvRemoting.FireInputStatusEvent(AC215Commands.BACnetMessage, iin);
                            if (iin.wStatus == (byte)eInOutStatus.InOutStatusShort)
                            {
                                OnInputStatusChanged(pnl, iin);
                            }
                        }

                        // Moves the next input's two bits into the low position.
                        in_status >>= 2;
                    }
                }

                // Reversal here happens only on big-endian hosts, so these bytes are read as
                // little-endian: 0x05, 0x00 marks inputs 0 and 2 armed.
                Array.Copy(status, 8, arr, 0, 2);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(arr);

                in_status = BitConverter.ToInt16(arr, 0);
                for (int i = 0; i < 12 && i < pnl.Inputs.Length; i++)
                {
                    InOutInfo iin = (InOutInfo)pnl.Inputs[i];
                    old_status = iin.wInputArmed;

                    //bit 0 = armed / disarmed
                    iin.wInputArmed = (byte)(in_status & 1);

                    if (old_status != iin.wInputArmed)
                    {
                        //update status
                        DB.Instance.UpdateInputStatus(iin);

                        RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " +
                                        iin.tDesc + " " + ((eInOutStatus)iin.wStatus), false);
                        //send message
                        iin.DoorId = DB.Instance.GetDoorID(iin.ID);
                        srvRemoting.FireInputStatusEvent(AC215Commands.BACnetMessage, iin);
                    }

                    in_status >>= 1;
                }

                // Bytes 10–11 use the same one-bit-per-input layout for the manual flag.
                Array.Copy(status, 10, arr, 0, 2);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(arr);

                in_status = BitConverter.ToInt16(arr, 0);
                for (int i = 0; i < 12 && i < pnl.Inputs.Length; i++)
                {
                    InOutInfo iin = (InOutInfo)pnl.Inputs[i];
                    old_status = iin.wStatusManual;

                    iin.wStatusManual = (byte)(in_status & 1);
                    
                    if (old_status != iin.wStatusManual)
                    {
                        //update status
                        DB.Instance.UpdateInputStatus(iin);

                        RILCommonDebug.DBG("InputStatusChanged " + pnl.BaseInfo.IdNetwork + "-" + pnl.BaseInfo.IdHardware + " " +
                                        iin.tDesc + " " + ((eInOutStatus)iin.wStatus), false);
                        //send message
                        iin.DoorId = DB.Instance.GetDoorID(iin.ID);
                        srvRemoting.FireInputStatusEvent(AC215Commands.BACnetMessage, iin);
                    }

                    in_status >>= 1;
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        #endregion
    }
}
