/*
 * Keeps the server's in-memory state and the TK tables in line with entity change notifications,
 * then passes each notification on through srvRemoting. A single handler switches on the entity
 * type, and usually on the action as well. It updates the cached car-park areas in dctCarParkings,
 * the HLX panel networks in dctHlxNetworks, the camera servers in dctVitrax, and the HikVision,
 * Dahua and LuxLpr camera lists. For access groups, departments, employees, cards, readers and
 * panels, it mirrors the change into the TK tables, but only while tksSync reports it is ready.
 * Car-park changes also persist counters through DB.Instance and send "area full" messages. Any
 * exception is logged and swallowed, so a failure stops both the rest of the local update and the
 * forwarding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// Handles one EntitiesChanged notification. args.Type picks the branch, args.Action picks
        /// NEW, UPD or DELETE, and args.entArr carries the affected entities. Many branches skip
        /// their work when args.Hidden is set, but the notification is still forwarded at the end.
        /// Entities are cast straight to the type each branch expects, so an entry of the wrong
        /// type throws and ends up in the catch below.
        /// </summary>
        private void OnEntitiesChanged(object sender, EntitiesChangedEventArgs args)
        {
            try
            {
                // Logs the action, type and descriptions of every notification before any
                // handling, so the log shows the event even if a later step throws.
                RILCommonDebug.DBG("OnEntitiesChanged " + args.Action + ' ' + args.Type + ' ' + args.Descriptions, false);

                switch (args.Type)
                {
                    // Access areas feed the car-park cache. Only areas with IsParking set belong
                    // in dctCarParkings, keyed by area ID.
                    case EntityType.ACCESS_AREA:
                        if (!args.Hidden)
                        {
                            switch (args.Action)
                            {
                                case EntityAction.NEW:
                                    // Adds only new areas that are parkings and not already
                                    // cached. A duplicate ID in the cache is skipped, so the
                                    // cached object and its counters are not overwritten.
                                    foreach (var acc in args.entArr.Cast<AccAreaInfo>().Where(acc => acc.IsParking && !dctCarParkings.ContainsKey(acc.ID)))
                                    {
                                        dctCarParkings.Add(acc.ID, acc);
                                        // Announces the newly tracked area's full state straight
                                        // away, using the counters the incoming object carries.
                                        SendFullAreaStatus(acc);
                                    }
                                    break;

                                case EntityAction.DELETE:
                                    // Only cached areas need cleanup. Deleting an area that was
                                    // never a parking produces no messages.
                                    foreach (AccAreaInfo acc in args.entArr.Cast<AccAreaInfo>().Where(acc => dctCarParkings.ContainsKey(acc.ID)))
                                    {
                                        // Before the area is dropped, each of its user-group
                                        // counters is zeroed and a "not full" message is sent for
                                        // that group's ID. Then a message with ID 0 is sent, the
                                        // same ID the area-counter case uses for the area as a
                                        // whole. This ensures no group or area is left flagged as
                                        // full after the area is gone.
                                        if (dctCarParkings[acc.ID].UserGroupCarParkings != null)
                                        {
                                            foreach (UserGroupCarParkingInfo userGroup in dctCarParkings[acc.ID].UserGroupCarParkings)
                                            {
                                                userGroup.iCarParkingCurrCount = 0;
                                                SendFullAreaMessage(dctCarParkings[acc.ID], (byte)userGroup.ID, false);
                                            }
                                        }
                                        SendFullAreaMessage(dctCarParkings[acc.ID], 0, false);
                                        // The entry is removed only after all the messages above
                                        // are sent, because they read the cached object through
                                        // dctCarParkings[acc.ID].
                                        dctCarParkings.Remove(acc.ID);
                                    }
                                    break;

                                // An update can turn an area into a parking, change a cached
                                // parking, or turn a parking back into an ordinary area. Each
                                // entry is routed to one of these three paths.
                                case EntityAction.UPD:
                                    foreach (AccAreaInfo acc in args.entArr.Cast<AccAreaInfo>())
                                    {
                                        if (acc.IsParking)
                                        {
                                            int iCurrCount;
                                            bool bCarparkingByGroup;
                                            // An area that becomes a parking starts from zero. Its
                                            // area counter and every group counter are reset and
                                            // persisted before the area is added to the cache.
                                            if (!dctCarParkings.ContainsKey(acc.ID))
                                            {
                                                acc.iCarParkingCurrCounter = 0;
                                                if (acc.UserGroupCarParkings != null)
                                                {
                                                    foreach (UserGroupCarParkingInfo userGroup in acc.UserGroupCarParkings)
                                                        userGroup.iCarParkingCurrCount = 0;
                                                }
                                                DB.Instance.UpdateAccessArea(acc, true);
                                                DB.Instance.UpdateAccessAreaCounter(acc, true);
                                                dctCarParkings.Add(acc.ID, acc);
                                            }
                                            else
                                            {
                                                // The live counter and the by-group mode are read
                                                // from the cached object before it is replaced. The
                                                // incoming object then takes the cache slot but
                                                // keeps the running count. Example: if the cache
                                                // held 7 cars, the updated area still shows 7.
                                                iCurrCount = dctCarParkings[acc.ID].iCarParkingCurrCounter;
                                                bCarparkingByGroup = dctCarParkings[acc.ID].bCarParkingByGroup;
                                                dctCarParkings[acc.ID] = acc;
                                                dctCarParkings[acc.ID].iCarParkingCurrCounter = iCurrCount;
                                                // When the area switches between counting per user
                                                // group and counting as a whole, the old counts no
                                                // longer apply. The area counter and every group
                                                // counter are reset to 0 and persisted, each group
                                                // gets a "not full" message, and the area record and
                                                // counter are saved.
                                                if (bCarparkingByGroup != dctCarParkings[acc.ID].bCarParkingByGroup)
                                                {
                                                    dctCarParkings[acc.ID].iCarParkingCurrCounter = 0;
                                                    if (dctCarParkings[acc.ID].UserGroupCarParkings != null)
                                                    {
                                                        foreach (UserGroupCarParkingInfo userGroup in dctCarParkings[acc.ID].UserGroupCarParkings)
                                                        {
                                                            userGroup.iCarParkingCurrCount = 0;
                                                            DB.Instance.UpdateUserGroupCarParkingCounter(userGroup, true);
                                                            SendFullAreaMessage(dctCarParkings[acc.ID], (byte)userGroup.ID, false);
                                                        }
                                                    }
                                                    DB.Instance.UpdateAccessArea(dctCarParkings[acc.ID], true);
                                                    DB.Instance.UpdateAccessAreaCounter(dctCarParkings[acc.ID], true);
                                                }
                                            }
                                            // A lowered capacity clamps the count. Example: with 7
                                            // cars counted and the maximum changed to 5, the
                                            // counter is set to 5 and persisted, so it never
                                            // exceeds the maximum.
                                            if (dctCarParkings[acc.ID].iCarParkingCurrCounter > dctCarParkings[acc.ID].iCarParkingMaxCounter)
                                            {
                                                dctCarParkings[acc.ID].iCarParkingCurrCounter = dctCarParkings[acc.ID].iCarParkingMaxCounter;
                                                DB.Instance.UpdateAccessAreaCounter(dctCarParkings[acc.ID], true);
                                            }
                                            // Sends the area's full status after any of the paths
                                            // above, so clients see the result of the reset or
                                            // clamp.
                                            SendFullAreaStatus(dctCarParkings[acc.ID]);
                                        }
                                        else
                                        {
                                            // The area is no longer a parking. If it was cached,
                                            // it is released the same way as a delete: group
                                            // counters zeroed, "not full" sent per group and for
                                            // ID 0, then removed from the cache.
                                            if (dctCarParkings.ContainsKey(acc.ID))
                                            {
                                                if (dctCarParkings[acc.ID].UserGroupCarParkings != null)
                                                {
                                                    foreach (UserGroupCarParkingInfo userGroup in dctCarParkings[acc.ID].UserGroupCarParkings)
                                                    {
                                                        userGroup.iCarParkingCurrCount = 0;
                                                        SendFullAreaMessage(dctCarParkings[acc.ID], (byte)userGroup.ID, false);
                                                    }
                                                }
                                                SendFullAreaMessage(dctCarParkings[acc.ID], 0, false);
                                                dctCarParkings.Remove(acc.ID);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        break;

                    // A counter change for a parking area. A cached area takes the new current
                    // count and persists it. An uncached one is loaded from the database and
                    // added, so its stored counter is used instead of the incoming one.
                    case EntityType.ACCESS_AREA_COUNTER:
                        if (!args.Hidden)
                        {
                            foreach (AccAreaInfo acc in args.entArr.Cast<AccAreaInfo>().Where(acc => acc.IsParking))
                            {
                                if (dctCarParkings.ContainsKey(acc.ID))
                                {
                                    dctCarParkings[acc.ID].iCarParkingCurrCounter = acc.iCarParkingCurrCounter;
                                    DB.Instance.UpdateAccessAreaCounter(dctCarParkings[acc.ID], true);
                                }
                                else
                                    dctCarParkings.Add(acc.ID, DB.Instance.GetAccessAreaByID(acc.ID));
                                // The full flag is current >= maximum. Example: 50 of 50 sends
                                // true and 49 of 50 sends false. ID 0 addresses the area as a
                                // whole.
                                SendFullAreaMessage(dctCarParkings[acc.ID], 0, dctCarParkings[acc.ID].iCarParkingCurrCounter >= dctCarParkings[acc.ID].iCarParkingMaxCounter);
                            }
                        }
                        break;

                    case EntityType.ACCESS_GROUP:
                        // Access groups are only mirrored into the TK tables while tksSync is
                        // ready. Changes arriving at other times update nothing here and are only
                        // forwarded.
                        if (tksSync.IsReadyToSync)
                        {
                            foreach (BaseEntityInfo eInfo in args.entArr)
                            {
                                switch (args.Action)
                                {
                                    case EntityAction.DELETE:
                                        DB.Instance.TKDeleteAccGrp(eInfo.ID);
                                        break;

                                    case EntityAction.NEW:
                                        DB.Instance.TKInsertAccGrp(eInfo);
                                        break;

                                    case EntityAction.UPD:
                                        DB.Instance.TKUpdateAccGrp(eInfo);
                                        break;
                                }
                            }
                        }
                        break;

                    // Camera changes go to the camera server that owns the camera, found through
                    // ServerVitraxId. Cameras whose server is not in dctVitrax are ignored.
                    case EntityType.CAMERA_VITRAX:
                        foreach (BaseEntityInfo eInfo in args.entArr)
                        {
                            if (dctVitrax.ContainsKey(((CameraViTraxInfo)eInfo).ServerVitraxId))
                            {
                                VitraxServerObject vSo = dctVitrax[((CameraViTraxInfo)eInfo).ServerVitraxId];
                                switch (args.Action)
                                {
                                    case EntityAction.DELETE:
                                        CameraViTraxInfo cInfoDel = (CameraViTraxInfo)eInfo;
                                        vSo.DeleteCameraInfo(eInfo.ID);
                                        // The LuxLpr entry is removed only for a deleted camera
                                        // that had LPR enabled, and added only for a new camera
                                        // that has it enabled.
                                        if (cInfoDel.bLPREnabled)
                                            RemoveLuxLpr(cInfoDel.ID);
                                        break;

                                    case EntityAction.NEW:
                                        CameraViTraxInfo cInfoNew = (CameraViTraxInfo)eInfo;
                                        vSo.InsertCameraInfo(cInfoNew);
                                        if (cInfoNew.bLPREnabled)
                                            AddLuxLpr(cInfoNew);
                                        break;

                                    case EntityAction.UPD:
                                        CameraViTraxInfo cInfoUpd = (CameraViTraxInfo)eInfo;
                                        vSo.UpdateCameraInfo(cInfoUpd);
                                        // On update, UpdateLuxLpr is called whatever the value of
                                        // bLPREnabled, so enabling or disabling LPR on an existing
                                        // camera goes through that method.
                                        UpdateLuxLpr(cInfoUpd);
                                        break;
                                }
                            }
                        }
                        break;

                    case EntityType.DEPARTMENT:
                        if (tksSync.IsReadyToSync)
                        {
                            foreach (BaseEntityInfo eInfo in args.entArr)
                            {
                                switch (args.Action)
                                {
                                    case EntityAction.DELETE:
                                        DB.Instance.TKDeleteDepartment(eInfo.ID);
                                        break;

                                    case EntityAction.NEW:
                                        DB.Instance.TKInsertDepartment(eInfo);
                                        break;

                                    case EntityAction.UPD:
                                        DB.Instance.TKUpdateDepartment(eInfo);
                                        break;
                                }
                            }
                        }
                        break;

                    case EntityType.EMPLOYEE:
                        if (tksSync.IsReadyToSync)
                        {
                            foreach (BaseEntityInfo eInfo in args.entArr)
                            {
                                switch (args.Action)
                                {
                                    case EntityAction.DELETE:
                                        // Employees are removed from the TK tables by
                                        // EmpNumCompany, not by entity ID, unlike the other TK
                                        // deletes in this method.
                                        DB.Instance.TKDeleteATUser(((EmployeeInfo)eInfo).EmpNumCompany);
                                        break;

                                    case EntityAction.NEW:
                                        DB.Instance.TKInsertATUser((EmployeeInfo)eInfo);
                                        break;

                                    case EntityAction.UPD:
                                        DB.Instance.TKUpdateATUser((EmployeeInfo)eInfo);
                                        break;
                                }
                            }
                        }
                        break;

                    case EntityType.EMPLOYEECARD:
                        if (tksSync.IsReadyToSync)
                        {
                            foreach (BaseEntityInfo eInfo in args.entArr)
                            {
                                switch (args.Action)
                                {
                                    case EntityAction.DELETE:
                                        DB.Instance.TKDeleteATCard(eInfo.ID);
                                        break;

                                    case EntityAction.NEW:
                                        ((CardInfo)eInfo).IdEmpNum = ((CardInfo)eInfo).IdEmpNum > 0 ? DB.Instance.GetEmployeeByNumber(((CardInfo)eInfo).IdEmpNum, false).EmpNumCompany : 0;
                                        DB.Instance.TKInsertATCard((CardInfo)eInfo);
                                        break;

                                    case EntityAction.UPD:
                                        ((CardInfo)eInfo).IdEmpNum = ((CardInfo)eInfo).IdEmpNum > 0 ? DB.Instance.GetEmployeeByNumber(((CardInfo)eInfo).IdEmpNum, false).EmpNumCompany : 0;
                                        DB.Instance.TKUpdateATCard((CardInfo)eInfo);
                                        break;
                                }
                            }
                        }
                        break;

                    case EntityType.EXTRA_ACTION:
                        // Replaces the stored set of extra actions with the entries of this
                        // notification, whatever the action or the Hidden flag.
                        infNextExtraActions = args.entArr.Cast<ExtraActionInfo>().ToArray();
                        break;

                    case EntityType.HIK_VISION_CAMERAS:
                        // HikVision cameras are handled only when bHaspExists is set. Without it,
                        // the change is just forwarded.
                        if (bHaspExists)
                            switch (args.Action)
                            {
                                case EntityAction.NEW:
                                    foreach (BaseEntityInfo info in args.entArr)
                                    {
                                        var eInfo = (HikVisionCameraInfo)info;
                                        AddHikVisionCamera(eInfo);
                                    }
                                    break;
                                case EntityAction.DELETE:
                                    // Only the delete path skips null entries. On the new and
                                    // update paths, a null entry throws when its ID is read.
                                    foreach (BaseEntityInfo info in args.entArr.Where(info => info != null))
                                    {
                                        var eInfo = (HikVisionCameraInfo)info;
                                        RemoveHikVisionCamera(eInfo.ID);
                                    }
                                    break;
                                case EntityAction.UPD:
                                    foreach (BaseEntityInfo info in args.entArr)
                                    {
                                        var eInfo = (HikVisionCameraInfo)info;
                                        // An update is a remove followed by an add under the same
                                        // ID, so the camera is rebuilt from the new settings.
                                        RemoveHikVisionCamera(eInfo.ID);
                                        AddHikVisionCamera(eInfo);
                                    }
                                    break;
                            }
                        break;

                    case EntityType.DAHUA_CAMERAS:
                        // Unlike HikVision, Dahua camera changes are not gated by bHaspExists.
                        switch (args.Action)
                        {
                            case EntityAction.NEW:
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var dInfo = (DahuaCameraInfo)info;
                                    AddDahuaCamera(dInfo);
                                }
                                break;

                            case EntityAction.DELETE:
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var dInfo = (DahuaCameraInfo)info;
                                    RemoveDahuaCamera(dInfo.ID);
                                }
                                break;

                            case EntityAction.UPD:
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var dInfo = (DahuaCameraInfo)info;
                                    UpdateDahuaCameras(dInfo);
                                }
                                break;
                        }
                        break;

                    // Person-number mappings need no local handling. They are still forwarded
                    // below.
                    case EntityType.DAHUAPERSONNUMBERMAPPING:
                        break;

                    case EntityType.HLX_ACLINK:
                        // Only the first entry is read. The link is applied only if its HLX panel
                        // already has a network.
                        var hLXAC = (HLXACLinkInfo)args.entArr[0];
                        if (dctHlxNetworks.ContainsKey(hLXAC.HLXPanelId))
                        {
                            HlxNetwork nwk = dctHlxNetworks[hLXAC.HLXPanelId];
                            switch (args.Action)
                            {
                                case EntityAction.NEW:
                                // New and updated links both go through AddLink.
                                case EntityAction.UPD:
                                    nwk.AddLink(hLXAC);
                                    break;

                                case EntityAction.DELETE:
                                    nwk.DeleteLink(hLXAC.ID);
                                    break;
                            }
                        }
                        break;

                    case EntityType.HLX_AUTO_ARMING:
                        if (!args.Hidden)
                        {
                            var lst = new List<int>();
                            // Rebuilds each affected panel's auto-arming table once from the
                            // database. Because Where runs lazily, the lst.Contains check sees the
                            // panel IDs added in earlier iterations. Example: three entries for
                            // panel 4 cause a single reload for panel 4.
                            foreach (HlxAutoArmingInfo aa in args.entArr.Cast<HlxAutoArmingInfo>().Where(aa => dctHlxNetworks.ContainsKey(aa.PanelId) && !lst.Contains(aa.PanelId)))
                            {
                                // Panels that are not HLX20PanelInfo are cast to HLX40PanelInfo.
                                // The same split between the two panel models is used in every HLX
                                // settings case below.
                                if (dctHlxNetworks[aa.PanelId].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[aa.PanelId].Info).securityInfo.autoArming.SetValues(DB.Instance.GetHlxAutoArmingInfos(aa.PanelId));
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[aa.PanelId].Info).securityInfo.autoArming.SetValues(DB.Instance.GetHlxAutoArmingInfos(aa.PanelId));
                                lst.Add(aa.PanelId);
                            }
                        }
                        break;

                    case EntityType.HLX_AUTO_SETTINGS:
                        if (!args.Hidden)
                        {
                            // This and the following HLX settings cases each read only the first
                            // entry. The entry's ID is the panel ID, and its object replaces the
                            // matching section of the cached panel info.
                            var info = (HlxAutomationSettingsInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                dctHlxNetworks[info.ID].Info.autoSettingsInfo = info;
                        }
                        break;

                    case EntityType.HLX_CENTRAL_STATION:
                        if (!args.Hidden)
                        {
                            var info = (HlxCentralStationInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.CentralStation = info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.CentralStation = info;
                        }
                        break;

                    case EntityType.HLX_COMMUNICATION:
                        if (!args.Hidden)
                        {
                            var info = (AbstractHlxCommunicationInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).commInfo = (HlxCommunicationInfo<HlxMiscellaneousInfo>)info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).commInfo = (HlxCommunicationInfo<HlxMiscellaneous40Info>)info;
                        }
                        break;

                    case EntityType.HLX_DELAYS:
                        if (!args.Hidden)
                        {
                            var info = (HlxDelaysInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.delaysInfo = (HlxDelays20Info)info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.delaysInfo = (HlxDelays40Info)info;
                        }
                        break;

                    case EntityType.HLX_ENROLLMENT:
                        if (!args.Hidden)
                        {
                            var info = (HlxEnrollmentInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).enrollmentInfo = (Enrollment20Info)info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).enrollmentInfo = (Enrollment40Info)info;
                        }
                        break;

                    case EntityType.HLX_EXTENDED_OPTION:
                        if (!args.Hidden)
                        {
                            var info = (HlxExtendedOptionInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.ExtendedOption = info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.ExtendedOption = info;
                        }
                        break;

                    case EntityType.HLX_GENERAL_SECURITY:
                        if (!args.Hidden)
                        {
                            var info = (HlxGeneralSecurityInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.GeneralSecurity = (HlxGeneralSecurity20Info)info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.GeneralSecurity = info;
                        }
                        break;

                    case EntityType.HLX_GPRS:
                        if (!args.Hidden)
                        {
                            var info = (HlxGprsInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.GPRSSettings = info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.GPRSSettings = info;
                        }
                        break;

                    case EntityType.HLX_MESSAGE:
                        if (!args.Hidden)
                        {
                            var info = (HlxMessageInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                dctHlxNetworks[info.ID].Info.messageInfo = info;
                        }
                        break;

                    case EntityType.HLX_MISCELLANEOUS:
                        if (!args.Hidden)
                        {
                            var info = (HlxMiscellaneousInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.Miscellaneous = info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.Miscellaneous = (HlxMiscellaneous40Info)info;
                        }
                        break;

                    case EntityType.HLX_PANEL:
                        if (!args.Hidden)
                        {
                            var info = (AbstractHlxPanelInfo)args.entArr[0];
                            switch (args.Action)
                            {
                                case EntityAction.NEW:
                                    // A new panel gets a network and starts polling only if its ID
                                    // is not yet in dctHlxNetworks, so a repeated NEW does not
                                    // create a second network.
                                    if (!dctHlxNetworks.ContainsKey(info.ID))
                                    {
                                        HlxNetwork nw = AddHlxNetwork(info);
                                        nw.StartPooling();
                                        RenewServerStatus();
                                    }
                                    break;

                                case EntityAction.UPD:
                                    if (dctHlxNetworks.ContainsKey(info.ID))
                                    {
                                        // An update stops polling, swaps in the new panel info and
                                        // restarts polling, so polling always runs on the current
                                        // settings.
                                        dctHlxNetworks[info.ID].StopPooling(true);
                                        dctHlxNetworks[info.ID].Info = info;
                                        dctHlxNetworks[info.ID].StartPooling();
                                    }
                                    break;

                                case EntityAction.DELETE:
                                    RemoveHlxNetwork(info.ID);
                                    RenewServerStatus();
                                    break;
                            }
                            // The system status is sent after any panel action, including a NEW
                            // for an existing ID or an UPD for an unknown one.
                            SendSystemStatus();
                        }
                        break;

                    case EntityType.HLX_PRIVATE_REPORTING:
                        if (!args.Hidden)
                        {
                            var info = (HlxPrivateReportingInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.PrivateReporting = info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).commInfo.PrivateReporting = info;
                        }
                        break;

                    case EntityType.HLX_SECURITY:
                        if (!args.Hidden)
                        {
                            var info = (AbstractHlxSecurityInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo = (HlxSecurity20Info)info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo = (HlxSecurity40Info)info;
                        }
                        break;

                    case EntityType.HLX_SIRENS:
                        if (!args.Hidden)
                        {
                            var info = (HlxSirensInfo)args.entArr[0];
                            if (dctHlxNetworks.ContainsKey(info.ID))
                                if (dctHlxNetworks[info.ID].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.sirens = info;
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[info.ID].Info).securityInfo.sirens = info;
                        }
                        break;

                    case EntityType.HLX_ZONE:
                        if (!args.Hidden)
                        {
                            // Reloads the zone table once per affected panel, using the same lazy
                            // deduplication as auto-arming. The number passed to the database call
                            // matches the model, 20 or 40, and so does the zone type.
                            var lst = new List<int>();
                            foreach (HlxZoneInfo zone in args.entArr.Cast<HlxZoneInfo>().Where(zone => dctHlxNetworks.ContainsKey(zone.PanelId) && !lst.Contains(zone.PanelId)))
                            {
                                if (dctHlxNetworks[zone.PanelId].Info is HLX20PanelInfo)
                                    ((HLX20PanelInfo)dctHlxNetworks[zone.PanelId].Info).ZoneInfo.SetValues(DB.Instance.GetHlxZoneInfosByPanelId<HlxZone20Info>(zone.PanelId, 20));
                                else
                                    ((HLX40PanelInfo)dctHlxNetworks[zone.PanelId].Info).ZoneInfo.SetValues(DB.Instance.GetHlxZoneInfosByPanelId<HlxZone40Info>(zone.PanelId, 40));
                                lst.Add(zone.PanelId);
                            }
                        }
                        break;

                    // For networks, new and deleted entries are always handled, but updates are
                    // skipped when args.Hidden is set.
                    case EntityType.NETWORK:
                        switch (args.Action)
                        {
                            case EntityAction.NEW:
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var network = (BaseNetworkInfo)info;
                                    OnNetworkInserted(network);
                                }
                                break;

                            case EntityAction.DELETE:
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var network = (BaseNetworkInfo)info;
                                    OnNetworkDeleted(network);
                                }
                                break;

                            case EntityAction.UPD:
                                if (!args.Hidden)
                                    foreach (BaseEntityInfo info in args.entArr)
                                    {
                                        var network = (BaseNetworkInfo)info;
                                        OnNetworkUpdated(network);
                                    }
                                break;
                        }
                        break;

                    case EntityType.PANEL:
                        switch (args.Action)
                        {
                            case EntityAction.NEW:
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var panel = (BasePanelInfo)info;
                                    OnPanelInserted(panel);
                                    // Each panel is handled locally first, then mirrored into the
                                    // TK tables if tksSync is ready.
                                    if (tksSync.IsReadyToSync)
                                        DB.Instance.TKInsertPanel(panel);
                                }
                                break;

                            case EntityAction.DELETE:
                                // Called once with null arguments, before any of the deleted
                                // panels is processed.
                                OnDownloadStatusChanged(sender, null);
                                foreach (BaseEntityInfo info in args.entArr)
                                {
                                    var panel = (BasePanelInfo)info;
                                    OnPanelDeleted(panel);
                                    if (tksSync.IsReadyToSync)
                                        DB.Instance.TKDeletePanel(panel.ID);
                                }
                                break;

                            case EntityAction.UPD:
                                // As with networks, panel updates are skipped when args.Hidden is
                                // set, and that includes their TK mirroring.
                                if (!args.Hidden)
                                    foreach (BaseEntityInfo info in args.entArr)
                                    {
                                        var panel = (BasePanelInfo)info;
                                        OnPanelUpdated(panel);
                                        if (tksSync.IsReadyToSync)
                                            DB.Instance.TKUpdatePanel(panel);
                                    }
                                break;
                        }
                        break;

                    case EntityType.READER:
                        if (tksSync.IsReadyToSync)
                        {
                            foreach (BaseEntityInfo eInfo in args.entArr)
                            {
                                ReaderInfo rdInfo = (ReaderInfo)eInfo;
                                switch (args.Action)
                                {
                                    case EntityAction.DELETE:
                                        DB.Instance.TKDeleteReader(rdInfo.ID);
                                        break;

                                    case EntityAction.NEW:
                                        DB.Instance.TKInsertReader(rdInfo);
                                        break;

                                    case EntityAction.UPD:
                                        DB.Instance.TKUpdateReader(rdInfo);
                                        break;
                                }
                            }
                        }
                        break;

                    // Both Wiegand format types reload all reader formats through
                    // UpdateReaderFormats and ignore the entries themselves.
                    case EntityType.READER_WIEGAND_FORMAT:
                    case EntityType.READER_WIEGAND_FORMATS_CONTENT:
                        UpdateReaderFormats();
                        break;

                    case EntityType.RUN:
                        // The run settings turn time-keeper sync on or off. With bTimeKeeper set,
                        // tksSync is started unless it already reports Connected. Otherwise it is
                        // stopped unless it already reports Disconnected.
                        RunInfo rInfo = (RunInfo)args.entArr[0];
                        if (rInfo.bTimeKeeper)
                        {
                            if (tksSync.RunningStatus != eTKStatus.Connected)
                                tksSync.Start();
                        }
                        else
                        {
                            if (tksSync.RunningStatus != eTKStatus.Disconnected)
                                tksSync.Stop();
                        }
                        break;

                    case EntityType.USER_GROUP_CAR_PARKING:
                        switch (args.Action)
                        {
                            case EntityAction.NEW:
                            case EntityAction.UPD:
                                // For each new or changed group, the parent area is reloaded from
                                // the database. If it is a parking, the reloaded area replaces or
                                // creates the cache entry.
                                foreach (BaseEntityInfo eInfo in args.entArr)
                                {
                                    var userGroup = (UserGroupCarParkingInfo)eInfo;
                                    var accessArea = DB.Instance.GetAccessAreaByID(userGroup.iAccessAreaId);
                                    if (accessArea.IsParking)
                                    {
                                        if (dctCarParkings.ContainsKey(accessArea.ID))
                                            dctCarParkings[accessArea.ID] = accessArea;
                                        else
                                            dctCarParkings.Add(accessArea.ID, accessArea);
                                        // The group is read back from the database so the full
                                        // flag uses stored values. Example: 20 of 20 sends true
                                        // for that group's ID.
                                        var newUserGroup = DB.Instance.GetUserGroupCarParkingById(userGroup.ID);
                                        SendFullAreaMessage(dctCarParkings[accessArea.ID], (byte)newUserGroup.ID,
                                            newUserGroup.iCarParkingCurrCount >= newUserGroup.iCarParkingMaxCount);
                                    }
                                }
                                break;

                            case EntityAction.DELETE:
                                // Only groups whose area is cached are handled. A "not full"
                                // message is sent for the deleted group, then the area is
                                // refreshed from the database.
                                foreach (UserGroupCarParkingInfo userGroup in args.entArr.Cast<UserGroupCarParkingInfo>().Where(info => dctCarParkings.ContainsKey(info.iAccessAreaId)))
                                {
                                    SendFullAreaMessage(dctCarParkings[userGroup.iAccessAreaId], (byte)userGroup.ID, false);
                                    dctCarParkings[userGroup.iAccessAreaId] = DB.Instance.GetAccessAreaByID(userGroup.iAccessAreaId);
                                }
                                break;
                        }
                        break;

                    case EntityType.USER_GROUP_CAR_PARKING_COUNTER:
                        if (!args.Hidden)
                        {
                            // Each group counter change follows one of three paths. If the area is
                            // cached and holds the group, the new count is copied in and
                            // persisted. If the area is cached without the group, it is reloaded
                            // from the database and the group looked up there. If the area is not
                            // cached, it is loaded and cached only if it is a parking.
                            foreach (BaseEntityInfo eInfo in args.entArr)
                            {
                                var userGroup = (UserGroupCarParkingInfo)eInfo;
                                UserGroupCarParkingInfo ugInfo;
                                if (dctCarParkings.ContainsKey(userGroup.iAccessAreaId))
                                {
                                    ugInfo = dctCarParkings[userGroup.iAccessAreaId].UserGroupCarParkings?.FirstOrDefault(info => info.ID == userGroup.ID);
                                    if (ugInfo != null)
                                    {
                                        ugInfo.iCarParkingCurrCount = userGroup.iCarParkingCurrCount;
                                        DB.Instance.UpdateUserGroupCarParkingCounter(ugInfo, true);
                                    }
                                    else
                                    {
                                        dctCarParkings[userGroup.iAccessAreaId] = DB.Instance.GetAccessAreaByID(userGroup.iAccessAreaId);
                                        ugInfo = dctCarParkings[userGroup.iAccessAreaId].UserGroupCarParkings?.FirstOrDefault(info => info.ID == userGroup.ID);
                                    }
                                }
                                else
                                {
                                    AccAreaInfo accessArea = DB.Instance.GetAccessAreaByID(userGroup.iAccessAreaId);
                                    if (accessArea.IsParking)
                                    {
                                        dctCarParkings.Add(userGroup.iAccessAreaId, DB.Instance.GetAccessAreaByID(userGroup.iAccessAreaId));
                                        ugInfo = dctCarParkings[userGroup.iAccessAreaId].UserGroupCarParkings?.FirstOrDefault(info => info.ID == userGroup.ID);
                                    }
                                    else
                                        break;
                                }
                                // The group's full flag is current >= maximum, taken from the
                                // cached group object. Example: 10 of 10 sends true.
                                SendFullAreaMessage(dctCarParkings[userGroup.iAccessAreaId], (byte)userGroup.ID, (ugInfo.iCarParkingCurrCount >= ugInfo.iCarParkingMaxCount));
                            }
                        }
                        break;
                }
                // The notification, including any in-place edits made above, is passed on to
                // remote clients only after local handling succeeds. An exception anywhere above
                // skips this call.
                srvRemoting.FireEntitiesChanged(args);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller that raised the event
                // never sees the failure.
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
