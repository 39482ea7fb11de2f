/*
 * Exposes slot and status-map database operations on the server's DB object, each as a thin
 * wrapper over the SlotDB or StatusMapsDB singleton instance. Every method first calls
 * SetThreadPriorityAndCulture and then passes its arguments unchanged to the matching singleton
 * method. Reads take no lock and, on an exception, log it and then either call themselves again
 * with the same arguments or return 0 or null, depending on two RILCommonDebug.GetCallerFunction
 * results. Writes run inside objUpdateLock so that locked writes through this class run one at a
 * time. On failure they log the error and return false, 0, null or nothing, and they are never
 * re-attempted.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.CSharp;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server;

#endregion

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Main Database object with all relavent database services.
    /// </summary>
    internal sealed partial class DB : MarshalByRefObject,
                               IAccessGrp,
                               ICards,
                               IDepartment,
                               IDoors,
                               IEmployees,
                               IEvent,
                               IHoliday,
                               IMessage,
                               INetworks,
                               IPanels,
                               IReaders,
                               ITimeZone,
                               IOperator,
                               IAccReaderTZ,
                               IProtocol,
                               IReports,
                               IAreaReader,
                               IAccessArea,
                               IStatusMap,
                               ISiteCode,
                               IInput,
                               IOutput,
                               IInputGroup,
                               IOutputGroup,
                               IInputPanel,
                               IOutputPanel,
                               ILinksPanel,
                               ILinkAlarmPC,
                               IAntipReader, 
                               IGlobalAp,
                               ISlot,
                               IDownload,
                               IEmployeeUserField,
                               IBackup,
                               IRun,
                               IColor,
                               IUserField,
                               IUserFieldList,
                               ICompanyDetails, 
                               IPanelFilter,
                               IAlarm ,
                               IViTraxServer,
                               ICameraViTrax, 
                               ICameraOptions,
                               ICameraSnapshots,
                               IReaderAccess,
                               IDoorWarning,
                               INetworksDaylight,
                               IEventFilter, 
                               IHlxPanel ,
                               IHlxAutomationSettings,
                               IHlxMessage , 
                               IHlxZone, 
                               IHlxEnrollment,
                               IHlxDelays,
                               IHlxAutoArming,
                               IHlxSirens,
                               IHlxGeneralSecurity,
                               IHlxExtendedOption,
                               IHlxCommunication,
                               IHlxGprs,
                               IHlxPrivateReporting,
                               IHlxCentralStation,
                               IHlxMiscellaneous,
                               IHlxProtocol,
                               IHlxSecurity,
                               IHlxEvent,
                               IHLXACLink,
                               IHLXACLinkVideoPopup,
                               IHLXDoorRemoteActivation,
                               IHLXReaderRemoteActivation,
                               IUserGroupCarParking,
                               IExtraAction,
                               ITASchedule,
                               ITAPayment,
                               ITABreak,
                               ITATimegroup,
                               ITAReaders,
                               ITAReport,
                               ITAPreview,
                               ITAEvents,
                               ITADetails,
                               IReaderRuleData,
                               IReaderFormat,
                               IReaderFormatRules,
                               IUserCardAndCardGroup,
                               ICardAutomations,
                               ICardClubDesign,
                               IUserStatus,
                               IHikVisionServer,
                               IHikVisionCamera, 
                               IInterlink,
                               ICardDesignField,
                               ITimeKeeper,
                               ISite,
                               ILprServer,
                               IVehicle,
                               IVehicleManufactor,
                               IVehicleType,
                               IVehicleAccessGroup,
                               IVehicleAccessGrpCameraTZ,
                               IInputLprPanel,
                               IGeneralCComm, 
                               ILPROutput,
                               IReportAuto,
                               IACComm
    {

        // Looks up a slot value for a card on one panel by passing both numbers straight to
        // SlotDB. When an exception ends without a retry, the caller gets 0, so a 0 result alone
        // does not show whether the lookup failed here.
        public int GetSlotCardById(int card, int pnlid)
        {
            // Runs before the try block, so thread settings are in place for the database call; an
            // exception thrown by this call is not caught by this method.
            SetThreadPriorityAndCulture();
            try
            {
                // Reads take no lock, so this call can run while another thread holds
                // objUpdateLock for a slot or status-map write.
                return SlotDB.Instance.GetSlotCardById(card, pnlid);
            }
            catch (Exception ex)
            {
                // The error is logged before the retry decision, so every failure is recorded even
                // when a retry follows and succeeds.
                RILCommonDebug.ErrorLog(ex);
                // If GetCallerFunction(1) and GetCallerFunction(2) return different values, the
                // method calls itself with the same card and panel and returns that result. If
                // they are equal, it gives up and returns 0.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetSlotCardById(card, pnlid)
                    : 0;
            }
        }
        // Returns every card slot record that SlotDB supplies as one array. A failed read with no
        // retry yields null rather than an empty array, so callers must check for null before
        // iterating.
        public SlotInfo[] GetSlotCards()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return SlotDB.Instance.GetSlotCards();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Same retry rule as the card lookup above, but the fallback is null because the
                // result is an array.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetSlotCards()
                    : null;
            }
        }

        // User counterpart of GetSlotCardById, with the same argument order: the user value first
        // and the panel second. It has the same 0 fallback on an unretried failure.
        public int GetSlotUserById(int usr, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return SlotDB.Instance.GetSlotUserById(usr, pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetSlotUserById(usr, pnl)
                    : 0;
            }
        }
        // Returns all user slot records from SlotDB; like GetSlotCards, it returns null instead of
        // an empty array when the read fails without a retry.
        public SlotInfo[] GetSlotUsers()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return SlotDB.Instance.GetSlotUsers();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetSlotUsers()
                    : null;
            }
        }


        // Works in the reverse direction from GetSlotUserById: it takes a slot value and a panel
        // and returns the user id SlotDB finds. It returns 0 when an exception is not followed by
        // a retry.
        public int GetUserIdBySlot(int usrslot, int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return SlotDB.Instance.GetUserIdBySlot(usrslot, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetUserIdBySlot(usrslot, pnlid)
                    : 0;
            }
        }
               
        // Removes a card slot record under objUpdateLock. Because the method is void and the
        // exception is swallowed, a caller cannot tell a failed delete from a successful one.
        public void DeleteSlotCard(SlotInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The lock is released whenever this block exits, including by exception, so the
                // catch below logs with the lock already free.
                lock (objUpdateLock)
                {
                    SlotDB.Instance.DeleteSlotCard(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // User counterpart of DeleteSlotCard, with the same locking and the same silent handling
        // of failures.
        public void DeleteSlotUser(SlotInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    SlotDB.Instance.DeleteSlotUser(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        
        // Returns SlotDB's own success flag for the insert. False also stands for an exception
        // caught here, and a failed insert is not repeated.
        public bool InsertSlotCard(SlotInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // Returning from inside the lock still releases it before the value reaches
                    // the caller.
                    return SlotDB.Instance.InsertSlotCard(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }
        // User counterpart of InsertSlotCard; false covers both a rejected insert and an
        // exception.
        public bool InsertSlotUser(SlotInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return SlotDB.Instance.InsertSlotUser(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }


        // Applies the changes in info to a card slot record under the lock. It returns SlotDB's
        // result, or false if an exception occurs.
        public bool UpdateSlotCard(SlotInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return SlotDB.Instance.UpdateSlotCard(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }
        // User counterpart of UpdateSlotCard, with the same false fallback and no re-attempt.
        public bool UpdateSlotUser(SlotInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return SlotDB.Instance.UpdateSlotUser(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }

        // Takes no arguments and holds objUpdateLock for the whole SlotDB operation, so other
        // locked writes in this class wait until it finishes. Errors are logged and swallowed.
        public void UpdateAllSlots()
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    SlotDB.Instance.UpdateAllSlots();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        // Fetches the stored image bytes for an id from StatusMapsDB. It returns null on an
        // unretried failure, so callers should check for null before reading the array length.
        public byte[] GetImage(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetImage(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetImage(id)
                    : null;
            }
        }
        // Single-argument overload that fetches one status map by id. The retry call below keeps
        // one argument, so it stays on this overload.
        public StatusMapInfo GetStatusMap(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMap(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMap(id)
                    : null;
            }
        }

        // Returns the items that belong to one status map, chosen by the map id. The fallback is
        // null when a failure is not retried.
        public StatusMapItemInfo[] GetStatusMapItemByStatusMapID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapItemByStatusMapID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapItemByStatusMapID(id)
                    : null;
            }
        }

        // Passes the id to StatusMapsDB's recursive item query; the recursion itself happens
        // inside StatusMapsDB, not in this wrapper.
        public StatusMapItemInfo[] GetStatusMapItemRecursive(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapItemRecursive(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapItemRecursive(id)
                    : null;
            }
        }

        // Returns every status map that StatusMapsDB provides, or null when a failure is not
        // retried.
        public StatusMapInfo[] GetStatusMaps()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMaps();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMaps()
                    : null;
            }
        }
        // Calls a separate StatusMapsDB method from GetStatusMap(int) with the same kind of
        // argument. Each method keeps its own retry, so a failure in one does not fall back to the
        // other.
        public StatusMapInfo GetStatusMapsByID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapsByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapsByID(id)
                    : null;
            }
        }
        // Two-integer overload that passes operid along with the map id. On retry it calls itself
        // with both values, so the operator value is kept.
        public StatusMapInfo GetStatusMap(int id, int operid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMap(id, operid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMap(id, operid)
                    : null;
            }
        }
        // Delegates to StatusMapsDB.GetStatusMapRenewed with the same id and operid pair as the
        // overload above, and falls back to null the same way.
        public StatusMapInfo GetStatusMapRenewed(int id, int operid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapRenewed(id, operid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapRenewed(id, operid)
                    : null;
            }
        }

        // First of three GetStatusMapsByMapParentID overloads. The compiler picks one by the type
        // of the second argument (none, int or bool), and each retry uses the same argument types,
        // so it calls the same overload.
        public StatusMapInfo[] GetStatusMapsByMapParentID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapsByMapParentID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapsByMapParentID(id)
                    : null;
            }
        }
        // Overload that takes an int operid as its second argument and forwards both values
        // unchanged.
        public StatusMapInfo[] GetStatusMapsByMapParentID(int id, int operid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapsByMapParentID(id, operid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapsByMapParentID(id, operid)
                    : null;
            }
        }
        // Overload that takes a bool as its second argument. A call written as
        // GetStatusMapsByMapParentID(id, 1) binds to the int overload above, not to this one.
        public StatusMapInfo[] GetStatusMapsByMapParentID(int id, bool getdetails)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapsByMapParentID(id, getdetails);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapsByMapParentID(id, getdetails)
                    : null;
            }
        }
        // Forwards the parent id to StatusMapsDB's recursive child-map query. The wrapper adds
        // only the logging, the retry and the null fallback.
        public StatusMapInfo[] GetStatusMapsReqursiveByMapParentID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapsReqursiveByMapParentID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapsReqursiveByMapParentID(id)
                    : null;
            }
        }
        // Returns a dictionary keyed by int with eInOutStatus values for one map id. The fallback
        // is null, not an empty dictionary, so callers must check for null before using it.
        public Dictionary<int, eInOutStatus> GetStatusMapStatuses(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return StatusMapsDB.Instance.GetStatusMapStatuses(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)
                    ? GetStatusMapStatuses(id)
                    : null;
            }
        }
        // Deletes the status map described by info under objUpdateLock. Failures are logged and
        // never reach the caller.
        public void DeleteStatusMap(StatusMapInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    StatusMapsDB.Instance.DeleteStatusMap(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes a single status map item by its id under the lock, with failures swallowed.
        public void DeleteStatusMapItem(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    StatusMapsDB.Instance.DeleteStatusMapItem(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes all items of one status map by map id. Failures are not returned, so callers
        // cannot tell whether any items remain.
        public void DeleteStatusMapItemsByStatusMapID(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    StatusMapsDB.Instance.DeleteStatusMapItemsByStatusMapID(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Returns the int result of StatusMapsDB.InsertStatusMap, or 0 if an exception occurs, so
        // callers cannot tell a 0 from StatusMapsDB apart from a failure.
        public int InsertStatusMap(StatusMapInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return StatusMapsDB.Instance.InsertStatusMap(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        // Inserts one map item and returns StatusMapsDB's int result, using the same 0 fallback as
        // InsertStatusMap.
        public int InsertStatusMapItem(StatusMapItemInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return StatusMapsDB.Instance.InsertStatusMapItem(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
        // Inserts a batch of items for mapID inside a single lock hold, so no other locked write
        // in this class runs between them. It returns the array from StatusMapsDB, or null on an
        // exception.
        public StatusMapItemInfo[] InsertStatusMapItems(StatusMapItemInfo[] infos, int mapID)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return StatusMapsDB.Instance.InsertStatusMapItems(infos, mapID);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return null;
            }
        }
        // Stores buff as the image for id under the lock. It returns StatusMapsDB's int result, or
        // 0 on an exception.
        public int SetImage(int id, byte[] buff)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return StatusMapsDB.Instance.SetImage(id, buff);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        // Writes the changes in info to a status map under objUpdateLock. As with the other void
        // writes, an exception is logged and not reported to the caller.
        public void UpdateStatusMap(StatusMapInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    StatusMapsDB.Instance.UpdateStatusMap(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
