/*
 * Exposes panel operations of the server's data facade and the events that go with them. Most
 * public methods set thread priority and culture, forward the call to PanelsDB.Instance inside a
 * try block, and log any exception through RILCommonDebug instead of letting it reach the caller.
 * Writes to stored panel data run under the shared objUpdateLock, so they are serialized with
 * every other section that takes that lock, and some of them then raise entity-change or operation
 * events. Event numbers can be held in EventBuffer and reach the database only on a full upload or
 * when buffering is off. The events use compare-and-swap add/remove accessors, so concurrent
 * subscriptions do not overwrite each other.
 */
namespace Brarenix.Musketeer.Server
{
    using Brarenix.Musketeer.Server.ACDAL;
    using Brarenix.Musketeer.Shared.ACCSInterface;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using System;

    internal sealed partial class DB : MarshalByRefObject, ICards, IHoliday, IEvent, IMessage, IAccessGrp, IOperator, IHlxPanel, IAccessArea, IAreaReader, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserField, IUserStatus, ITimeZone, IColor, ISite, IVehicle, IDepartment, IDoors, 
        IEmployees, INetworks, IPanels, IReaders, IAccReaderTZ, IProtocol, IReports, IReportAuto, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, 
        IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, 
        IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, 
        IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, 
        ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, ILPROutput, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ILprServer, IACComm
    {
        // Returns the count PanelsDB reports of enabled panels for network idnet. On failure it
        // logs the error and may retry through the caller check below; otherwise it returns 0, so
        // a failure reads the same as a network with no enabled panels.
        public int GetEnabledPanelCountByNet(int idnet)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetEnabledPanelCountByNet(idnet);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                // The retry happens only when the two values from RILCommonDebug.GetCallerFunction
                // differ. When they are equal, the exception is swallowed and the default below is
                // returned; a retried call that fails again goes through this same check.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetEnabledPanelCountByNet(idnet);
                }
            }
            return 0;
        }

        // Returns the count from PanelsDB.GetPanelsCountForHasp, with the same
        // log-and-conditional-retry handling; it yields 0 when the failure is not retried.
        public int GetPanelsCountForHasp()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelsCountForHasp();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return GetPanelsCountForHasp();
                }
            }
            return 0;
        }

        // Reports whether PanelsDB holds any panel. A failure that is not retried yields false,
        // which looks the same as having no panels.
        public bool HasPanels()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.HasPanels();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                {
                    return HasPanels();
                }
            }
            return false;
        }

        #region PANEL

        // Records the latest event number evntnum for panel pnlid. With fullupload 0 and buffering
        // enabled, the number goes only into EventBuffer in memory. In any other case the method
        // first writes that panel's buffered events to the database, then stores the number, then
        // clears the buffered number, so buffered events are inserted before the stored number
        // moves on.
        public void UpdateEventNum(int pnlid, int evntnum, int fullupload)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Holding objUpdateLock makes either the push, or the whole
                // pop-insert-update-clear sequence, run as one step with respect to every other
                // section that takes this lock.
                lock (objUpdateLock)
                {
                    // Example: fullupload 0 with bUseEventBuffer true only buffers the number.
                    // fullupload 1, or buffering turned off, takes the flush path below.
                    if (fullupload == 0 && bUseEventBuffer)
                    {
                        EventBuffer.Instance.PushEventNum(pnlid, evntnum);
                    }
                    else
                    {
                        EventPanelInfo[] ar = EventBuffer.Instance.PopEvents(pnlid);
                        // Skips MassInsertEvent when nothing was buffered for this panel.
                        if (ar.Length > 0)
                        {
                            MassInsertEvent(ar);
                        }

                        // Runs after the mass insert and before ClearEventNum. If the insert
                        // throws, the catch below logs the error, and the number is neither stored
                        // nor cleared.
                        PanelsDB.Instance.UpdateEventNum(pnlid, evntnum, fullupload);
                        EventBuffer.Instance.ClearEventNum(pnlid);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is only logged, so the caller gets no signal that the update failed.
                RILCommonDebug.ErrorLog(e);
            }
        }
        
        // Overload without an event number. It hands pnlid and fullupload straight to PanelsDB
        // under the lock and, unlike the three-argument form, does not touch EventBuffer.
        public void UpdateEventNum(int pnlid, int fullupload)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    PanelsDB.Instance.UpdateEventNum(pnlid, fullupload);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Applies a batch of event-number updates, keyed by int, in a single PanelsDB call under
        // the lock. EventBuffer is not flushed here.
        public void MassUpdateEventNum(System.Collections.Generic.Dictionary<int, int> dct)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    PanelsDB.Instance.MassUpdateEventNum(dct);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Persists the status held in info under the lock. It raises no change event, so
        // subscribers are not notified by this method.
        public void UpdatePanelStatus(BasePanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    PanelsDB.Instance.UpdatePanelStatus(info);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Deletes info under the lock, then raises a PANEL DELETE change carrying the same info
        // object after the lock is released, so handlers do not run while objUpdateLock is held.
        // If the deletion throws, no event is raised.
        public void DeletePanel(BasePanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    PanelsDB.Instance.DeletePanel(info);
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.PANEL, EntityAction.DELETE, false, false));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Raises DownloadInserted with whatever PanelsDB.DownloadPanel returns for info. Both
        // steps happen inside the lock, so DownloadInserted handlers run while objUpdateLock is
        // held.
        public void DownloadPanel(BasePanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    RaiseDownloadInserted(this, new EntityEventArgs(PanelsDB.Instance.DownloadPanel(info)));
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Add reads the current delegate, builds a combined one, and stores it only if the field
        // still holds the value it read. If another thread changed the field in the meantime,
        // CompareExchange returns the newer delegate and the loop rebuilds from it. Without the
        // loop, two concurrent subscribers could each overwrite the other's handler.
        public event EventHandler<FullUploadEventArgs> FullUploadInitialized
        {
            add
            {
                EventHandler<FullUploadEventArgs> handler = fullUploadInitialized;
                EventHandler<FullUploadEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<FullUploadEventArgs> newHandler = (EventHandler<FullUploadEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref fullUploadInitialized, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            // Remove mirrors add but uses Delegate.Remove. Removing a handler that is not
            // subscribed leaves the delegate unchanged, so the exchange succeeds on the first pass
            // unless another thread intervenes.
            remove
            {
                EventHandler<FullUploadEventArgs> handler = fullUploadInitialized;
                EventHandler<FullUploadEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<FullUploadEventArgs> newHandler = (EventHandler<FullUploadEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref fullUploadInitialized, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        // Asks subscribers to start a full upload of pnl by raising FullUploadInitialized with the
        // flag false. With no subscriber nothing happens, and an exception thrown by a handler is
        // logged rather than rethrown.
        public void StartFullUpload(BasePanelInfo pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                if (fullUploadInitialized != null)
                {
                    fullUploadInitialized(this, new FullUploadEventArgs(pnl, false));
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Same as the previous overload, but also passes a DateTime starting point into the event
        // arguments.
        public void StartFullUpload(BasePanelInfo pnl, DateTime from)
        {
            SetThreadPriorityAndCulture();
            try
            {
                if (fullUploadInitialized != null)
                {
                    fullUploadInitialized(this, new FullUploadEventArgs(pnl, false, from));
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Takes an int starting point instead of a DateTime. The type of from decides which
        // FullUploadEventArgs constructor runs.
        public void StartFullUpload(BasePanelInfo pnl, int from)
        {
            SetThreadPriorityAndCulture();
            try
            {
                if (fullUploadInitialized != null)
                {
                    fullUploadInitialized(this, new FullUploadEventArgs(pnl, false, from));
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Inserts the panel with its interlock, antip and filter settings under the lock. It then
        // raises a PANEL NEW change outside the lock and returns the inserted object. Any failure
        // is logged and yields null, so callers must check for null.
        public BasePanelInfo InsertPanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BasePanelInfo ret;
                lock (objUpdateLock)
                {
                    ret = PanelsDB.Instance.InsertPanel(info, interlock, antip, filters);
                }
                // The event carries ret, the object PanelsDB returned, not the info that was
                // passed in.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { ret }, EntityType.PANEL, EntityAction.NEW, false, false));
                return ret;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                return null;
            }
        }

        // Has PanelsDB carry out op on panel pnlid and raises PanelManualOperat with the result.
        // This runs without objUpdateLock, and a failure raises no event.
        public void ManualOperaionPanel(int pnlid, ManualOperaionInfo op)
        {
            SetThreadPriorityAndCulture();
            try
            {
                RaisePanelManualOperat(this, new EntityEventArgs(PanelsDB.Instance.ManualOperaionPanel(pnlid, op)));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Update that includes the settings arrays. On success it always raises a non-critical
        // change event.
        public void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
        {
            UpdatePanel(info, interlock, antip, filters, false, false);
        }

        // Update that passes null for the interlock, antip and filter arrays. The caller can
        // suppress the change event or mark it critical.
        public void UpdatePanel(BasePanelInfo info, bool noevent, bool critical)
        {
            UpdatePanel(info, null, null, null, noevent, critical);
        }

        // Shared worker for both overloads. It updates under the lock and then, unless noevent is
        // true, raises a PANEL UPD change with the critical flag that was passed in. Example:
        // UpdatePanel(info, true, false) stores the change and raises nothing.
        void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters, bool noevent, bool critical)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    PanelsDB.Instance.UpdatePanel(info, interlock, antip, filters, noevent, critical);
                }
                if (!noevent)
                    RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.PANEL, EntityAction.UPD, critical, false));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Raises FirmwareUpdate with panel pnl and firmware string frm. Unlike the other methods
        // it sets no thread priority or culture and has no try block, so an exception from a
        // handler reaches the caller.
        public void FirmwareUpdatePanel(BasePanelInfo pnl, string frm)
        {
            if (firmwareUpdate != null)
            {
                firmwareUpdate(this, new FirmwareUpdateEventArgs(pnl, frm));
            }
        }

        // Uses the same compare-and-swap subscription loop as FullUploadInitialized, over the
        // panelManualOperation field.
        public event EventHandler<EntityEventArgs> PanelManualOperat
        {
            add
            {
                EventHandler<EntityEventArgs> handler = panelManualOperation;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref panelManualOperation, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                EventHandler<EntityEventArgs> handler = panelManualOperation;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref panelManualOperation, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        // Same subscription loop, over the panelTest field that RaisePanelTest invokes.
        public event EventHandler<EntityEventArgs> PanelTest
        {
            add
            {
                EventHandler<EntityEventArgs> handler = panelTest;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref panelTest, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                EventHandler<EntityEventArgs> handler = panelTest;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref panelTest, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        // Same subscription loop, over the firmwareUpdate field that FirmwareUpdatePanel invokes.
        public event EventHandler<FirmwareUpdateEventArgs> FirmwareUpdate
        {
            add
            {
                EventHandler<FirmwareUpdateEventArgs> handler = firmwareUpdate;
                EventHandler<FirmwareUpdateEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<FirmwareUpdateEventArgs> newHandler = (EventHandler<FirmwareUpdateEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref firmwareUpdate, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                EventHandler<FirmwareUpdateEventArgs> handler = firmwareUpdate;
                EventHandler<FirmwareUpdateEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<FirmwareUpdateEventArgs> newHandler = (EventHandler<FirmwareUpdateEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref firmwareUpdate, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        // Invokes subscribers only when at least one is attached. Its only caller here is
        // ManualOperaionPanel.
        void RaisePanelManualOperat(object sender, EntityEventArgs args)
        {
            if (panelManualOperation != null)
            {
                panelManualOperation(sender, args);
            }            
        }

        // Called by TestPanel. It does nothing when no handler is attached.
        void RaisePanelTest(object sender, EntityEventArgs args)
        {
            if (panelTest != null)
            {
                panelTest(sender, args);
            }       
        }

        // Runs PanelsDB.TestPanel on info and raises PanelTest with its result, without taking
        // objUpdateLock. A failure is logged and raises no event.
        public void TestPanel(BasePanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                RaisePanelTest(this, new EntityEventArgs(PanelsDB.Instance.TestPanel(info)));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        // Same subscription loop, over the updateTimeDate field. No method here raises this event.
        public event EventHandler<UpdateTimeDateEventArgs> UpdateTimeDate
        {
            add
            {
                EventHandler<UpdateTimeDateEventArgs> handler = updateTimeDate;
                EventHandler<UpdateTimeDateEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<UpdateTimeDateEventArgs> newHandler = (EventHandler<UpdateTimeDateEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref updateTimeDate, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                EventHandler<UpdateTimeDateEventArgs> handler = updateTimeDate;
                EventHandler<UpdateTimeDateEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<UpdateTimeDateEventArgs> newHandler = (EventHandler<UpdateTimeDateEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref updateTimeDate, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }

        }

        // Same subscription loop, over the requestUserStatus field.
        public event EventHandler<EntityEventArgs> RequestUserStatus
        {
            add
            {
                EventHandler<EntityEventArgs> handler = requestUserStatus;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref requestUserStatus, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                EventHandler<EntityEventArgs> handler = requestUserStatus;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref requestUserStatus, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        // Same subscription loop, over the requestTimeDate field.
        public event EventHandler<EntityEventArgs> RequestTimeDate
        {
            add
            {
                EventHandler<EntityEventArgs> handler = requestTimeDate;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref requestTimeDate, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                EventHandler<EntityEventArgs> handler = requestTimeDate;
                EventHandler<EntityEventArgs> previousHandler;
                do
                {
                    previousHandler = handler;
                    EventHandler<EntityEventArgs> newHandler = (EventHandler<EntityEventArgs>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref requestTimeDate, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }
        #endregion
    }
}
