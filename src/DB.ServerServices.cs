/*
 * Server-side service operations of the DB class: they forward client requests to event
 * subscribers, report the license limits read from HaspObject, save manual camera snapshots and
 * read settings and reader-access data. Most methods first call SetThreadPriorityAndCulture and
 * then do their work inside a try block. On an exception they log it through
 * RILCommonDebug.ErrorLog and return a fallback value such as 0, null or an empty object, so
 * callers get a value instead of an exception. The Send methods and DoResetCounter only raise
 * events. Work that reaches panels is left to whatever handlers subscribed through the matching
 * add accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Drawing;

using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Resources = Brarenix.Musketeer.Shared.SharedResources.Resources;
using ACCSInterface = Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace Brarenix.Musketeer.Server
{
	sealed partial class DB : MarshalByRefObject, IAccessGrp, ICards, IDepartment, IDoors, IEmployees, IEvent, IHoliday, IMessage,
		INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IReports, IAreaReader, IAccessArea, IStatusMap,
		ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader,
		IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails,
		IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
		INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays,
		IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting,
		IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
		IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak,
		ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup,
		ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer,
		IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, IInputLprPanel, IGeneralCComm, ILPROutput, IReportAuto, IACComm
	{

		#region Events

		public event EventHandler<ACCSInterface.EntityEventArgs> MassManualOperation
		{
			// Lock-free subscribe: the loop reads the current delegate and builds the combined
			// delegate. CompareExchange stores it only if the field still holds that delegate. If
			// another thread changed the field in between, the loop retries with the newer value,
			// so concurrent subscriptions are not lost.
			add { EventHandler<ACCSInterface.EntityEventArgs> h = massManualOperation; EventHandler<ACCSInterface.EntityEventArgs> d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref massManualOperation, (EventHandler<ACCSInterface.EntityEventArgs>)Delegate.Combine(d, value), d); } while (h != d); }
			// Unsubscribe uses the same compare-and-retry loop with Delegate.Remove, which leaves
			// the field unchanged if the handler was never added.
			remove { EventHandler<ACCSInterface.EntityEventArgs> h = massManualOperation; EventHandler<ACCSInterface.EntityEventArgs> d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref massManualOperation, (EventHandler<ACCSInterface.EntityEventArgs>)Delegate.Remove(d, value), d); } while (h != d); }
		}

		public event EventHandler<RecordStatusEventArgs> RecordStatus
		{
			// Same compare-and-retry subscription as the other events, applied to the
			// record-status delegate.
			add { EventHandler<RecordStatusEventArgs> h = recordStatus; EventHandler<RecordStatusEventArgs> d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref recordStatus, (EventHandler<RecordStatusEventArgs>)Delegate.Combine(d, value), d); } while (h != d); }
			remove { EventHandler<RecordStatusEventArgs> h = recordStatus; EventHandler<RecordStatusEventArgs> d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref recordStatus, (EventHandler<RecordStatusEventArgs>)Delegate.Remove(d, value), d); } while (h != d); }
		}

		/// <summary>
		/// Occurs when [reset counter] from Clock or Manual
		/// </summary>
		public event EventHandler<ACCSInterface.EntityEventArgs> ResetCounter
		{
			// Subscription for reset-counter notifications uses the same lock-free loop, so
			// handlers can attach from any thread.
			add { EventHandler<ACCSInterface.EntityEventArgs> h = resetCounter; EventHandler<ACCSInterface.EntityEventArgs> d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref resetCounter, (EventHandler<ACCSInterface.EntityEventArgs>)Delegate.Combine(d, value), d); } while (h != d); }
			remove { EventHandler<ACCSInterface.EntityEventArgs> h = resetCounter; EventHandler<ACCSInterface.EntityEventArgs> d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref resetCounter, (EventHandler<ACCSInterface.EntityEventArgs>)Delegate.Remove(d, value), d); } while (h != d); }
		}

		#endregion Events


		#region Methods (32)

		/// <summary>
		/// Used by Web services
		/// </summary>
		/// <param name="pnls">The PNLS.</param>
		/// <param name="dt">The dt.</param>
		public void SendUpdateTimeDate(BasePanelInfo[] pnls, DateTime dt)
		{
			// Handlers receive a clock offset, not an absolute time: if dt is 10:05 and the server
			// clock reads 10:00, the offset is 5 minutes. A dt with zero ticks (default DateTime)
			// yields a zero offset.
			if (updateTimeDate != null)
				updateTimeDate(this, new UpdateTimeDateEventArgs(pnls, dt.Ticks == 0 ? new TimeSpan() : dt - DateTime.Now));
		}

		/// <summary>
		/// Sends the update time date.
		/// </summary>
		/// <param name="pnls">The list of panels to update.</param>
		public void SendUpdateTimeDate(BasePanelInfo[] pnls)
		{
			// Always passes a zero offset, which gives the same event arguments as the dt overload
			// when called with a zero-tick DateTime.
			if (updateTimeDate != null)
				updateTimeDate(this, new UpdateTimeDateEventArgs(pnls, new TimeSpan()));
		}

		/// <summary>
		/// Sends the request time date.
		/// </summary>
		/// <param name="pnls">The PNLS.</param>
		public void SendRequestTimeDate(BasePanelInfo[] pnls)
		{
			// The panels are upcast to BaseEntityInfo for the shared event-args type, and 0 fills
			// the integer slot. A null pnls array throws here because the method has no try block.
			if (requestTimeDate != null)
				requestTimeDate(this, new ACCSInterface.EntityEventArgs(pnls.Cast<BaseEntityInfo>().ToArray(), 0));
		}

		public void SendRequestUserStatus(BasePanelInfo[] pnls, int usr)
		{
			// The user number travels in the integer slot of EntityEventArgs, which
			// SendRequestTimeDate fills with 0.
			if (requestUserStatus != null)
				requestUserStatus(this, new ACCSInterface.EntityEventArgs(pnls.Cast<BaseEntityInfo>().ToArray(), usr));
		}
		public void SendMassManualOperation(ManualOperaionInfo[] ops)
		{
			// Manual operations are passed to subscribers as base entities, and nothing is
			// executed here.
			if (massManualOperation != null)
				massManualOperation(this, new ACCSInterface.EntityEventArgs(ops.Cast<BaseEntityInfo>().ToArray(), 0));
		}

		public void SendRecordStatus(CameraViTraxInfo cam, bool stat, string compname)
		{
			// The timestamp is taken from the server clock at the moment of sending, not supplied
			// by the caller.
			if (recordStatus != null)
				recordStatus(this, new RecordStatusEventArgs(cam, stat, DateTime.Now, compname));
		}

		public bool IsDbEnabled()
		{
			// Reports the Started flag as is, with no further check.
			return Started;
		}

		public Version GetServerVersion()
		{
			try
			{
				return Assembly.GetExecutingAssembly().GetName().Version;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return new Version(0, 0, 0, 0);
		}

		public int GetHourSpanFromUtc()
		{
			try
			{
				// Only the whole-hour part of the offset is returned, so UTC+5:30 gives 5 and
				// UTC-3:30 gives -3. The half hour is dropped.
				return TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return 0;
		}

		// This function is called everytime an image is saved using the client ACCS (and not vitrax side)
		/// <summary>
		/// Saves the snapshot.
		/// </summary>
		/// <param name="arr">The ARR.</param>
		/// <param name="camera">camera info</param>
		/// <param name="servtime">The server time of the computer which generated saved the snapshot</param>
		/// <param name="compname">computer name use to capture the screen</param>
		public void SaveSnapshot(byte[] arr, BaseEntityInfo camera, DateTime servtime, string compname)
		{
			SetThreadPriorityAndCulture();
			try
			{
				//save the event so that we can use it's ID as part of the filename
				EventPanelInfo panelEvent = new EventPanelInfo
				{
					iEventType = (byte)eEventType.ManualSnapshot, //EventType should be ManualSnapShot
					iEventSubType = 0, //doesn't have subtype yet.
					//panelDesc
					tDesc = camera.tDesc + "-" + compname, //special format for this event
					CameraId = camera.ID,
					//date
					dtEventUpload = servtime,
					dtEventReal = DateTime.Now, //when this was generated
					//user not available--will apear as "".
					tFullName = Resources.Strings.strManual_snapshot // destination of event
				};
				// The camera subtype selects the event source. For ViTrax cameras the record is
				// re-read by ID to obtain the panel and network the event is attached to. Other
				// camera types get only a source value.
				if (camera is CameraViTraxInfo)
				{
					CameraViTraxInfo cv = GetCameraViTraxById(camera.ID);
					panelEvent.iEventSource = cv.GetEventSource();
					panelEvent.IdPanel = cv.PanelId;
					panelEvent.IdNetwork = cv.NetworkId;
				}
				else if (camera is HikVisionCameraInfo)
				{
					panelEvent.iEventSource = (byte)eCameraType.HikVision;
				}
				else if (camera is DahuaCameraInfo)
				{
					panelEvent.iEventSource = (byte)eCameraType.Dahua;
				}
				// The event is inserted first because its database ID forms the snapshot file
				// name. If a later step fails, the catch only logs, so the event row stays without
				// a matching snapshot row.
				panelEvent.ID = InsertEvent(panelEvent).ID;
				string fn = SnapshotFilename(panelEvent.ID);
				FileInfo fi = new FileInfo(fn);
				// An existing file with that name throws into the catch below, so an existing
				// image is never overwritten.
				if (fi.Exists)
				{
					throw new Exception("File with same name already exists");
				}
				ImageConverter converter = new ImageConverter();
				// ImageConverter decodes the byte array into an Image. The save to disk is skipped
				// when no image results, but the snapshot row is still inserted with that path.
				Image image = (Image)converter.ConvertFrom(arr);
				//save the file
				if (image != null) image.Save(fn);

				//save data to CameraSnapshots
				CameraSnapshotsInfo snap = new CameraSnapshotsInfo
				{
					//idcamera is part of panelEvent
					tCompName = compname,
					tSnapLocation = fn,
					IdEvent = panelEvent.ID
				};
				// The snapshot row links the file path and capturing computer to the event. The
				// camera is reached through the event's CameraId.
				InsertCameraSnapshots(snap);
			}
			catch (Exception ex)
			{
				//this could fail for many reasons, but the operation should continue without exception.
				RILCommonDebug.ErrorLog(ex);
			}
		}

		public BaseEntityInfo GetCameraByTypeAndID(eCameraType eCameraType, int cameraId)
		{
			// Each camera type is read from its own store: HikVision, ViTrax, or the generic
			// DahuaCamera lookup.
			switch (eCameraType)
			{
				case eCameraType.HikVision:
					return GetHikVisionCameraById(cameraId);
				case eCameraType.ViTrax:
					return GetCameraViTraxById(cameraId);
				case eCameraType.Dahua:
					return DahuaCamera.GetEntityById<DahuaCameraInfo>(cameraId);
			}
			// For any other camera type an empty BaseEntityInfo is returned rather than null.
			return new BaseEntityInfo();
		}

		/// <summary>
		/// Gets the ACHLXL inks arrays.
		/// </summary>
		/// <param name="panelId">The panel id.</param>
		/// <returns></returns>
		public ACHLXLinkInfo[] GetACHLXLinksArrays(int panelId)
		{
			SetThreadPriorityAndCulture();
			try
			{
				return PanelsDB.Instance.GetACHLXLinksArrays(panelId);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				// After logging, the method calls itself again with the same panel ID whenever the
				// two caller frames reported by GetCallerFunction differ. Otherwise it falls
				// through and returns null.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetACHLXLinksArrays(panelId);
			}
			return null;
		}

		/// <summary>
		/// Gets the arrays.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="vis">Filter VIS data</param>
		/// <returns></returns>
		public BaseEntityInfo[][] GetArrays(int key, bool vis)
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Key is a bit mask, and each bit fills one fixed slot. For key = 9 (1 + 8), slot
				// 0 gets access groups and slot 3 gets departments, and the other six slots stay
				// null. The vis flag only affects the department list.
				BaseEntityInfo[][] par = new BaseEntityInfo[8][];
				if ((key & 1) != 0)
					par[0] = GetAccessGrp().Cast<BaseEntityInfo>().ToArray();
				if ((key & 2) != 0)
					par[1] = GetAccessArea().Cast<BaseEntityInfo>().ToArray();
				if ((key & 4) != 0)
					par[2] = GetOutputGroup().Cast<BaseEntityInfo>().ToArray();
				if ((key & 8) != 0)
					par[3] = GetDepartment(vis).Cast<BaseEntityInfo>().ToArray();
				if ((key & 16) != 0)
					par[4] = GetTimezones().Cast<BaseEntityInfo>().ToArray();
				if ((key & 32) != 0)
					par[5] = GetUserGroupCarParking().Cast<BaseEntityInfo>().ToArray();
				if ((key & 64) != 0)
					par[6] = GetUserCardAndCardGroups().Cast<BaseEntityInfo>().ToArray();
				if ((key & 128) != 0)
					par[7] = GetReaders().Cast<BaseEntityInfo>().ToArray();
				return par;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			// If any one list fails, every result is discarded and eight null slots are returned.
			return new BaseEntityInfo[8][];
		}

		/// <summary>
		/// Gets the ini settings.
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetIniSettings()
		{
			try
			{
				// Returns the dictionary held by IniFile, or null after a logged failure.
				return IniFile.Values;
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return null;
		}

		public event EventHandler IniSettingsChanged
		{
			// Lock-free add for the settings-change notification, the same pattern as the other
			// events.
			add { EventHandler h = iniSettingsChanged; EventHandler d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref iniSettingsChanged, (EventHandler)Delegate.Combine(d, value), d); } while (h != d); }
			remove { EventHandler h = iniSettingsChanged; EventHandler d; do { d = h; h = System.Threading.Interlocked.CompareExchange(ref iniSettingsChanged, (EventHandler)Delegate.Remove(d, value), d); } while (h != d); }
		}
		public void SetIniSettings(Dictionary<string, string> dct, bool optionsonly)
		{
			try
			{
				// The new values are assigned before saving, so SaveIniFile writes this
				// dictionary. If saving throws, the remaining steps below are skipped.
				IniFile.Values = dct;
				IniFile.SaveIniFile();
				// Subscribers are notified only when optionsonly is true, and the event carries no
				// data. Handlers must re-read the settings.
				if (optionsonly)
					if (iniSettingsChanged != null)
						iniSettingsChanged(this, new EventArgs());
				//update buffer to sqlite
				bUseEventBuffer = GetEventBuffer();
				// The event-buffer flag is re-read from the new settings. When buffering is now
				// off, SaveEvents is called at once.
				if (!bUseEventBuffer)
					SaveEvents();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		/// <summary>
		/// Checks if the number of panels is capped by LICENSE based on HASP
		/// </summary>
		/// <returns></returns>
		public int CanAddPanels()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// A failure reads as 0, meaning no panels can be added.
				return HaspObject.PanelsCanBeAdded();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return 0;
		}

		public int CanAddHikVisionCameras()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Like CanAddPanels, an error results in 0, so no HikVision cameras may be added.
				return HaspObject.HikVisionCamerasCanBeAdded();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return 0;
		}

		public int CanAddHikVisionServers()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Returns the HikVision server allowance from HaspObject, or 0 on error.
				return HaspObject.HikVisionServersCanBeAdded();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return 0;
		}

		public int CanAddDahuaCameras()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Returns the Dahua camera allowance from HaspObject, or 0 after logging an error.
				return HaspObject.DahuaCamerasCanBeAdded();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return 0;
		}

		public int CanAddDahuaServers()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Returns the Dahua server allowance from HaspObject, or 0 after logging an error.
				return HaspObject.DahuaServersCanBeAdded();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return 0;
		}

		public HASPInfo GetHASPInfo()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// On failure a newly constructed HASPInfo is returned instead of null.
				return HaspObject.GetHASPInfo();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return new HASPInfo();
		}

		/// <summary>
		/// Gets the firmware version.
		/// </summary>
		/// <param name="is825">temporary parameter for 85.66 ver 4.5</param>
		public string GetFirmwareVersion(bool is825)
		{
			SetThreadPriorityAndCulture();
			// The result is one of two fixed strings chosen by the flag. Nothing is read from a
			// panel.
			return is825 ? "00_01_" : "04_05";
		}

		/// <summary>
		/// Gets the server time.
		/// </summary>
		public DateTime GetServerTime()
		{
			SetThreadPriorityAndCulture();
			// Returns local server time, not UTC.
			return DateTime.Now;
		}

		/// <summary>
		/// does the reset counter.
		/// </summary>
		/// <param name="info">The info.</param>
		public void DoResetCounter(BaseEntityInfo info)
		{
			try
			{
				SetThreadPriorityAndCulture();
				// The entity and its own ID are passed to handlers. A null info throws inside the
				// try block and is only logged.
				if (resetCounter != null)
					resetCounter(this, new ACCSInterface.EntityEventArgs(info, info.ID));
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		/// <summary>
		/// Gets the reader access.
		/// </summary>
		/// <returns></returns>
		public ReaderAccessInfo[] GetReaderAccess()
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Same error handling as GetACHLXLinksArrays: log the error, call again when the
				// caller frames differ, otherwise return null.
				return ReaderAccessDB.Instance.GetReaderAccess();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetReaderAccess();
			}
			return null;
		}

		/// <summary>
		/// Gets the reader access by id.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public ReaderAccessInfo GetReaderAccessById(int id)
		{
			SetThreadPriorityAndCulture();
			try
			{
				// A failed lookup follows the same log-and-call-again rule on differing caller
				// frames and otherwise returns null.
				return ReaderAccessDB.Instance.GetReaderAccessById(id);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetReaderAccessById(id);
			}
			return null;
		}

		/// <summary>
		/// Gets the reader access by reader.
		/// </summary>
		/// <param name="rdr">The RDR.</param>
		/// <returns></returns>
		public ReaderAccessInfo[] GetReaderAccessByReader(int rdr)
		{
			SetThreadPriorityAndCulture();
			try
			{
				// Filters by reader ID. On error, the method calls itself again under the same
				// caller-frame rule or returns null.
				return ReaderAccessDB.Instance.GetReaderAccessByReader(rdr);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
					return GetReaderAccessByReader(rdr);
			}
			return null;
		}

		#endregion Methods
	}
}
