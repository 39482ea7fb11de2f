/*
 * Keeps one process-wide table of reader format descriptions keyed by ID, which every type derived
 * from NetworkBase reads.
 */
using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Server
{
    public abstract class NetworkBase
    {
        internal static Dictionary<int, Shared.ACEntities.ReaderFormatInfo> ReaderFormats { get; private set; }

        static NetworkBase()
        {
            ReaderFormats = new Dictionary<int, Shared.ACEntities.ReaderFormatInfo>();
        }

        public static void UpdateReaderFormats(IEnumerable<Shared.ACEntities.ReaderFormatInfo> infos)
        {
            try
            {
                // The table is cleared before refilling, so a null list leaves it empty; a
                // duplicate ID throws, which is logged and leaves only the entries added before
                // it.
                ReaderFormats.Clear();

                if (infos != null)
                    foreach (var info in infos)
                        ReaderFormats.Add(info.ID, info);
            }
            catch (Exception ex)
            {
                Shared.RILShared.RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
