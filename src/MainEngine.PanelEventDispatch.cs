/*
 * Turns one raw panel event record into a stored EventPanelInfo and passes it on to the rest of
 * the server. SendEvent reads the category, subtype and source bytes and enriches the record by
 * category: user and card lookup, auto-open outputs, user counting, global antipassback, visitor
 * disabling, HLX remote-activation messages and input status. It then inserts the record through
 * DB.Instance, mirrors access events to the TK sync, runs camera work and fires the result to
 * clients over srvRemoting. Camera work is decided as two flags during enrichment but done by
 * CreatesnapOrStartRecord only after the insert. Errors in either method are logged and swallowed.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Musketeer.Server
{
    sealed partial class MainEngine
    {
        /// <summary>
        /// Builds, stores and dispatches one panel event. evnt is the raw record: byte 5 is the
        /// category, byte 6 the subtype, byte 7 the source. The return is the inserted
        /// EventPanelInfo, or null when an exception is caught or a denied card event yields no
        /// usable card codes. Callers cannot tell these two null cases apart.
        /// </summary>
        EventPanelInfo SendEvent(IPanel pnl, byte[] evnt, int count, int pnlevntnum)
        {
            // A record shorter than eight bytes throws on the indexing below and ends up here as a
            // logged error with a null result.
            try
            {
                var result = new EventPanelInfo { tDesc = pnl.BaseInfo.tDesc };
                // Location data is filled into result by reference from the source byte and the
                // panel's base info, before the remaining fields are set.
                DB.Instance.EventLocation(evnt[7], pnl.BaseInfo, ref result);
                result.IdPanel = pnl.BaseInfo.ID;
                result.IdNetwork = pnl.BaseInfo.IdNetwork;
                result.iEventType = evnt[5];
                result.iEventSubType = evnt[6];
                result.iEventSource = evnt[7];
                result.dtEventUpload = DateTime.Now;
                // The real event time comes from the record bytes, while dtEventUpload is the
                // server clock. The global antipassback check below compares against dtEventReal.
                result.dtEventReal = EventDate(evnt);
                // The stored event number is the panel's base number plus this record's offset in
                // the batch. For example, pnlevntnum 100 and count 3 give 103.
                result.iEventNum = pnlevntnum + count;

                // These four flags are only collected during the first switch. They are acted on
                // after InsertEvent, so the stored record exists before any snapshot, HLX arming
                // or save happens.
                var createSnapshot = false;
                var startRecording = false;
                var hlxArm = false;
                var saveEventsNeeded = false;

                // card and emp are set by some branches and read later by TKInsertEvent. Branches
                // that never assign them pass null there.
                CardInfo card = null;
                EmployeeInfo emp = null;
                switch ((eEventCategory)result.iEventType)
                {
                    // Door Events
                    case eEventCategory.Local_Open:
                    case eEventCategory.Exit_Open:
                    case eEventCategory.Remote_Open:
                    case eEventCategory.Open_Door_with_Emergency_Button:
                    case eEventCategory.Open_Door_with_Remote_Button:
                    case eEventCategory.AlarmEntry:
                        // Door-open and alarm-entry events add no enrichment. They only request a
                        // SaveEvents call at the end.
                        saveEventsNeeded = true;
                        break;
                    // Car parking events
                    case eEventCategory.Upload_Car_ALPR:
                    case eEventCategory.Upload_Car_SensorEntryCarPark:
                    case eEventCategory.Upload_Car_SensorEntry:
                        // For car uploads the camera choice uses bCameraLogged. The granted and
                        // denied branches use their own reader flags instead.
                        emp = EventUser(ref result, evnt, pnl.BaseInfo.ID, true);
                        if (result.ReaderInfo != null && result.ReaderInfo.iCamera != 0 && result.ReaderInfo.bCameraLogged)
                        {
                            // In every camera switch here, option 1 means a snapshot and option 2
                            // means recording. Any other value leaves both flags unset.
                            switch (result.ReaderInfo.iCameraOption)
                            {
                                case 1: createSnapshot = true; break;
                                case 2: startRecording = true; break;
                            }
                        }
                        break;
                    case eEventCategory.Car_Entry_With_Group:
                    case eEventCategory.Car_Exit_With_Group:
                        // A nonzero subtype is read as a car-parking user-group ID, and that
                        // group's description is appended to the event text. Zero leaves the text
                        // unchanged.
                        if (result.iEventSubType != 0)
                            result.tDesc = result.tDesc + " " + DB.Instance.GetUserGroupCarParkingById(result.iEventSubType).tDesc;
                        break;
                    // Door standard accesses
                    case eEventCategory.Access_Granted:
                    case eEventCategory.Access_Granted_for_RT_PIN:
                    case eEventCategory.Access_Granted_AndDisableAlarm:
                        // The Access_Granted_Without_User subtype skips every user-based step. It
                        // still reaches the PC-activation, camera and card-number steps below.
                        if (result.iEventSubType != (int)eEventSubType.Access_Granted_Without_User)
                        {
                            // EventUser fills the user fields of result, including IdReader, which
                            // the auto-open check below reads.
                            emp = EventUser(ref result, evnt, pnl.BaseInfo.ID, true);
                            var rdrid = result.IdReader;
                            // Auto-open fires only when the user has an auto-open rule that lists
                            // this reader and its timezone is active now. The rule's output group
                            // is then opened for dtTimer.
                            if (emp != null && emp.AutoOpen != null &&
                                emp.AutoOpen.Readers.Any(reader => reader == rdrid) &&
                                TimezoneChecker.Instance.IsTimezoneNow(emp.AutoOpen.TimezoneID))
                            {
                                var outputs = DB.Instance.GetOutputPanelByGroup(emp.AutoOpen.OutputGroupID);
                                if (outputs != null)
                                {
                                    OpenOutputs(outputs, emp.AutoOpen.dtTimer, 2);
                                }
                            }
                            // This is remembered so that the HLX reader links further down are
                            // armed only for users flagged for HLX arming.
                            hlxArm = emp != null && emp.bHLXArm;
                            var readerInfo = DB.Instance.GetReaderById(result.IdReader);
                            // User counting needs four things: the user enabled for counting, the
                            // panel tracking current counts, the reader marked as a counter, and
                            // the panel's network loaded in dctNetworks. Only then is a status
                            // request queued for the user's slot on this panel.
                            if (emp != null && emp.bEnabledCount && pnl.BaseInfo.bCurrentUserCount && readerInfo.bCounter &&
                                dctNetworks.ContainsKey(pnl.BaseInfo.IdNetwork))
                            {
                                dctNetworks[pnl.BaseInfo.IdNetwork].AddRequestUserStatus(pnl.BaseInfo.IdHardware,
                                    new[] { DB.Instance.GetSlotUserById(emp.ID, pnl.BaseInfo.ID) }, true);
                            }
                            // Global antipassback runs only when the event's real time, shifted
                            // back by the panel's stored tick offset, is later than UP_TIME.
                            if (result.dtEventReal - new TimeSpan(pnl.BaseInfo.lTimespanTicks) > UP_TIME)
                            {
                                var antipassSlots = DB.Instance.CheckGlobalAnitpassback(result.IdReader, result.IdEmpNum);
                                // Slots whose network is not loaded in dctNetworks are skipped, so
                                // antipassback updates reach only live networks.
                                foreach (var slot in antipassSlots.Where(info => dctNetworks.ContainsKey(info.NetworkId)))
                                {
                                    // A Blocked value of 2 is logged as "enter" and any other
                                    // value as "exit". The slot itself is queued unchanged.
                                    RILCommonDebug.DBG(string.Concat("GlobalAntipass ", slot.NetworkId, "-", slot.PanelIdHardware, " ",
                                        result.tDesc, " ", slot.Blocked == 2 ? "enter" : "exit"), false);
                                    dctNetworks[slot.NetworkId].AddGlobalAntipass(slot);
                                }
                            }
                            // Visitor that reached its disabling area
                            if (emp != null && emp.UserDepartment.ID == DepartmentInfo.VisitorsId && emp.iVisitorEnableArea != 0)
                            {
                                // The visitor is disabled only when the reader of this event
                                // belongs to the visitor's configured disabling area.
                                var area = DB.Instance.GetAccessAreaByID(emp.iVisitorEnableArea);
                                var idReader = result.IdReader;
                                if (area.AreaReaders.Any(areaReader => areaReader.IdReader == idReader))
                                {
                                    switch (emp.eVisitorDisable)
                                    {
                                        case eVisitorDisable.ByAccessGroup:
                                            // The visitor is moved to access group 1000000 and
                                            // saved. This is the same group ID that the PIN-denied
                                            // branch below reports as Access_Denied_Disabled_User.
                                            emp.UserAccGrp = DB.Instance.GetAccessGrpById(1000000);
                                            DB.Instance.UpdateEmployee(emp);
                                            break;
                                        case eVisitorDisable.ByCards:
                                            // Every card of the visitor is updated one by one with
                                            // status 2.
                                            foreach (var userCard in emp.UserCards)
                                            {
                                                userCard.wStatus = 2;
                                                DB.Instance.UpdateCard(userCard);
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        // If the event must activate on the hlx.
                        if (result.iEventSubType == (int)eEventSubType.Access_GrantedByPC_1)
                        {
                            // Send an SystemStatusRemotePcActivationMessage to all the HLXs that choose 
                            // the specific door that is changed by the system.
                            var doorId = DB.Instance.GetReaderById(result.IdReader).IdDoor;

                            // Each HLX linked to the reader's door gets the success status
                            // message. Links whose HLX is not in dctHlxNetworks are skipped.
                            var links = DB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(doorId);

                            foreach (var link in links.Where(info => dctHlxNetworks.ContainsKey(info.HLXId)))
                            {
                                var network = dctHlxNetworks[link.HLXId];
                                var msgStatusHlx = new SystemStatusRemotePcActivationMessage(link.HLXId, network.Info.AuthCode.ToArray(), link.eRemoteActivation, 0/*0 stands for success*/);
                                // When the HLX network refuses the message, the timeout handler
                                // runs at once instead of waiting for a reply.
                                if (!network.AddMessage(msgStatusHlx))
                                {
                                    OnHlxTimeoutNow(network, new TimeOutNowEventArgs(msgStatusHlx));
                                }
                            }
                        }

                        if (hlxArm)
                        {
                            // This does the same fan-out as the PC-activation block, but the links
                            // are found by reader rather than by door.
                            var links = DB.Instance.GetHLXReaderRemoteActivationInfoLinkByReader(result.IdReader);
                            foreach (var link in links.Where(ra => dctHlxNetworks.ContainsKey(ra.HLXId)))
                            {
                                var network = dctHlxNetworks[link.HLXId];
                                var msgStatusHlx = new SystemStatusRemotePcActivationMessage(link.HLXId, network.Info.AuthCode.ToArray(), link.eRemoteActivation, 0/*0 stands for success*/);
                                if (!network.AddMessage(msgStatusHlx))
                                {
                                    OnHlxTimeoutNow(network, new TimeOutNowEventArgs(msgStatusHlx));
                                }
                            }
                        }

                        // Granted events use bCameraGranted to decide whether the camera acts.
                        if (result.ReaderInfo != null && result.ReaderInfo.iCamera != 0 && result.ReaderInfo.bCameraGranted)
                        {
                            switch (result.ReaderInfo.iCameraOption)
                            {
                                case 1: createSnapshot = true; break;
                                case 2: startRecording = true; break;
                            }
                        }
                        // The card returned here is the one later passed to TKInsertEvent.
                        card = CardNumber(ref result);
                        // The car-parking status goes out for every granted event, including those
                        // without a user, where emp is null.
                        SendCarParkingStatus(result, emp);
                        break;
                    // Door standard denies
                    case eEventCategory.Access_Denied:
                    case eEventCategory.Access_Denied_Card:
                    case eEventCategory.Access_Denied_RT_Pin:
                        // Car-parking denials carry a sub-group offset above CarParking_Denied.
                        // The offset is stored separately and the subtype is folded back. For
                        // example, CarParking_Denied + 2 gives wCarParkingSubGroup 2 and the
                        // subtype CarParking_Denied.
                        if (result.iEventSubType >= (int)eEventDetailsAccessDenied.CarParking_Denied)
                        {
                            result.wCarParkingSubGroup = (byte)(result.iEventSubType - (int)eEventDetailsAccessDenied.CarParking_Denied);
                            result.iEventSubType = (byte)eEventDetailsAccessDenied.CarParking_Denied;
                        }
                        // Without reader info no card or PIN is decoded, and the denied event is
                        // stored with only the fields set above.
                        if (result.ReaderInfo != null)
                        {
                            // Rule B applies when the reader is a rule-type reader and any format
                            // of any of its reader formats has a description containing "B".
                            var isRuleB = result.ReaderInfo.IsRuleType &&
                                          result.ReaderInfo.ReaderFormats.SelectMany(rf => rf.Formats).Any(f => f.tDesc.Contains("B"));
                            switch ((eEventDetailsAccessDenied)result.iEventSubType)
                            {
                                case eEventDetailsAccessDenied.NoCardEntry:
                                case eEventDetailsAccessDenied.NoCardExit:
                                    switch ((eEventCategory)result.iEventType)
                                    {
                                        case eEventCategory.Access_Denied:
                                        case eEventCategory.Access_Denied_Card:
                                            // The last argument tells the decoder whether this was
                                            // an entry, which is true only for NoCardEntry.
                                            card = EventDesc(evnt, result.ReaderInfo, false, isRuleB,
                                                result.iEventSubType == (int)eEventDetailsAccessDenied.NoCardEntry);
                                            // A card with neither a positive card code nor a
                                            // positive site code aborts the whole event. Nothing
                                            // is inserted and null is returned.
                                            if (card.iCardCode <= 0 && card.iSiteCode <= 0)
                                            {
                                                return null;
                                            }
                                            result.iCardCode = card.iCardCode;
                                            result.iSiteCode = card.iSiteCode;
                                            result.tFullName = Strings.strCard + ": " + card.tDesc;
                                            // card is replaced by the stored card for these codes.
                                            // A positive IdEmpNum links the event to that
                                            // employee's name.
                                            card = DB.Instance.GetCardByCodes(card.iCardCode, card.iSiteCode, card.eCardType);
                                            if (card.IdEmpNum > 0)
                                            {
                                                result.IdEmpNum = card.IdEmpNum;
                                                emp = DB.Instance.GetEmployeeByNumber(card.IdEmpNum, false);
                                                EventUserUnknown(ref result, card, emp);
                                                result.tFullName = emp.tLastName + " " + emp.tFirstName;
                                            }
                                            break;
                                        case eEventCategory.Access_Denied_RT_Pin:
                                            var pin = PINCode(evnt);
                                            result.tFullName = Strings.strPINCode + ": " + pin;
                                            // The PIN text is shown first and replaced by the
                                            // user's name only when a user with a positive ID owns
                                            // the PIN.
                                            if (!string.IsNullOrEmpty(pin))
                                            {
                                                emp = DB.Instance.GetEmployeeByPIN(pin);
                                                if (emp.ID > 0)
                                                {
                                                    result.IdEmpNum = emp.ID;
                                                    result.tFullName = emp.tLastName + " " + emp.tFirstName;
                                                    // A user in access group 1000000 has the event
                                                    // recategorised as Access_Denied_Disabled_User with
                                                    // subtype 25. Other users get subtype 254.
                                                    if (emp.UserAccGrp.ID == 1000000)
                                                    {
                                                        result.iEventType = (byte)eEventCategory.Access_Denied_Disabled_User;
                                                        result.iEventSubType = 25;
                                                    }
                                                    else
                                                    {
                                                        result.iEventSubType = 254;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case eEventDetailsAccessDenied.Noaccx_Level:
                                case eEventDetailsAccessDenied.Noacc_Timezone:
                                case eEventDetailsAccessDenied.Noacc_Antipas:
                                case eEventDetailsAccessDenied.Noacc_Holiday:
                                case eEventDetailsAccessDenied.ID_Denial:
                                case eEventDetailsAccessDenied.Upload_Loc_Down:
                                case eEventDetailsAccessDenied.Upload_Loc_Up:
                                case eEventDetailsAccessDenied.Test_Access:
                                case eEventDetailsAccessDenied.RequestToExitButton_Denied:
                                case eEventDetailsAccessDenied.CarParking_Denied:
                                    // The user found here is not kept, so emp stays null for these
                                    // denials when TKInsertEvent runs.
                                    EventUser(ref result, evnt, pnl.BaseInfo.ID, false);
                                    FullAreaParkingDescription(ref result);
                                    CardNumber(ref result);
                                    break;
                                case eEventDetailsAccessDenied.Open_request_entry:
                                    // This is an entry request. It decodes the card with true as
                                    // the third argument, unlike the no-card branch.
                                    var entryCard = EventDesc(evnt, result.ReaderInfo, true, isRuleB, true);
                                    result.iCardCode = entryCard.iCardCode;
                                    result.iSiteCode = entryCard.iSiteCode;
                                    result.tFullName = Strings.strCard + ": " + entryCard.tDesc;
                                    break;
                                case eEventDetailsAccessDenied.Open_request_ext:
                                    // This matches the entry request but passes false as the entry
                                    // argument.
                                    var exitCard = EventDesc(evnt, result.ReaderInfo, true, isRuleB, false);
                                    result.iCardCode = exitCard.iCardCode;
                                    result.iSiteCode = exitCard.iSiteCode;
                                    result.tFullName = Strings.strCard + ": " + exitCard.tDesc;
                                    break;
                            }
                        }
                        // A recategorised disabled-user denial uses bCameraRecorded. All other
                        // denials use bCameraDenied.
                        if (result.ReaderInfo != null && result.ReaderInfo.iCamera != 0 &&
                            (result.iEventType == (int)eEventCategory.Access_Denied_Disabled_User && result.ReaderInfo.bCameraRecorded ||
                             result.iEventType != (int)eEventCategory.Access_Denied_Disabled_User && result.ReaderInfo.bCameraDenied))
                        {
                            switch (result.ReaderInfo.iCameraOption)
                            {
                                case 1: createSnapshot = true; break;
                                case 2: startRecording = true; break;
                            }
                        }
                        break;
                    // Relay Events
                    case eEventCategory.Relay_In_Alarm:
                        // The low four bits of the source byte select the door slot on this panel.
                        // For example, source 0x23 gives slot 3.
                        result.Door = DB.Instance.GetDoorBySlot((byte)(result.iEventSource & 15), pnl.BaseInfo.ID);
                        result.DoorWarnings = DB.Instance.GetDoorWarningByDoor(result.Door.ID);
                        switch (result.Door.iCameraOption)
                        {
                            case 1:
                                // For option 1 a snapshot is taken only if at least one of the
                                // door's warnings has popups enabled. Recording does not depend on
                                // the warnings.
                                if (result.DoorWarnings.Any(info => info.bPopupEnabled)) createSnapshot = true;
                                break;
                            case 2: startRecording = true; break;
                        }
                        saveEventsNeeded = true;
                        break;
                    // Input and Output Events
                    case eEventCategory.Input_Fault:
                    case eEventCategory.Input_Restore:
                        // The input slot comes from the source byte. Events for slots that the
                        // panel does not list are ignored.
                        var inpnum = EventPanelInfo.InputSlotByEventSource(evnt[7]);
                        if (pnl.Inputs.Any(info => info.iRelaySlot == inpnum))
                        {
                            var inp = (InOutInfo)pnl.Inputs.First(info => info.iRelaySlot == inpnum).Clone();
                            // Fault gives status 1 and restore gives status 0, on the clone that
                            // is handed to OnInputStatusChanged.
                            inp.wStatus = (byte)(result.iEventType == (int)eEventCategory.Input_Fault ? 1 : 0);
                            OnInputStatusChanged(pnl, inp);
                        }
                        break;
                    case eEventCategory.Relay_Low:
                    case eEventCategory.Relay_High:
                        // The output slot comes from the source byte in the same way as input
                        // slots.
                        var outnum = EventPanelInfo.OutputSlotByEventSource(evnt[7]);
                        if (pnl.Outputs.Any(info => info.iRelaySlot == outnum))
                        {
                            var outp = (InOutInfo)pnl.Outputs.First(info => info.iRelaySlot == outnum).Clone();
                            outp.wStatus = (byte)(result.iEventType == (int)eEventCategory.Relay_Low ? 1 : 0);
                        }
                        break;
                }

                // The subtype is always cast to the access-denied detail enum for the log,
                // whatever the category.
                RILCommonDebug.DBG(string.Concat((eEventCategory)result.iEventType, " ", (eEventDetailsAccessDenied)result.iEventSubType, " ", result.tDesc), false);

                // The object returned by InsertEvent replaces result. Everything below, including
                // the return value, uses it.
                result = DB.Instance.InsertEvent(result);

                // This switch reads the category after any recategorisation by the denied branch.
                switch ((eEventCategory)result.iEventType)
                {
                    case eEventCategory.Access_Granted:
                    case eEventCategory.Access_Granted_for_RT_PIN:
                    case eEventCategory.Access_Granted_AndDisableAlarm:
                    case eEventCategory.Access_Denied:
                    case eEventCategory.Access_Denied_Card:
                    case eEventCategory.Access_Denied_RT_Pin:
                        // Access events are mirrored to the TK store only while its sync reports
                        // ready. Otherwise they are not queued here.
                        if (tksSync.IsReadyToSync)
                        {
                            DB.Instance.TKInsertEvent(result, emp, card);
                        }
                        break;
                }

                // Alert (create snapshot) in popup view and start world recording
                if (createSnapshot || startRecording)
                {
                    // This runs after the insert, so any snapshot and camera ID are set on the
                    // stored object just before it is fired to clients.
                    CreatesnapOrStartRecord(result, createSnapshot, startRecording);
                }

                // Fire the events to the clients
                if (result.iEventType >= (int)eEventCategory.Upload_Car_ALPR &&
                    result.iEventType <= (int)eEventCategory.Upload_Car_SensorEntry)
                {
                    srvRemoting.FireAccessEvent(AC215Commands.LogEventResponse, result);
                }
                else if (result.iEventType >= (int)eEventCategory.Access_Granted &&
                         result.iEventType <= (int)eEventCategory.Intern_allarm_removed)
                {
                    srvRemoting.FireAccessEvent(AC215Commands.LogEventResponse, result);
                    // Only these subtypes of the access range request a save. Other access events
                    // are fired without one.
                    switch (result.iEventSubType)
                    {
                        case (int)eEventSubType.Access_Granted_Exit:
                        case (int)eEventSubType.Access_Granted_Entry:
                        case (int)eEventSubType.Access_Granted_ArmedReader_Open:
                        case (int)eEventSubType.Access_Granted_With_In_Time_Table:
                        case (int)eEventSubType.Input_Fault:
                        case (int)eEventSubType.Input_Restore:
                        case (int)eEventSubType.Input_Alarm:
                        case (int)eEventSubType.Access_GrantedByPC_2:
                            saveEventsNeeded = true;
                            break;
                    }
                }
                else if (result.iEventType == (int)eEventCategory.AlarmEntry)
                {
                    // Panel links for the alarm are attached before AlarmEventHandle receives the
                    // event.
                    result.LinksInfo = DB.Instance.GetLinkPanelByAlarmEvent(result);
                    switch ((eLinkEventCarparking)result.iEventSubType)
                    {
                        case eLinkEventCarparking.Enter_with_permit:
                        case eLinkEventCarparking.Fixed_car_entry:
                        case eLinkEventCarparking.Exit_with_permit:
                            // For permit and fixed entries a positive source byte is read as a
                            // car-parking group ID, and that group's description is appended.
                            if (result.iEventSource > 0) result.tDesc = result.tDesc + " " + DB.Instance.GetUserGroupCarParkingById(result.iEventSource).tDesc;
                            break;
                    }
                    AlarmEventHandle(pnl, result);
                }
                else
                {
                    // Every category outside the ranges above goes to clients as a polling event
                    // rather than an access event.
                    srvRemoting.FirePoolingEvent(AC215Commands.LogEventResponse, result);
                }

                // The save is requested by door-open, alarm-entry and relay-alarm events, or by
                // the listed access subtypes.
                if (saveEventsNeeded)
                    DB.Instance.SaveEvents();

                return result;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves the camera for the event and takes a snapshot and/or starts recording. Access
        /// and car-upload categories use the reader's camera settings, Relay_In_Alarm uses the
        /// door's, and any other category finds no camera and does nothing. Exceptions are logged
        /// and swallowed, so SendEvent still fires the event.
        /// </summary>
        private void CreatesnapOrStartRecord(EventPanelInfo evnt_pnl, bool createsnap, bool startrecord)
        {
            try
            {
                BaseEntityInfo camera = null;
                // When no branch matches, this default value stays unused because camera stays
                // null.
                DateTime dtVitraxRecording = new DateTime();
                if (evnt_pnl.iEventType >= (int)eEventCategory.Access_Granted &&
                    evnt_pnl.iEventType <= (int)eEventCategory.Intern_allarm_removed ||
                    evnt_pnl.iEventType >= (int)eEventCategory.Upload_Car_ALPR &&
                    evnt_pnl.iEventType <= (int)eEventCategory.Upload_Car_SensorEntry)
                {
                    // Relies on ReaderInfo being set. When it is null, the resulting exception is
                    // caught below and neither a snapshot nor a recording happens.
                    camera = DB.Instance.GetCameraByTypeAndID(evnt_pnl.ReaderInfo.eCameraType, evnt_pnl.ReaderInfo.iCamera);
                    dtVitraxRecording = evnt_pnl.ReaderInfo.dtVitraxRecording;
                }
                else if (evnt_pnl.iEventType == (int)eEventCategory.Relay_In_Alarm)
                {
                    camera = DB.Instance.GetCameraByTypeAndID(evnt_pnl.Door.eCameraType, evnt_pnl.Door.iCamera);
                    dtVitraxRecording = evnt_pnl.Door.dtVitraxRecording;
                }

                if (camera != null)
                {
                    // Alert (create snapshot) in popup view and start world recording
                    if (createsnap)
                    {
                        // CameraId is set only when a snapshot object comes back, so clients see a
                        // camera ID only together with a snapshot.
                        evnt_pnl.CameraSnapshot = CreateSnapshot(evnt_pnl, camera);
                        if (evnt_pnl.CameraSnapshot != null)
                        {
                            evnt_pnl.CameraId = camera.ID;
                        }
                    }

                    if (startrecord)
                    {
                        // Recording starts regardless of whether the snapshot succeeded, using the
                        // recording time configured on the reader or door.
                        StartRecording(camera, dtVitraxRecording);
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
