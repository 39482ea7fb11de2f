using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Access areas: a tree by IdParent (iLevel its depth, kept by this class), each with its readers (AccAreaReader)
    /// and, for a car park, its counters as a whole and by user group (UserGroupCarParking).
    /// </summary>
    public sealed class AccAreaDB : BaseDB<AccAreaDB>
    {
        /// <summary>Areas neither car park nor under a global anti-passback.</summary>
        internal const string Free = "IsParking = 0 AND ID NOT IN (SELECT IdAccessArea FROM GlobalAp)";

        /// <summary>Prefix naming "sub" the area @p0 and all areas under it.</summary>
        internal const string Subtree = "WITH RECURSIVE sub(ID) AS (SELECT @p0 UNION SELECT a.ID FROM AccArea a JOIN sub ON a.IdParent = sub.ID) ";

        public AccAreaInfo[] GetAccessArea()
        {
            return Areas("1 = 1");
        }

        public AccAreaInfo[] GetCarParkingAccessAreas()
        {
            return Areas("IsParking = 1");
        }

        public AccAreaInfo GetAccessAreaByID(int id)
        {
            return Areas("ID = @p0", id).FirstOrDefault() ?? new AccAreaInfo();
        }

        public AccAreaInfo[] GetAccessAreaByParentID(int id)
        {
            return Areas("IdParent = @p0", id);
        }

        /// <summary>All the areas under the area, at any depth.</summary>
        public AccAreaInfo[] GetAccessAreaReqursiveByParentID(int id)
        {
            return Fill(Query<AccAreaInfo>(Subtree + "SELECT * FROM AccArea WHERE ID IN (SELECT ID FROM sub) AND ID <> @p0 ORDER BY iLevel, ID", id));
        }

        public AccAreaInfo[] GetAvailableAccessAreasForCarParking()
        {
            return Areas(Free);
        }

        public bool GetAccessAreaCarParkingExist()
        {
            return ScalarInt("SELECT COUNT(*) FROM AccArea WHERE IsParking = 1") > 0;
        }

        /// <summary>The car parks with a reader on the panel.</summary>
        public AccAreaInfo[] GetAccessAreaCarParkingByPanel(int idPanel)
        {
            return Areas("IsParking = 1 AND ID IN (SELECT IdAccessArea FROM AccAreaReader WHERE IdPanel = @p0)", idPanel);
        }

        public bool IsOccupiedByGlobalApOrCarParking(int id)
        {
            return ScalarInt("SELECT COUNT(*) FROM AccArea WHERE ID = @p0 AND NOT (" + Free + ")", id) > 0;
        }

        /// <summary>Whether an employee belongs to a user group of the car park (Employees.tCarParking is the group's tDesc).</summary>
        public bool GetUsersByCarParking(int idAccessArea)
        {
            return ScalarInt("SELECT COUNT(*) FROM Employees WHERE tCarParking IN (SELECT tDesc FROM UserGroupCarParking WHERE iAccessAreaId = @p0)",
                             idAccessArea) > 0;
        }

        /// <summary>Inserts the area with its readers, its level taken from its parent. Returns the ID.</summary>
        public int InsertAccessArea(AccAreaInfo info)
        {
            info.iLevel = LevelUnder(info.IdParent);
            InsertEntity(TableName, info);
            if (info.AreaReaders != null)
            {
                AccAreaReaderDB.Instance.InsertAreaReaders(info.AreaReaders, info.ID);
            }
            return info.ID;
        }

        /// <summary>Updates the area but its current counter, and its readers when it has them; an area can't move under itself.</summary>
        public void UpdateAccessArea(AccAreaInfo info, bool noevents)
        {
            if (info.IdParent != 0 && ScalarInt(Subtree + "SELECT COUNT(*) FROM sub WHERE ID = @p1", info.ID, info.IdParent) > 0)
            {
                throw new InvalidOperationException("Access area " + info.ID + " can't be moved under itself");
            }
            info.iCarParkingCurrCounter = ScalarInt("SELECT iCarParkingCurrCounter FROM AccArea WHERE ID = @p0", info.ID);
            info.iLevel = LevelUnder(info.IdParent);
            UpdateEntity(TableName, info);
            SetLevel(info.ID, info.iLevel);
            if (info.AreaReaders != null)
            {
                AccAreaReaderDB.Instance.InsertAreaReaders(info.AreaReaders, info.ID);
            }
        }

        /// <summary>Stores the car park's current counter, kept between 0 and its maximum.</summary>
        public void UpdateAccessAreaCounter(AccAreaInfo info, bool noevents)
        {
            info.iCarParkingCurrCounter = Math.Max(0, Math.Min(info.iCarParkingCurrCounter,
                ScalarInt("SELECT iCarParkingMaxCounter FROM AccArea WHERE ID = @p0", info.ID)));
            Execute("UPDATE AccArea SET iCarParkingCurrCounter = @p0 WHERE ID = @p1", info.iCarParkingCurrCounter, info.ID);
        }

        /// <summary>Stores the car park's maximum; the current counter drops to it when above.</summary>
        public void UpdateAccessAreaMaxCounter(AccAreaInfo info)
        {
            info.iCarParkingMaxCounter = Math.Max(0, info.iCarParkingMaxCounter);
            Execute("UPDATE AccArea SET iCarParkingMaxCounter = @p0, iCarParkingCurrCounter = MIN(iCarParkingCurrCounter, @p0) WHERE ID = @p1",
                    info.iCarParkingMaxCounter, info.ID);
            info.iCarParkingCurrCounter = ScalarInt("SELECT iCarParkingCurrCounter FROM AccArea WHERE ID = @p0", info.ID);
        }

        public void DeleteAccessArea(AccAreaInfo info)
        {
            DeleteAccessArea(info.ID);
        }

        /// <summary>Deletes the area and the areas under it, with their readers, user-group counters and global anti-passbacks.</summary>
        public void DeleteAccessArea(int id)
        {
            foreach (string table in new[] { "AccAreaReader WHERE IdAccessArea", "UserGroupCarParking WHERE iAccessAreaId",
                                              "GlobalAp WHERE IdAccessArea", "AccArea WHERE ID" })
            {
                Execute(Subtree + "DELETE FROM " + table + " IN (SELECT ID FROM sub)", id);
            }
        }

        internal AccAreaInfo[] Areas(string where, params object[] args)
        {
            return Fill(Query<AccAreaInfo>("SELECT * FROM AccArea WHERE " + where + " ORDER BY ID", args));
        }

        private static AccAreaInfo[] Fill(AccAreaInfo[] areas)
        {
            foreach (AccAreaInfo a in areas)
            {
                a.AreaReaders = AccAreaReaderDB.Instance.GetAreaReaderByIdAccessArea(a.ID);
                a.UserGroupCarParkings = UserGroupCarParkingDB.Instance.GetUserGroupCarParkingByAccAreaId(a.ID);
            }
            return areas;
        }

        private int LevelUnder(int idParent)
        {
            object level = Scalar("SELECT iLevel FROM AccArea WHERE ID = @p0", idParent);
            return level == null ? 0 : Convert.ToInt32(level) + 1;
        }

        private void SetLevel(int id, int level)
        {
            Execute("UPDATE AccArea SET iLevel = @p0 WHERE ID = @p1", level, id);
            foreach (int child in Query<int>("SELECT ID FROM AccArea WHERE IdParent = @p0", id))
            {
                SetLevel(child, level + 1);
            }
        }
    }
}
