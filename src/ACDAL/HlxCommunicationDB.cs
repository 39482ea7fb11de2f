using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Communication of the HLX panels as one: a row a panel (ID = the panel's ID) with the dialer settings, and its
    /// central station, private and pager reporting, GPRS and miscellaneous settings, each kept by its own table class.
    /// </summary>
    public sealed class HlxCommunicationDB : BaseDB<HlxCommunicationDB>
    {
        /// <summary>The panel's communication with all its parts, typed by the panel's type, or null.</summary>
        public AbstractHlxCommunicationInfo GetHlxCommunicationInfo(int id)
        {
            return HlxPanelDB.Instance.Is40(id) ? (AbstractHlxCommunicationInfo)Get<HlxMiscellaneous40Info>(id) : Get<HlxMiscellaneousInfo>(id);
        }

        internal HlxCommunicationInfo<TMisc> Get<TMisc>(int id) where TMisc : HlxMiscellaneousInfo, new()
        {
            HlxCommunicationInfo<TMisc> info = Query<HlxCommunicationInfo<TMisc>>("SELECT * FROM HlxCommunication WHERE ID = @p0", id).FirstOrDefault();
            if (info == null) return null;
            info.CentralStation = HlxCentralStationDB.Instance.GetHlxCentralStationInfo(id) ?? info.CentralStation;
            info.PrivateReporting = HlxPrivateReportingDB.Instance.GetHlxPrivateReportingInfo(id, eHlxReportingType.Private) ?? info.PrivateReporting;
            info.PagerReporting = HlxPrivateReportingDB.Instance.GetHlxPrivateReportingInfo(id, eHlxReportingType.Pager) ?? info.PagerReporting;
            info.GPRSSettings = HlxGprsDB.Instance.GetHlxGprsInfo(id) ?? info.GPRSSettings;
            info.Miscellaneous = HlxMiscellaneousDB.Instance.Get<TMisc>(id) ?? info.Miscellaneous;
            return info;
        }

        /// <summary>Stores the communication and all its parts as the panel's (info.ID).</summary>
        public void UpdateHlxCommunicationInfo(AbstractHlxCommunicationInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxCommunication needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
            int id = info.ID;
            if (info.CentralStation != null)
            {
                info.CentralStation.ID = id;
                HlxCentralStationDB.Instance.UpdateHlxCentralStationInfo(info.CentralStation, true);
            }
            if (info.PrivateReporting != null)
            {
                info.PrivateReporting.PanelId = id;
                HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(info.PrivateReporting, eHlxReportingType.Private, true);
            }
            if (info.PagerReporting != null)
            {
                info.PagerReporting.PanelId = id;
                HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(info.PagerReporting, eHlxReportingType.Pager, true);
            }
            if (info.GPRSSettings != null)
            {
                info.GPRSSettings.ID = id;
                HlxGprsDB.Instance.UpdateHlxGprsInfo(info.GPRSSettings, true);
            }
            if (info.MiscellaneousInfo != null)
            {
                info.MiscellaneousInfo.ID = id;
                HlxMiscellaneousDB.Instance.UpdateHlxMiscellaneousInfo(info.MiscellaneousInfo, true);
            }
        }
    }
}
