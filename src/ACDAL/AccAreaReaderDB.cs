using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The readers of the access areas, for entering (bExit 0) or leaving. On one level of the area tree a reader
    /// enters one area at most and leaves one at most; the readers themselves are the Reader table's (ID, tDesc, IdPanel).
    /// </summary>
    public sealed class AccAreaReaderDB : BaseDB<AccAreaReaderDB>
    {
        private const string Select = "SELECT * FROM AccAreaReader WHERE ";

        public AccAreaReaderInfo[] GetAreaReader()
        {
            return GetEntitys<AccAreaReaderInfo>();
        }

        /// <summary>The rows of the reader in the area (one at most per direction).</summary>
        public AccAreaReaderInfo[] GetAreaReaderByAreaReader(int accarea, int id)
        {
            return Query<AccAreaReaderInfo>(Select + "IdAccessArea = @p0 AND IdReader = @p1 ORDER BY ID", accarea, id);
        }

        public AccAreaReaderInfo[] GetAreaReaderByID(int id)
        {
            return Query<AccAreaReaderInfo>(Select + "ID = @p0", id);
        }

        public AccAreaReaderInfo[] GetAreaReaderByIdAccessArea(int area)
        {
            return Query<AccAreaReaderInfo>(Select + "IdAccessArea = @p0 ORDER BY ID", area);
        }

        /// <summary>The readers of the area and of all areas under it.</summary>
        public AccAreaReaderInfo[] GetAreaReaderReqursiveByAreaID(int area)
        {
            return Query<AccAreaReaderInfo>(AccAreaDB.Subtree + Select + "IdAccessArea IN (SELECT ID FROM sub) ORDER BY ID", area);
        }

        public AccAreaReaderInfo[] GetSelectedEnterByAreaId(int area)
        {
            return Query<AccAreaReaderInfo>(Select + "IdAccessArea = @p0 AND bExit = 0 ORDER BY ID", area);
        }

        public AccAreaReaderInfo[] GetSelectedExitByAreaId(int area)
        {
            return Query<AccAreaReaderInfo>(Select + "IdAccessArea = @p0 AND bExit = 1 ORDER BY ID", area);
        }

        /// <summary>Readers the area may take for entering: not entering an area of its level, not leaving the area.</summary>
        public AccAreaReaderInfo[] GetAvailableEnterByLevel(int lvl, int area)
        {
            return Available(lvl, area, false);
        }

        public AccAreaReaderInfo[] GetAvailableExitByLevel(int lvl, int area)
        {
            return Available(lvl, area, true);
        }

        public AccAreaReaderInfo[][] GetAvailableEnterAndExitByLevel(int lvl, int area)
        {
            return new[] { Available(lvl, area, false), Available(lvl, area, true) };
        }

        /// <summary>The entering and the leaving readers that the other areas of the level hold.</summary>
        public AccAreaReaderInfo[][] GetEnterAndExitByLevel(int lvl, int area)
        {
            const string sql = "SELECT r.* FROM AccAreaReader r JOIN AccArea a ON a.ID = r.IdAccessArea " +
                               "WHERE a.iLevel = @p0 AND a.ID <> @p1 AND r.bExit = @p2 ORDER BY r.ID";
            return new[] { Query<AccAreaReaderInfo>(sql, lvl, area, false), Query<AccAreaReaderInfo>(sql, lvl, area, true) };
        }

        /// <summary>Whether the reader may leave its area: not while the area is a car park or under a global anti-passback.</summary>
        public bool IsMoveToAvaiable(AccAreaReaderInfo info)
        {
            return !AccAreaDB.Instance.IsOccupiedByGlobalApOrCarParking(info.IdAccessArea);
        }

        public void DeleteAreaReaderByAreaID(int id)
        {
            Execute("DELETE FROM AccAreaReader WHERE IdAccessArea = @p0", id);
        }

        /// <summary>Sets the readers of the area.</summary>
        public void InsertAreaReaders(AccAreaReaderInfo[] infos, int area)
        {
            DeleteAreaReaderByAreaID(area);
            foreach (AccAreaReaderInfo info in infos)
            {
                info.ID = 0;
                info.IdAccessArea = area;
                InsertEntity(TableName, info);
            }
        }

        private AccAreaReaderInfo[] Available(int lvl, int area, bool exit)
        {
            return Query<AccAreaReaderInfo>(
                "SELECT 0 AS ID, r.tDesc, @p1 AS IdAccessArea, r.ID AS IdReader, r.IdPanel, @p2 AS bExit FROM Reader r " +
                "WHERE r.ID NOT IN (SELECT ar.IdReader FROM AccAreaReader ar JOIN AccArea a ON a.ID = ar.IdAccessArea WHERE a.iLevel = @p0 AND ar.bExit = @p2) " +
                "AND r.ID NOT IN (SELECT IdReader FROM AccAreaReader WHERE IdAccessArea = @p1) ORDER BY r.IdPanel, r.ID", lvl, area, exit);
        }
    }
}
