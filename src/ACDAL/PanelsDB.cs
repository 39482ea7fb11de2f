using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Panels (table Panels): AC-215 panels (PanelInfo) and AC-825 panels (Ac825PanelInfo, b825 = 1).</summary>
    public sealed class PanelsDB : BaseDB<PanelsDB>
    {
        /// <summary>Hardware addresses of panels on a network: 1 to MAX_HARDWARE.</summary>
        public const int MAX_HARDWARE = 255;

        /// <summary>Link priorities of one source of a panel: 1 to MAX_PRIORITY (the panels keep 8 links per source).</summary>
        public const int MAX_PRIORITY = 8;

        protected override string AlarmLinkCondition
        {
            // Alarm links of a panel are matched by their source type and the panel's ID.
            get { return "eSourceType = " + (int)eLinkSorce.Panel + " AND IdPanel = @p0"; }
        }

        /// <summary>The panels of the condition, typed by b825, in ID order.</summary>
        private BasePanelInfo[] Read(string where, params object[] args)
        {
            // The condition and its arguments go into both queries unchanged, so they must not
            // test b825. The Cast gives Concat a common type, and the final sort merges the two
            // kinds back into ID order.
            return Query<PanelInfo>("SELECT * FROM Panels WHERE b825 = 0 AND (" + where + ")", args).Cast<BasePanelInfo>()
                .Concat(Query<Ac825PanelInfo>("SELECT * FROM Panels WHERE b825 = 1 AND (" + where + ")", args))
                .OrderBy(p => p.ID).ToArray();
        }

        /// <summary>The free number (from 1 up to max, skipping the first <paramref name="skip"/> free ones), 0 when there is none.</summary>
        internal static int FreeNumber(IEnumerable<int> used, int skip, int max)
        {
            // Duplicates in used do no harm. An empty used gives 1 + skip.
            var set = new HashSet<int>(used);
            for (int n = 1; n <= max; n++)
            {
                // skip only counts down on free numbers, because && skips the decrement for used
                // ones. With used {1, 3} and skip 1, 2 is passed over and 4 is returned.
                if (!set.Contains(n) && skip-- == 0) return n;
            }
            return 0;
        }

        public BasePanelInfo[] GetPanels()
        {
            return Read("1 = 1");
        }

        public BasePanelInfo GetPanelsById(int id)
        {
            // A missing panel comes back as an empty PanelInfo; callers test ID == 0 rather than
            // null.
            return Read("ID = @p0", id).FirstOrDefault() ?? new PanelInfo();
        }

        public BasePanelInfo GetFullPanel(int id)
        {
            return GetPanelsById(id);
        }

        public BasePanelInfo[] GetPanelsByNet(int net)
        {
            return Read("IdNetwork = @p0", net);
        }

        public BasePanelInfo[] GetFullPanelsByNet(int net)
        {
            return Read("IdNetwork = @p0", net);
        }

        public BasePanelInfo[] GetPanelsEnabledByNet(int net, bool enabled)
        {
            return Read("IdNetwork = @p0 AND bytEnabled = @p1", net, enabled);
        }

        public BasePanelInfo GetPanelByHardware(int net, int hardware)
        {
            // Hardware addresses are unique within a network only, so both keys are needed.
            return Read("IdNetwork = @p0 AND IdHardware = @p1", net, hardware).FirstOrDefault() ?? new PanelInfo();
        }

        public int GetPanelsNumByNet(int net)
        {
            return ScalarInt("SELECT COUNT(*) FROM Panels WHERE IdNetwork = @p0", net);
        }

        public int GetEnabledPanelCountByNet(int net)
        {
            return ScalarInt("SELECT COUNT(*) FROM Panels WHERE IdNetwork = @p0 AND bytEnabled = 1", net);
        }

        /// <summary>The panels the HASP licence counts: each panel once, a double panel twice.</summary>
        public int GetPanelsCountForHasp()
        {
            // IFNULL turns SUM's NULL on an empty table into 0. Three panels, one of them double,
            // count as 4.
            return ScalarInt("SELECT IFNULL(SUM(CASE WHEN bDoublePanel = 1 THEN 2 ELSE 1 END), 0) FROM Panels");
        }

        public bool HasPanels()
        {
            return ScalarInt("SELECT COUNT(*) FROM Panels") > 0;
        }

        /// <summary>Whether an enabled panel exists.</summary>
        public bool IfPanelsExist()
        {
            return ScalarInt("SELECT COUNT(*) FROM Panels WHERE bytEnabled = 1") > 0;
        }

        public BasePanelInfo[] GetPanelsWithUserCounter()
        {
            return Read("bCurrentUserCount = 1");
        }

        public bool GetIfPanelsWithUserCounter(int id)
        {
            return ScalarInt("SELECT COUNT(*) FROM Panels WHERE ID = @p0 AND bCurrentUserCount = 1", id) > 0;
        }

        /// <summary>The panels of the network on whose readers the access group has no reader time zone (AccReaderTZ) yet.</summary>
        public BasePanelInfo[] GetFreeAccGrpPanels(int net, int grp)
        {
            // The subquery refers to Panels.ID, so it is tested for each panel of the network.
            return Read("IdNetwork = @p0 AND NOT EXISTS (SELECT 1 FROM AccReaderTZ a JOIN Reader r ON r.ID = a.IdReader " +
                        "WHERE a.IdAccGrp = @p1 AND r.IdPanel = Panels.ID)", net, grp);
        }

        /// <summary>The lowest hardware address that no panel of the network holds, 0 when all are taken.</summary>
        public int GetFreeHardware(int net)
        {
            // Taken addresses come from the whole network, enabled or not.
            return FreeNumber(Query<int>("SELECT IdHardware FROM Panels WHERE IdNetwork = @p0", net), 0, MAX_HARDWARE);
        }

        /// <summary>The second lowest free hardware address of the network, 0 when there is none.</summary>
        public int GetFreeHardwareSecond(int net)
        {
            return FreeNumber(Query<int>("SELECT IdHardware FROM Panels WHERE IdNetwork = @p0", net), 1, MAX_HARDWARE);
        }

        /// <summary>Inserts the panel with its door interlocks, reader anti-passback and event filters (see UpdatePanel).</summary>
        public BasePanelInfo InsertPanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
        {
            // The settings are keyed by info.ID, so they are written after the row.
            InsertEntity("Panels", info);
            SaveSettings(info.ID, interlock, antip, filters);
            // The panel is read back so the caller gets the stored row, typed by b825.
            return GetPanelsById(info.ID);
        }

        /// <summary>
        /// Writes the panel. A critical update (the state a panel reported) writes only the panel's hardware state
        /// (type, boards, firmware, event counters, status), so that a user's edit made meanwhile is kept; otherwise the
        /// whole row and the settings given: interlock[i] for door number i+1, antip[i] for reader number i+1 (made when
        /// missing) and the filters, which replace the panel's filters. noevent only concerns the events DB raises.
        /// </summary>
        public void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters, bool noevent, bool critical)
        {
            if (critical)
            {
                // The panel's ID is @p0 and each state column follows in the order of the argument
                // list; adding a column means adding it in both places.
                Execute("UPDATE Panels SET wACType = @p1, wIODOBoardExist = @p2, bDoublePanel = @p3, bAnalog = @p4, tFirmware = @p5, " +
                        "tBootloader = @p6, bVersionOK = @p7, iEventNum = @p8, iFullUploadNum = @p9, bFWUpdating = @p10, dtLastDate = @p11, " +
                        "bytStatus = @p12, bytEnabled = @p13 WHERE ID = @p0", info.ID, info.wACType, info.wIODOBoardExist, info.bDoublePanel,
                        info.bAnalog, info.tFirmware, info.tBootloader, info.bVersionOK, info.iEventNum, info.iFullUploadNum, info.bFWUpdating,
                        info.dtLastDate, info.bytStatus, info.bytEnabled);
                // The return keeps a critical update away from doors, readers and filters.
                return;
            }
            UpdateEntity("Panels", info);
            SaveSettings(info.ID, interlock, antip, filters);
        }

        private void SaveSettings(int pnl, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
        {
            // A null interlock leaves the doors unchanged.
            for (int i = 0; interlock != null && i < interlock.Length; i++)
            {
                // The door is made first when missing, with output and door number i+1, so that
                // the interlock update has a row to change.
                if (DoorsDB.Instance.GetDoorBySlot((byte)(i + 1), pnl).ID == 0)
                {
                    DoorsDB.Instance.InsertDoor(new DoorInfo { IdPanel = pnl, wDoorNumber = (byte)(i + 1), IdOutput = i + 1, tDesc = "Door " + (i + 1) });
                }
                DoorsDB.Instance.UpdateDoorInterlock(i + 1, pnl, interlock[i]);
            }
            for (int i = 0; antip != null && i < antip.Length; i++)
            {
                // Readers are made before the anti-passback update, which matches rows by panel
                // and reader number, so that a missing reader is not skipped.
                if (ReaderDB.Instance.GetReaderBySlot((byte)(i + 1), pnl).ID == 0)
                {
                    ReaderDB.Instance.InsertReader(new ReaderInfo { IdPanel = pnl, wReader = (byte)(i + 1), tDesc = "Reader " + (i + 1) });
                }
            }
            // A null antip leaves the anti-passback unchanged; readers beyond its length are not
            // touched.
            if (antip != null)
            {
                ReaderDB.Instance.UpdateDoorsAntipassEnabled(pnl, antip);
            }
            // A null filters keeps the stored filters; an empty array clears them.
            if (filters != null)
            {
                PanelFilterDB.Instance.DeleteFilterByPanel(pnl);
                PanelFilterDB.Instance.InsertFilterArray(filters, pnl);
            }
        }

        public void UpdatePanelStatus(BasePanelInfo info)
        {
            Execute("UPDATE Panels SET bytStatus = @p1, dtLastDate = @p2 WHERE ID = @p0", info.ID, info.bytStatus, info.dtLastDate);
        }

        /// <summary>Keeps the panel's event number and full-upload event number.</summary>
        public void UpdateEventNum(int pnl, int eventNum, int fullUpload)
        {
            Execute("UPDATE Panels SET iEventNum = @p1, iFullUploadNum = @p2 WHERE ID = @p0", pnl, eventNum, fullUpload);
        }

        /// <summary>Keeps the panel's full-upload event number (0 when no full upload runs).</summary>
        public void UpdateEventNum(int pnl, int fullUpload)
        {
            Execute("UPDATE Panels SET iFullUploadNum = @p1 WHERE ID = @p0", pnl, fullUpload);
        }

        /// <summary>Keeps the event numbers of several panels: panel ID to event number.</summary>
        public void MassUpdateEventNum(Dictionary<int, int> eventNums)
        {
            foreach (KeyValuePair<int, int> p in eventNums)
            {
                // One UPDATE per panel; an unknown panel ID changes nothing.
                Execute("UPDATE Panels SET iEventNum = @p1 WHERE ID = @p0", p.Key, p.Value);
            }
        }

        /// <summary>Deletes the panel and what belongs to it: doors, readers, inputs, outputs, their group memberships, links and their alarm computers, filters and downloads.</summary>
        public void DeletePanel(BasePanelInfo info)
        {
            int pnl = info.ID;
            // Rows that refer to others go before them: link alarm computers before links,
            // memberships before inputs and outputs. The panel row goes last.
            LinkAlarmPCDB.Instance.DeleteLinkAlarmPCByPanel(pnl);
            LinksPanelDB.Instance.DeleteLinksPanelByPanel(pnl);
            InputPanelDB.Instance.DeleteInputPanelByPanel(pnl);
            OutputPanelDB.Instance.DeleteOutputPanelByPanel(pnl);
            InputDB.Instance.DeleteInputByPanel(pnl);
            OutputDB.Instance.DeleteOutputByPanel(pnl);
            ReaderDB.Instance.DeleteReaderByPanel(pnl);
            DoorsDB.Instance.DeleteDoorByPanel(pnl);
            PanelFilterDB.Instance.DeleteFilterByPanel(pnl);
            DownloadDB.Instance.DeleteDownloadByPanel(pnl);
            DownloadDB.Instance.DeleteDownloadFailedByPanel(pnl);
            DeleteEntity("Panels", pnl);
        }

        /// <summary>
        /// Queues the panel's whole configuration, in the order the panel needs it: its settings, event filter, time
        /// zones, holidays, each door, each reader, input settings, input groups, output groups, the links of each
        /// source, global anti-passback, users and cards. A kind of data sent record by record (door, reader, time zone,
        /// AC-215 group, link source) gets one download per record, the others one download. A time zone goes in two
        /// halves of the week (iTemp1 0 and 1, as the networks' time-zone message takes it); the users and the cards
        /// go as the mass downloads of those holding a slot in the panel (none when no one does). Returns the downloads.
        /// </summary>
        public DownloadInfo[] DownloadPanel(BasePanelInfo info)
        {
            BasePanelInfo p = GetPanelsById(info.ID);
            var list = new List<DownloadInfo>();
            // An unknown panel gets no downloads, and nothing is queued.
            if (p.ID == 0) return list.ToArray();
            // The record goes in the DownloadInfo after the command and tmp after it. Every
            // download carries the panel's network, ID and description.
            System.Action<AC215Commands, int, int> add = (cmd, rec, tmp) => list.Add(new DownloadInfo(p.IdNetwork, p.ID, cmd, rec, tmp, 0) { tDesc = p.tDesc });
            add(AC215Commands.UPDATE_PANEL_CONFIG, p.ID, 0);
            add(AC215Commands.UPDATE_EVENT_FILTER, p.ID, 0);
            // Every time zone is sent, not just those the panel's readers use.
            foreach (int tz in Query<int>("SELECT ID FROM Timezones ORDER BY ID"))
            {
                add(AC215Commands.UPDATE_TIMEZONES, tz, 0);
                add(AC215Commands.UPDATE_TIMEZONES, tz, 1);
            }
            add(AC215Commands.UPDATE_HOLIDAYS, 0, 0);
            foreach (DoorInfo d in DoorsDB.Instance.GetDoorsByPanel(p.ID)) add(AC215Commands.UPDATE_DOOR_CONFIGURATIONS, d.ID, d.wDoorNumber);
            foreach (ReaderInfo r in ReaderDB.Instance.GetReadersByPanel(p.ID)) add(AC215Commands.UPDATE_READERS, r.ID, r.wReader);
            add(AC215Commands.UPDATE_INPUT_CONFIG, p.ID, 0);
            foreach (string table in new[] { "InputPanel", "OutputPanel" })
            {
                AC215Commands cmd = table == "InputPanel" ? AC215Commands.UPDATE_INPUT_GROUPS : AC215Commands.UPDATE_OUTPUT_GROUPS;
                // An AC-825 panel takes a kind of group data in one download. An AC-215 panel
                // takes a download per page of 64 groups.
                if (p.b825)
                {
                    add(cmd, 0, 0);
                    continue;
                }
                // The page start is the group's page times 64: groups 1 to 64 give 0, group 70
                // gives 64. Record and tmp both carry it, as GetInputForCommand and
                // GetOutputForCommand take it. Pages with no members are skipped.
                foreach (int g in Query<int>("SELECT DISTINCT (IdInOutGroup - 1) / 64 * 64 FROM " + table + " WHERE IdPanel = @p0 ORDER BY 1", p.ID)) add(cmd, g, g);
            }
            // One row per source: the lowest link ID of each source and source type stands for all
            // links of that source.
            foreach (LinksPanelInfo l in Query<LinksPanelInfo>("SELECT * FROM LinksPanel WHERE ID IN (SELECT MIN(ID) FROM LinksPanel WHERE IdPanel = @p0 " +
                                                               "GROUP BY wSource, eSourceType) ORDER BY wSource, eSourceType", p.ID))
            {
                add(AC215Commands.UPDATE_LINK_CONFIG, l.ID, l.wSource);
            }
            add(AC215Commands.UPDATE_GLOBAL_ANTIPASSBACK, 0, 0);
            // A slot with IdCard 0 holds a user, any other slot holds a card; both lists are in
            // slot order.
            int[] users = Query<int>("SELECT IdUser FROM Slot WHERE IdPanel = @p0 AND IdCard = 0 ORDER BY iSlot", p.ID);
            int[] cards = Query<int>("SELECT IdCard FROM Slot WHERE IdPanel = @p0 AND IdCard <> 0 ORDER BY iSlot", p.ID);
            // a user message holds 4 users (34 bytes each, in a frame of at most 255), a card message 8 cards
            for (int k = 0; k < users.Length; k += 4) list.Add(new DownloadInfo(p.IdNetwork, p.ID, AC215Commands.UPDATE_USER_PROP, 0, 0, 0) { tDesc = p.tDesc, MassIds = users.Skip(k).Take(4).ToArray() });
            // The last chunk may be short: 10 users give downloads of 4, 4 and 2, and 17 cards
            // give 8, 8 and 1.
            for (int k = 0; k < cards.Length; k += 8) list.Add(new DownloadInfo(p.IdNetwork, p.ID, AC215Commands.UPDATE_ID_CODES_DOWNLOAD, 0, 0, 0) { tDesc = p.tDesc, MassIds = cards.Skip(k).Take(8).ToArray() });
            // Downloads are queued in the order of the list, which is the order the panel needs.
            foreach (DownloadInfo d in list) DownloadDB.Instance.InsertDownload(d);
            return list.ToArray();
        }

        /// <summary>The manual operation on the panel: the stored panel and the operation (with its IdPanel), for the network.</summary>
        public BaseEntityInfo[] ManualOperaionPanel(int pnl, ManualOperaionInfo op)
        {
            op.IdPanel = pnl;
            return new BaseEntityInfo[] { GetPanelsById(pnl), op };
        }

        /// <summary>The stored panel, whose firmware the network is to ask for.</summary>
        public BasePanelInfo TestPanel(BasePanelInfo info)
        {
            return GetPanelsById(info.ID);
        }

        /// <summary>The panel's readers, doors, inputs and outputs as elements an HLX link can use.</summary>
        public ACHLXLinkInfo[] GetACHLXLinksArrays(int pnl)
        {
            const string sql = "SELECT {0} AS eSourceType, ID AS IdSource, {1} AS iNumber, tDesc, IdPanel FROM {2} WHERE IdPanel = @p0";
            string union = string.Join(" UNION ALL ", new[]
            {
                string.Format(sql, (int)eLinkSorce.Reader, "wReader", "Reader"), string.Format(sql, (int)eLinkSorce.Door, "wDoorNumber", "Doors"),
                string.Format(sql, (int)eLinkSorce.Input, "IdInOut", "Input"), string.Format(sql, (int)eLinkSorce.Output, "IdInOut", "Output")
            });
            // Rows are sorted by kind and then by the number on the panel.
            ACHLXLinkInfo[] res = Query<ACHLXLinkInfo>("SELECT * FROM (" + union + ") ORDER BY eSourceType, iNumber", pnl);
            // The four tables' IDs can clash in the union, so ID is renumbered from 1; the
            // element's own ID stays in IdSource.
            for (int i = 0; i < res.Length; i++) res[i].ID = i + 1;
            return res;
        }
    }
}
