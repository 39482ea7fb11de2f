/*
 * Declares the remoting contracts for the hardware: networks and their modems, panels, doors,
 * readers, inputs and outputs with their groups and per-panel assignments, panel links and
 * alarm-PC links, status maps, the queue of downloads to panels, panel event filters and daylight
 * records. Every interface derives from IACComm and fixes only signatures, so the handling of
 * unknown ids or empty arrays lies with the implementing class. Most lookups are scoped by an int
 * panel id (pnl, pnlid, IdPanel) or by a network id. IPanels repeats five panel-request methods of
 * IProtocol with identical signatures, so a single public method on a class that implements both
 * interfaces serves both.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    public interface IDoors : IACComm
    {
        /// <summary>
        /// The door number is a byte, so its values run from 0 to 255; a larger int must be cast,
        /// and in an unchecked context (byte)300 becomes 44, so the lookup is for door 44.
        /// </summary>
        DoorInfo GetDoorBySlot(byte doornum, int pnlid);
        DoorInfo GetDoorByOutputId(byte idout, int pnlid);
        DoorInfo[] GetDoors();
        DoorInfo[] GetDoorAvailable();
        DoorInfo[] GetDoorAvailableByOperator(int operID);
        DoorInfo[] GetDoorAvailableByOperatorRenewed(int operID);
        DoorInfo[] GetDoorsFirstPersonByPanel(int pnlid);
        DoorInfo[] GetDoorsByPanel(int pnlid);
        void UpdateDoorStatus(DoorInfo info);
        void DeleteDoor(Int32 door);
        void DeleteDoorByPanel(Int32 pnl);
        Int32 InsertDoor(DoorInfo info);
        void UpdateDoor(DoorInfo info);
        /// <summary>
        /// Addresses the door by its number and panel id, not by the door's record, unlike
        /// UpdateDoor, which takes a whole DoorInfo.
        /// </summary>
        void UpdateDoorInterlock(int wDoorNumber, int IdPanel, bool bInterlock);
        DoorInfo GetDoorById(int id);
    }

    public interface INetworks : IACComm
    {
        BaseNetworkInfo GetNetworkById(int id);
        /// <summary>
        /// Typed NetworkInfo, as are the modem and find-panel methods, whereas the other network
        /// lookups return BaseNetworkInfo.
        /// </summary>
        NetworkInfo GetNetworkByCamera(int cam);
        BaseNetworkInfo[] GetNetworks();
        BaseNetworkInfo[] GetFullNetworks();
        BaseNetworkInfo[] GetNetworksEnabled();
        BaseNetworkInfo[] GetNetworksByType(eNetworkType t);
        BaseNetworkInfo[] GetNetworksByTypeEnabled(eNetworkType t);
        /// <summary>
        /// Lets a caller test an address before InsertNetwork or UpdateNetwork; whether those calls
        /// test it again is up to the implementing class.
        /// </summary>
        bool IsAddressUnique(BaseNetworkInfo info);
        void DeleteNetwork(BaseNetworkInfo info);
        void DeleteNetwork(int id);
        /// <summary>
        /// Returns a BaseNetworkInfo instead of an id, as both UpdateNetwork overloads do; the
        /// second of those overloads adds a hidden flag.
        /// </summary>
        BaseNetworkInfo InsertNetwork(BaseNetworkInfo info);
        /// <summary>
        /// These are three independent calls; an interface cannot enforce their order, so any
        /// sequence the modem needs must be kept by the caller.
        /// </summary>
        void ModemInitialization(NetworkInfo info);
        void ModemConnecting(NetworkInfo info);
        void ModemDisconnecting(NetworkInfo info);
        BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info);
        BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info, bool hidden);
        void UpdateNetworkStatus(int id, eNetworkStatus status);
        /// <summary>
        /// StartFindPanel and StopFindPanel form a pair, each taking the network; nothing in this
        /// contract tracks whether a search is running.
        /// </summary>
        void StartFindPanel(NetworkInfo info);
        void StopFindPanel(NetworkInfo info);
        string GetDesc(int id);
        int GetFreeNetworkSecond();
    }

    public interface IPanels : IACComm
    {
        int GetEnabledPanelCountByNet(int idnet);
        int GetPanelsCountForHasp();
        bool HasPanels();
        /// <summary>
        /// The two overloads differ by the evntnum argument; MassUpdateEventNum below carries many
        /// panels in one call.
        /// </summary>
        void UpdateEventNum(int pnlid, int evntnum, int fullupload);
        void UpdateEventNum(int pnlid, int fullupload);
        /// <summary>
        /// A Dictionary holds each key once, so one call carries at most one value per key: {3:
        /// 120, 7: 45} is two entries, and calling Add with key 3 twice throws ArgumentException
        /// while the indexer keeps the last value.
        /// </summary>
        void MassUpdateEventNum(System.Collections.Generic.Dictionary<int, int> dct);
        void UpdatePanelStatus(BasePanelInfo info);
        void DeletePanel(BasePanelInfo info);
        void DownloadPanel(BasePanelInfo info);
        /// <summary>
        /// Three overloads: no start point, a DateTime start or an int start; which events each one
        /// selects is decided by the implementation.
        /// </summary>
        void StartFullUpload(BasePanelInfo pnl);
        void StartFullUpload(BasePanelInfo pnl, DateTime from);
        void StartFullUpload(BasePanelInfo pnl, int from);
        /// <summary>
        /// InsertPanel and the first UpdatePanel overload take the same extras, the interlock and
        /// antip bool arrays and the panel's filters; InsertPanel returns a BasePanelInfo rather
        /// than an id.
        /// </summary>
        BasePanelInfo InsertPanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters);
        void ManualOperaionPanel(int pnlid, ManualOperaionInfo op);
        void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters);
        /// <summary>
        /// A second UpdatePanel overload that takes noevent and critical flags and none of the
        /// arrays.
        /// </summary>
        void UpdatePanel(BasePanelInfo info, bool noevent, bool critical);
        void FirmwareUpdatePanel(BasePanelInfo pnl, string frm);
        void TestPanel(BasePanelInfo info);
        BasePanelInfo[] GetFreeAccGrpPanels(int net, int grp);
        int GetFreeHardware(int net);
        int GetFreeHardwareSecond(int net);
        BasePanelInfo GetPanelByHardware(int net, int grp);
        BasePanelInfo GetPanelsById(int id);
        BasePanelInfo[] GetPanelsWithUserCounter();
        bool GetIfPanelsWithUserCounter(int id);
        BasePanelInfo[] GetPanels();
        bool IfPanelsExist();
        BasePanelInfo[] GetPanelsByNet(int net);
        BasePanelInfo[] GetFullPanelsByNet(int net);
        BasePanelInfo GetFullPanel(int id);
        int GetPanelsNumByNet(int net);
        BasePanelInfo[] GetPanelsEnabledByNet(int idnet,bool enbl);
        void SendUpdateTimeDate(BasePanelInfo[] pnls, DateTime dt);
        void SendUpdateTimeDate(BasePanelInfo[] pnls);
        void SendRequestTimeDate(BasePanelInfo[] pnls);
        void SendRequestUserStatus(BasePanelInfo[] pnls, int usr);
        void SendMassManualOperation(ManualOperaionInfo[] ops);
        ACHLXLinkInfo[] GetACHLXLinksArrays(int panelId);
    }

    public interface IReaders : IACComm
    {
        ReaderInfo GetReaderById(int id);
        ReaderInfo[] GetReadersByReaderFormat(int id);
        ReaderInfo[] GetReaders();
        int GetReadersNum();
        ReaderInfo[] GetReadersByDoor(int door);
        ReaderInfo[] GetReadersByPanel(int pnlid);
        /// <summary>
        /// The reader number is a byte scoped by panel, like the door number in
        /// IDoors.GetDoorBySlot.
        /// </summary>
        ReaderInfo GetReaderBySlot(byte rdr, int pnlid);
        ReaderInfo[] GetReadersFreeByAcc(int acc);
        void UpdateReaderStatus(ReaderInfo rdr);
        void UpdateReader(ReaderInfo info);
        void UpdateReadersByReaderFormat(int id);
        void UpdateDoorAntipassEnabled(int wReader, int IdPanel, bool bAntipassEnabled);
        void UpdateDoorsAntipassEnabled(int IdPanel, bool[] bAntipassEnabled);
        bool HasAntipass(long ID);
        /// <summary>
        /// Returns a byte, not a bool as HasAntipass does, so more than two outcomes fit; the
        /// meaning of each value is set by the implementing class.
        /// </summary>
        byte HasAlarmsOrAntipass(long ID);
    }

    public interface IStatusMap : IACComm
    {
        /// <summary>
        /// Image bytes are read by GetImage and written by SetImage with the same int id; SetImage
        /// returns an int.
        /// </summary>
        byte[] GetImage(int id);
        StatusMapInfo GetStatusMap(int id);
        StatusMapInfo GetStatusMap(int id, int operid);
        StatusMapItemInfo[] GetStatusMapItemByStatusMapID(int id);
        StatusMapItemInfo[] GetStatusMapItemRecursive(int id);
        StatusMapInfo[] GetStatusMaps();
        StatusMapInfo GetStatusMapsByID(int id);
        StatusMapInfo GetStatusMapRenewed(int id, int operid);
        StatusMapInfo[] GetStatusMapsByMapParentID(int id);
        StatusMapInfo[] GetStatusMapsByMapParentID(int id, int operid);
        StatusMapInfo[] GetStatusMapsByMapParentID(int id, bool getdetails);
        StatusMapInfo[] GetStatusMapsReqursiveByMapParentID(int id);
        /// <summary>
        /// One eInOutStatus per int key, since a Dictionary cannot hold a key twice.
        /// </summary>
        Dictionary<int, eInOutStatus> GetStatusMapStatuses(int id);
        void DeleteStatusMap(StatusMapInfo info);
        void DeleteStatusMapItem(int id);
        void DeleteStatusMapItemsByStatusMapID(int id);
        int InsertStatusMap(StatusMapInfo info);
        int InsertStatusMapItem(StatusMapItemInfo info);
        /// <summary>
        /// Batch insert for one map: the mapID is passed once for the whole array, and an array
        /// comes back.
        /// </summary>
        StatusMapItemInfo[] InsertStatusMapItems(StatusMapItemInfo[] infos, int mapID);
        int SetImage(int id, byte[] buff);
        void UpdateStatusMap(StatusMapInfo info);
        void UpdateStatusMapItem(StatusMapItemInfo info);
    }

    public interface IInput : IACComm
    {
        InOutInfo[] GetInputsByPanel(int pnlid);
        /// <summary>
        /// Takes a long id, while GetInputDescById addresses an input by its number and panel id.
        /// </summary>
        InOutInfo GetInputById(long id);
        String GetInputDescById(int inputnum, int pnlid);
        InOutInfo[] GetInputs();
        int[] GetInput425MonitorByPanel(int idPanel);
        InOutInfo[] GetInputsByGroup(int grp);
        InOutInfo[] GetInputsByType(eInOutType[] types, int pnl);
        int GetDoorID(int id);
        InOutInfo GetInputByDoorId(int doorid);
        void UpdateInputStatus(InOutInfo inout);
        void DeleteInput(int inp, int pnl);
        void DeleteInputByPanel(int pnl);
        void InsertInput(InOutInfo info);
        void UpdateInput(InOutInfo info);
    }

    public interface IOutput : IACComm
    {
        InOutInfo[] GetOutputsByGroup(int grp);
        InOutInfo[] GetOutputsByPanel(int pnlid);
        InOutInfo[] GetOutputsByType(eInOutType[] types , int pnlid);
        void UpdateOutputStatus(InOutInfo info);
        void DeleteOutput(int output, int pnl);
        void DeleteOutputByPanel(int pnl);
        void InsertOutput(InOutInfo info);
        void UpdateOutput(InOutInfo info);
        InOutInfo GetOutputById(long id);
        string GetOutputDescById(int outputnum, int pnlid);
        InOutInfo[] GetOutputs();
    }

    public interface IInputGroup : IACComm
    {
        GroupInfo[] GetInputGroups();
        GroupInfo GetInputGroupsByID(int id);
        GroupInfo[] GetInputGroupsByPanel(int pnl);
        void DeleteInputGroup(int id);
        int InsertInputGroup(GroupInfo info);
        void UpdateInputGroup(GroupInfo info);
    }

    public interface IOutputGroup : IACComm
    {
        GroupInfo[] GetOutputGroup();
        GroupInfo GetOutputGroupsByID(int id);
        GroupInfo[] GetOutputGroupsByPanel(int pnl);
        void DeleteOutputGroup(GroupInfo info);
        int InsertOutputGroup(GroupInfo info);
        void UpdateOutputGroup(GroupInfo info);
    }

    public interface IInputPanel : IACComm
    {
        InOutPanelInfo[] GetInputForCommand(int temp, int pnl);
        InOutPanelInfo[] GetInputPanel();
        InOutPanelInfo[] GetInputPanelByGroup(int grp);
        InOutPanelInfo[] GetInputPanelByGroupPanel(int pnl, int grp);
        InOutPanelInfo[] GetInputPanelByPanel(int pnl);
        void DeleteInputPanel(int inp);
        void DeleteInputPanelByID(int inp, int pnl);
        void DeleteInputPanelByPanel(int pnl);
        void InsertInputPanel(InOutPanelInfo info);
        /// <summary>
        /// Inserts and deletes travel in one call as two arrays; the order in which they are
        /// applied is set by the implementing class.
        /// </summary>
        void ChangeInputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete);
        void UpdateInputPanel(InOutPanelInfo info);
    }

    public interface IOutputPanel : IACComm
    {
        InOutPanelInfo[] GetOutputForCommand(int tmp, int pnl);
        InOutPanelInfo[] GetOutputPanel();
        InOutPanelInfo[] GetOutputPanelByGroup(int grp);
        InOutPanelInfo[] GetOutputPanelByGroupPanel(int pnl, int grp);
        InOutPanelInfo[] GetOutputPanelByPanel(int pnl);
        void DeleteOutputPanel(int outnum);
        void DeleteOutputPanelByID(int outnum, int pnl);
        void DeleteOutputPanelByPanel(int pnl);
        void InsertOutputPanel(InOutPanelInfo info);
        void ChangeOutputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete);
        void UpdateOutputPanel(InOutPanelInfo info);
    }

    public interface ILinksPanel : IACComm
    {
        void DeleteLinksPanel(LinksPanelInfo info);
        void DeleteLinksPanelByPanel(int pnl);
        int InsertLinksPanel(LinksPanelInfo info);
        void UpdateLinksPanel(LinksPanelInfo info);
        bool GetIFAlarmInSource(int link, int src, int evnt, int pnl);
        LinksPanelInfo GetLinkPanelByAlarmEvent(EventPanelInfo info);
        LinksPanelInfo[] GetLinksPanel();
        LinksPanelInfo GetLinksPanelById(int id);
        LinksPanelInfo[] GetLinksPanelByPanel(int pnl);
        LinksPanelInfo[] GetLinksPanelBySource(int pnl, byte src);
        string GetLinkSourceName(int idPanel, byte wSource, eLinkSorce eLinkType);
        LinksPanelInfo[] GetLinksPanelCountBySource(int pnl, byte src, byte wSourceType);
        /// <summary>
        /// Returns a byte and takes the panel type as an eACType, so the answer can depend on the
        /// panel type.
        /// </summary>
        byte GetPriority(int id, int pnl, byte src, eACType pnltype);
        short GetSourceNumberById(int link, int src);
    }

    public interface ILinkAlarmPC : IACComm
    {
        LinkAlarmPCInfo[] GetLinkAlarmPCbyPC(string name);
        LinkAlarmPCInfo[] GetLinksAlarmPCByLinkId(int id);
        LinkAlarmPCInfo GetLinksAlarmPCByLinkIdAndPC(int id, string name);
        void DeleteLinkAlarmPC(int alrm);
        void DeleteLinkAlarmPCByLinkId(int id);
        void DeleteLinkAlarmPCByPanel(int pnl);
        int InsertLinkAlarmPC(LinkAlarmPCInfo info);
        void UpdateLinkAlarmPC(LinkAlarmPCInfo info);
    }

    public interface IDownload : IACComm
    {
        void InsertDownload(DownloadInfo info);
        void DeleteDownload(int id);
        void DeleteDownloadByPanel(int id);
        void DeleteDownloadByNetwork(int id);
        /// <summary>
        /// Downloads move to and from a failed state at three scopes: network, single download and
        /// panel; MoveDownloadsFromFailed also has an overload with no scope.
        /// </summary>
        void MoveDownloadsToFailed(int idnet);
        void MoveDownloadToFailed(int iddwn);
        void MoveDownloadsOfPanelToFailed(int idpnl);
        void MoveDownloadsFromFailed(int idnet);
        void MoveDownloadsFromFailed();
        void MoveDownloadsOfPanelFromFailed(int idpnl);
        /// <summary>
        /// Returns an IEnumerable while the other queries return arrays; GetDownloadsNumber takes
        /// the same filter string, whose syntax is fixed by the implementation.
        /// </summary>
        IEnumerable<DownloadInfo> GetDownloads(string filter);
        Int32 GetDownloadsNumber(string filter);
        DownloadInfo[] GetDownloadsByCommand(int pnlid, AC215Commands command);
        DownloadInfo[] GetDownloadsByNetwork(Int32 net);
        Int32 GetNumFailedDownloads();
        Int32 GetNumFailedDownloadsByNetwork(Int32 net);
        Int32 GetNumFailedDownloadsByPanel(Int32 pnl);
    }

    public interface IPanelFilter : IACComm
    {
        void UpdateFilter(PanelFilterInfo panelFilter);
        void DeleteFilter(long AutoNum);
        void DeleteFilterByPanel(int IdPanel);
        PanelFilterInfo[] GetPanelsFilter();
        PanelFilterInfo[] GetFilterByIdPanel(int IdPanel);
        int InsertFilter(PanelFilterInfo PanelFilter);
        /// <summary>
        /// Array insert for one panel, with the panel id passed once; InsertPanel and UpdatePanel
        /// also take PanelFilterInfo arrays.
        /// </summary>
        PanelFilterInfo[] InsertFilterArray(PanelFilterInfo[] PanelFilter, int panelID);
        PanelFilterInfo GetFilterByID(int IdFilter);
    }

    public interface INetworksDaylight : IACComm
    {
        NetworksDaylightInfo[] GetNetworksDaylights();
        NetworksDaylightInfo GetNetworksDaylightById(int id);
        NetworksDaylightInfo InsertNetworksDaylight(NetworksDaylightInfo info);
        void UpdateNetworksDaylight(NetworksDaylightInfo info);
        void DeleteNetworksDaylight(int id);
    }
}
