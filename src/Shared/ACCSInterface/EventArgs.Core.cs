/*
 * Defines the server-status and watchdog enums and the serializable argument classes for server
 * status, watchdog messages, culture changes, old-database import progress, changed entities, full
 * panel uploads and ViTrax recording changes. Each class is filled by its constructor, and every
 * property declared here has a private setter, so handlers read exactly what the raiser passed.
 * Shorter constructor overloads chain to a full one that supplies defaults for the arguments left
 * out. EntitiesChangedEventArgs builds on EntityEventArgs, whose array constructor sets both the
 * array and its first element. Two of the enums give a second name to some values.
 */
using System;
using System.Globalization;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>State of the server that the clients are told.</summary>
    public enum eServerStatus
    {
        eServerStatus_Unknown = 0,
        Init = 1,
        /// <summary>
        /// A second name shares its member's value, so a switch may list only one name of each
        /// pair, and Enum.ToString may return either name for that value.
        /// </summary>
        Initialized = 2, StartedSuccessfully = Initialized,
        work = 3, eServerStatus_Normal = work,
        DBWork = 4,
        StartError = 5, eServerStatus_Error = StartError,
        DBVersionReadFailed = 6, eServerStatus_ErrorDb = DBVersionReadFailed,
        eServerStatus_ErrorDbConvert = 7,
        eServerStatus_ErrorSystemLoss = 8,
        eServerStatus_NoComponents = 9,
        Upgrade = 10,
        AxessUpgrade = 11,
        AxessUpgradeBeta = 12,
        /// <summary>
        /// Values are not in declared order: 16 sits between 12 and 13, so a range test over these
        /// numbers does not follow the list.
        /// </summary>
        AxessUpgrade825 = 16,
        NoMoreLicensedPanels = 13,
        NoMoreLicensedNetworks = 14,
        NoMoreLicensedEmployees = 15,
    }

    public enum eWathcdogMessageType
    {
        Null = 0,
        Success = 1,
        Failure = 2,
    }

    [Serializable]
    public class ServerStatusChangedEventArgs : EventArgs
    {
        public eServerStatus ServerStatus { get; private set; }
        public eDataBaseAction DbWork { get; private set; }
        public eWathcdogMessageType MessageType { get; private set; }

        /// <summary>
        /// With a status alone, MessageType is Null and DbWork is 0, which is Backup, because this
        /// chains through the message-type overload.
        /// </summary>
        public ServerStatusChangedEventArgs(eServerStatus status) : this(status, eWathcdogMessageType.Null) { }

        /// <summary>
        /// The literal 0 converts to eDataBaseAction, so for example (DBWork, Failure) gives DbWork
        /// == Backup.
        /// </summary>
        public ServerStatusChangedEventArgs(eServerStatus status, eWathcdogMessageType msg) : this(status, 0, msg) { }

        public ServerStatusChangedEventArgs(eServerStatus status, eDataBaseAction dbwork) : this(status, dbwork, eWathcdogMessageType.Null) { }

        public ServerStatusChangedEventArgs(eServerStatus status, eDataBaseAction dbwork, eWathcdogMessageType msg)
        {
            ServerStatus = status;
            DbWork = dbwork;
            MessageType = msg;
        }
    }

    [Serializable]
    public class WatchdogMessageEventArgs : EventArgs
    {
        public eWathcdogMessageType MessageType { get; private set; }
        public string Message { get; private set; }

        public WatchdogMessageEventArgs(eWathcdogMessageType type, string message)
        {
            MessageType = type;
            Message = message;
        }
    }

    [Serializable]
    public class LanguageChangedEventArgs : EventArgs
    {
        public CultureInfo CurrentUICulture { get; private set; }
        public CultureInfo CurrentCulture { get; private set; }

        public LanguageChangedEventArgs(CultureInfo uiculture, CultureInfo culture)
        {
            CurrentUICulture = uiculture;
            CurrentCulture = culture;
        }
    }

    /// <summary>Progress of an import of an earlier product's database.</summary>
    [Serializable]
    public class ImportOldDBArgs : EventArgs
    {
        public string Status { get; private set; }
        /// <summary>
        /// Percent is stored as passed, with no range check; Finished and Failed are separate
        /// flags, and nothing stops both being true.
        /// </summary>
        public int Percent { get; private set; }
        public bool Finished { get; private set; }
        public bool Failed { get; private set; }

        public ImportOldDBArgs(string status, int percent, bool finished, bool failed)
        {
            Status = status;
            Percent = percent;
            Finished = finished;
            Failed = failed;
        }
    }

    /// <summary>Kind of entity that a client changed (EntitiesChanged).</summary>
    public enum EntityType
    {
        /// <summary>
        /// Values are implicit and counted from 0 in declared order (NETWORK 0, ACCESS_AREA_COUNTER
        /// 4, USER_GROUP_CAR_PARKING_COUNTER 14), so inserting a member renumbers every later one.
        /// </summary>
        NETWORK, PANEL, READER, ACCESS_AREA, ACCESS_AREA_COUNTER, ACCESS_GROUP, DEPARTMENT, EMPLOYEE, EMPLOYEECARD, EXTRA_ACTION, RUN,
        READER_WIEGAND_FORMAT, READER_WIEGAND_FORMATS_CONTENT, USER_GROUP_CAR_PARKING, USER_GROUP_CAR_PARKING_COUNTER,
        CAMERA_VITRAX, HIK_VISION_CAMERAS, DAHUA_CAMERAS, DAHUAPERSONNUMBERMAPPING,
        HLX_PANEL, HLX_ACLINK, HLX_AUTO_ARMING, HLX_AUTO_SETTINGS, HLX_CENTRAL_STATION, HLX_COMMUNICATION, HLX_DELAYS, HLX_ENROLLMENT,
        HLX_EXTENDED_OPTION, HLX_GENERAL_SECURITY, HLX_GPRS, HLX_MESSAGE, HLX_MISCELLANEOUS, HLX_PRIVATE_REPORTING, HLX_SECURITY, HLX_SIRENS, HLX_ZONE,
        /// <summary>
        /// These are aliases, not new kinds: etAccessArea is 4 and etUserGroupCarParking is 14.
        /// </summary>
        etAccessArea = ACCESS_AREA_COUNTER,
        etUserGroupCarParking = USER_GROUP_CAR_PARKING_COUNTER,
    }

    /// <summary>Entities a client changed, their kind, what happened to them, and whether the change is hidden from the other clients.</summary>
    [Serializable]
    public class EntitiesChangedEventArgs : EntityEventArgs
    {
        public EntityType Type { get; private set; }
        public Brarenix.Musketeer.Server.EntityAction Action { get; private set; }
        public bool Hidden { get; private set; }
        public bool NoDownload { get; private set; }

        public string Descriptions
        {
            // Skips null entries and joins the rest with ", ": entities whose tDesc are "A", null
            // and "B" give "A, B"; a null array gives an empty string.
            get { return entArr == null ? "" : string.Join(", ", entArr.Where(e => e != null).Select(e => e.tDesc)); }
        }

        /// <summary>
        /// base(infos) stores the array, takes its first element as ent (null for a null or empty
        /// array) and leaves id at 0.
        /// </summary>
        public EntitiesChangedEventArgs(BaseEntityInfo[] infos, EntityType type, Brarenix.Musketeer.Server.EntityAction action, bool hidden, bool nodownload)
            : base(infos)
        {
            Type = type;
            Action = action;
            Hidden = hidden;
            NoDownload = nodownload;
        }
    }

    /// <summary>A full upload of a panel's events: asked from a date or an event number, started or finished.</summary>
    [Serializable]
    public class FullUploadEventArgs : EventArgs
    {
        public BasePanelInfo Panel { get; private set; }
        public bool Finished { get; private set; }
        public DateTime FromDate { get; private set; }
        public int FromNum { get; private set; }

        /// <summary>
        /// FromDate starts at BaseEntityInfo.DEFAULT_DATE and FromNum at 0; the other two
        /// constructors chain here and then overwrite just one of them, so the unused one keeps its
        /// default.
        /// </summary>
        public FullUploadEventArgs(BasePanelInfo panel, bool finished)
        {
            Panel = panel;
            Finished = finished;
            FromDate = BaseEntityInfo.DEFAULT_DATE;
        }

        public FullUploadEventArgs(BasePanelInfo panel, bool finished, DateTime from) : this(panel, finished)
        {
            FromDate = from;
        }

        /// <summary>
        /// An int argument picks this overload over the DateTime one, so FromNum is set and
        /// FromDate stays DEFAULT_DATE.
        /// </summary>
        public FullUploadEventArgs(BasePanelInfo panel, bool finished, int from) : this(panel, finished)
        {
            FromNum = from;
        }
    }

}

namespace Brarenix.Musketeer.Shared.VitraxLib
{
    /// <summary>A ViTrax camera started or stopped recording, on a client's PC.</summary>
    [Serializable]
    public class RecordStatusEventArgs : EventArgs
    {
        public ACEntities.CameraViTraxInfo Camera { get; private set; }
        public bool Recording { get; private set; }
        /// <summary>
        /// Real holds the date argument as given; the constructor does not read the clock.
        /// </summary>
        public DateTime Real { get; private set; }
        public string CompName { get; private set; }

        public RecordStatusEventArgs(ACEntities.CameraViTraxInfo camera, bool recording, DateTime date, string compname)
        {
            Camera = camera;
            Recording = recording;
            Real = date;
            CompName = compname;
        }
    }
}
