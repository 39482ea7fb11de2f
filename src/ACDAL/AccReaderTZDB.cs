using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The time zone in which an access group may pass a reader: one row per group and reader (inserting a pair that
    /// exists replaces its time zone). Time zone 1 is Never.
    /// </summary>
    public sealed class AccReaderTZDB : BaseDB<AccReaderTZDB>
    {
        private const string Select = "SELECT * FROM AccReaderTZ WHERE ";

        public AccReaderTZInfo[] GetAccReaderTZ()
        {
            return GetEntitys<AccReaderTZInfo>();
        }

        public AccReaderTZInfo[] GetReadresTZByAcc(int id)
        {
            return Query<AccReaderTZInfo>(Select + "IdAccGrp = @p0 ORDER BY IdReader", id);
        }

        /// <summary>The readers the group may pass at some time (time zone other than Never).</summary>
        public AccReaderTZInfo[] GetAccReadresNotNeverByAccTZ(int id)
        {
            return Query<AccReaderTZInfo>(Select + "IdAccGrp = @p0 AND IdTimeZone NOT IN (0, @p1) ORDER BY IdReader", id, TimezonesDB.NeverID);
        }

        public AccReaderTZInfo[] GetReadresTZByAccTZ(int id, int tz)
        {
            return Query<AccReaderTZInfo>(Select + "IdAccGrp = @p0 AND IdTimeZone = @p1 ORDER BY IdReader", id, tz);
        }

        public AccReaderTZInfo[] GetReadresTZByAllParam(int id, int tz, int rdr)
        {
            return Query<AccReaderTZInfo>(Select + "IdAccGrp = @p0 AND IdTimeZone = @p1 AND IdReader = @p2", id, tz, rdr);
        }

        public AccReaderTZInfo[] GetReadresTZByID(int id)
        {
            return Query<AccReaderTZInfo>(Select + "ID = @p0", id);
        }

        /// <summary>The time zone in which the group may pass the reader; 0 when it never may.</summary>
        public int GetReadresTZNumByAccessGroupReader(int id, int rdr)
        {
            return ScalarInt("SELECT IdTimeZone FROM AccReaderTZ WHERE IdAccGrp = @p0 AND IdReader = @p1 AND IdTimeZone <> @p2",
                             id, rdr, TimezonesDB.NeverID);
        }

        public int InsertAccReaderTZ(AccReaderTZInfo info)
        {
            info.ID = ScalarInt("SELECT ID FROM AccReaderTZ WHERE IdAccGrp = @p0 AND IdReader = @p1", info.IdAccGrp, info.IdReader);
            if (info.ID > 0)
            {
                UpdateEntity(TableName, info);
                return info.ID;
            }
            return InsertEntity(TableName, info);
        }

        public AccReaderTZInfo[] InsertMassAccReaderTZ(AccReaderTZInfo[] infos)
        {
            foreach (AccReaderTZInfo info in infos)
            {
                InsertAccReaderTZ(info);
            }
            return infos;
        }

        public void UpdateAccReaderTZ(AccReaderTZInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteAccReaderTZ(AccReaderTZInfo info)
        {
            DeleteAccReaderTZ(info.ID);
        }

        public void DeleteAccReaderTZ(int id)
        {
            DeleteEntity(TableName, id);
        }
    }
}
