/*
 * Exposes door, door-warning and download records to remote callers through a MarshalByRefObject
 * facade that forwards each call to the DoorsDB, DoorWarningDB or DownloadDB singletons. Every
 * method first calls SetThreadPriorityAndCulture, then runs the store call inside a try block, so
 * no exception escapes to the caller. Reads take no lock and, on failure, log the error and may
 * call themselves again. Writes are serialized on the shared objUpdateLock field; on failure they
 * are logged and dropped, and inserts yield 0. Door inserts, updates and deletes then notify
 * DoorsUpdated subscribers with the owning panel entity, fetched through GetPanelsById.
 */
namespace Brarenix.Musketeer.Server {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Brarenix.Musketeer.Server.ACDAL;
    using Brarenix.Musketeer.Shared.ACCSInterface;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using Server;

    internal sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField,
        ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm {
        #region Factory Methods
      #region doors Region

        // Reads go straight to the store with no lock, so they can run alongside writes held under
        // objUpdateLock. On failure the error is logged and GetCallerFunction(1) is compared with
        // GetCallerFunction(2). When they are equal, null is returned; otherwise the method calls
        // itself again with the same arguments. The recursion stops only when a call succeeds or
        // that comparison finds equal values, and every read below repeats this pattern.
        public DoorInfo GetDoorBySlot(byte doornum, int pnlid) {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorBySlot(doornum, pnlid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorBySlot(doornum, pnlid);

            }
        }

        public DoorInfo GetDoorByOutputId(byte idout, int pnlid) {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorByOutputId(idout, pnlid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorByOutputId(idout, pnlid);

            }
        }

        // This method's own catch path returns null, so callers should treat a null array as a
        // failed read, not as a list of zero doors.
        public DoorInfo[] GetDoors() {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoors();
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoors();

            }
        }

        public DoorInfo[] GetDoorAvailable() {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorAvailable();
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorAvailable();

            }
        }

        public DoorInfo[] GetDoorAvailableByOperator(int operID) {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorAvailableByOperator(operID);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorAvailableByOperator(operID);

            }
        }

        public DoorInfo[] GetDoorAvailableByOperatorRenewed(int operID) {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorAvailableByOperatorRenewed(operID);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorAvailableByOperatorRenewed(operID);

            }
        }

        public DoorInfo[] GetDoorsFirstPersonByPanel(int pnlid) {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorsFirstPersonByPanel(pnlid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorsFirstPersonByPanel(pnlid);

            }
        }

        public DoorInfo[] GetDoorsByPanel(int pnlid) {
            SetThreadPriorityAndCulture();
            try {
                return DoorsDB.Instance.GetDoorsByPanel(pnlid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorsByPanel(pnlid);

            }
        }

        // Status changes are written under objUpdateLock but, unlike UpdateDoor, raise no
        // DoorsUpdated event, so subscribers are not told of them. A failure is only logged, and
        // the caller gets no signal.
        public void UpdateDoorStatus(DoorInfo info) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorsDB.Instance.UpdateDoorStatus(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteDoor(Int32 door) {
            SetThreadPriorityAndCulture();
            try {
                DoorInfo door1;
                lock (objUpdateLock) {
                    // The door is read before it is deleted so that its IdPanel is still known for
                    // the notification. If GetDoorById yields null, reading door1.IdPanel throws
                    // after the delete has already run; that exception is caught and logged, and
                    // no event is raised.
                    door1 = this.GetDoorById(door);
                    DoorsDB.Instance.DeleteDoor(door);
                }
                // The event is raised after the lock is released, so subscriber handlers run
                // outside objUpdateLock and do not hold up other writers while they execute.
                RaiseDoorsUpdated(GetPanelsById(door1.IdPanel));
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// delete door informantion from database.
        /// </summary>
        /// <param name="pnl">id of panel that delete by</param>
        public void DeleteDoorByPanel(Int32 pnl) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorsDB.Instance.DeleteDoorByPanel(pnl);
                // The notification carries the panel whose doors were removed. It is raised even
                // when that panel had no doors, since the store call returns nothing to check.
                RaiseDoorsUpdated(GetPanelsById(pnl));
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public Int32 InsertDoor(DoorInfo info) {
            SetThreadPriorityAndCulture();
            try {
                Int32 door;
                lock (objUpdateLock) {
                    door =
                        DoorsDB.Instance.InsertDoor(info);
                    try {
                        // Here the event is raised while objUpdateLock is still held, so writers
                        // on other threads wait until every handler returns. The inner try keeps a
                        // failing panel lookup or handler from discarding the id that was already
                        // stored.
                        RaiseDoorsUpdated(GetPanelsById(info.IdPanel));
                    } catch (Exception ex) {
                        RILCommonDebug.ErrorLog(ex);
                    }
                }
                return door;
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                // 0 comes back for any failure in the store call, so callers detect a failed
                // insert by this value.
                return 0;
            }
        }

        public void UpdateDoor(DoorInfo info) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorsDB.Instance.UpdateDoor(info);
                // The notification uses info.IdPanel from the caller's object. If the update moved
                // a door to another panel, only the new panel is announced.
                RaiseDoorsUpdated(GetPanelsById(info.IdPanel));
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Interlock changes are stored under the lock but raise no DoorsUpdated event.
        public void UpdateDoorInterlock(int wDoorNumber, int IdPanel, bool bInterlock) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorsDB.Instance.UpdateDoorInterlock(wDoorNumber, IdPanel, bInterlock);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Subscriptions use a lock-free compare-and-swap loop. Each pass builds a new delegate
        // list from the last value seen and publishes it only if doorsUpdated still holds that
        // value. CompareExchange returns the value it found, so a mismatch means another thread
        // changed the list, and the pass repeats with the newer list. Example: threads A and B
        // both read list L. A swaps in L+a, B's exchange then returns L+a instead of L, and B
        // retries to produce L+a+b.
        public event EventHandler<EntityEventArgs> DoorsUpdated {
            add {
                EventHandler<EntityEventArgs> previous;
                EventHandler<EntityEventArgs> handler = this.doorsUpdated;
                do {
                    previous = handler;
                    EventHandler<EntityEventArgs> updated = (EventHandler<EntityEventArgs>)Delegate.Combine(previous, value);
                    handler = Interlocked.CompareExchange<EventHandler<EntityEventArgs>>(ref this.doorsUpdated, updated, previous);
                } while (handler != previous);
            }
            // Removal mirrors the add loop with Delegate.Remove. It drops the last occurrence of
            // value from the invocation list and leaves the list unchanged if value is absent;
            // removing the only handler leaves doorsUpdated null.
            remove {
                EventHandler<EntityEventArgs> previous;
                EventHandler<EntityEventArgs> handler = this.doorsUpdated;
                do {
                    previous = handler;
                    EventHandler<EntityEventArgs> updated = (EventHandler<EntityEventArgs>)Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange<EventHandler<EntityEventArgs>>(ref this.doorsUpdated, updated, previous);
                } while (handler != previous);
            }
        }

        // Handlers are invoked synchronously on the calling thread with the panel entity and its
        // ID. When subscribers exist, a null info throws on info.ID. That exception, or one thrown
        // by a handler, propagates to the caller's catch block, which logs it.
        private void RaiseDoorsUpdated(BaseEntityInfo info) {
            if (this.doorsUpdated != null) {
                this.doorsUpdated(this, new EntityEventArgs(info, info.ID));
            }
        }

      #endregion

      #region doorwarning Region
        // Door warning reads follow the same log-and-retry pattern as the door reads, and none of
        // the warning methods raise an event.
        public DoorWarningInfo[] GetDoorWarning() {
            SetThreadPriorityAndCulture();
            try {
                return DoorWarningDB.Instance.GetDoorWarning();
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorWarning();

            }
        }

        public DoorWarningInfo GetDoorWarningById(int id) {
            SetThreadPriorityAndCulture();
            try {
                return DoorWarningDB.Instance.GetDoorWarningById(id);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorWarningById(id);
            }
        }

        public DoorWarningInfo[] GetDoorWarningByDoor(int camid) {
            SetThreadPriorityAndCulture();
            try {
                return DoorWarningDB.Instance.GetDoorWarningByDoor(camid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorWarningByDoor(camid);
            }
        }
        public DoorWarningInfo GetDoorWarningByDoorAndPC(int camid, string pcname) {
            SetThreadPriorityAndCulture();
            try {
                return DoorWarningDB.Instance.GetDoorWarningByDoorAndPC(camid, pcname);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDoorWarningByDoorAndPC(camid, pcname);
            }
        }

        // Warning deletes and updates take objUpdateLock like door writes, swallow failures after
        // logging, and return nothing, so the caller cannot tell whether any row was affected.
        public void DeleteDoorWarningByDoor(int doorid) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorWarningDB.Instance.DeleteDoorWarningByDoor(doorid);
                               } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteDoorWarning(int camopid) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorWarningDB.Instance.DeleteDoorWarning(camopid);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateDoorWarning(DoorWarningInfo info) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock)
                    DoorWarningDB.Instance.UpdateDoorWarning(info);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // The lock statement releases objUpdateLock as the return leaves the block, whether the
        // insert succeeds or throws; 0 marks a failure.
        public Int32 InsertDoorWarning(DoorWarningInfo info) {
            SetThreadPriorityAndCulture();
            try {
                lock (objUpdateLock) {
                    return DoorWarningDB.Instance.InsertDoorWarning(info);
                }
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }
              #endregion
        #region Download
        // The filter string is passed through to DownloadDB unchanged. A failure follows the same
        // retry-then-null pattern as the door reads.
        public IEnumerable<DownloadInfo> GetDownloads(string filter) {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetDownloads(filter);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDownloads(filter);

            }
        }

        // Counts use -1 instead of null as the failure value, so a real count of 0 can still be
        // told apart from a failed query.
        public Int32 GetDownloadsNumber(string filter) {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetDownloadsNumber(filter);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? -1
                : GetDownloadsNumber(filter);
            }
        }

        public DownloadInfo[] GetDownloadsByCommand(int pnlid, AC215Commands command) {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetDownloadsByCommand(pnlid, command);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDownloadsByCommand(pnlid, command);
            }
        }

        public DownloadInfo[] GetDownloadsByNetwork(Int32 net) {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetDownloadsByNetwork(net);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? null
                : GetDownloadsByNetwork(net);
            }
        }

        // The failed-download counts come in three scopes: all downloads, per network and per
        // panel. Each returns -1 when its retry path gives up.
        public Int32 GetNumFailedDownloads() {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetNumFailedDownloads();
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? -1
                : GetNumFailedDownloads();
            }
        }

        public Int32 GetNumFailedDownloadsByNetwork(Int32 net) {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetNumFailedDownloadsByNetwork(net);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? -1
                : GetNumFailedDownloadsByNetwork(net);
            }
        }

        public Int32 GetNumFailedDownloadsByPanel(Int32 pnl) {
            SetThreadPriorityAndCulture();
            try {
                return DownloadDB.Instance.GetNumFailedDownloadsByPanel(pnl);
            } catch (Exception ex) {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)
                ? -1
                : GetNumFailedDownloadsByPanel(pnl);
            }
        }
        #endregion
        #endregion
    }
}
