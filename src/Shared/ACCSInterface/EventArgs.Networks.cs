using System;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    // Arguments of the events that the panel networks raise.

    /// <summary>Downloads waiting on a network or panel, and the firmware upgrade's progress (messages sent of all).</summary>
    [Serializable]
    public class DownloadStatusEventArgs : EventArgs
    {
        public long DownloadsNum { get; private set; }
        public int UpgradePanels { get; private set; }
        public long UpgradeMessages { get; private set; }
        public long TotalUpgradeMessages { get; private set; }

        public DownloadStatusEventArgs(long downloads, int upgradepanels, long upgrademessages, long totalupgrademessages)
        {
            DownloadsNum = downloads;
            UpgradePanels = upgradepanels;
            UpgradeMessages = upgrademessages;
            TotalUpgradeMessages = totalupgrademessages;
        }
    }
}
