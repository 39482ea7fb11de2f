/*
 * Serves network daylight, operator, output group, LPR output, output panel and output records to
 * callers of DB by passing each call to one singleton data class: NetworksDaylightDB, OperatorsDB,
 * OutputGroupDB, LPROutputDB, OutputPanelDB or OutputDB. Every method first calls
 * SetThreadPriorityAndCulture and then makes its single data call inside a try block. Methods that
 * insert, update, delete or change data hold the shared objUpdateLock for that call, so such
 * writes run one at a time. Reads take no lock. Exceptions are logged through
 * RILCommonDebug.ErrorLog and not rethrown: writes then return nothing, 0 or null, while reads
 * either return null or call themselves again, chosen by comparing two caller frames.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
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
        #region NETWORK DAYLIGHT
        // Returns the NetworksDaylightInfo that NetworksDaylightDB hands back for the insert, or
        // null if anything in the try block threw, so callers must test for null before using it.
        public NetworksDaylightInfo InsertNetworksDaylight(NetworksDaylightInfo info)
        {
            // This call sits outside the try block, so an exception raised here is neither logged
            // nor swallowed and reaches the caller directly; the same holds in every method below.
            SetThreadPriorityAndCulture();
            try
            {
                // The return is inside the lock statement, so objUpdateLock is released only after
                // the insert has completed and its result is taken; no other locked write can run
                // in between.
                lock (objUpdateLock)
                    return NetworksDaylightDB.Instance.InsertNetworksDaylight(info);
            }
            catch (Exception exc)
            {
                // The exception is logged and dropped, so the caller never sees it and learns of
                // the failure only from the null returned below.
                RILCommonDebug.ErrorLog(exc);
            }
            // Reached only after a caught exception, because a successful insert has already
            // returned from inside the lock.
            return null;
        }

        // Update has no return value, so a failed update can only be seen in the error log.
        public void UpdateNetworksDaylight(NetworksDaylightInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    NetworksDaylightDB.Instance.UpdateNetworksDaylight(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Removes the daylight record for id under the same write lock as the insert and update,
        // so the three cannot overlap.
        public void DeleteNetworksDaylight(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    NetworksDaylightDB.Instance.DeleteNetworksDaylight(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        #endregion

        #region OPERATORS

        // No objUpdateLock here, so the check can run while a locked write to the same operator is
        // still in progress.
        public OperatorInfo CheckPassword(string pass, int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OperatorsDB.Instance.CheckPassword(pass, id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            // After a failure, null is returned if GetCallerFunction(1) equals
            // GetCallerFunction(2); otherwise CheckPassword calls itself with the same pass and
            // id. For example, a caller invokes CheckPassword, the data call throws, the frames
            // differ and a second CheckPassword runs, which logs again if it also fails and then
            // repeats this comparison. Whether that second call returns null or recurses further
            // depends only on what GetCallerFunction reports.
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : CheckPassword(pass, id);
        }

        public OperatorInfo GetOperatorById(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // A successful lookup is returned directly; the retry line below runs only after
                // an exception.
                return OperatorsDB.Instance.GetOperatorById(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            // Same retry-or-null choice as in CheckPassword, repeating the lookup for the same id.
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOperatorById(id);
        }

        public OperatorInfo[] GetOperators()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Returns the data layer's array unchanged; this method does not filter or copy
                // it.
                return OperatorsDB.Instance.GetOperators();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            // Retries GetOperators without arguments under the same caller-frame test, so a
            // persistent failure ends in null rather than an exception.
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOperators();
        }

        public void DeleteOperator(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Deletes the operator under objUpdateLock; a failure is only logged, so the
                // caller cannot tell whether the row is gone.
                lock (objUpdateLock)
                    OperatorsDB.Instance.DeleteOperator(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Returns the int produced by OperatorsDB.InsertOperator, or 0 when the insert throws.
        public int InsertOperator(OperatorInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return OperatorsDB.Instance.InsertOperator(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            // Callers get 0 for a failed insert; this method adds no other failure signal.
            return 0;
        }

        // The pass flag is passed on to OperatorsDB.UpdateOperator unchanged; how it affects the
        // update is decided there.
        public void UpdateOperator(OperatorInfo info, bool pass)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OperatorsDB.Instance.UpdateOperator(info, pass);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        #endregion

        #region OUTPUTGROUP

        // Forwards to OutputGroupDB.GetOutputGroups, whose name is plural unlike this method's.
        public GroupInfo[] GetOutputGroup()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputGroupDB.Instance.GetOutputGroups();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            // On failure, GetOutputGroup is retried or null is returned by the same caller-frame
            // comparison used for operators.
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputGroup();
        }

        public GroupInfo GetOutputGroupsByID(int id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputGroupDB.Instance.GetOutputGroupsByID(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputGroupsByID(id);
        }

        // The panel number pnl is the only filter and is passed through unchecked.
        public GroupInfo[] GetOutputGroupsByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputGroupDB.Instance.GetOutputGroupsByPanel(pnl);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputGroupsByPanel(pnl);
        }

        // Takes the whole GroupInfo rather than an id; which of its fields select the row is
        // decided by OutputGroupDB.
        public void DeleteOutputGroup(GroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputGroupDB.Instance.DeleteOutputGroup(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Returns the int from OutputGroupDB.InsertOutputGroup, or 0 if it throws, the same
        // convention as InsertOperator.
        public int InsertOutputGroup(GroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    return OutputGroupDB.Instance.InsertOutputGroup(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return 0;
        }

        // A failed group update is logged and not reported to the caller.
        public void UpdateOutputGroup(GroupInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputGroupDB.Instance.UpdateOutputGroup(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        #endregion
        #region LPROUTPUT

        // Reads without the lock, so it can overlap a locked insert or delete of LPR outputs for
        // the same camera.
        public LPROutputInfo[] GetLPROutputByLPRCameraId(int LPRCameraId)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return LPROutputDB.Instance.GetLPROutputByLPRCameraId(LPRCameraId);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetLPROutputByLPRCameraId(LPRCameraId);
        }

        // The whole array goes to LPROutputDB in one call while the lock is held, so no other
        // locked write interleaves with it. If the call throws partway, how many rows were stored
        // depends on LPROutputDB.
        public void InsertLPROutput(LPROutputInfo[] LPROutput)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    LPROutputDB.Instance.InsertLPROutput(LPROutput);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // The argument named outnum is passed as the only value to DeleteLPROutputByPanelId.
        public void DeleteLPROutputByPanelId(int outnum)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    LPROutputDB.Instance.DeleteLPROutputByPanelId(outnum);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // As above, outnum is passed as the only value, this time to DeleteLPROutputbyCameraId.
        public void DeleteLPROutputbyCameraId(int outnum)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    LPROutputDB.Instance.DeleteLPROutputbyCameraId(outnum);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        #endregion

        #region OUTPUTPANEL

        // tmp and pnl are passed to OutputPanelDB.GetOutputForCommand in that order, without
        // checking either.
        public InOutPanelInfo[] GetOutputForCommand(int tmp, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputPanelDB.Instance.GetOutputForCommand(tmp, pnl);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputForCommand(tmp, pnl);
        }

        public InOutPanelInfo[] GetOutputPanel()
        {
            SetThreadPriorityAndCulture();
            try
            {
                // Forwards to GetOutputPanels, the plural form of this method's name.
                return OutputPanelDB.Instance.GetOutputPanels();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputPanel();
        }

        public InOutPanelInfo[] GetOutputPanelByGroup(int grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputPanelDB.Instance.GetOutputPanelByGroup(grp);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputPanelByGroup(grp);
        }

        // Arguments are passed in the order pnl, grp, the same order as this method's parameters.
        public InOutPanelInfo[] GetOutputPanelByGroupPanel(int pnl, int grp)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputPanelDB.Instance.GetOutputPanelByGroupPanel(pnl, grp);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputPanelByGroupPanel(pnl, grp);
        }

        // Forwards to OutputPanelDB.GetOutputPanelsByPanel, whose name is plural unlike this
        // method's.
        public InOutPanelInfo[] GetOutputPanelByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputPanelDB.Instance.GetOutputPanelsByPanel(pnl);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputPanelByPanel(pnl);
        }

        // Deletes by outnum alone; DeleteOutputPanelByID below also takes a panel number.
        public void DeleteOutputPanel(int outnum)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputPanelDB.Instance.DeleteOutputPanel(outnum);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        public void DeleteOutputPanelByID(int outnum, int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputPanelDB.Instance.DeleteOutputPanelByID(outnum, pnl);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Deletes by panel number alone under the write lock.
        public void DeleteOutputPanelByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputPanelDB.Instance.DeleteOutputPanelByPanel(pnl);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        public void InsertOutputPanel(InOutPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputPanelDB.Instance.InsertOutputPanel(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // Both arrays go to OutputPanelDB in one call made while the lock is held once, so no
        // other locked write can run between the inserts and the deletes. A single exception is
        // logged for the whole change.
        public void ChangeOutputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputPanelDB.Instance.ChangeOutputPanels(insert, delete);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        // A failed update is logged only, the same as the other output panel writes.
        public void UpdateOutputPanel(InOutPanelInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                    OutputPanelDB.Instance.UpdateOutputPanel(info);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        #endregion

        #region OUTPUT

        // Takes a long id, unlike the int ids used elsewhere in this class, and passes it to
        // OutputDB unchanged.
        public InOutInfo GetOutputById(long id)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputDB.Instance.GetOutputById(id);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputById(id);
        }

        // Returns the description string from OutputDB; after a failure the retry test below
        // yields either null or a fresh call with the same outputnum and pnlid.
        public string GetOutputDescById(int outputnum, int pnlid)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputDB.Instance.GetOutputDescById(outputnum, pnlid);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputDescById(outputnum, pnlid);
        }

        // Unfiltered read of all outputs; as with the other reads, a failure leads to the
        // retry-or-null choice on the return line.
        public InOutInfo[] GetOutputs()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return OutputDB.Instance.GetOutputs();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetOutputs();
        }

        #endregion
    }
}
