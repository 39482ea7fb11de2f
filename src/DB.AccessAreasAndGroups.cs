/*
 * Connects the server's remote interfaces to the database layer. At startup it checks the database
 * version and upgrades it if needed. It also masks passwords before connection strings are logged,
 * writes buffered panel events to the database, and passes access-area, access-group and reader
 * time-zone calls on to the BaseDB singletons. Every public method shown first runs
 * SetThreadPriorityAndCulture, logs any exception and returns a default value instead of throwing.
 * Writes run under objUpdateLock, the lock SaveEvents also holds, so these writes and event
 * flushing never run at once. An entity-changed notification is sent only after a write that did
 * not throw.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

using System.Threading;
using System.Globalization;
using System.Resources;
using System.Data;
using System.Data.SqlClient;

using Microsoft.Win32;



using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;

using Brarenix.Musketeer.Server.ACDAL;


using System.IO.Ports;


namespace Brarenix.Musketeer.Server
{
	sealed partial class DB :
		MarshalByRefObject,
		IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday,
		IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator,
		IAccReaderTZ, IProtocol, IReports,
		IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput,
		IInputGroup, IOutputGroup,
		IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader,
		IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup,
		IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
		IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
		INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment,
		IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
		IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
		IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
		ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails
		, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations,
		ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera
		, IInterlink, ICardDesignField, ITimeKeeper, ISite
		, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ
		, IInputLprPanel,
		IGeneralCComm, ILPROutput, IReportAuto, IACComm
	{


		// Returns true only when the stored schema version matches RunInfo.iVersionDBCurrent,
		// upgrading first if needed; every false return leaves Started false and raises
		// DBVersionReadFailed, and success raises StartedSuccessfully without setting Started.
		internal bool CheckDBVersion(RunInfo run)
		{
			// A null RunInfo means the version row could not be read, so startup is refused at
			// once.
			if (run == null)
			{
				Started = false;
				RaiseDBStatusChanged(eServerStatus.DBVersionReadFailed, eWathcdogMessageType.Null);
				return false;
			}

			if (run.iVersionDB != RunInfo.iVersionDBCurrent)
			{
				// A schema mismatch triggers a full upgrade; when UpgradeDB reports failure,
				// DoClearNow is run before the version is read again.
				if (!ACDAL.BaseDB<BackupDB>.Instance.UpgradeDB())
				{
					ACDAL.BaseDB<BackupDB>.Instance.DoClearNow();
				}

				// The passed-in RunInfo still holds the old version number, so it is read again;
				// if the version still differs after the upgrade attempt, startup fails.
				run = GetRunWithoutDBChecking();
				if (run == null || run.iVersionDB != RunInfo.iVersionDBCurrent)
				{
					Started = false;
					RaiseDBStatusChanged(eServerStatus.DBVersionReadFailed, eWathcdogMessageType.Null);
					return false;
				}
			}

			// A server version lower than the current one only needs the minor upgrade; its result
			// is not checked and startup carries on.
			if (run.iVersionServer < RunInfo.iVersionServerCurrent)
			{
				ACDAL.BaseDB<BackupDB>.Instance.MinorUpgradeDB();
			}

			RaiseDBStatusChanged(eServerStatus.StartedSuccessfully, eWathcdogMessageType.Success);

			return true;
		}


		// Changes culture only on the calling thread: CurrentCulture comes from run.Culture and
		// CurrentUICulture from run.NeitralCulture. Listeners get the UI culture first and the
		// formatting culture second.
		private void SetCurrentLanguage(RunInfo run)
		{
			CurLanguage = run.iLanguage;
			Thread.CurrentThread.CurrentCulture = new CultureInfo(run.Culture);
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(run.NeitralCulture);

			// raise language changed event
			if (languageChanged != null)
				languageChanged(this, new LanguageChangedEventArgs(Thread.CurrentThread.CurrentUICulture,
													  Thread.CurrentThread.CurrentCulture));
		}


		// Custom accessors give lock-free subscription, so handlers can be added or removed from
		// any thread without losing a concurrent change.
		internal event EventHandler<ServerStatusChangedEventArgs> DBStatusChanged
		{
			add
			{
				EventHandler<ServerStatusChangedEventArgs> handler = dbStatusChanged;
				EventHandler<ServerStatusChangedEventArgs> orig;
				do
				{
					orig = handler;
					EventHandler<ServerStatusChangedEventArgs> updated =
						orig + value;
					// Combining delegates builds a new delegate, so the swap succeeds only if
					// dbStatusChanged still equals the snapshot; if another thread changed it
					// meanwhile, the loop retries with the newer value.
					handler = Interlocked.CompareExchange(
						ref dbStatusChanged, updated, orig);
				}
				while (handler != orig);
			}
			remove
			{
				EventHandler<ServerStatusChangedEventArgs> handler = dbStatusChanged;
				EventHandler<ServerStatusChangedEventArgs> orig;
				do
				{
					orig = handler;
					EventHandler<ServerStatusChangedEventArgs> updated =
						orig - value;
					handler = Interlocked.CompareExchange(
						ref dbStatusChanged, updated, orig);
				}
				while (handler != orig);
			}
		}


		// Handlers run synchronously on the thread that reports the status; with no subscribers
		// the call does nothing.
		private void RaiseDBStatusChanged(eServerStatus status, eWathcdogMessageType msg)
		{
			if (dbStatusChanged != null)
				dbStatusChanged(this, new ServerStatusChangedEventArgs(status, msg));
		}



		/// <summary>
		/// Create new filename
		/// </summary>
		/// <returns></returns>
		internal string SnapshotFilename(Int32 id)
		{
			// The id is added to DateTime.Now.Ticks (an Int32 plus a long gives a long) rather
			// than appended, e.g. id 5 at tick 1000 gives "snp1005.jpg". No path separator is
			// inserted, so strSnapshotFolder must already end with one.
			return strSnapshotFolder + "snp" + (id + DateTime.Now.Ticks) + ".jpg";

		}

		/// <summary>
		/// Update Strings
		/// </summary>
		internal static void RenewConnectionStrings()
		{
			// Only the masked form reaches the debug log; the real string is fetched again for the
			// assignments below.
			RILCommonDebug.DBG(HidePassword(GetConnectionString()), false);
			BaseDB.MyConnectionString = GetConnectionString();
			BaseDB.MasterConnectionString = GetMasterConnectionString();

			// The time-keeper database has its own connection string, built by name, while the
			// main and master strings come from the default builders.
			TimeKeeperDB.TimeKeeperConnectionString = GetConnectionString("AxTraxNGTimeKeeper");
		}

		// Parses the string with SqlConnectionStringBuilder and replaces a non-empty password with
		// asterisks; a string without a password comes back as the builder rebuilds it.
		private static string HidePassword(string connectionString)
		{
			try
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
				if (!String.IsNullOrEmpty(builder.Password))
					builder.Password = "*****";
				return builder.ConnectionString;
			}
			catch (Exception)
			{
				// An unparsable string makes the builder throw, and returning empty keeps that raw
				// string, and any password in it, out of the log.
				return String.Empty;
			}
		}

		// Holds the batch currently being inserted. If MassInsertEvent throws, the batch stays
		// here, and the next SaveEvents inserts it again instead of popping a new one, so buffered
		// events are not dropped.
		private EventPanelInfo[] unsavedEvents;

		/// <summary>
		/// get events from the buffer and save to DataBase
		/// </summary>
		internal void SaveEvents()
		{
			try
			{
				DateTime dt = DateTime.Now;

				EventPanelInfo[] eventInfos;
				lock (objUpdateLock)
				{
					// A leftover failed batch takes priority over new events in the buffer; the
					// assignment just below keeps the batch reachable until the insert succeeds.
					eventInfos = unsavedEvents ?? EventBuffer.Instance.PopEvents();
					unsavedEvents = eventInfos;
					if (eventInfos.Length > 0)
						MassInsertEvent(eventInfos);
					// Cleared only after the insert returns, so an exception skips this line and
					// the batch is kept.
					unsavedEvents = null;
				}

				// Event-number updates are popped and written outside the lock, after the event
				// rows; if this step throws, the popped numbers are only logged.
				Dictionary<Int32, Int32> eventNums = EventBuffer.Instance.PopEventNums();
				if (eventNums.Count > 0)
                    MassUpdateEventNum(eventNums);

				// Timing is logged only when event rows were written, so idle flushes do not fill
				// the log.
				if (eventInfos.Length > 0)
					RILCommonDebug.DBG("SaveEvents " + eventInfos.Length + "|" + eventNums.Count + "|" + (DateTime.Now - dt), false);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#region IAccessArea Members

		public AccAreaInfo[] GetAccessArea()
		{
			// Every read follows this pattern: log the failure, optionally retry once, and
			// otherwise return null.
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAccessArea();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				// The method calls itself again only when GetCallerFunction(1) and
				// GetCallerFunction(2) differ; if these name the calling frames, the retried call
				// has this method as its own caller, so a second failure ends without more
				// recursion.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessArea();
			}
			// Reached only after a failure that was not retried; callers must handle null rather
			// than expect an exception.
			return null;
		}



		public AccAreaInfo[] GetCarParkingAccessAreas()
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetCarParkingAccessAreas();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetCarParkingAccessAreas();
			}
			return null;
		}


		public AccAreaInfo GetAccessAreaByID(Int32 id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAccessAreaByID(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessAreaByID(id);
			}
			return null;
		}



		public AccAreaInfo[] GetAccessAreaByParentID(Int32 id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAccessAreaByParentID(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessAreaByParentID(id);
			}
			return null;
		}


		public AccAreaInfo[] GetAccessAreaReqursiveByParentID(Int32 id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAccessAreaReqursiveByParentID(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessAreaReqursiveByParentID(id);
			}
			return null;
		}

		public AccAreaInfo[] GetAvailableAccessAreasForCarParking()
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAvailableAccessAreasForCarParking();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAvailableAccessAreasForCarParking();
			}
			return null;
		}

		public Boolean GetAccessAreaCarParkingExist()
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAccessAreaCarParkingExist();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessAreaCarParkingExist();
			}
			// Boolean queries fall back to false on failure, which a caller cannot tell from a
			// real "no".
			return false;
		}

		public AccAreaInfo[] GetAccessAreaCarParkingByPanel(Int32 IdPanel)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.GetAccessAreaCarParkingByPanel(IdPanel);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessAreaCarParkingByPanel(IdPanel);
			}
			return null;
		}

		public Boolean IsOccupiedByGlobalApOrCarParking(Int32 id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccAreaDB>.Instance.IsOccupiedByGlobalApOrCarParking(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return IsOccupiedByGlobalApOrCarParking(id);
			}
			return false;
		}

		public void DeleteAccessArea(AccAreaInfo info)
		{
			SetThreadPriorityAndCulture();
			try
			{
				lock (objUpdateLock)
				{
                    // Held only for the database call; the notification below runs outside the
                    // lock so handlers cannot block other writers.
                    BaseDB<AccAreaDB>.Instance.DeleteAccessArea(info);
				}
				// Raised only if the delete did not throw, because an exception jumps straight to
				// the catch.
				RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_AREA, EntityAction.DELETE, false, false));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public void DeleteAccessArea(Int32 id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				lock (objUpdateLock)
				{
                    BaseDB<AccAreaDB>.Instance.DeleteAccessArea(id);
				}
				// Listeners receive a placeholder AccAreaInfo that carries only the ID.
				RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new AccAreaInfo { ID = id } }, EntityType.ACCESS_AREA, EntityAction.DELETE, false, false));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public Int32 InsertAccessArea(AccAreaInfo info)
		{
			SetThreadPriorityAndCulture();
			try
			{
				Int32 ret;
				lock (objUpdateLock)
				{
					// The return value comes from the data layer; a failed insert returns 0 and
					// sends no NEW notification.
					ret = BaseDB<AccAreaDB>.Instance.InsertAccessArea(info);
				}
				RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_AREA, EntityAction.NEW, false, false));
				return ret;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return 0;
		}

		public void UpdateAccessArea(AccAreaInfo info)
		{
			UpdateAccessArea(info, false);
		}

		// noevents is passed to the data layer as well as used here, so one flag controls both the
		// stored update and the UPD notification.
		public void UpdateAccessArea(AccAreaInfo info, bool noevents)
		{
			SetThreadPriorityAndCulture();
			try
			{
				lock (objUpdateLock)
				{
                    BaseDB<AccAreaDB>.Instance.UpdateAccessArea(info, noevents);
				}
				if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_AREA, EntityAction.UPD, false, false));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public void UpdateAccessAreaCounter(AccAreaInfo info)
		{
			UpdateAccessAreaCounter(info, false);
		}

        // Reports its change as a plain ACCESS_AREA update, unlike the counter update, which uses
        // ACCESS_AREA_COUNTER.
        public void UpdateAccessAreaMaxCounter( AccAreaInfo info )
        {
            SetThreadPriorityAndCulture();
            try
            {
                lock ( objUpdateLock )
                {
                    BaseDB<AccAreaDB>.Instance.UpdateAccessAreaMaxCounter( info );
                }
                RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_AREA, EntityAction.UPD, false, false));
            }
            catch ( Exception ex )
            {
                RILCommonDebug.ErrorLog( ex );
            }
        }

		// Internal so server code can update counters with noevents set; the public overload
		// always notifies.
		internal void UpdateAccessAreaCounter(AccAreaInfo info, bool noevents)
		{
			SetThreadPriorityAndCulture();
			try
			{
				lock (objUpdateLock)
				{
					BaseDB<AccAreaDB>.Instance.UpdateAccessAreaCounter(info, noevents);
				}
				if (!noevents) RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_AREA_COUNTER, EntityAction.UPD, false, false));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#endregion

		#region IAccessGrp Members

		public AccGrpInfo[] GetAccessGrp()
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccGrpDB>.Instance.GetAccessGrp();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessGrp();
			}
			return null;
		}

		public AccGrpInfo GetAccessGrpById(Int32 id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccGrpDB>.Instance.GetAccessGrpById(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessGrpById(id);
			}
			return null;
		}

		// Same retry-once pattern as the array readers, but it returns the groups as a DataSet.
		public DataSet GetAccessGrpDS()
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccGrpDB>.Instance.GetAccessGrpDS();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccessGrpDS();
			}
			return null;
		}

		public int InsertAccGrp(AccGrpInfo info)
		{
			SetThreadPriorityAndCulture();
			try
			{
				int ret;
				lock (objUpdateLock)
				{
                    // Uses the same objUpdateLock as the access-area writes and SaveEvents.
                    ret = BaseDB<AccGrpDB>.Instance.InsertAccGrp(info);
				}
				RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_GROUP, EntityAction.NEW, false, false));
				return ret;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
			return 0;
		}

		public void UpdateAccGrp(AccGrpInfo info)
		{
			SetThreadPriorityAndCulture();
			try
			{
				lock (objUpdateLock)
				{
                    BaseDB<AccGrpDB>.Instance.UpdateAccGrp(info);
				}
				RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.ACCESS_GROUP, EntityAction.UPD, false, false));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public void DeleteAccGrp(int id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				lock (objUpdateLock)
				{
                    BaseDB<AccGrpDB>.Instance.DeleteAccGrp(id);
				}
				// As with access areas, delete listeners get a new AccGrpInfo that carries only
				// the ID.
				RaiseEntityChanged(this, new EntitiesChangedEventArgs(new BaseEntityInfo[] { new AccGrpInfo { ID = id } }, EntityType.ACCESS_GROUP, EntityAction.DELETE, false, false));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		#endregion

		#region IAccReaderTZ Members

		// The reader time-zone queries are read-only, so they take no lock and raise no
		// notifications.
		public AccReaderTZInfo[] GetAccReaderTZ()
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccReaderTZDB>.Instance.GetAccReaderTZ();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccReaderTZ();
			}
			return null;

		}


		public AccReaderTZInfo[] GetAccReadresNotNeverByAccTZ(int id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccReaderTZDB>.Instance.GetAccReadresNotNeverByAccTZ(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetAccReadresNotNeverByAccTZ(id);
			}
			return null;

		}


		public AccReaderTZInfo[] GetReadresTZByAcc(int id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return BaseDB<AccReaderTZDB>.Instance.GetReadresTZByAcc(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetReadresTZByAcc(id);
			}
			return null;

		}

		#endregion

	}
}
