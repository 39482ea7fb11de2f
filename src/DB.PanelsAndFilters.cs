/*
 * Serves output, panel-filter and panel operations for the server's data facade, each forwarding
 * to a singleton data-access class (OutputDB, PanelFilterDB or PanelsDB) after calling
 * SetThreadPriorityAndCulture. Writes are serialized on the shared objUpdateLock, while reads run
 * without it. No exception from the data layer reaches the caller: each one is logged through
 * RILCommonDebug.ErrorLog. Reads may then call themselves again when two caller-frame names
 * differ, and otherwise return null, 0 or false. Output inserts, updates and deletes then tell
 * OutputsUpdated subscribers about the affected panel, which is looked up through GetPanelsById
 * after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using System.Threading;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.Remoting.Activation;
using System.Data.SqlClient;

namespace Brarenix.Musketeer.Server
{
    sealed internal partial class DB : MarshalByRefObject,IAccessGrp,ICards,IDepartment,IDoors,IEmployees,IEvent,IHoliday,
                        IMessage,INetworks,IPanels,IReaders,ITimeZone,IOperator,IAccReaderTZ,IProtocol,IReports,
                        IAreaReader,IAccessArea,IStatusMap, ISiteCode, IInput,IOutput,IInputGroup,IOutputGroup,IInputPanel,
                        IOutputPanel,ILinksPanel,ILinkAlarmPC,IAntipReader,IGlobalAp,ISlot,IDownload,IEmployeeUserField,
                        IBackup , IRun,IColor , IUserField, IUserFieldList,ICompanyDetails,IPanelFilter , IAlarm,IViTraxServer ,ICameraViTrax,
                        ICameraOptions,ICameraSnapshots,IReaderAccess , IDoorWarning, INetworksDaylight , IEventFilter, IHlxPanel,
                        IHlxAutomationSettings  
            , IHlxMessage, IHlxZone , IHlxEnrollment,IHlxDelays,IHlxAutoArming
            , IHlxSirens,IHlxGeneralSecurity,IHlxExtendedOption,IHlxCommunication
            , IHlxGprs,IHlxPrivateReporting,IHlxCentralStation,IHlxMiscellaneous
            ,IHlxProtocol,IHlxSecurity , IHlxEvent  , IHLXACLink  , IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking,IExtraAction
            , ITASchedule  , ITAPayment  , ITABreak  , ITATimegroup ,ITAReaders , ITAReport , ITAPreview , ITAEvents ,ITADetails
            ,IReaderRuleData, IReaderFormat, IReaderFormatRules , IUserCardAndCardGroup,ICardAutomations,ICardClubDesign,IUserStatus
            , IHikVisionServer, IHikVisionCamera
            , IInterlink
            , ICardDesignField, ITimeKeeper, ISite, ILprServer,IVehicle,IVehicleManufactor ,IVehicleType
            ,IVehicleAccessGroup,IVehicleAccessGrpCameraTZ,IInputLprPanel,IGeneralCComm,ILPROutput
            ,IReportAuto,IACComm
    {
        #region outputs
        // Reads take no lock on objUpdateLock, so one can run while a write holds the lock in
        // another thread; the result is whatever OutputDB returns for the group id.
        public InOutInfo[] GetOutputsByGroup(int grp)
        {
            // Called before the try, so an exception thrown here is not caught by this method and
            // reaches the caller.
            SetThreadPriorityAndCulture();
            try
            {
                return OutputDB.Instance.GetOutputsByGroup(grp);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // The error is logged first. If GetCallerFunction(1) and GetCallerFunction(2)
                // return different values, the call is repeated with the same argument; otherwise
                // null is returned. The repeat runs through this whole method again, so a second
                // failure is logged a second time and meets the same comparison.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByGroup(grp) : null;
            }
        }
        public InOutInfo[] GetOutputsByPanel(int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputDB.Instance.GetOutputsByPanel(pnlid);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByPanel(pnlid) : null;
            }
        }
        // types and pnlid go to OutputDB unchanged; this method does no check of its own on the
        // types array.
        public InOutInfo[] GetOutputsByType(eInOutType[] types , int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputDB.Instance.GetOutputsByType(types,pnlid);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetOutputsByType(types, pnlid) : null;
            }
        }
        // Writes under the shared lock like the other output writes but raises no OutputsUpdated
        // event, so subscribers hear nothing of status changes made here.
        public void UpdateOutputStatus(InOutInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // objUpdateLock is taken by every write in this class, so at most one of them is
                // inside the data layer at a time.
                lock (objUpdateLock)
                {
                    OutputDB.Instance.UpdateOutputStatus(info);
                }
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }
        public void DeleteOutput(int output, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    OutputDB.Instance.DeleteOutput(output, pnl);
                }
                // The event is raised after the lock is released, with the panel re-read through
                // GetPanelsById. An exception from that lookup or from a handler falls into the
                // catch below and is only logged, so the caller sees no error even though the
                // delete has already gone through.
                RaiseOutputsUpdated(GetPanelsById(pnl));
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }
        // Removes the panel's outputs in one data-layer call and raises a single event for the
        // panel, not one per output.
        public void DeleteOutputByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    OutputDB.Instance.DeleteOutputByPanel(pnl);
                }
                RaiseOutputsUpdated(GetPanelsById(pnl));
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }
        // The panel reported to subscribers is taken from info.IdPanel, so that field decides
        // which panel the event names.
        public void InsertOutput(InOutInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    OutputDB.Instance.InsertOutput(info);
                }
                RaiseOutputsUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }
        // Same flow as InsertOutput: write under the lock, then an event for info.IdPanel; only
        // that one panel is reported, whatever the update changed.
        public void UpdateOutput(InOutInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    OutputDB.Instance.UpdateOutput(info);
                }
                RaiseOutputsUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }
        // Subscribe and unsubscribe take no lock: each builds a new delegate and publishes it with
        // a compare-and-swap on outputsUpdated.
        public event EventHandler<EntityEventArgs> OutputsUpdated
        {
            add
            {
                // Snapshot of the current invocation list; delegates are immutable, so Combine
                // returns a new list and leaves this one unchanged.
                EventHandler<EntityEventArgs> priorValue = outputsUpdated;
                EventHandler<EntityEventArgs> currentValue;
                do
                {
                    currentValue = priorValue;
                    EventHandler<EntityEventArgs> newValue = (EventHandler<EntityEventArgs>)Delegate.Combine(currentValue, value);
                    // CompareExchange stores newValue only if outputsUpdated still equals
                    // currentValue, and it returns what it found. If another thread changed the
                    // field in between, the loop retries from that newer value. Example: two
                    // threads add A and B to an empty list at once. One stores A. The other finds
                    // A instead of null, recombines to A+B and succeeds on its second pass.
                    priorValue = Interlocked.CompareExchange(ref outputsUpdated, newValue, currentValue);
                } while (priorValue != currentValue);
            }
            remove
            {
                EventHandler<EntityEventArgs> priorValue = outputsUpdated;
                EventHandler<EntityEventArgs> currentValue;
                do
                {
                    currentValue = priorValue;
                    // Delegate.Remove drops the last matching occurrence of value. Removing a
                    // handler that isn't subscribed leaves the list as it was, and removing the
                    // only one leaves null.
                    EventHandler<EntityEventArgs> newValue = (EventHandler<EntityEventArgs>)Delegate.Remove(currentValue, value);
                    priorValue = Interlocked.CompareExchange(ref outputsUpdated, newValue, currentValue);
                } while (priorValue != currentValue);
            }
        }

        // Handlers run synchronously on the thread that did the write, so a slow handler delays
        // the return of InsertOutput, UpdateOutput or the deletes. info.ID is read only when at
        // least one handler is attached.
        private void RaiseOutputsUpdated(BaseEntityInfo info) 
        {
            if (outputsUpdated != null)
            {
                outputsUpdated(this, new EntityEventArgs(info, info.ID));
            }
        }
        #endregion
        #region IPanelFilter Members

        // Panel-filter writes hold objUpdateLock like output writes but raise no event.
        public void UpdateFilter(PanelFilterInfo panelFilter)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    PanelFilterDB.Instance.UpdateFilter(panelFilter);
                }
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }

        public void DeleteFilter(long AutoNum)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock(objUpdateLock)
                {
                    PanelFilterDB.Instance.DeleteFilter(AutoNum);
                }
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }

        // Removes every filter of the panel in one call; nothing is returned, and errors are only
        // logged, so the caller can't tell a failure from a panel that had no filters.
        public void DeleteFilterByPanel(int IdPanel)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock(objUpdateLock)
                {
                    PanelFilterDB.Instance.DeleteFilterByPanel(IdPanel);
                }
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
            }
        }

        public PanelFilterInfo[] GetPanelsFilter()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelFilterDB.Instance.GetPanelsFilter();
            }
            catch(Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // Same retry rule as the output reads: repeat when the two caller names differ,
                // else null.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsFilter() : null;
            }
        }

        public PanelFilterInfo[] GetFilterByIdPanel(int IdPanel)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelFilterDB.Instance.GetFilterByIdPanel(IdPanel);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFilterByIdPanel(IdPanel) : null;
            }
        }

        // Returns what PanelFilterDB.InsertFilter returns; on any failure it returns 0 with no
        // retry, because writes never repeat themselves.
        public int InsertFilter(PanelFilterInfo PanelFilter)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock(objUpdateLock)
                {
                    // Returning inside the lock block still releases objUpdateLock, since lock
                    // expands to try/finally.
                    return PanelFilterDB.Instance.InsertFilter(PanelFilter);
                }
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return 0;
            }
        }
        // Inserts a whole array for one panel in a single locked call and returns the array
        // PanelFilterDB gives back; on failure the result is null, with no retry.
        public PanelFilterInfo[] InsertFilterArray(PanelFilterInfo[] PanelFilter, int panelID)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return PanelFilterDB.Instance.InsertFilterArray(PanelFilter, panelID);
                }
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return null;
            }
        }

        public PanelFilterInfo GetFilterByID(int IdFilter)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelFilterDB.Instance.GetFilterByID(IdFilter);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // A single filter falls back to null like the array reads, so null here covers
                // both a failed lookup and whatever PanelFilterDB itself returns for an unknown
                // id.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFilterByID(IdFilter) : null;
            }
        }
        #endregion   
        #region IPanel
        public BasePanelInfo[] GetFreeAccGrpPanels(int net, int grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetFreeAccGrpPanels(net, grp);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // Panel reads use the same shape as the output reads: no lock, one logged error,
                // then a repeat or a default value.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeAccGrpPanels(net, grp) : null;
            }
        }
        public int GetFreeHardware(int net)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetFreeHardware(net);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // Falls back to 0 when no repeat happens, so 0 from this method can be either a
                // value from PanelsDB or the sign of an error.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeHardware(net) : 0;
            }
        }
        public int GetFreeHardwareSecond(int net)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetFreeHardwareSecond(net);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // Same fallback as GetFreeHardware: 0 on an error that isn't repeated.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeHardwareSecond(net) : 0;
            }
        }

        public BasePanelInfo GetPanelByHardware(int net, int grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelByHardware(net, grp);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelByHardware(net, grp) : null;
            }
        }

        public BasePanelInfo GetPanelsById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelsById(id);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // The output writes call this after their lock is released to find the panel they
                // report, so its repeat and null fallback apply there too. A null panel that
                // reaches RaiseOutputsUpdated with a handler attached throws on info.ID, and the
                // writer's catch logs it.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsById(id) : null;
            }
        }
        public BasePanelInfo[] GetPanelsWithUserCounter()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelsWithUserCounter();
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsWithUserCounter() : null;
            }
        }
        public bool GetIfPanelsWithUserCounter(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetIfPanelsWithUserCounter(id);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // false is both a real answer from PanelsDB and the fallback after an error, so
                // callers can't tell the two apart.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetIfPanelsWithUserCounter(id) : false;
            }
        }

        public BasePanelInfo[] GetPanels()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanels();
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanels() : null;
            }
        }
        public bool IfPanelsExist()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.IfPanelsExist();
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // As with GetIfPanelsWithUserCounter, false here may mean either no panels or a
                // failed query.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? IfPanelsExist() : false;
            }
        }
        public BasePanelInfo[] GetPanelsByNet(int net)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelsByNet(net);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsByNet(net) : null;
            }
        }

        public BasePanelInfo[] GetFullPanelsByNet(int net)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetFullPanelsByNet(net);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFullPanelsByNet(net) : null;
            }
        }
        public BasePanelInfo GetFullPanel(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetFullPanel(id);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFullPanel(id) : null;
            }
        }
        public int GetPanelsNumByNet(int net)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelsNumByNet(net);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // 0 fallback: a failed count looks the same as a network with no panels.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsNumByNet(net) : 0;
            }
        }
        public BasePanelInfo[] GetPanelsEnabledByNet(int idnet,bool enbl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return PanelsDB.Instance.GetPanelsEnabledByNet(idnet,enbl);
            }
            catch (Exception Ex)
            {
               RILCommonDebug.ErrorLog(Ex);
                // idnet and enbl go to PanelsDB unchanged, and the repeat on failure passes both
                // again.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPanelsEnabledByNet(idnet,enbl) : null;
            }
        }
        #endregion
    }
}
