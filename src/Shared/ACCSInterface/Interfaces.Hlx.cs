/*
 * Declares the contracts, each extending IACComm, through which a client reads and writes HLX
 * panel records and their settings sections, sends requests to the panels, reads panel events, and
 * links HLX panels to doors, readers and video popups. Most settings sections are a get-by-id and
 * update pair that passes the whole section object. Some members take arrays or type parameters
 * instead, and three sections add an update overload with a noevents flag. The declarations hold
 * no state and impose no call order, so any ordering comes from the implementing classes. Adding a
 * member to any interface here obliges every class that implements it to supply that member.
 */
using System;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>
    /// Panels have a full insert, read, update and delete set, plus three narrow updates. The
    /// narrow updates take the whole panel object although each is named for one field.
    /// IsAddressUnique also takes a whole info object rather than just an address.
    /// </summary>
    public interface IHlxPanel : IACComm
    {
        AbstractHlxPanelInfo[] GetHlxPanelInfos();
        bool GetIfHLXPanels();
        AbstractHlxPanelInfo GetHlxPanelInfo(int id);
        /// <summary>
        /// Insert and the full update return a panel object, while the status, version and
        /// installer-code updates return nothing. Only the first two hand back an object to the
        /// caller.
        /// </summary>
        AbstractHlxPanelInfo InsertHlxPanelInfo(AbstractHlxPanelInfo pnl);
        bool IsAddressUnique(AbstractHlxPanelInfo info);
        void UpdateHlxPanelInfoStatus(AbstractHlxPanelInfo pnl);
        void UpdateHlxPanelInfoVersion(AbstractHlxPanelInfo pnl);
        void UpdateHlxPanelInfoInstallerCodeOld(AbstractHlxPanelInfo pnl);
        AbstractHlxPanelInfo UpdateHlxPanelInfo(AbstractHlxPanelInfo pnl);
        void DeleteHlxPanelInfo(int id);
    }

    public interface IHlxAutomationSettings : IACComm
    {
        HlxAutomationSettingsInfo GetHlxAutomationSettingsInfo(int id);
        void UpdateHlxAutomationSettingsInfo(HlxAutomationSettingsInfo info);
    }

    public interface IHlxMessage : IACComm
    {
        HlxMessageInfo GetHlxMessageInfo(int id);
        void UpdateHlxMessageInfo(HlxMessageInfo msg);
    }

    public interface IHlxZone : IACComm
    {
        /// <summary>
        /// The caller picks the concrete zone class. The new() constraint lets an implementation
        /// construct instances of that type itself, and the HlxZoneInfo base gives it access to the
        /// shared fields. The size argument is passed beside the panel id, and its use is left to
        /// the implementation.
        /// </summary>
        HlxZoneType[] GetHlxZoneInfosByPanelId<HlxZoneType>(int pnlid, int size) where HlxZoneType : HlxZoneInfo, new();
        HlxZoneInfo GetHlxZoneInfo(int id);
        /// <summary>
        /// The single-zone update takes a separate number alongside the zone object, whereas the
        /// batch update takes only the array.
        /// </summary>
        void UpdateHlxZoneInfo(HlxZoneInfo zone, int num);
        void UpdateHlxZoneInfos(HlxZoneInfo[] zone);
    }

    public interface IHlxEnrollment : IACComm
    {
        HlxEnrollmentInfo GetHlxEnrollmentInfo(int id);
        void UpdateHlxEnrollmentInfo(HlxEnrollmentInfo info);
    }

    public interface IHlxDelays : IACComm
    {
        HlxDelaysInfo GetHlxDelaysInfo(int id);
        void UpdateHlxDelaysInfo(HlxDelaysInfo info);
    }

    public interface IHlxAutoArming : IACComm
    {
        /// <summary>
        /// Auto-arming is read for a whole panel id and written back as an array, not fetched and
        /// saved one record at a time.
        /// </summary>
        HlxAutoArmingInfo[] GetHlxAutoArmingInfos(int pnlid);
        void UpdateHlxAutoArmingInfos(HlxAutoArmingInfo[] infos);
    }

    public interface IHlxSirens : IACComm
    {
        HlxSirensInfo GetHlxSirensInfo(int id);
        void UpdateHlxSirensInfo(HlxSirensInfo info);
    }

    public interface IHlxGeneralSecurity : IACComm
    {
        HlxGeneralSecurityInfo GetHlxGeneralSecurityInfo(int id);
        void UpdateHlxGeneralSecurityInfo(HlxGeneralSecurityInfo info);
    }

    public interface IHlxExtendedOption : IACComm
    {
        HlxExtendedOptionInfo GetHlxExtendedOptionInfo(int id);
        void UpdateHlxExtendedOptionInfo(HlxExtendedOptionInfo info);
    }

    public interface IHlxCommunication : IACComm
    {
        /// <summary>
        /// Both directions use the abstract class, so any subclass can pass through this contract.
        /// Callers must check or cast to reach subclass-specific fields.
        /// </summary>
        AbstractHlxCommunicationInfo GetHlxCommunicationInfo(int id);
        void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info);
    }

    public interface IHlxGprs : IACComm
    {
        HlxGprsInfo GetHlxGprsInfo(int id);
        void UpdateHlxGprsInfo(HlxGprsInfo info);
    }

    public interface IHlxPrivateReporting : IACComm
    {
        /// <summary>
        /// The reporting type is a required key on both the read and the write. The same id with a
        /// different eHlxReportingType addresses a different setting.
        /// </summary>
        HlxPrivateReportingInfo GetHlxPrivateReportingInfo(int id, eHlxReportingType type);
        /// <summary>
        /// This overload differs from the next one only by the added noevents flag. Both must be
        /// kept consistent in every implementation; the same pairing recurs for central station,
        /// miscellaneous and security settings.
        /// </summary>
        void UpdateHlxPrivateReportingInfo(HlxPrivateReportingInfo info, eHlxReportingType type, bool noevents);
        void UpdateHlxPrivateReportingInfo(HlxPrivateReportingInfo info, eHlxReportingType type);
    }

    public interface IHlxCentralStation : IACComm
    {
        HlxCentralStationInfo GetHlxCentralStationInfo(int id);
        void UpdateHlxCentralStationInfo(HlxCentralStationInfo info, bool noevents);
        void UpdateHlxCentralStationInfo(HlxCentralStationInfo info);
    }

    public interface IHlxMiscellaneous : IACComm
    {
        HlxMiscellaneousInfo GetHlxMiscellaneousInfo(int id);
        void UpdateHlxMiscellaneousInfo(HlxMiscellaneousInfo info, bool noevents);
        void UpdateHlxMiscellaneousInfo(HlxMiscellaneousInfo info);
    }

    /// <summary>What a client asks of the HLX panels themselves (the DB raises an event the engine acts on).</summary>
    public interface IHlxProtocol : IACComm
    {
        /// <summary>
        /// SendRequest identifies the panel by id only, while SendUpdate carries the full panel
        /// object. Both accept an array of actions, so several actions travel in one call.
        /// </summary>
        void SendRequest(int hlxid, eHlxActions[] actions);
        void SendUpdate(AbstractHlxPanelInfo hlx, eHlxActions[] actions);
        void StartSearchBaudrate(int hlxid);
        /// <summary>
        /// Besides the activation type, a remote activation carries both a zone number and a
        /// partition number as plain ints.
        /// </summary>
        void SendRemotePCActivation(int hlxid, eRemoteActivationType type, int zonenum, int partnumber);
        void RestoreDefaultSettings(int hlxid, eHlxDefault defmode);
        void StartReceiveEvents(int hlxid);
        /// <summary>
        /// The firmware image is passed whole as a byte array. The block length is a byte, so it
        /// can range only from 0 to 255.
        /// </summary>
        void StartFirmwareUpgrade(int hlxid, byte[] firmware, byte blocklen);
        void SendSystemStatus(int hlxid, TimeSpan ts);
        void RequestSystemStatus(int hlxid);
    }

    public interface IHlxSecurity : IACComm
    {
        /// <summary>
        /// Only the read has the new() constraint, because the read must build the result of the
        /// requested type, while the updates receive an object that already exists.
        /// </summary>
        SecurityType GetHlxSecurityInfo<SecurityType>(int id) where SecurityType : AbstractHlxSecurityInfo, new();
        void UpdateHlxSecurityInfo<SecurityType>(SecurityType info, bool noevents) where SecurityType : AbstractHlxSecurityInfo;
        void UpdateHlxSecurityInfo<SecurityType>(SecurityType info) where SecurityType : AbstractHlxSecurityInfo;
    }

    public interface IHlxEvent : IACComm
    {
        HlxEventInfo[] GetHlxEvents();
        HlxEventInfo GetHlxEvent(int id);
        HlxEventInfo[] GetHlxEventsByDate(DateTime dtFrom, DateTime dtTo);
        HlxEventInfo[] GetHlxEventsByPanel(int pnlid);
        /// <summary>
        /// Events are inserted as a batch, and an array is returned rather than ids.
        /// </summary>
        HlxEventInfo[] InsertHlxEvent(HlxEventInfo[] infos);
    }

    /// <summary>
    /// Two lookups both take an int panel id: one is keyed by the HLX panel and the other by the
    /// access-control panel. Passing the wrong kind of id still compiles.
    /// </summary>
    public interface IHLXACLink : IACComm
    {
        HLXACLinkInfo[] GetHLXACLinkInfoByHlxPanel(int panelid);
        HLXACLinkInfo[] GetHLXACLinkInfoByPanel(int panelid);
        HLXACLinkInfo[] GetHLXACLinkInfos();
        HLXACLinkInfo GetHLXACLinkInfoByID(int id);
        HLXACLinkInfo InsertHLXACLinkInfo(HLXACLinkInfo info);
        HLXACLinkInfo UpdateHLXACLinkInfo(HLXACLinkInfo info);
        void DeleteHLXACLinkInfo(int id);
    }

    public interface IHLXACLinkVideoPopup : IACComm
    {
        HLXACLinkVideoPopupInfo[] GetHLXACLinkVideoPopupInfoLinkId(int linkid);
        /// <summary>
        /// A video popup record is selected by link id together with a pc string. The matching
        /// delete likewise takes an id and a pc.
        /// </summary>
        HLXACLinkVideoPopupInfo GetHLXACLinkVideoPopupInfoLinkIdPC(int linkid, string pc);
        HLXACLinkVideoPopupInfo InsertHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info);
        void UpdateHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info);
        void DeleteHLXACLinkVideoPopupInfoLinkId(int id);
        void DeleteHLXACLinkVideoPopupInfoLinkIdPC(int id, string pc);
    }

    /// <summary>
    /// Door and reader remote activations have the same shape. Deletes can go by door or reader id,
    /// by HLX id, or by the record's own id. The single insert returns the record, while the bulk
    /// insert returns nothing.
    /// </summary>
    public interface IHLXDoorRemoteActivation : IACComm
    {
        HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoByHLX(int id);
        HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoLinkByDoor(int id);
        HLXDoorRemoteActivationInfo GetHLXDoorRemoteActivationInfoLinkByID(int id);
        HLXDoorRemoteActivationInfo InsertHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info);
        void InsertHLXDoorRemoteActivationInfos(HLXDoorRemoteActivationInfo[] infos);
        void UpdateHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info);
        void DeleteHLXDoorRemoteActivationInfoDoorId(int id);
        void DeleteHLXDoorRemoteActivationInfoHLXId(int id);
        void DeleteHLXDoorRemoteActivationInfoById(int id);
    }

    public interface IHLXReaderRemoteActivation : IACComm
    {
        HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoByHLX(int id);
        HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoLinkByReader(int id);
        HLXReaderRemoteActivationInfo GetHLXReaderRemoteActivationInfoLinkByID(int id);
        HLXReaderRemoteActivationInfo InsertHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info);
        void InsertHLXReaderRemoteActivationInfos(HLXReaderRemoteActivationInfo[] infos);
        void UpdateHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info);
        void DeleteHLXReaderRemoteActivationInfoReaderId(int id);
        void DeleteHLXReaderRemoteActivationInfoById(int id);
        void DeleteHLXReaderRemoteActivationInfoHLXId(int id);
    }

}
