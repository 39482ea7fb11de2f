/*
 * Keeps the rows that tie a reader to an HLX panel. They are read or deleted by reader, by HLX
 * panel or by row ID. Writes pass straight to the base entity methods. No check is made that the
 * reader or HLX panel exists or that the pair is new. Calling the insert twice for one pair leaves
 * two rows, both of which come back from the by-reader and by-HLX queries.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Which HLX panel a reader arms or disarms (eRemoteActivation) when it is used: one row a reader and HLX panel.</summary>
    public sealed class HLXReaderRemoteActivationDB : BaseDB<HLXReaderRemoteActivationDB>
    {
        public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoByHLX(int id)
        {
            return Query<HLXReaderRemoteActivationInfo>("SELECT * FROM HLXReaderRemoteActivation WHERE HLXId = @p0 ORDER BY ID", id);
        }

        public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoLinkByReader(int id)
        {
            return Query<HLXReaderRemoteActivationInfo>("SELECT * FROM HLXReaderRemoteActivation WHERE ReaderId = @p0 ORDER BY ID", id);
        }

        public HLXReaderRemoteActivationInfo GetHLXReaderRemoteActivationInfoLinkByID(int id)
        {
            // Null, not an entity with ID 0, when no row has the ID.
            return Query<HLXReaderRemoteActivationInfo>("SELECT * FROM HLXReaderRemoteActivation WHERE ID = @p0", id).FirstOrDefault();
        }

        public HLXReaderRemoteActivationInfo InsertHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info)
        {
            InsertEntity(TableName, info);
            return info;
        }

        public void InsertHLXReaderRemoteActivationInfos(HLXReaderRemoteActivationInfo[] infos)
        {
            // One InsertEntity call per row with no transaction around the loop. An exception on
            // row 3 of 5 leaves rows 1 and 2 stored. A null array throws at once.
            foreach (HLXReaderRemoteActivationInfo info in infos) InsertEntity(TableName, info);
        }

        public void UpdateHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteHLXReaderRemoteActivationInfoReaderId(int id)
        {
            Execute("DELETE FROM HLXReaderRemoteActivation WHERE ReaderId = @p0", id);
        }

        public void DeleteHLXReaderRemoteActivationInfoHLXId(int id)
        {
            // Removes every reader link to the HLX panel, whatever reader it came from.
            Execute("DELETE FROM HLXReaderRemoteActivation WHERE HLXId = @p0", id);
        }

        public void DeleteHLXReaderRemoteActivationInfoById(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
