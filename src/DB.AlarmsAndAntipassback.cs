/*
 * Exposes the server's event, alarm, antipassback, extra-action, global antipassback and HikVision
 * operations as thin wrappers that hand each call to a BaseDB<...>.Instance singleton and announce
 * changes through events. Every public method starts with SetThreadPriorityAndCulture, and every
 * database write runs inside lock (objUpdateLock), a lock these methods share with other parts of
 * the class, while reads run without it. Alarm, antipassback and duplicate-clearing changes call
 * SaveEvents before their own write. Failures are logged with RILCommonDebug.ErrorLog: the BaseDB
 * reads retry once and then return null, zero or an empty array, writes return null, zero or
 * nothing, and only MassInsertEvent rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using ACCSInterface = Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Collections;
using System.Data.SqlClient;
using System.ServiceModel.Channels;
using System.ComponentModel;
using Wcf_LPRClients;
using System.ServiceModel;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : MarshalByRefObject,
                                                       ACCSInterface.IAccessGrp,
                                                       ACCSInterface.ICards,
                                                       ACCSInterface.IDepartment,
                                                       ACCSInterface.IDoors,
                                                       ACCSInterface.IEmployees,
                                                       ACCSInterface.IEvent,
                                                       ACCSInterface.IHoliday,
                                                       ACCSInterface.IMessage,
                                                       ACCSInterface.INetworks,
                                                       ACCSInterface.IPanels,
                                                       ACCSInterface.IReaders,
                                                       ACCSInterface.ITimeZone,
                                                       ACCSInterface.IOperator,
                                                       ACCSInterface.IAccReaderTZ,
                                                       ACCSInterface.IProtocol,
                                                       ACCSInterface.IReports,
                                                       ACCSInterface.IAreaReader,
                                                       ACCSInterface.IAccessArea,
                                                       ACCSInterface.IStatusMap,
                                                       ACCSInterface.ISiteCode,
                                                       ACCSInterface.IInput,
                                                       ACCSInterface.IOutput,
                                                       ACCSInterface.IInputGroup,
                                                       ACCSInterface.IOutputGroup,
                                                       ACCSInterface.IInputPanel,
                                                       ACCSInterface.IOutputPanel,
                                                       ACCSInterface.ILinksPanel,
                                                       ACCSInterface.ILinkAlarmPC,
                                                       ACCSInterface.IAntipReader,
                                                       ACCSInterface.IGlobalAp,
                                                       ACCSInterface.ISlot,
                                                       ACCSInterface.IDownload,
                                                       ACCSInterface.IEmployeeUserField,
                                                       ACCSInterface.IBackup,
                                                       ACCSInterface.IRun,
                                                       ACCSInterface.IColor,
                                                       ACCSInterface.IUserField,
                                                       ACCSInterface.IUserFieldList,
                                                       ACCSInterface.ICompanyDetails,
                                                       ACCSInterface.IPanelFilter,
                                                       ACCSInterface.IAlarm,
                                                       ACCSInterface.IViTraxServer,
                                                       ACCSInterface.ICameraViTrax,
                                                       ACCSInterface.ICameraOptions,
                                                       ACCSInterface.ICameraSnapshots,
                                                       ACCSInterface.IReaderAccess,
	                                                   ACCSInterface.IDoorWarning,
                                                       ACCSInterface.INetworksDaylight,
                                                       ACCSInterface.IEventFilter,
                                                       ACCSInterface.IHlxPanel,
                                                       ACCSInterface.IHlxAutomationSettings,
                                                       ACCSInterface.IHlxMessage,
                                                       ACCSInterface.IHlxZone,
                                                       ACCSInterface.IHlxEnrollment,
                                                       ACCSInterface.IHlxDelays,
                                                       ACCSInterface.IHlxAutoArming,
                                                       ACCSInterface.IHlxSirens,
                                                       ACCSInterface.IHlxGeneralSecurity,
                                                       ACCSInterface.IHlxExtendedOption,
                                                       ACCSInterface.IHlxCommunication,
                                                       ACCSInterface.IHlxGprs,
                                                       ACCSInterface.IHlxPrivateReporting,
                                                       ACCSInterface.IHlxCentralStation,
                                                       ACCSInterface.IHlxMiscellaneous,
                                                       ACCSInterface.IHlxProtocol,
                                                       ACCSInterface.IHlxSecurity,
                                                       ACCSInterface.IHlxEvent,
                                                       ACCSInterface.IHLXACLink,
                                                       ACCSInterface.IHLXACLinkVideoPopup,
                                                       ACCSInterface.IHLXDoorRemoteActivation,
                                                       ACCSInterface.IHLXReaderRemoteActivation,
                                                       ACCSInterface.IUserGroupCarParking,
                                                       ACCSInterface.IExtraAction,
                                                       ACCSInterface.ITASchedule,
                                                       ACCSInterface.ITAPayment,
                                                       ACCSInterface.ITABreak,
                                                       ACCSInterface.ITATimegroup,
                                                       ACCSInterface.ITAReaders,
                                                       ACCSInterface.ITAReport,
                                                       ACCSInterface.ITAPreview,
                                                       ACCSInterface.ITAEvents,
                                                       ACCSInterface.ITADetails,
                                                       ACCSInterface.IReaderRuleData,
                                                       ACCSInterface.IReaderFormat,
                                                       ACCSInterface.IReaderFormatRules,
                                                       ACCSInterface.IUserCardAndCardGroup,
                                                       ACCSInterface.ICardAutomations,
                                                       ACCSInterface.ICardClubDesign,
                                                       ACCSInterface.IUserStatus,
                                                       ACCSInterface.IHikVisionServer,
                                                       ACCSInterface.IHikVisionCamera,
                                                       ACCSInterface.IInterlink,
                                                       ACCSInterface.ICardDesignField,
                                                       ACCSInterface.ITimeKeeper,
                                                       ACCSInterface.ISite,
                                                       ACCSInterface.ILprServer,
                                                       ACCSInterface.IVehicle,
                                                       ACCSInterface.IVehicleManufactor,
                                                       ACCSInterface.IVehicleType,
                                                       ACCSInterface.IVehicleAccessGroup,
                                                       ACCSInterface.IVehicleAccessGrpCameraTZ,
                                                       ACCSInterface.IInputLprPanel,
                                                       ACCSInterface.IGeneralCComm,
                                                       ACCSInterface.ILPROutput,
                                                       ACCSInterface.IReportAuto,
                                                       ACCSInterface.IACComm
    {
        #region Events
        // Raised after a batch of panel events has been stored. Starting with an empty delegate
        // means raising it never finds a null invocation list, even when no subscriber is
        // attached, and the same holds for the other events below.
        public event EventHandler<EntityEventArgs> EventInserted = delegate { };
        #endregion

        #region Public Methods

        // Stores a whole batch in one call and then notifies subscribers with the same array cast
        // element by element to BaseEntityInfo. It is the only method here that rethrows after
        // logging, so the caller sees a failed batch.
        public void MassInsertEvent(EventPanelInfo[] evnts)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The event is raised while the lock is still held, so subscribers run before any
                // other locked write can store more events. A slow handler therefore delays every
                // writer waiting on objUpdateLock.
                lock (objUpdateLock)
                {
                    BaseDB<EventDB>.Instance.MassInsertEvent(evnts);
                    EventInserted(this, new EntityEventArgs(evnts.Cast<BaseEntityInfo>().ToArray()));
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                throw;
            }
        }
        #endregion

        #region HikVision

        public event EventHandler<EntityEventArgs> HikVisionRecording = delegate { };

        // Stores one event and returns the stored copy from InsertEvent, not the argument.
        // Subscribers of HikVisionRecording get that copy and its ID. Any failure, including a
        // null result whose ID cannot be read, is logged and turns into a null return.
        public EventPanelInfo InsertEventHikVisionRecording(EventPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                EventPanelInfo evnt;
                // Only the insert is locked; the notification runs after the lock is released, so
                // handlers do not block other writers.
                lock (objUpdateLock)
                    evnt = BaseDB<EventDB>.Instance.InsertEvent(info);

                HikVisionRecording(this, new EntityEventArgs(evnt, evnt.ID));

                return evnt;
             }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return null;
            }
        }

        // Raised by UpdateEventAlarm with the AlarmInfo looked up for the updated event.
        public event EventHandler<EntityEventArgs> AlarmUpdated = delegate { };
        
        // Returns the address configured under StaticIP when it has text. A missing or empty
        // setting falls back to the address from PortListner.GetLocalIP. Any exception gives an
        // empty string, so callers must treat "" as "no address".
        public string GetServerIP()
        {
            SetThreadPriorityAndCulture();
            try
            {
                string ip = IniFile.GetValue("StaticIP", "");
                return string.IsNullOrEmpty(ip) ? PortListner.GetLocalIP() : ip;   
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return "";
            }
        }
        // Before writing, it calls SaveEvents so that events collected elsewhere are saved first.
        // Failures are logged and swallowed, so the caller gets no sign that the alarm update was
        // lost.
        public void UpdateEventAlarm(EventPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                AlarmInfo retVal;
                // The alarm lookup and the event update share one locked section, so no other
                // locked write can run between them.
                lock (objUpdateLock)
                {
                    // The empty second argument is passed as it stands.
                    retVal = BaseDB<AlarmDB>.Instance.GetAlarmsLinkHandler(info, "");
                    BaseDB<EventDB>.Instance.UpdateEventAlarm(info);
                }
                // Raised outside the lock with the AlarmInfo from the lookup; the EventPanelInfo
                // itself is not part of the event arguments.
                AlarmUpdated(this, new EntityEventArgs(retVal));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Calls SaveEvents before the cleanup so events collected elsewhere are saved and
        // included. Errors are logged and not reported to the caller.
        public void ClearDuplicateEvents()
        {
            SetThreadPriorityAndCulture();
            try
            {
                SaveEvents();
                lock (objUpdateLock)
                {
                    BaseDB<EventDB>.Instance.ClearDuplicateEvents();
                }
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        // Raised by UpdateEventAntipass with the same EventPanelInfo the caller passed in.
        public event EventHandler<EntityEventArgs> AntipassUpdated = delegate { };
        
        // Unlike UpdateEventAlarm and ClearDuplicateEvents, this method calls SaveEvents inside
        // the lock, so saving and the antipassback update run as one locked section. Failures are
        // logged and swallowed, and AntipassUpdated is then not raised.
        public void UpdateEventAntipass(EventPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    SaveEvents();
                    BaseDB<EventDB>.Instance.UpdateEventAntipass(info);
                }
                // Subscribers receive the caller's argument, not a value re-read from the
                // database.
                AntipassUpdated(this, new EntityEventArgs(info));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion

        #region Extra Actions

        // Read without the update lock. On failure it logs the exception and decides between
        // retrying and giving up by comparing RILCommonDebug.GetCallerFunction(1) with
        // GetCallerFunction(2). When they differ it calls itself again, and when they match it
        // returns null. Every retrying read below follows this same pattern.
        public ExtraActionInfo[] GetExtraActions()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ExtraActionDB>.Instance.GetExtraActions();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetExtraActions();
            }
        }
        // Fetches the single extra-action record for the given enum value. It uses the same
        // one-retry-then-null pattern as GetExtraActions.
        public ExtraActionInfo GetExtraAction(eExtraAction action)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<ExtraActionDB>.Instance.GetExtraAction(action);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetExtraAction(action);
            }
        }
        // After the locked update, it re-reads the whole extra-action list and broadcasts it
        // through RaiseEntityChanged as an EXTRA_ACTION update, so listeners receive the full
        // current set. The re-read is outside the lock, so another writer can change the list in
        // between. A failure in either step is logged and swallowed.
        public void UpdateExtraAction(ExtraActionInfo extraact)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<ExtraActionDB>.Instance.UpdateExtraAction(extraact);
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(BaseDB<ExtraActionDB>.Instance.GetExtraActions(), EntityType.EXTRA_ACTION, EntityAction.UPD, false, false));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion

        #region Anti passback

        // Returns the global antipassback readers stored for the panel number pnl. After one
        // failed retry the result is null, so callers must check for null before looping.
        public GlobalAntipReaderInfo[] GetReadersForCommand(int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<GlobalAntipReaderDB>.Instance.GetReadersForCommand(pnl);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetReadersForCommand(pnl);
            }
        }
        #endregion

        #region IGlobalAp Members

        // Lists the access areas returned by GlobalApDB.GetAvailbleAccessArea. It uses the
        // one-retry-then-null pattern.
        public AccAreaInfo[] GetAvailbleAccessArea()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<GlobalApDB>.Instance.GetAvailbleAccessArea();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetAvailbleAccessArea();
            }
        }

        // Returns every stored global antipassback record, or null after a failed retry.
        public GlobalApInfo[] GetGlobalAp()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<GlobalApDB>.Instance.GetGlobalAp();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetGlobalAp();
            }
        }

        // Looks up one global antipassback record by id. A persistent failure gives null, which
        // callers cannot tell apart from whatever GetGlobalApByID returns for an unknown id.
        public GlobalApInfo GetGlobalApByID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<GlobalApDB>.Instance.GetGlobalApByID(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetGlobalApByID(id);
            }
        }

        // Returns the slot entries GlobalAntipReaderDB reports for reader idrdr and user idusr.
        // After a failed retry it falls back to an empty array rather than null, so callers can
        // enumerate the result without a null check. The result object is returned as given, so
        // any work deferred into its enumeration runs after this try block has exited.
        public IEnumerable<GlobalAntipUserSlotInfo> CheckGlobalAnitpassback(int idrdr, int idusr)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<GlobalAntipReaderDB>.Instance.CheckGlobalAnitpassback(idrdr, idusr);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? new GlobalAntipUserSlotInfo[0] : CheckGlobalAnitpassback(idrdr, idusr);
            }
        }

        // Deletes under the update lock. Errors are only logged, so the caller is not told whether
        // the record is gone.
        public void DeleteGlobalAp(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<GlobalApDB>.Instance.DeleteGlobalAp(id);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // The return inside the lock statement releases the lock on the way out. A failure returns
        // 0, so callers should treat 0 as "not inserted" rather than as a record id.
        public int InsertGlobalAp(GlobalApInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return BaseDB<GlobalApDB>.Instance.InsertGlobalAp(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return 0;
            }
        }

        // Updates under the update lock and raises no change event. Errors are only logged.
        public void UpdateGlobalAp(GlobalApInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    BaseDB<GlobalApDB>.Instance.UpdateGlobalAp(info);
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }
        #endregion

    #region HikVision

        // Carries a camera, a command and a duration to whichever subscriber actually drives the
        // HikVision device; this class only forwards the request.
        public event EventHandler<HikVisionCommandEventArgs> HikVisionCommand = delegate { };

        // Touches no database and takes no lock; it only raises HikVisionCommand. If a handler
        // throws, later handlers in the invocation list do not run, and the exception is logged
        // here instead of reaching the caller.
        public void DoHikVisionCommand(HikVisionCameraInfo info, eHikVisionCommand cmd, TimeSpan dur)
        {
            SetThreadPriorityAndCulture();
            try
            {
                HikVisionCommand(this, new HikVisionCommandEventArgs(info, cmd,dur));
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
            }
        }

        // Lists the stored HikVision servers, or null after a failed retry.
        public HikVisionServerInfo[] GetHikVisionServers()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HikVisionServerDB>.Instance.GetHikVisionServers();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? null : GetHikVisionServers();
            }
        }
        // Returns the number of stored HikVision servers. After a failed retry it returns 0, which
        // looks the same as having no servers configured.
        public int GetHikVisionServersCount()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<HikVisionServerDB>.Instance.GetHikVisionServersCount();
            }
            catch (Exception exp)
            {
                RILCommonDebug.ErrorLog(exp);
                return (RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2)) ? 0 : GetHikVisionServersCount();
            }
        }


        #endregion
    }
}
