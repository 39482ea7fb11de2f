/*
 * Exposes holiday, input, input-group and input-panel data to remote callers of the server-side DB
 * object. Each call first runs SetThreadPriorityAndCulture on the calling thread and then forwards
 * to the matching singleton store: HolidayDB, InputDB, InputGroupDB or InputPanelDB. Reads log any
 * exception and then either return null or 0, or call themselves again. Writes run inside the
 * shared objUpdateLock and log and swallow failures. Holiday writes always end by calling
 * TimezoneChecker.UpdateHolidays. Input writes that succeed publish the affected panel through the
 * InputsUpdated event, and subscribers are added and removed without a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB
        : MarshalByRefObject,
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
            IAlarm,
            IViTraxServer,
            ICameraViTrax,
            ICameraOptions,
            ICameraSnapshots,
            IReaderAccess,
            IDoorWarning,
            INetworksDaylight,
            IEventFilter,
            IHlxPanel,
            IHlxAutomationSettings,
            IHlxMessage,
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
        #region Holidays

        // Every Get method in this file follows this shape: prepare the thread, query the store,
        // and on an exception log it, then choose between giving up and repeating the call.
        public HolidayInfo GetHolidayById(int id)
        {
            // Placed before the try, so an exception thrown while preparing the thread is not
            // logged or retried here; it reaches the caller directly.
            SetThreadPriorityAndCulture();

            try
            {
                return HolidayDB.Instance.GetHolidayById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Compares what RILCommonDebug.GetCallerFunction returns for depths 1 and 2. If
                // they are equal, null is returned. Otherwise the method calls itself with the
                // same id, and that call repeats the logging and comparison. The caller gets a
                // holiday, null, or the result of the repeated attempt instead of the store's
                // exception.
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetHolidayById(id);
            }
        }

        // Returns the whole holiday list from HolidayDB, with the same log-then-retry-or-null
        // handling as GetHolidayById.
        public HolidayInfo[] GetHolidays()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return HolidayDB.Instance.GetHolidays();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetHolidays();
            }
        }

        // The enabled filter is applied inside HolidayDB.GetHolidaysEnabled, not here. Failure
        // handling matches the other reads.
        public HolidayInfo[] GetHolidaysEnabled()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return HolidayDB.Instance.GetHolidaysEnabled();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetHolidaysEnabled();
            }
        }

        public void DeleteHoliday(int info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // objUpdateLock is taken by every write in this file, so no two of these store
                // writes run at the same time while holding it.
                lock (objUpdateLock)
                {
                    HolidayDB.Instance.DeleteHoliday(info);
                }
            }
            catch (Exception ex)
            {
                // A failed delete is only logged. The method returns void, so the caller gets no
                // sign that it failed.
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                // In finally, so it runs on success and on failure, after the lock has been
                // released. Every delete call therefore reaches TimezoneChecker.UpdateHolidays.
                TimezoneChecker.UpdateHolidays();
            }
        }

        // Returns what HolidayDB.InsertHoliday produces, or 0 if it throws. The finally block runs
        // after that value is chosen but before the caller receives it.
        public int InsertHoliday(HolidayInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return HolidayDB.Instance.InsertHoliday(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // 0 is the failure value, so a caller cannot tell a failed insert from a store
                // call that itself returned 0.
                return 0;
            }
            finally
            {
                TimezoneChecker.UpdateHolidays();
            }
        }

        // Hands the whole AxTraxHoliday array to HolidayDB in one call under the lock, so no other
        // write here runs in the middle of the batch. False means the store threw.
        public bool InsertHolidayObj(AxTraxHoliday[] list1)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    return HolidayDB.Instance.InsertHolidayObj(list1);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
            finally
            {
                // TimezoneChecker.UpdateHolidays is called once for the whole batch, not once per
                // element, whatever the outcome.
                TimezoneChecker.UpdateHolidays();
            }
        }


        // Uses the same lock, log-only failure handling and unconditional
        // TimezoneChecker.UpdateHolidays as DeleteHoliday.
        public void UpdateHoliday(HolidayInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    HolidayDB.Instance.UpdateHoliday(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            finally
            {
                TimezoneChecker.UpdateHolidays();
            }
        }

        #endregion

        #region Inputs

        // Returns the inputs of one panel. On a store exception it logs it, then either returns
        // null or calls itself again with pnlid.
        public InOutInfo[] GetInputsByPanel(int pnlid)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputsByPanel(pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputsByPanel(pnlid);
            }
        }

        // Takes a long id, unlike the int ids of the other input reads, and passes it unchanged to
        // InputDB.
        public InOutInfo GetInputById(long id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputById(id);
            }
        }

        // Returns InputDB's description for input number inputnum on panel pnlid. Returns null
        // when it gives up after an error.
        public String GetInputDescById(int inputnum, int pnlid)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputDescById(inputnum, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputDescById(inputnum, pnlid);
            }
        }

        public InOutInfo[] GetInputs()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputs();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputs();
            }
        }

        // Returns the int array from InputDB.GetInput425MonitorByPanel for idPanel. Returns null
        // when it gives up after an error.
        public int[] GetInput425MonitorByPanel(int idPanel)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInput425MonitorByPanel(idPanel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInput425MonitorByPanel(idPanel);
            }
        }

        public InOutInfo[] GetInputsByGroup(int grp)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputsByGroup(grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputsByGroup(grp);
            }
        }

        // Hands the type array and the panel id to InputDB untouched. A repeated call reuses the
        // same array instance.
        public InOutInfo[] GetInputsByType(eInOutType[] types, int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputsByType(types, pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputsByType(types, pnl);
            }
        }

        // The return type is a value type, so giving up yields 0 instead of null. A caller cannot
        // tell that from a store call that returned 0.
        public int GetDoorID(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetDoorID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? 0
                    : GetDoorID(id);
            }
        }

        // Looks up the input tied to doorid through InputDB, with the usual null-or-repeat
        // handling.
        public InOutInfo GetInputByDoorId(int doorid)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputDB.Instance.GetInputByDoorId(doorid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputByDoorId(doorid);
            }
        }

        // Writes under the lock but, unlike UpdateInput, raises no InputsUpdated event.
        // Subscribers are not told about changes made through this method.
        public void UpdateInputStatus(InOutInfo inout)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    InputDB.Instance.UpdateInputStatus(inout);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Deletes input inp on panel pnl, then raises InputsUpdated with the panel entity returned
        // by GetPanelsById(pnl).
        public void DeleteInput(int inp, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    InputDB.Instance.DeleteInput(inp, pnl);
                }

                // Runs after the lock is released, so handlers do not execute while holding
                // objUpdateLock. If the delete throws, this line is skipped and no event is sent.
                // An exception from the panel lookup or from a handler is caught and logged by the
                // catch below.
                RaiseInputsUpdated(GetPanelsById(pnl));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Removes all of panel pnl's inputs in one store call and sends a single InputsUpdated
        // event for that panel.
        public void DeleteInputByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    InputDB.Instance.DeleteInputByPanel(pnl);
                }

                RaiseInputsUpdated(GetPanelsById(pnl));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Inserts the input, then announces its panel, with the same ordering and failure handling
        // as DeleteInput.
        public void InsertInput(InOutInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    InputDB.Instance.InsertInput(info);
                }

                // The panel comes from info.IdPanel, so the event names the panel that the new
                // input belongs to.
                RaiseInputsUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Same sequence as InsertInput: store write under the lock, then an event for
        // info.IdPanel, skipped if the write throws.
        public void UpdateInput(InOutInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    InputDB.Instance.UpdateInput(info);
                }

                RaiseInputsUpdated(GetPanelsById(info.IdPanel));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Subscribing and unsubscribing change the inputsUpdated delegate field without a lock,
        // using a compare-and-swap retry loop.
        public event EventHandler<EntityEventArgs> InputsUpdated
        {
            add
            {
                var original = inputsUpdated;
                EventHandler<EntityEventArgs> current;
                do
                {
                    current = original;
                    EventHandler<EntityEventArgs> afterAdd =
                        (EventHandler<EntityEventArgs>)
                        Delegate.Combine(current, value);
                    // CompareExchange stores afterAdd only if the field still holds current, and
                    // it returns whatever it found. If another thread changed the field in
                    // between, original differs from current and the loop retries with that newer
                    // list, so a handler added at the same moment is not lost. Example: thread A
                    // reads list L, thread B stores L+h2, A's exchange fails and returns L+h2,
                    // then A retries and stores L+h2+h1.
                    original =
                        Interlocked.CompareExchange(ref inputsUpdated, afterAdd, current);
                } while (!ReferenceEquals(original, current));
            }

            remove
            {
                var original = inputsUpdated;
                EventHandler<EntityEventArgs> current;

                do
                {
                    current = original;
                    // Delegate.Remove returns null when value was the only handler, which leaves
                    // the field null. Removing a handler that is not subscribed leaves the list
                    // unchanged.
                    EventHandler<EntityEventArgs> afterRemove =
                        (EventHandler<EntityEventArgs>)
                        Delegate.Remove(current, value);
                    // Same conditional exchange as in add. A lost race repeats the removal against
                    // the list another thread stored.
                    original =
                        Interlocked.CompareExchange(ref inputsUpdated, afterRemove, current);
                } while (!ReferenceEquals(original, current));
            }
        }

        // Calls every subscriber with this DB instance as sender and the entity plus its ID as
        // event data. With no subscribers the field is null and nothing is called.
        private void RaiseInputsUpdated(BaseEntityInfo info)
        {
            if (inputsUpdated != null)
            {
                inputsUpdated(this, new EntityEventArgs(info, info.ID));
            }
        }

        #endregion

        #region Input Group

        // Input-group reads use the same log-then-retry-or-null handling, forwarding to
        // InputGroupDB.
        public GroupInfo[] GetInputGroups()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputGroupDB.Instance.GetInputGroups();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputGroups();
            }
        }

        // Returns the single group with this id, or null when it gives up after an error.
        public GroupInfo GetInputGroupsByID(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputGroupDB.Instance.GetInputGroupsByID(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputGroupsByID(id);
            }
        }

        // Returns the groups tied to panel pnl, with the same failure handling.
        public GroupInfo[] GetInputGroupsByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputGroupDB.Instance.GetInputGroupsByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputGroupsByPanel(pnl);
            }
        }

        // Input-group writes take objUpdateLock like input writes, but they raise no event and do
        // not call TimezoneChecker.
        public void DeleteInputGroup(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    InputGroupDB.Instance.DeleteInputGroup(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public int InsertInputGroup(GroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // The result is copied to a local inside the lock and returned after the lock is
                // released. 0 is returned if the store throws.
                int result;
                lock (objUpdateLock)
                {
                    result = InputGroupDB.Instance.InsertInputGroup(info);
                }
                return result;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        // Updates the group under the lock; a failure is only logged.
        public void UpdateInputGroup(GroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    InputGroupDB.Instance.UpdateInputGroup(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region Input Panel

        // Passes temp and pnl straight to InputPanelDB.GetInputForCommand. On failure it returns
        // null or calls itself again with the same pair.
        public InOutPanelInfo[] GetInputForCommand(int temp, int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputPanelDB.Instance.GetInputForCommand(temp, pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputForCommand(temp, pnl);
            }
        }

        public InOutPanelInfo[] GetInputPanel()
        {
            SetThreadPriorityAndCulture();

            try
            {
                // This wrapper, named GetInputPanel, forwards to the store's GetInputPanels. The
                // repeat path below calls the wrapper again, so the thread is prepared once more.
                return InputPanelDB.Instance.GetInputPanels();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputPanel();
            }
        }

        // Returns the input-panel records for group grp, with the same failure handling as the
        // other reads.
        public InOutPanelInfo[] GetInputPanelByGroup(int grp)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return InputPanelDB.Instance.GetInputPanelByGroup(grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) ==
                    RILCommonDebug.GetCallerFunction(2)
                    ? null
                    : GetInputPanelByGroup(grp);
            }
        }
        #endregion
    }
}
