using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Readers of the panels (table Reader); wReader is the reader's number on its panel.</summary>
    public sealed class ReaderDB : BaseDB<ReaderDB>
    {
        protected override string AlarmLinkCondition
        {
            get
            {
                // Links name a reader by panel and reader number (wSource), not by its ID, so the
                // reader's row bridges from @p0.
                return "eSourceType = " + (int)eLinkSorce.Reader +
                       " AND EXISTS (SELECT 1 FROM Reader r WHERE r.ID = @p0 AND r.IdPanel = LinksPanel.IdPanel AND r.wReader = LinksPanel.wSource)";
            }
        }

        /// <summary>The reader with its site codes and the formats of its card types (eReader, eReader2), as its configuration needs.</summary>
        public ReaderInfo GetReaderById(int id)
        {
            ReaderInfo r = GetEntityById<ReaderInfo>(id);
            r.SiteCodes = SiteCodeDB.Instance.GetSiteByReader(r.ID).ToList();
            // Unset types (0) are skipped and a type set in both fields is loaded once. A format
            // that is not found (ID 0) is dropped.
            r.ReaderFormats = new[] { r.eReader, r.eReader2 }.Where(t => t != 0).Distinct()
                                                            .Select(t => ReaderFormatDB.Instance.GetReaderFormatByID(t)).Where(f => f.ID > 0).ToArray();
            return r;
        }

        public ReaderInfo[] GetReaders()
        {
            return GetEntitys<ReaderInfo>();
        }

        public int GetReadersNum()
        {
            return GetEntityCount();
        }

        public ReaderInfo[] GetReadersByPanel(int pnl)
        {
            return Query<ReaderInfo>("SELECT * FROM Reader WHERE IdPanel = @p0 ORDER BY wReader", pnl);
        }

        public ReaderInfo[] GetReadersByDoor(int door)
        {
            return Query<ReaderInfo>("SELECT * FROM Reader WHERE IdDoor = @p0 ORDER BY wReader", door);
        }

        public ReaderInfo[] GetReadersByReaderFormat(int format)
        {
            return Query<ReaderInfo>("SELECT * FROM Reader WHERE eReader = @p0 OR eReader2 = @p0 ORDER BY ID", format);
        }

        public ReaderInfo GetReaderBySlot(byte reader, int pnl)
        {
            return QueryFirst<ReaderInfo>("SELECT * FROM Reader WHERE IdPanel = @p0 AND wReader = @p1", pnl, reader);
        }

        /// <summary>The readers that no other access area than <paramref name="acc"/> holds (AccAreaReader).</summary>
        public ReaderInfo[] GetReadersFreeByAcc(int acc)
        {
            // Readers in no access area are included, as are those held by acc itself.
            return Query<ReaderInfo>("SELECT * FROM Reader WHERE ID NOT IN (SELECT IdReader FROM AccAreaReader WHERE IdAccessArea <> @p0) ORDER BY ID", acc);
        }

        internal int InsertReader(ReaderInfo info)
        {
            return InsertEntity("Reader", info);
        }

        public void UpdateReader(ReaderInfo info)
        {
            UpdateEntity("Reader", info);
        }

        public void UpdateReaderStatus(ReaderInfo info)
        {
            Execute("UPDATE Reader SET wStatus = @p1, wStatusManual = @p2 WHERE ID = @p0", info.ID, info.wStatus, info.wStatusManual);
        }

        /// <summary>Queues the settings of every reader that uses the reader format (it changed); returns the downloads.</summary>
        public DownloadInfo[] UpdateReadersByReaderFormat(int format)
        {
            // The panel is looked up once per reader for its network. The record is the reader's
            // ID, and tmp is its number on the panel.
            DownloadInfo[] res = GetReadersByReaderFormat(format)
                .Select(r => new DownloadInfo(PanelsDB.Instance.GetPanelsById(r.IdPanel).IdNetwork, r.IdPanel, AC215Commands.UPDATE_READERS, r.ID, r.wReader, 0) { tDesc = r.tDesc })
                .ToArray();
            foreach (DownloadInfo d in res) DownloadDB.Instance.InsertDownload(d);
            return res;
        }

        public void UpdateDoorAntipassEnabled(int reader, int pnl, bool enabled)
        {
            Execute("UPDATE Reader SET bAntipassEnabled = @p2 WHERE IdPanel = @p0 AND wReader = @p1", pnl, reader, enabled);
        }

        /// <summary>Sets the anti-passback of the panel's readers: enabled[i] for reader number i+1.</summary>
        public void UpdateDoorsAntipassEnabled(int pnl, bool[] enabled)
        {
            // Each entry updates by panel and reader number; a number with no reader row changes
            // nothing.
            for (int i = 0; i < enabled.Length; i++) UpdateDoorAntipassEnabled(i + 1, pnl, enabled[i]);
        }

        public bool HasAntipass(long id)
        {
            return ScalarInt("SELECT COUNT(*) FROM Reader WHERE ID = @p0 AND bAntipassEnabled = 1", id) > 0;
        }

        /// <summary>1 when an alarm link has the reader as source, 2 when its anti-passback is on, 3 for both.</summary>
        public byte HasAlarmsOrAntipass(long id)
        {
            // Two flags in one byte: alarms only gives 1, anti-passback only gives 2.
            return (byte)((HasAlarms(id) ? 1 : 0) | (HasAntipass(id) ? 2 : 0));
        }

        internal void DeleteReaderByPanel(int pnl)
        {
            Execute("DELETE FROM Reader WHERE IdPanel = @p0", pnl);
        }
    }
}
