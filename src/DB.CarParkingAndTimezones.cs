/*
 * Wraps the time-keeper, timezone, user-card group, car-parking user group and user-field list
 * operations around singleton data-access objects, so callers never deal with the data layer
 * directly. Every path first calls SetThreadPriorityAndCulture, then forwards to the matching
 * Instance method, and any exception is logged through RILCommonDebug.ErrorLog rather than
 * reaching the caller. Writes are serialized on objTKUpdateLock for the time-keeper region and
 * objUpdateLock elsewhere, while reads take no lock. Reads may re-enter themselves after a
 * failure, depending on a caller-frame comparison, and otherwise fall back to null, false or 0.
 * Timezone writes end with TimezoneChecker.UpdateTimezones, and car-parking group writes raise an
 * entity-changed notification once the lock is released.
 */
using System;
using System.ServiceModel;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using System.Data.Common;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities.HLX;
using Wcf_LPRClients;

namespace Brarenix.Musketeer.Server
{
    sealed partial class DB : MarshalByRefObject,
                      IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone,
                      IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup,
                      IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField,
                      IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight,
                      IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication,
                      IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation,
                      IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules,
                      IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer,
                      IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {

        #region TimeKeeper

        // Inserts the reader through TimeKeeperDB while holding objTKUpdateLock, so it cannot
        // interleave with the other TK writes in this region. A failure is only logged, and the
        // void return gives the caller no way to learn that the reader was not stored.
        public void TKInsertReader(ReaderInfo info)
        {
            // Called before any data access, as in every method in this file, so the data layer
            // runs under the priority and culture this helper sets for the current thread.
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                {
                    TimeKeeperDB.Instance.InsertReader(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Same pattern as TKInsertReader: the update runs under objTKUpdateLock and any exception
        // is logged and swallowed.
        public void TKUpdateReader(ReaderInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                {
                    TimeKeeperDB.Instance.UpdateReader(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes the reader by id under objTKUpdateLock; an unknown id or a data-layer failure
        // both end silently from the caller's point of view.
        public void TKDeleteReader(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                {
                    TimeKeeperDB.Instance.DeleteReader(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Records a panel event together with its employee and card under objTKUpdateLock, so
        // concurrent event inserts and reader changes reach TimeKeeperDB one at a time.
        public void TKInsertEvent(EventPanelInfo info, EmployeeInfo emp, CardInfo card)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objTKUpdateLock)
                {
                    TimeKeeperDB.Instance.InsertEvent(info, emp, card);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region TIMEZONE
        /// <summary>
        /// get all timezones from db.
        /// </summary>
        /// <returns>all timezones</returns>
        public TimezoneInfo[] GetTimezones()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Reads run without objUpdateLock, so they may overlap a timezone write in
                // progress on another thread.
                return TimezonesDB.Instance.GetTimezones();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // After logging, the method calls itself again only when the two frames returned
                // by GetCallerFunction(1) and GetCallerFunction(2) differ; when they match, null
                // is returned, so callers must be ready for a null array instead of an exception.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTimezones();
                else
                    return null;
            }
        }

        /// <summary>
        /// Get timezone properties from db by id.
        /// </summary>
        /// <param name="id">timezone id</param>
        /// <returns>timezone properties</returns>
        public TimezoneInfo GetTimezoneById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Forwards the id unchanged; whatever the data layer returns for an unknown id is
                // passed straight back.
                return TimezonesDB.Instance.GetTimezoneById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Uses the same caller-frame check as GetTimezones to decide between calling
                // itself again and returning null.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetTimezoneById(id);
                else
                    return null;
            }
        }

        /// <summary>
        /// test if timezone exist in db.
        /// </summary>
        /// <param name="id">timezone id</param>
        /// <returns>true - exist false - otherwise</returns>
        public bool CheckTimeZone(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Existence check with no lock, so the answer reflects the data at the moment of
                // the query only.
                return TimezonesDB.Instance.CheckTimeZone(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Falls back to false on a failure it does not retry, which looks the same to the
                // caller as a timezone that does not exist.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return CheckTimeZone(id);
                else
                    return false;
            }
        }

        /// <summary>
        /// delete timezone from db.
        /// </summary>
        /// <param name="id">timezone id</param>
        public void DeleteTimezone(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Deletion is serialized with every other write guarded by objUpdateLock,
                // including inserts and updates of car-parking groups and user-field lists.
                lock (objUpdateLock)
                {
                    TimezonesDB.Instance.DeleteTimezone(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                // Placed in finally so TimezoneChecker.UpdateTimezones is called after every
                // delete attempt, whether it succeeded or threw.
                TimezoneChecker.UpdateTimezones();
            }
        }

        /// <summary>
        /// Insert new timezone to db.
        /// </summary>
        /// <param name="info">timezone properties</param>
        public int InsertTimezone(TimezoneInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The return inside the lock hands back the data layer's result; the finally block
                // still runs after that value is produced and after the lock is released.
                lock (objUpdateLock)
                {
                    return TimezonesDB.Instance.InsertTimezone(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // 0 is the failure value, so callers must treat a returned 0 as no timezone having
                // been inserted.
                return 0;
            }
            finally
            {
                // Runs on both the success and failure paths, so the checker is refreshed once the
                // insert attempt has finished.
                TimezoneChecker.UpdateTimezones();
            }
        }

        /// <summary>
        /// Update existing timezone
        /// </summary>
        /// <param name="info">timezone properties</param>
        public void UpdateTimezone(TimezoneInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Update runs under objUpdateLock; unlike the car-parking methods below, no
                    // entity-changed notification is raised for timezone changes.
                    TimezonesDB.Instance.UpdateTimezone(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                // As with insert and delete, TimezoneChecker.UpdateTimezones follows every update
                // attempt regardless of its outcome.
                TimezoneChecker.UpdateTimezones();
            }
        }
        #endregion

        #region User Cards and Card groups
        /// <summary>
        /// get User cards groups in sql
        /// </summary>
        /// <returns>info</returns>
        public UserCardAndCardGroupInfo[] GetUserCardAndCardGroups()
        {
            SetThreadPriorityAndCulture();
            try
            {
                        // Unlocked read of every user-card/card-group record, returned as the data
                        // layer's array.
                        return UserCardAndCardGroupDB.Instance.GetUserCardAndCardGroups();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Retries through the same caller-frame check used by the other reads; when that
                // check does not allow a retry, execution falls to the null return below.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserCardAndCardGroups();
                return null;
            }
        }

        public int InsertUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                        // Insert, update and delete of these records all share objUpdateLock with
                        // the timezone writes above.
                        lock (objUpdateLock)
                        {
                            return UserCardAndCardGroupDB.Instance.InsertUserCardAndCardGroup(UserCardAndCardGroup);
                        }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // Reached only when the insert threw, so 0 stands for failure here.
            return 0;
        }

        public void UpdateUserCardAndCardGroup(UserCardAndCardGroupInfo UserCardAndCardGroup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                        lock (objUpdateLock)
                        {
                            // The update is silent: no notification is raised, and failures are
                            // logged only.
                            UserCardAndCardGroupDB.Instance.UpdateUserCardAndCardGroup(UserCardAndCardGroup);
                        }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteUserCardAndCardGroup(int idUserCardAndCardGroup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                        lock (objUpdateLock)
                        {
                            // Deletion by id under objUpdateLock; the record is not read
                            // beforehand, so nothing about it is broadcast.
                            UserCardAndCardGroupDB.Instance.DeleteUserCardAndCardGroup(idUserCardAndCardGroup);
                        }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        #endregion

        #region UserGroupCarParking
        public UserGroupCarParkingInfo[] GetUserGroupCarParking()
        {
            SetThreadPriorityAndCulture();
            try
            {
                        // Unlocked read of all car-parking user groups.
                        return UserGroupCarParkingDB.Instance.GetUserGroupCarParking();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Retries by re-entry when the caller-frame check allows it; otherwise the catch
                // ends and the null return below is reached.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserGroupCarParking();
            }
            return null;
        }

        /// <summary>
        /// Return true there are more than one users for this carparking
        /// </summary>
        public bool GetUsersByCarParking(int IdAccessArea)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // This query goes to AccAreaDB rather than UserGroupCarParkingDB, so changes to
                // its rule belong in the access-area data layer.
                return AccAreaDB.Instance.GetUsersByCarParking(IdAccessArea);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUsersByCarParking(IdAccessArea);
            }
            // Reached only after an exception that was not retried, so false here can also mean
            // the lookup failed.
            return false;
        }

        public UserGroupCarParkingInfo GetUserGroupCarParkingById(int IdGrp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Unlocked lookup by group id, also used internally by
                // DeleteUserGroupCarParkingById to capture the row before it is removed.
                return UserGroupCarParkingDB.Instance.GetUserGroupCarParkingById(IdGrp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserGroupCarParkingById(IdGrp);
            }
            return null;
        }

        public UserGroupCarParkingInfo[] GetUserGroupCarParkingByAccAreaId(int IdGrp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The parameter is passed to the data layer as an access-area id despite its name;
                // this lookup also feeds DeleteUserGroupCarParkingByAccArea.
                return UserGroupCarParkingDB.Instance.GetUserGroupCarParkingByAccAreaId(IdGrp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserGroupCarParkingByAccAreaId(IdGrp);
            }
            return null;
        }

        public int GetUserGroupCarParkingNum()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returns the count reported by the data layer without locking.
                return UserGroupCarParkingDB.Instance.GetUserGroupCarParkingNum();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserGroupCarParkingNum();
            }
            // 0 is returned after an unretried failure, which callers cannot tell apart from a
            // genuine count of zero.
            return 0;
        }

        public void DeleteUserGroupCarParkingById(int grpinfoID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The group is read before deletion, outside the lock, so the notification raised
                // afterwards can still carry its data once the row is gone.
                UserGroupCarParkingInfo info = UserGroupCarParkingDB.Instance.GetUserGroupCarParkingById(grpinfoID);
                lock (objUpdateLock)
                {
                    UserGroupCarParkingDB.Instance.DeleteUserGroupCarParkingById(grpinfoID);
                }
                // Raised after the lock is released and only if the delete did not throw, since an
                // exception jumps straight to the catch and skips it.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.USER_GROUP_CAR_PARKING, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteUserGroupCarParkingByAccArea(int accID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Collects every group of the access area first so one notification can list all
                // rows removed by the bulk delete.
                UserGroupCarParkingInfo[] infos = UserGroupCarParkingDB.Instance.GetUserGroupCarParkingByAccAreaId(accID);
                lock (objUpdateLock)
                {
                    UserGroupCarParkingDB.Instance.DeleteUserGroupCarParkingByAccArea(accID);
                }
                // A single DELETE notification carries the whole array fetched above instead of
                // one notification per group.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(infos, EntityType.USER_GROUP_CAR_PARKING, EntityAction.DELETE, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public int InsertUserGroupCarParking(UserGroupCarParkingInfo grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                int ret;
                lock (objUpdateLock)
                {
                    // The id returned by the data layer is captured under the lock and returned
                    // only after the notification is raised.
                    ret = UserGroupCarParkingDB.Instance.InsertUserGroupCarParking(grp);
                }
                // The notification carries the caller's grp object as passed in, not a row read
                // back from the data layer.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { grp }, EntityType.USER_GROUP_CAR_PARKING, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // Reached only when the insert or the notification threw, so 0 signals failure to the
            // caller.
            return 0;
        }

        public void UpdateUserGroupCarParking(UserGroupCarParkingInfo grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserGroupCarParkingDB.Instance.UpdateUserGroupCarParking(grp);
                }
                // Raises an UPD notification with the caller's object once the lock is released; a
                // failed update raises nothing.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { grp }, EntityType.USER_GROUP_CAR_PARKING, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Uses a separate data-layer call from UpdateUserGroupCarParking, but raises the same
        // USER_GROUP_CAR_PARKING UPD notification rather than the counter notification.
        public void UpdateUserGroupCarParkingMaxCounter(UserGroupCarParkingInfo grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserGroupCarParkingDB.Instance.UpdateUserGroupCarParkingMaxCounter(grp);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { grp }, EntityType.USER_GROUP_CAR_PARKING, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo grp)
        {
            // The public overload always passes false, so remote callers always trigger the
            // counter notification.
            UpdateUserGroupCarParkingCounter(grp, false);
        }

        // Internal overload that lets server code update the counter quietly; the noevents flag is
        // handed to the data layer as well as gating the notification below.
        internal void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo grp, bool noevents)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    UserGroupCarParkingDB.Instance.UpdateUserGroupCarParkingCounter(grp, noevents);
                }
                // Uses USER_GROUP_CAR_PARKING_COUNTER rather than USER_GROUP_CAR_PARKING, so
                // listeners can tell counter changes from other group changes; with noevents true
                // nothing is raised.
                if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { grp }, EntityType.USER_GROUP_CAR_PARKING_COUNTER, EntityAction.UPD, false, false));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region UserFieldList

        public UserFieldListInfo[] GetUserFieldListByField(int field)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returns the list entries for one field id, read without a lock; none of the
                // user-field list methods raise notifications.
                return UserFieldListDB.Instance.GetUserFieldListByField(field);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserFieldListByField(field);
            }
            return null;
        }

        public UserFieldListInfo[] GetUserFieldList()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Unlocked read of every list entry, with the same retry-or-null handling as the
                // other reads.
                return UserFieldListDB.Instance.GetUserFieldList();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUserFieldList();
            }
            return null;
        }

        public void DeleteUserFieldList()
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Takes no filter argument and forwards to DeleteUserFieldList on the data
                    // layer, under objUpdateLock like the filtered deletes below.
                    UserFieldListDB.Instance.DeleteUserFieldList();
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteUserFieldListByID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Deletes one entry by its own id; compare DeleteUserFieldListByFieldId, which
                    // passes a field id instead.
                    UserFieldListDB.Instance.DeleteUserFieldListByID(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteUserFieldListByFieldId(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Passes the field id to the data layer, which uses it as the filter for the
                    // entries it removes.
                    UserFieldListDB.Instance.DeleteUserFieldListByFieldId(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public int InsertUserFieldList(UserFieldListInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Returns the data layer's result for the single insert; 0 below means the
                    // insert threw.
                    return UserFieldListDB.Instance.InsertUserFieldList(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return 0;
        }

        public UserFieldListInfo[] InsertUserFieldListList(UserFieldListInfo[] infos)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // The whole array is inserted in one call while holding the lock, so no other
                    // guarded write can run between its entries.
                    return UserFieldListDB.Instance.InsertUserFieldListList(infos);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            // null is returned when the batch insert threw.
            return null;
        }

        public void UpdateUserFieldList(UserFieldListInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    // Update under objUpdateLock; as with every write in this region, a failure is
                    // logged and not reported back to the caller.
                    UserFieldListDB.Instance.UpdateUserFieldList(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion
    }
}
