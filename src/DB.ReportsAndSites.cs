/*
 * Serves report, run-settings, site, site-code and slot requests on the server object by passing
 * each call to the shared Instance of a matching data class: ReportDB, RunDB, SiteDB, SiteCodeDB
 * or SlotDB. Nearly every public method first calls SetThreadPriorityAndCulture and then makes the
 * data call inside a try block. When a read method's call throws, it logs the exception and may
 * call itself once more with the same arguments; otherwise it returns null or 0. Write methods run
 * under the shared objUpdateLock, are never repeated, and on failure only log and return a
 * default. UpdateRun also passes the new run settings on to the employee data class, the current
 * language and the entity-changed event.
 */
using System;
using System.Data;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.ServiceModel;



namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB : 
         MarshalByRefObject,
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
        #region Reports Methods
        // Returns access report rows filtered by the user list and event list strings and the date
        // range. Both strings are handed to ReportDB unchanged, so they must already be in the
        // format ReportDB expects.
        public ReportInfo[] GetAccessReport(string strListUsers, string strSelectedEvents, DateTime dateFrom, DateTime dateTo)
        {
            // This call sits before the try block, so if it throws, nothing is logged or retried
            // here and the exception goes straight to the caller.
            SetThreadPriorityAndCulture();

            try
            {
                // Read calls like this one take no lock on objUpdateLock, so they can overlap with
                // the locked writes further down this class.
                return ReportDB.Instance.GetAccessReport(strListUsers, strSelectedEvents, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                // The log entry is written before the retry decision, so a call that fails, is
                // retried and fails again leaves two entries.
                RILCommonDebug.ErrorLog(ex);
                // This retry guard is shared by every read method here. The method calls itself
                // with the same arguments only when GetCallerFunction(1) and GetCallerFunction(2)
                // return different values. When they are equal it returns null, and this
                // comparison is the only thing in the method that stops further recursion.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAccessReport(strListUsers, strSelectedEvents, dateFrom, dateTo);
                // Callers get null rather than an empty array on failure, so they must check for
                // null before iterating the result.
                return null;
            }
        }

        // Builds the attendance report for the employee and reader lists over the date range. The
        // arrival and exit flags, the working-hours bounds and the overnight option pass straight
        // to ReportDB.GetAttendance in this same order.
        public ReportInfo[] GetAttendance(string empList, string readersList, int reportType, string strListDays, bool autoArrival, bool autoExit, DateTime startWorking, DateTime endWorking, bool overNightOption, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                // No argument is checked here. For example, a dateFrom later than dateTo, or any
                // reportType value, reaches ReportDB exactly as the caller sent it.
                return ReportDB.Instance.GetAttendance(empList, readersList, reportType, strListDays, autoArrival, autoExit, startWorking, endWorking, overNightOption, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                // Same retry guard as in GetAccessReport. The recursive call repeats all eleven
                // arguments in the same order, so adding a parameter means changing the signature,
                // the data call and this call together.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetAttendance(empList, readersList,  reportType,  strListDays,  autoArrival,  autoExit,  startWorking, endWorking,  overNightOption,  dateFrom, dateTo);
                return null;
            }

        }
        // Returns user report rows for the department ids in args. The array is passed through
        // unchanged, whether it is empty or null.
        public ReportInfo[] GetUsersForDepartment(int[] args)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetUsersForDepartment(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // A retry reuses the same args array instance, so anything ReportDB changed in it
                // during the failed attempt is still there on the second call.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetUsersForDepartment(args);
                return null;
            }

        }
        // Takes no parameters, so a retry repeats exactly the same reader query. A second failure
        // returns null.
        public ReportInfo[] GetReadersReportInfo()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetReadersReportInfo();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReadersReportInfo();
                return null;
            }

        }
        // Panel listing for reports. Its error path, logging, one guarded self-call, then null,
        // matches the other parameterless report methods.
        public ReportInfo[] GetPanelsReportInfo()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetPanelsReportInfo();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetPanelsReportInfo();
                return null;
            }

        }
        // Employee listing for reports. It follows the same delegate, log and retry pattern as
        // GetPanelsReportInfo.
        public ReportInfo[] GetEmployeesReportInfo()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetEmployeesReportInfo();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetEmployeesReportInfo();
                return null;
            }

        }
        // Fingerprint event report for the given reader id string and date range. The four outcome
        // strings (access denied, wrong card key, failed read, failed verify) are not parsed here
        // and go to ReportDB as-is.
        public ReportInfo[] GetFingerprintReport(string strReaderID, string accessDenied, string wrongCardKey, string failedReadingFingerprint, string failedVerifyFingerprint, DateTime dateFrom, DateTime dateTo)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetFingerprintReport(strReaderID, accessDenied, wrongCardKey, failedReadingFingerprint, failedVerifyFingerprint, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetFingerprintReport(strReaderID, accessDenied, wrongCardKey, failedReadingFingerprint, failedVerifyFingerprint, dateFrom, dateTo);
                return null;
            }

        }
        // Area access report with no filter arguments. A failure is handled with the shared retry
        // guard.
        public ReportInfo[] GetReportAreaAccess()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetReportAreaAccess();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReportAreaAccess();
                return null;


            }
        }
        // Roll-call report for the listed areas restricted by hours. The hours value is not
        // range-checked, so zero or negative values reach ReportDB unchanged.
        public ReportInfo[] GetReportRollCallAreasByHours(string listAreas, int hours)
        {

            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetReportRollCallAreasByHours(listAreas, hours);
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReportRollCallAreasByHours(listAreas, hours);
                return null;
            }
        }

        // Same area roll-call report without the hours restriction. The areas string goes through
        // unchanged.
        public ReportInfo[] GetReportRollCallAreas(string listAreas)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetReportRollCallAreas(listAreas);
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReportRollCallAreas(listAreas);
                return null;
            }
        }

        // Reader-based counterpart of GetReportRollCallAreasByHours. It passes listReaders and
        // hours on without validation.
        public ReportInfo[] GetReportRollCallReadersByHours(string listReaders, int hours)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetReportRollCallReadersByHours(listReaders, hours);
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReportRollCallReadersByHours(listReaders, hours);
                return null;

            }
        }

        // Reader-based roll call without an hours argument. On failure it behaves like the other
        // list-string report methods.
        public ReportInfo[] GetReportRollCallReaders(string listReaders)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReportDB.Instance.GetReportRollCallReaders(listReaders);
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReportRollCallReaders(listReaders);
                return null;
            }
        }

        // Last-known-position report. It takes no arguments and returns null if the call fails and
        // no retry is made.
        public ReportInfo[] GetLastKnownPosition()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetLastKnownPosition();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetLastKnownPosition();
                return null;
            }
        }

        // This is the only report method here that returns a DataSet instead of a ReportInfo
        // array. It still returns null on failure, like the others.
        public DataSet GetReportsDS()
        {
            SetThreadPriorityAndCulture();

            try
            {
                return ReportDB.Instance.GetReportsDS();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetReportsDS();
                return null;
            }
        }

        // Today's attendance-style listing. Any date boundary for "today" is decided inside
        // ReportDB, not here.
        public ReportInfo[] GetWhoHasBeenInToday()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return ReportDB.Instance.GetWhoHasBeenInToday();
            }
            catch (Exception ex)
            {
                
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetWhoHasBeenInToday();
                return null;
            }
        }

        //Update Manager Functions

        public void DeleteDefineReportObj(Guid reportId)
        {
            // Deletes the report definition identified by reportId while holding objUpdateLock.
            // That keeps it from running at the same time as any other locked write in DB.
            SetThreadPriorityAndCulture();

            try
            {
                // Unlike the read methods, a failed delete is never retried. Because the method
                // returns void, the caller cannot tell whether the delete happened.
                lock (objUpdateLock)ReportDB.Instance.DeleteDefineReportObj(reportId);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        // Saves a report definition's description, path, comp, report type, object text, type
        // number and automatic-report settings through ReportDB. It returns the Guid that ReportDB
        // gives back.
        public Guid UpdateDefineReportObj(Guid reportId, string description, string path, string comp, string reportType, string obj, int type, ReportAutoInfo ReportAuto)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The return statement sits inside the lock, so objUpdateLock is released only
                // after ReportDB has produced the Guid.
                lock (objUpdateLock) return ReportDB.Instance.UpdateDefineReportObj(reportId, description, path, comp, reportType, obj, type, ReportAuto);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Guid.Empty is the only failure signal, because the exception is logged and not
                // rethrown.
                return Guid.Empty;
            }
        }
        #endregion

        #region Run Methods
        /// <summary>
        /// This method is called from the gui to update the server with new information from run table
        /// </summary>
        /// <param name="info"></param>
        /// <param name="pcname"></param>
        public void UpdateRun(RunInfo info, string pcname)
        {
            // Thread setup happens before any state changes, so the employee photo flag below is
            // assigned under the adjusted thread culture.
            SetThreadPriorityAndCulture();

            try
            {
                //Db Photos.
                EmployeesDB.Instance.bExternalFiles = info.bExternalPhotos;

                // The run row is written under objUpdateLock. The bExternalFiles assignment just
                // above happens before the lock and outside it, so that flag stays changed even if
                // this write throws.
                lock (objUpdateLock)   RunDB.Instance.UpdateRun(info, pcname);
                
                // These two steps run only after the run write succeeds. If RunDB.UpdateRun
                // throws, the current language is not changed and no change event is raised.
                SetCurrentLanguage(info);
                // Raises a single RUN entity update carrying info as its only entity. The two
                // false flags are passed through as-is.
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.RUN, EntityAction.UPD, false, false));
            }

            catch (Exception ex)
            {
                // Exceptions from the write, the language update or the event are all logged here
                // and not rethrown, so the GUI caller sees no failure.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// This method is used to get information from the Run table, with the pacname from OperationSystem
        /// </summary>
        /// <returns></returns>
        public RunInfo GetRun()
        {
            // Reads the current run record. If the call fails and no retry is made, control leaves
            // the catch block and reaches the final null.
            SetThreadPriorityAndCulture();

            try
            {
                return RunDB.Instance.GetRun();
            }

            catch (Exception ex)
            {
                // Logged before the guarded retry, the same way the report methods do it.
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetRun();
            }
            // Reached only when the retry guard declines a second attempt.
            return null;
        }

        /// <summary>
        /// Gets the run without database checking.
        /// </summary>
        /// <returns></returns>
        internal static RunInfo GetRunWithoutDBChecking()
        {
            // This static method uses no instance state and skips both SetThreadPriorityAndCulture
            // and the retry guard. A single failure is logged and returns null.
            try
            {
                return RunDB.Instance.GetRun();
            }

            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return null;
        }

        /// <summary>
        /// This method is used to get information from the Run table by operationSystem pcname
        /// </summary>
        /// <param name="pcname"></param>
        /// <returns></returns>
        public RunInfo GetRun(string pcname)
        {
            // Same as GetRun(), but reads the run record for the given pcname. The name goes to
            // RunDB unchanged.
            SetThreadPriorityAndCulture();

            try
            {
                return RunDB.Instance.GetRun(pcname);
            }

            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The retry passes pcname again, so a second attempt looks up the same computer
                // name.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetRun(pcname);
            }
            return null;
        }

        /// <summary>
        /// Variables updated by RaiseRunInfoChanged function
        /// </summary>      
        private void RaiseRunInfoChanged(object sender, EntityEventArgs e)
        {
            // Fetches the run record through the retrying GetRun() and copies three of its flags
            // into this object's fields. The work is not wrapped in a try block, so any exception
            // goes back to whoever raised the event.
            var ri = GetRun();
            
            this.bSaveSuccessDownload = ri.bShowdownloadSucceed;
            this.SavePanelFailedMessage = ri.bSavePanelFailedMessages;
            this.PopupOnCommunicationLost = ri.bPopupOnCommunicationLost;
        }

        #endregion

        #region ISite Members

        /// <summary>
        /// Gets the site list.
        /// </summary>
        /// <returns></returns>
        public SiteInfo[] GetSites()
        {
         
            // Returns every site row from SiteDB. On failure the shared retry guard decides
            // between a second attempt and null.
            SetThreadPriorityAndCulture();

            try
            {
                return SiteDB.Instance.GetSites();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSites();
            }

            return null;
        }

        /// <summary>
        /// Gets the site by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public SiteInfo GetSiteById(int id)
        {
            // Looks up one site by id. An id with no row gives whatever SiteDB returns; null is
            // returned here only after an exception.
            SetThreadPriorityAndCulture();

            try
            {
                return SiteDB.Instance.GetSiteById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
               
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSiteById(id);
            }
            return null;
        }

        /// <summary>
        /// Deletes the site.
        /// </summary>
        /// <param name="id">The id.</param>
        public void DeleteSite(int id)
        {
            // Deletes the site with this id under objUpdateLock. Failures are logged and not
            // retried, and the void return gives the caller no signal.
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock) SiteDB.Instance.DeleteSite(id);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Inserts the site.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        public int InsertSite(SiteInfo info)
        {
            // Inserts the site and returns the int that SiteDB gives back.
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock) return SiteDB.Instance.InsertSite(info);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // On failure the method returns 0, so callers can only tell a failed insert from a
                // successful one by checking for 0.
                return 0;
            }
        }

        /// <summary>
        /// Updates the site.
        /// </summary>
        /// <param name="info">The info.</param>
        public void UpdateSite(SiteInfo info)
        {
            // Updates the site under objUpdateLock. Exceptions are logged and swallowed, like the
            // other void writes.
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock) SiteDB.Instance.UpdateSite(info);

            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion

        #region ISiteCode Members

        /// <summary>
        /// Gets the site by reader.
        /// </summary>
        /// <param name="rdr">The RDR.</param>
        /// <returns></returns>
        public SiteCodeInfo[] GetSiteByReader(int rdr)
        {
            // Returns the site-code rows for reader rdr. The explicit else gives the same result
            // as the trailing null used by the other read methods.
            SetThreadPriorityAndCulture();

            try
            {
                return SiteCodeDB.Instance.GetSiteByReader(rdr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSiteByReader(rdr);
                else
                    return null;
            }
        }

        // Returns the site code numbers for a card type. Null is returned on failure, so callers
        // cannot treat it as an empty list.
        public int[] GetSiteCodesListByReaderType(eCardType crdtype)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return SiteCodeDB.Instance.GetSiteCodesListByReaderType(crdtype);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetSiteCodesListByReaderType(crdtype);
                else
                    return null;
            }
        }

        /// <summary>
        /// Deletes the site by reader.
        /// </summary>
        /// <param name="rdr">The RDR.</param>
        public void DeleteSiteByReader(int rdr)
        {
            // Removes all site codes tied to reader rdr under objUpdateLock. Nothing is retried or
            // reported on failure.
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock) SiteCodeDB.Instance.DeleteSiteByReader(rdr);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Inserts the site code.
        /// </summary>
        /// <param name="info">The info.</param>
        public void InsertSiteCode(SiteCodeInfo info)
        {
            // Adds one site code row under objUpdateLock. The void return gives the caller no
            // error signal, so a failed insert is visible only in the log.
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock) SiteCodeDB.Instance.InsertSiteCode(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
        #endregion

        #region ISlot Members

        // Looks up the card id stored in a slot of panel pnlid. It makes at most the one guarded
        // retry allowed by the shared guard.
        public int GetCardIdBySlot(int slot, int pnlid)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return SlotDB.Instance.GetCardIdBySlot(slot, pnlid);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
                    return GetCardIdBySlot(slot, pnlid);
            }
            // Reached when the retry guard declines another attempt. The caller gets 0, the same
            // value a real card id of 0 would have.
            return 0;
        }
        #endregion
    }
}
