/*
 * Exposes database operations for input panels, interlinks, alarm-to-PC links and panel links by
 * forwarding each call to the shared instance of the matching data class taken from BaseDB. Each
 * method except the event accessors first calls SetThreadPriorityAndCulture and then makes the
 * forwarded call inside a try block whose catch logs the exception. Writes run under a lock on
 * objUpdateLock, so they are serialized against every other block in this class that locks that
 * object, while reads take no lock. After a failure, reads may repeat the same call and otherwise
 * return null, false or 0, inserts return 0 and other writes return nothing. The LinkChanged event
 * keeps its handlers in the linkChanged field and updates it without a lock.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Brarenix.Musketeer.Server
{
    sealed internal partial class DB : MarshalByRefObject,
        IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday,
        IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator,
        IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap,
        ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel,
        ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField,
        IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
        IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
        INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone,
        IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption,
        IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous,
        IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation,
        IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak,
        ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData,
        IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign,
        IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, 
        ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ,
        IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
    {

        /// <summary>
        /// Get to InputPanel by group on the panel
        /// </summary>
        /// <param name="pnl">Panel number</param>
        /// <param name="grp">Group</param>
        /// <returns>InputPanel list</returns>
        public InOutPanelInfo[] GetInputPanelByGroupPanel(int pnl, int grp)
        {
            // This runs before the try block, so an exception thrown here is not caught or logged
            // by this method and reaches the caller.
            SetThreadPriorityAndCulture();

            try
            {
                // No lock is taken for reads, so this can run while another thread holds
                // objUpdateLock for a write. The result from the data object is returned as is.
                return BaseDB<InputPanelDB>.Instance.GetInputPanelByGroupPanel(pnl, grp);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // GetCallerFunction is read at depths 1 and 2. When the two results differ, the
                // whole method runs again with the same pnl and grp, including
                // SetThreadPriorityAndCulture, and its result is returned. When they are equal,
                // the method returns null, so a caller must treat null as a failed read.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetInputPanelByGroupPanel(pnl, grp);
                return null;
            }
        }

        public InOutPanelInfo[] GetInputPanelByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return BaseDB<InputPanelDB>.Instance.GetInputPanelByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // This uses the same caller-frame comparison as the grouped lookup and ends in
                // null when the frames match.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetInputPanelByPanel(pnl);
                return null;
            }
        }
        public void DeleteInputPanel(int inp)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The lock covers only the data call. C# releases it even when the delete throws,
                // so the catch below runs after the lock is free.
                lock (objUpdateLock)
                {
                    // The value named inp is handed unchanged to DeleteInputPanelByGroup.
                    BaseDB<InputPanelDB>.Instance.DeleteInputPanelByGroup(inp);
                }
            }
            catch (Exception ex)
            {
                // Write failures are only logged. The caller gets neither a return value nor an
                // exception, so it cannot tell whether the delete took place.
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteInputPanelByID(int inp, int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // Both keys are forwarded in the order inp, pnl. No retry is made on failure,
                    // unlike the reads.
                    BaseDB<InputPanelDB>.Instance.DeleteInputPanelByID(inp, pnl);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteInputPanelByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // This removes by panel number alone. Like the other deletes, it is serialized
                    // with every write in this class that locks objUpdateLock.
                    BaseDB<InputPanelDB>.Instance.DeleteInputPanelByPanel(pnl);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void InsertInputPanel(InOutPanelInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // info is forwarded without any check here, so a null or incomplete value is
                    // passed on to InsertInputPanel to handle.
                    BaseDB<InputPanelDB>.Instance.InsertInputPanel(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void ChangeInputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // Both arrays go to ChangeInputPanels in one call under one lock. No other
                    // write in this class that locks objUpdateLock can run between the inserts and
                    // deletes that call makes.
                    BaseDB<InputPanelDB>.Instance.ChangeInputPanels(insert, delete);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateInputPanel(InOutPanelInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // An update that fails is logged and dropped, with no signal to the caller.
                    BaseDB<InputPanelDB>.Instance.UpdateInputPanel(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }


        public InterlinkInfo[] GetInterlinks()
        {
            SetThreadPriorityAndCulture();

            try
            {
                // Interlink reads follow the same pattern: no lock, and the result is passed back
                // directly.
                return BaseDB<InterlinkDB>.Instance.GetInterlinks();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // After a failure, the caller-frame comparison either repeats GetInterlinks or
                // returns null.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetInterlinks();
                return null;
            }
        }

        public InterlinkInfo GetInterlinkById(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return BaseDB<InterlinkDB>.Instance.GetInterlinkById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The same id is passed again on the repeated call. A null result can mean either
                // a failed read or whatever the data object returns for an unknown id.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetInterlinkById(id);
                return null;
            }
        }

        public void DeleteInterlink(int camopid)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // The parameter camopid is forwarded unchanged to DeleteInterlink.
                    BaseDB<InterlinkDB>.Instance.DeleteInterlink(camopid);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void UpdateInterlink(InterlinkInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // The update runs under the shared lock, so it cannot overlap an interlink
                    // insert or delete made through this class.
                    BaseDB<InterlinkDB>.Instance.UpdateInterlink(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public int InsertInterlink(InterlinkInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // Returning from inside the lock is allowed. The lock is released as the value
                    // from InsertInterlink leaves the method.
                    return BaseDB<InterlinkDB>.Instance.InsertInterlink(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // 0 is the failure value, so a caller cannot tell a failed insert from a data call
                // that itself returned 0.
                return 0;
            }
        }

        /// <summary>
        /// Get alarm list by name
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>LinkAlarmPCInfo</returns>
        public LinkAlarmPCInfo[] GetLinkAlarmPCbyPC(string name)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // name is passed through as given; an empty or null string is not checked here.
                return BaseDB<LinkAlarmPCDB>.Instance.GetLinkAlarmPCbyPC(name);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // The repeat uses the same name. If the frames match, the method returns null
                // instead of an array.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinkAlarmPCbyPC(name);
                return null;
            }
        }

        public LinkAlarmPCInfo[] GetLinksAlarmPCByLinkId(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // Lookup by link id returns an array, while the lookup that also takes a PC name
                // returns a single LinkAlarmPCInfo.
                return BaseDB<LinkAlarmPCDB>.Instance.GetLinksAlarmPCByLinkId(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksAlarmPCByLinkId(id);
                return null;
            }
        }

        public LinkAlarmPCInfo GetLinksAlarmPCByLinkIdAndPC(int id, string name)
        {
            SetThreadPriorityAndCulture();

            try
            {
                return BaseDB<LinkAlarmPCDB>.Instance.GetLinksAlarmPCByLinkIdAndPC(id, name);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // Both id and name are reused on the repeated call.
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksAlarmPCByLinkIdAndPC(id, name);
                return null;
            }
        }

        public void DeleteLinkAlarmPC(int alrm)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // This deletes by the alrm value. Deletes by link id and by panel follow, each
                    // holding the same lock.
                    BaseDB<LinkAlarmPCDB>.Instance.DeleteLinkAlarmPC(alrm);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteLinkAlarmPCByLinkId(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // id is forwarded to DeleteLinkAlarmPCByLinkId. As with every write here, an
                    // exception is logged and not reported.
                    BaseDB<LinkAlarmPCDB>.Instance.DeleteLinkAlarmPCByLinkId(id);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void DeleteLinkAlarmPCByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // The panel-wide delete shares objUpdateLock with the insert and update below,
                    // so they never interleave through this class.
                    BaseDB<LinkAlarmPCDB>.Instance.DeleteLinkAlarmPCByPanel(pnl);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public int InsertLinkAlarmPC(LinkAlarmPCInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // The value from InsertLinkAlarmPC is returned while the lock is still held
                    // and released on exit.
                    return BaseDB<LinkAlarmPCDB>.Instance.InsertLinkAlarmPC(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                // A failed insert yields 0, the same fallback InsertInterlink uses.
                return 0;
            }
        }

        public void UpdateLinkAlarmPC(LinkAlarmPCInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                lock (objUpdateLock)
                {
                    // Updates return nothing, so success is not reported to the caller.
                    BaseDB<LinkAlarmPCDB>.Instance.UpdateLinkAlarmPC(info);
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public bool GetIFAlarmInSource(int link, int src, int evnt, int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // This reads through LinksPanelDB with link, src, evnt and pnl in that order.
                return BaseDB<LinksPanelDB>.Instance.GetIFAlarmInSource(link, src, evnt, pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetIFAlarmInSource(link, src, evnt, pnl);
                // false is also the failure value, so after an error the caller cannot distinguish
                // "not found" from "could not read".
                return false;
            }
        }

        public LinksPanelInfo GetLinkPanelByAlarmEvent(EventPanelInfo info)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // info is forwarded as the lookup key. A null result can mean no matching link or
                // a failed read.
                return BaseDB<LinksPanelDB>.Instance.GetLinkPanelByAlarmEvent(info);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinkPanelByAlarmEvent(info);
                return null;
            }
        }
        public LinksPanelInfo[] GetLinksPanel()
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The full list is read without a lock, the same as the filtered lookups that
                // follow.
                return BaseDB<LinksPanelDB>.Instance.GetLinksPanel();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksPanel();
                return null;
            }
        }

        public LinksPanelInfo GetLinksPanelById(int id)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // A single LinksPanelInfo is returned, with null as the failure value.
                return BaseDB<LinksPanelDB>.Instance.GetLinksPanelById(id);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksPanelById(id);
                return null;
            }
        }

        public LinksPanelInfo[] GetLinksPanelByPanel(int pnl)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // Lookup by panel number alone. The source-based lookups below narrow this
                // further.
                return BaseDB<LinksPanelDB>.Instance.GetLinksPanelByPanel(pnl);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksPanelByPanel(pnl);
                return null;
            }
        }

        public LinksPanelInfo[] GetLinksPanelBySource(int pnl, byte src)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // src is a byte, so only source numbers 0 to 255 can be asked for.
                return BaseDB<LinksPanelDB>.Instance.GetLinksPanelBySource(pnl, src);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksPanelBySource(pnl, src);
                return null;
            }
        }
        public string GetLinkSourceName(int idPanel, byte wSource, eLinkSorce eLinkType)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // eLinkType is passed with the panel and source so the data object can resolve the
                // name. null is returned on failure.
                return BaseDB<LinksPanelDB>.Instance.GetLinkSourceName(idPanel, wSource, eLinkType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinkSourceName(idPanel, wSource, eLinkType);
                return null;
            }
        }

        public LinksPanelInfo[] GetLinksPanelCountBySource(int pnl, byte src, byte wSourceType)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The return type is an array of LinksPanelInfo, not a number, whatever the method
                // name suggests. null is returned on failure.
                return BaseDB<LinksPanelDB>.Instance.GetLinksPanelCountBySource(pnl, src, wSourceType);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetLinksPanelCountBySource(pnl, src, wSourceType);
                return null;
            }
        }

        public byte GetPriority(int id, int pnl, byte src, eACType pnltype)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // This forwards pnltype as an eACType along with id, pnl and src.
                return BaseDB<LinksPanelDB>.Instance.GetPriority(id, pnl, src, pnltype);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetPriority(id, pnl, src, pnltype);
                // A byte 0 is returned on failure, which cannot be told apart from a result of 0.
                return 0;
            }
        }

        public short GetSourceNumberById(int link, int src)
        {
            SetThreadPriorityAndCulture();

            try
            {
                // The result is a short. 0 is again the failure value.
                return BaseDB<LinksPanelDB>.Instance.GetSourceNumberById(link, src);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2)) return GetSourceNumberById(link, src);
                return 0;
            }
        }

        //Create an event for link changed
        public event EventHandler<LinkChangedEventArgs> LinkChanged
        {
            // The add accessor replaces the default field-like event so that subscribing does not
            // need a lock.
            add
            {
                // The field is read once before the loop. Each later pass works from the value
                // CompareExchange returned instead of reading the field again.
                var eh = linkChanged;
                EventHandler<LinkChangedEventArgs> previous;
                do
                {
                    previous = eh;
                    // Delegate.Combine with a null previous returns value itself, so the first
                    // subscriber needs no special case. Adding the same handler twice makes it run
                    // twice.
                    var updated = (EventHandler<LinkChangedEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores updated only if linkChanged still equals previous,
                    // and returns what it found. If another thread changed the field in between,
                    // that returned value differs, the loop repeats with it, and no subscription
                    // is lost.
                    eh = System.Threading.Interlocked.CompareExchange(ref linkChanged, updated, previous);
                } while (eh != previous);
            }
            remove
            {
                var eh = linkChanged;
                EventHandler<LinkChangedEventArgs> previous;
                do
                {
                    previous = eh;
                    // Delegate.Remove takes out the last occurrence of value. Removing the only
                    // handler leaves null, and removing a handler that was never added leaves the
                    // list unchanged.
                    var updated = (EventHandler<LinkChangedEventArgs>)Delegate.Remove(previous, value);
                    // This uses the same compare-and-retry step as add, so concurrent adds and
                    // removes each see the other's result before they commit.
                    eh = System.Threading.Interlocked.CompareExchange(ref linkChanged, updated, previous);
                } while (eh != previous);
            }
        }
    }
}
