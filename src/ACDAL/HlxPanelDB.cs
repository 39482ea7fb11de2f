using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// HLX alarm panels. A panel is read and written with its whole configuration: zones, enrollment, security,
    /// communication, automation and messages, each kept by its own table class under the panel's ID.
    /// </summary>
    public sealed class HlxPanelDB : BaseDB<HlxPanelDB>
    {
        /// <summary>Tables of the panel's parts: kept under the panel's ID, or under its PanelId, HLXPanelId or HLXId.</summary>
        private static readonly string[] PartsById =
        {
            "HlxAutomationSettings", "HlxMessage", "HlxEnrollment", "HlxSecurity", "HlxGeneralSecurity", "HlxDelays",
            "HlxExtendedOption", "HlxSirens", "HlxCommunication", "HlxCentralStation", "HlxGprs", "HlxMiscellaneous",
        };

        internal bool Is40(int id)
        {
            return ScalarInt("SELECT eHLXPanelType FROM HlxPanel WHERE ID = @p0", id) == (int)eHLXPanelType.HLX_40;
        }

        public AbstractHlxPanelInfo[] GetHlxPanelInfos()
        {
            return Query<int>("SELECT ID FROM HlxPanel ORDER BY ID").Select(GetHlxPanelInfo).Where(p => p != null).ToArray();
        }

        public bool GetIfHLXPanels()
        {
            return GetEntityCount() > 0;
        }

        /// <summary>The panel with its whole configuration (parts never stored come with their defaults), or null.</summary>
        public AbstractHlxPanelInfo GetHlxPanelInfo(int id)
        {
            AbstractHlxPanelInfo p = Is40(id)
                ? (AbstractHlxPanelInfo)Query<HLX40PanelInfo>("SELECT * FROM HlxPanel WHERE ID = @p0", id).FirstOrDefault()
                : Query<HLX20PanelInfo>("SELECT * FROM HlxPanel WHERE ID = @p0", id).FirstOrDefault();
            if (p == null) return null;
            var p20 = p as HLX20PanelInfo;
            if (p20 != null) ReadParts(p20);
            else ReadParts((HLX40PanelInfo)p);
            p.autoSettingsInfo = HlxAutomationSettingsDB.Instance.GetHlxAutomationSettingsInfo(id) ?? p.autoSettingsInfo;
            p.messageInfo = HlxMessageDB.Instance.GetHlxMessageInfo(id) ?? p.messageInfo;
            return p;
        }

        private static void ReadParts<TZone, TEnrollment, TSecurity, TDelays, TGeneral, TMisc>(
            HLXPanelInfo<TZone, TEnrollment, TSecurity, TDelays, TGeneral, TMisc> p)
            where TZone : HlxZoneInfo, new()
            where TEnrollment : HlxEnrollmentInfo, new()
            where TSecurity : HlxSecurityInfo<TDelays, TGeneral>, new()
            where TDelays : HlxDelaysInfo, new()
            where TGeneral : HlxGeneralSecurityInfo, new()
            where TMisc : HlxMiscellaneousInfo, new()
        {
            p.ZoneInfo = HlxZoneDB.Instance.GetHlxZoneInfosByPanelId<TZone>(p.ID, p.ZoneNumber);
            p.enrollmentInfo = HlxEnrollmentDB.Instance.Get<TEnrollment>(p.ID) ?? p.enrollmentInfo;
            p.securityInfo = HlxSecurityDB.Instance.GetHlxSecurityInfo<TSecurity>(p.ID) ?? p.securityInfo;
            p.commInfo = HlxCommunicationDB.Instance.Get<TMisc>(p.ID) ?? p.commInfo;
        }

        /// <summary>Stores a new panel and its whole configuration; an ID of 0 takes the next free one.</summary>
        public AbstractHlxPanelInfo InsertHlxPanelInfo(AbstractHlxPanelInfo pnl)
        {
            InsertEntity(TableName, pnl);
            WriteParts(pnl);
            return pnl;
        }

        /// <summary>
        /// Stores the panel's settings and whole configuration; the state the server keeps (status, versions, the
        /// installer code the panel has) stays. Null when there is no such panel.
        /// </summary>
        public AbstractHlxPanelInfo UpdateHlxPanelInfo(AbstractHlxPanelInfo pnl, bool noevent)
        {
            int n = Execute("UPDATE HlxPanel SET tDesc = @p0, bEnabled = @p1, bPooling = @p2, wType = @p3, wIp = @p4, iPort = @p5, " +
                            "iSpeed = @p6, AuthCode = @p7, tInstallerCode = @p8, eTimeFormat = @p9, eDateFormat = @p10, tOwnerName = @p11, " +
                            "tOwnerAddress = @p12, tOwnerPhone = @p13, tOwnerMobile = @p14 WHERE ID = @p15 AND eHLXPanelType = @p16",
                            pnl.tDesc, pnl.bEnabled, pnl.bPooling, pnl.wType, pnl.wIp, pnl.iPort, pnl.iSpeed, pnl.AuthCode,
                            pnl.tInstallerCode, pnl.eTimeFormat, pnl.eDateFormat, pnl.tOwnerName, pnl.tOwnerAddress,
                            pnl.tOwnerPhone, pnl.tOwnerMobile, pnl.ID, pnl.eHLXPanelType);
            if (n == 0) return null;
            WriteParts(pnl);
            return pnl;
        }

        private static void WriteParts(AbstractHlxPanelInfo pnl)
        {
            int id = pnl.ID;
            if (pnl.Zones != null)
            {
                foreach (HlxZoneInfo z in pnl.Zones) z.PanelId = id;
                HlxZoneDB.Instance.UpdateHlxZoneInfos(pnl.Zones, true);
            }
            if (pnl.Enrollment != null)
            {
                pnl.Enrollment.ID = id;
                HlxEnrollmentDB.Instance.UpdateHlxEnrollmentInfo(pnl.Enrollment, true);
            }
            if (pnl.Security != null)
            {
                pnl.Security.ID = id;
                HlxSecurityDB.Instance.UpdateHlxSecurityInfo(pnl.Security, true);
            }
            if (pnl.Communication != null)
            {
                pnl.Communication.ID = id;
                HlxCommunicationDB.Instance.UpdateHlxCommunicationInfo(pnl.Communication, true);
            }
            if (pnl.autoSettingsInfo != null)
            {
                pnl.autoSettingsInfo.ID = id;
                HlxAutomationSettingsDB.Instance.UpdateHlxAutomationSettingsInfo(pnl.autoSettingsInfo, true);
            }
            if (pnl.messageInfo != null)
            {
                pnl.messageInfo.ID = id;
                HlxMessageDB.Instance.UpdateHlxMessageInfo(pnl.messageInfo, true);
            }
        }

        /// <summary>
        /// Whether no other panel has the same address: the same IP address and port over TCP/IP, or the same serial
        /// port over COM or USB.
        /// </summary>
        public bool IsAddressUnique(AbstractHlxPanelInfo info)
        {
            return ScalarInt("SELECT COUNT(*) FROM HlxPanel WHERE ID <> @p0 AND iPort = @p1 AND " +
                             "((@p2 = 0 AND wType = 0 AND wIp = @p3) OR (@p2 <> 0 AND wType <> 0))",
                             info.ID, info.iPort, info.wType, info.wIp) == 0;
        }

        public void UpdateHlxPanelInfoStatus(AbstractHlxPanelInfo pnl)
        {
            Execute("UPDATE HlxPanel SET wStatus = @p0 WHERE ID = @p1", pnl.wStatus, pnl.ID);
        }

        public void UpdateHlxPanelInfoVersion(AbstractHlxPanelInfo pnl)
        {
            Execute("UPDATE HlxPanel SET fDBVersion = @p0, tFWVersion = @p1 WHERE ID = @p2", pnl.fDBVersion, pnl.tFWVersion, pnl.ID);
        }

        /// <summary>The panel took its new installer code: that code is the one the next download must give as the old one.</summary>
        public void UpdateHlxPanelInfoInstallerCodeOld(AbstractHlxPanelInfo pnl)
        {
            pnl.tInstallerCodeOld = pnl.tInstallerCode;
            Execute("UPDATE HlxPanel SET tInstallerCode = @p0, tInstallerCodeOld = @p0 WHERE ID = @p1", pnl.tInstallerCode, pnl.ID);
        }

        /// <summary>Deletes the panel, its whole configuration, its event links and its remote activations; its events stay.</summary>
        public void DeleteHlxPanelInfo(int id)
        {
            Execute(string.Join(" ", PartsById.Select(t => "DELETE FROM " + t + " WHERE ID = @p0;").ToArray()) +
                    " DELETE FROM HlxZone WHERE PanelId = @p0; DELETE FROM HlxAutoArming WHERE PanelId = @p0;" +
                    " DELETE FROM HlxPrivateReporting WHERE PanelId = @p0;" +
                    " DELETE FROM HLXACLinkVideoPopup WHERE LinkId IN (SELECT ID FROM HLXACLink WHERE HLXPanelId = @p0);" +
                    " DELETE FROM HLXACLink WHERE HLXPanelId = @p0; DELETE FROM HLXDoorRemoteActivation WHERE HLXId = @p0;" +
                    " DELETE FROM HLXReaderRemoteActivation WHERE HLXId = @p0; DELETE FROM HlxPanel WHERE ID = @p0;", id);
        }
    }
}
