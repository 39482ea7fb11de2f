/*
 * Every read, count, move and delete filters on bFailed, so the waiting list and the failed list
 * are two disjoint views of one table. A move only flips that flag, for one row, for a panel, for
 * a network or for the whole table. A delete is likewise limited to one of the two lists.
 */
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The download queue (table Download): data waiting to go to the panels, read back in the order queued (ID). A
    /// download that could not be sent moves to the failed list (bFailed) and back; an acknowledged one is deleted.
    /// </summary>
    public sealed class DownloadDB : BaseDB<DownloadDB>
    {
        public int InsertDownload(DownloadInfo info)
        {
            // Whatever the caller set, a new entry always starts on the waiting list, where
            // GetDownloads will see it.
            info.bFailed = false;
            return InsertEntity("Download", info);
        }

        /// <summary>The waiting downloads whose description holds <paramref name="filter"/> ("" for all), in queue order.</summary>
        public IEnumerable<DownloadInfo> GetDownloads(string filter)
        {
            // The filter is wrapped in %, so it matches anywhere in tDesc, and SQLite's LIKE
            // ignores ASCII case. IFNULL turns a null description into '', so filter "" (pattern
            // "%") still lists such rows. Example: "card" matches "Add Card 5". A % or _ inside
            // the filter acts as a wildcard.
            return Query<DownloadInfo>("SELECT * FROM Download WHERE bFailed = 0 AND IFNULL(tDesc, '') LIKE @p0 ORDER BY ID", "%" + filter + "%");
        }

        public int GetDownloadsNumber(string filter)
        {
            // Uses the same condition as GetDownloads, so for the same filter at the same moment
            // the count equals the length of that list.
            return ScalarInt("SELECT COUNT(*) FROM Download WHERE bFailed = 0 AND IFNULL(tDesc, '') LIKE @p0", "%" + filter + "%");
        }

        public DownloadInfo[] GetDownloadsByCommand(int pnl, AC215Commands command)
        {
            // Only waiting entries of this panel with this command, in queue order.
            return Query<DownloadInfo>("SELECT * FROM Download WHERE bFailed = 0 AND IdPanel = @p0 AND eCommand = @p1 ORDER BY ID", pnl, command);
        }

        public DownloadInfo[] GetDownloadsByNetwork(int net)
        {
            return Query<DownloadInfo>("SELECT * FROM Download WHERE bFailed = 0 AND IdNetwork = @p0 ORDER BY ID", net);
        }

        public int GetNumFailedDownloads()
        {
            return ScalarInt("SELECT COUNT(*) FROM Download WHERE bFailed = 1");
        }

        public int GetNumFailedDownloadsByNetwork(int net)
        {
            return ScalarInt("SELECT COUNT(*) FROM Download WHERE bFailed = 1 AND IdNetwork = @p0", net);
        }

        public int GetNumFailedDownloadsByPanel(int pnl)
        {
            return ScalarInt("SELECT COUNT(*) FROM Download WHERE bFailed = 1 AND IdPanel = @p0", pnl);
        }

        public void MoveDownloadToFailed(int id)
        {
            Execute("UPDATE Download SET bFailed = 1 WHERE ID = @p0", id);
        }

        public void MoveDownloadsToFailed(int net)
        {
            Execute("UPDATE Download SET bFailed = 1 WHERE IdNetwork = @p0", net);
        }

        public void MoveDownloadsOfPanelToFailed(int pnl)
        {
            Execute("UPDATE Download SET bFailed = 1 WHERE IdPanel = @p0", pnl);
        }

        public void MoveDownloadsFromFailed(int net)
        {
            // Returns only the network's failed entries to the waiting list; the overload without
            // parameters below returns all of them.
            Execute("UPDATE Download SET bFailed = 0 WHERE IdNetwork = @p0", net);
        }

        public void MoveDownloadsFromFailed()
        {
            Execute("UPDATE Download SET bFailed = 0");
        }

        public void MoveDownloadsOfPanelFromFailed(int pnl)
        {
            Execute("UPDATE Download SET bFailed = 0 WHERE IdPanel = @p0", pnl);
        }

        /// <summary>Deletes the download (it was acknowledged).</summary>
        public void DeleteDownload(int id)
        {
            DeleteEntity("Download", id);
        }

        public void DeleteDownloadByPanel(int pnl)
        {
            // Deletes only waiting entries; the panel's failed ones stay until
            // DeleteDownloadFailedByPanel is called.
            Execute("DELETE FROM Download WHERE bFailed = 0 AND IdPanel = @p0", pnl);
        }

        public void DeleteDownloadByNetwork(int net)
        {
            Execute("DELETE FROM Download WHERE bFailed = 0 AND IdNetwork = @p0", net);
        }

        public void DeleteDownloadFailedByPanel(int pnl)
        {
            Execute("DELETE FROM Download WHERE bFailed = 1 AND IdPanel = @p0", pnl);
        }

        public void DeleteDownloadFailedByNetwork(int net)
        {
            Execute("DELETE FROM Download WHERE bFailed = 1 AND IdNetwork = @p0", net);
        }
    }
}
