/*
 * Forwards time-attendance operations on breaks, payments, previews, detail rows, readers, reports
 * and status-map items from DB to the singleton data-access objects reached through
 * BaseDB<T>.Instance, passing arguments through unchanged. Every method first calls
 * SetThreadPriorityAndCulture, then makes one data-access call inside a try block. Most writes,
 * and the GetPreviewByUser read, run under the shared objUpdateLock field, so they are serialized
 * against one another. Exceptions from the data-access call are logged through
 * RILCommonDebug.ErrorLog and not rethrown. After that, reads may call themselves again or return
 * null, inserts return 0, and void methods simply return.
 */
using System;
using System.Data;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class DB
    {
        /// <summary>
        /// Writes the item while holding objUpdateLock. A failure is only logged, so the caller
        /// gets no sign that the update did not take place.
        /// </summary>
        public void UpdateStatusMapItem(StatusMapItemInfo info)
        {
            // This call sits outside the try block, as it does in every method here, so an
            // exception it raises is not caught or logged by this method.
            SetThreadPriorityAndCulture();
            try
            {
                // This is the same lock object taken by the other writes below, so only one of
                // these locked calls runs at a time on that object.
                lock (objUpdateLock)
                {
                    BaseDB<StatusMapsDB>.Instance.UpdateStatusMapItem(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reads are not locked, so they can run while a locked write is in progress.
        /// </summary>
        public TABreakInfo[] GetBreaks()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TABreakDB>.Instance.GetBreaks();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // If GetCallerFunction(1) and GetCallerFunction(2) differ, the method calls itself
                // again with the same arguments; if they are equal, it returns null. The second
                // attempt is a nested call, so its own catch makes the same comparison from one
                // stack frame deeper, and that result decides whether another attempt follows.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetBreaks() : null;
            }
        }

        /// <summary>
        /// Looks up a single break by id through TABreakDB.
        /// </summary>
        public TABreakInfo GetBreakById(int IdBreak)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TABreakDB>.Instance.GetBreakById(IdBreak);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // A null result here can come from TABreakDB returning null or from a failure that
                // ended in the null branch, and the caller cannot tell which.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetBreakById(IdBreak) : null;
            }
        }

        /// <summary>
        /// The level is taken as a raw byte and passed on unchanged, while the payment counterpart
        /// below takes eTAHourLevel.
        /// </summary>
        public TABreakInfo GetBreakBySchedule(int IdSchedule, byte eLevel)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TABreakDB>.Instance.GetBreakBySchedule(IdSchedule, eLevel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetBreakBySchedule(IdSchedule, eLevel) : null;
            }
        }

        /// <summary>
        /// Returns the breaks keyed by the schedule id, using the same log-then-retry-or-null
        /// handling as the other reads.
        /// </summary>
        public TABreakInfo[] GetBreaksBySchedule(int IdSchedule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TABreakDB>.Instance.GetBreaksBySchedule(IdSchedule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetBreaksBySchedule(IdSchedule) : null;
            }
        }

        /// <summary>
        /// The parameter named info is the id passed straight to TABreakDB.DeleteBreak.
        /// </summary>
        public void DeleteBreak(int info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TABreakDB>.Instance.DeleteBreak(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The value is returned from inside the lock statement, and the lock is released as the
        /// method returns.
        /// </summary>
        public int InsertBreak(TABreakInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<TABreakDB>.Instance.InsertBreak(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // An exception turns into 0, so callers see 0 when the insert failed.
                return 0;
            }
        }

        /// <summary>
        /// Updates under objUpdateLock. Errors are logged and swallowed, so the method returns
        /// normally either way.
        /// </summary>
        public void UpdateBreak(TABreakInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TABreakDB>.Instance.UpdateBreak(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The preview id is a long here, while the other preview methods key by int report and
        /// user ids.
        /// </summary>
        public TADetailsInfo[] GetDetailByPreview(long IdPreview)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TADetailDB>.Instance.GetDetailByPreview(IdPreview);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDetailByPreview(IdPreview) : null;
            }
        }

        /// <summary>
        /// Returns the DataSet built by TAPreviewDB, or null when a failure ends in the null branch
        /// of the retry rule.
        /// </summary>
        public DataSet GetTAPreviewDS(int IdReport)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAPreviewDB>.Instance.GetTAPreviewDS(IdReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetTAPreviewDS(IdReport) : null;
            }
        }

        /// <summary>
        /// Unlike the other writes in this file, this call is not made under objUpdateLock, so it
        /// can run alongside them.
        /// </summary>
        public void UpdateDetailGrid(TADetailsInfo Detail)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BaseDB<TADetailDB>.Instance.UpdateDetailGrid(Detail);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The whole event computation runs while holding objUpdateLock, so every other locked call
        /// here waits until it finishes. A failure part-way through is only logged.
        /// </summary>
        public void ComputeTAEvents(TAReportInfo _reportInfo, EmployeeInfo[] empInfos)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TAEventsDB>.Instance.ComputeTAEvents(_reportInfo, empInfos);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns the payment list, using the same log-then-retry-or-null handling as GetBreaks.
        /// </summary>
        public TAPaymentInfo[] GetPayments()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAPaymentDB>.Instance.GetPayments();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPayments() : null;
            }
        }

        /// <summary>
        /// Looks up a single payment by id through TAPaymentDB.
        /// </summary>
        public TAPaymentInfo GetPaymentById(int IdPayment)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAPaymentDB>.Instance.GetPaymentById(IdPayment);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPaymentById(IdPayment) : null;
            }
        }

        /// <summary>
        /// The level is passed as an eTAHourLevel value rather than the raw byte used by
        /// GetBreakBySchedule.
        /// </summary>
        public TAPaymentInfo GetPaymentBySchedule(int IdSchedule, eTAHourLevel eLevel)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAPaymentDB>.Instance.GetPaymentBySchedule(IdSchedule, eLevel);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPaymentBySchedule(IdSchedule, eLevel) : null;
            }
        }

        /// <summary>
        /// Returns the payments keyed by the schedule id.
        /// </summary>
        public TAPaymentInfo[] GetPaymentsBySchedule(int IdSchedule)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAPaymentDB>.Instance.GetPaymentsBySchedule(IdSchedule);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPaymentsBySchedule(IdSchedule) : null;
            }
        }

        /// <summary>
        /// The parameter named info is the id passed to TAPaymentDB.DeletePayment.
        /// </summary>
        public void DeletePayment(int info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TAPaymentDB>.Instance.DeletePayment(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns the value from TAPaymentDB.InsertPayment, or 0 when the call throws.
        /// </summary>
        public int InsertPayment(TAPaymentInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<TAPaymentDB>.Instance.InsertPayment(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates under objUpdateLock, and errors are only logged.
        /// </summary>
        public void UpdatePayment(TAPaymentInfo info)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TAPaymentDB>.Instance.UpdatePayment(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Hands the report and its employee array to TAPreviewDB in one locked call. The method
        /// returns that call's value, or 0 on an exception.
        /// </summary>
        public int InsertPreview(TAReportInfo reportInfo, EmployeeInfo[] empInfos)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<TAPreviewDB>.Instance.InsertPreview(reportInfo, empInfos);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates the preview under objUpdateLock, with errors only logged.
        /// </summary>
        public void UpdatePreview(TAPreviewInfo Preview)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TAPreviewDB>.Instance.UpdatePreview(Preview);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// This read takes objUpdateLock, unlike the other reads here, so it waits for any locked
        /// write in progress.
        /// </summary>
        public TAPreviewInfo[] GetPreviewByUser(int IdReport, int IdUser)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<TAPreviewDB>.Instance.GetPreviewByUser(IdReport, IdUser);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The lock has already been released when the catch runs, so logging happens
                // outside it, and a retry takes the lock again from the start.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetPreviewByUser(IdReport, IdUser) : null;
            }
        }

        /// <summary>
        /// Removes the previews by report id under objUpdateLock.
        /// </summary>
        public void DeletePreviewByReport(int IdReport)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TAPreviewDB>.Instance.DeletePreviewByReport(IdReport);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Reads readers by timegroup id, the same key that DeleteTAReaders uses.
        /// </summary>
        public TAReadersInfo[] GetTAReadersByTimegroup(int IdTimegroup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReadersDB>.Instance.GetTAReadersByTimegroup(IdTimegroup);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetTAReadersByTimegroup(IdTimegroup) : null;
            }
        }

        /// <summary>
        /// Deletes by timegroup id rather than by a single reader id, under objUpdateLock.
        /// </summary>
        public void DeleteTAReaders(int IdTimegroup)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    BaseDB<TAReadersDB>.Instance.DeleteTAReaders(IdTimegroup);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns the value from TAReadersDB.InsertTAReaders, or 0 when the call throws.
        /// </summary>
        public int InsertTAReaders(TAReadersInfo TAReaders)
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock (objUpdateLock)
                {
                    return BaseDB<TAReadersDB>.Instance.InsertTAReaders(TAReaders);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return 0;
            }
        }

        /// <summary>
        /// This overload takes no filter and forwards to TAReportDB.GetTAReports().
        /// </summary>
        public TAReportInfo[] GetTAReports()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.GetTAReports();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetTAReports() : null;
            }
        }

        /// <summary>
        /// The bExcept flag is passed through unchanged, and a retry reuses the same flag value.
        /// </summary>
        public TAReportInfo[] GetTAReports(bool bExcept)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.GetTAReports(bExcept);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetTAReports(bExcept) : null;
            }
        }

        /// <summary>
        /// Looks up a single report by id, returning null when a failure ends in the null branch.
        /// </summary>
        public TAReportInfo GetTAReportById(int IdReport)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.GetTAReportById(IdReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetTAReportById(IdReport) : null;
            }
        }

        /// <summary>
        /// Returns the EmployeeInfo array produced by TAReportDB, with the same failure handling as
        /// the other reads.
        /// </summary>
        public EmployeeInfo[] GetEmployeesTAReport()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.GetEmployeesTAReport();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesTAReport() : null;
            }
        }

        /// <summary>
        /// The report object is passed through as given, and a retry reuses the same instance.
        /// </summary>
        public EmployeeInfo[] GetEmployeesByReport(TAReportInfo ReportInfo)
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.GetEmployeesByReport(ReportInfo);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesByReport(ReportInfo) : null;
            }
        }

        /// <summary>
        /// Returns the DepartmentInfo array produced by TAReportDB.GetDepartmentsTAReport.
        /// </summary>
        public DepartmentInfo[] GetDepartmentsTAReport()
        {
            SetThreadPriorityAndCulture();
            try
            {
                return BaseDB<TAReportDB>.Instance.GetDepartmentsTAReport();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDepartmentsTAReport() : null;
            }
        }

        /// <summary>
        /// Runs without objUpdateLock, unlike DeletePreviewByReport, so it is not serialized
        /// against the locked writes. A failure is only logged.
        /// </summary>
        public void DeleteTAReport(int IdReport)
        {
            SetThreadPriorityAndCulture();
            try
            {
                BaseDB<TAReportDB>.Instance.DeleteTAReport(IdReport);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
