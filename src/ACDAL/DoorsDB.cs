/*
 * Reads and writes the Doors table and looks a door up by ID, by panel and door number, or by
 * panel and relay output. The available queries keep only doors whose panel and network are both
 * enabled. AlarmLinkCondition gives BaseDB the SQL that ties door @p0 to its LinksPanel rows.
 * Deleting one door first resets the Input and Reader rows that point to it.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Doors of the panels (table Doors); wDoorNumber is the door's number on its panel, IdOutput the number of its relay.</summary>
    public sealed class DoorsDB : BaseDB<DoorsDB>
    {
        /// <summary>
        /// Both joins are inner joins, so a door drops out when its panel or network row is
        /// missing, as well as when either is disabled.
        /// </summary>
        private const string AVAILABLE = "SELECT d.* FROM Doors d JOIN Panels p ON p.ID = d.IdPanel JOIN Networks n ON n.ID = p.IdNetwork " +
                                         "WHERE p.bytEnabled = 1 AND n.bytEnabled = 1 ORDER BY d.ID";

        protected override string AlarmLinkCondition
        {
            get
            {
                return "eSourceType = " + (int)eLinkSorce.Door +
                       " AND EXISTS (SELECT 1 FROM Doors d WHERE d.ID = @p0 AND d.IdPanel = LinksPanel.IdPanel AND d.wDoorNumber = LinksPanel.wSource)";
            }
        }

        public DoorInfo GetDoorById(int id)
        {
            return GetEntityById<DoorInfo>(id);
        }

        public DoorInfo[] GetDoors()
        {
            return GetEntitys<DoorInfo>();
        }

        public DoorInfo[] GetDoorsByPanel(int pnl)
        {
            return Query<DoorInfo>("SELECT * FROM Doors WHERE IdPanel = @p0 ORDER BY wDoorNumber", pnl);
        }

        public DoorInfo GetDoorBySlot(byte door, int pnl)
        {
            // The arguments are passed in the reverse order of the signature: pnl binds to @p0 and
            // door to @p1.
            return QueryFirst<DoorInfo>("SELECT * FROM Doors WHERE IdPanel = @p0 AND wDoorNumber = @p1", pnl, door);
        }

        public DoorInfo GetDoorByOutputId(byte output, int pnl)
        {
            return QueryFirst<DoorInfo>("SELECT * FROM Doors WHERE IdPanel = @p0 AND IdOutput = @p1", pnl, output);
        }

        /// <summary>The doors with first-person delay of the panel.</summary>
        public DoorInfo[] GetDoorsFirstPersonByPanel(int pnl)
        {
            return Query<DoorInfo>("SELECT * FROM Doors WHERE IdPanel = @p0 AND bFirstDelay = 1 ORDER BY wDoorNumber", pnl);
        }

        /// <summary>The doors that can be worked: those of enabled panels on enabled networks.</summary>
        public DoorInfo[] GetDoorAvailable()
        {
            return Query<DoorInfo>(AVAILABLE);
        }

        /// <summary>The available doors; the operator's rights are not kept in this part of the data layer, so all of them.</summary>
        public DoorInfo[] GetDoorAvailableByOperator(int oper)
        {
            return Query<DoorInfo>(AVAILABLE);
        }

        public DoorInfo[] GetDoorAvailableByOperatorRenewed(int oper)
        {
            return Query<DoorInfo>(AVAILABLE);
        }

        public int InsertDoor(DoorInfo info)
        {
            return InsertEntity("Doors", info);
        }

        public void UpdateDoor(DoorInfo info)
        {
            UpdateEntity("Doors", info);
        }

        public void UpdateDoorStatus(DoorInfo info)
        {
            // Only the two status columns are written; every other column keeps its stored value,
            // unlike UpdateDoor.
            Execute("UPDATE Doors SET wStatus = @p1, wStatusManual = @p2 WHERE ID = @p0", info.ID, info.wStatus, info.wStatusManual);
        }

        public void UpdateDoorInterlock(int door, int pnl, bool interlock)
        {
            // The door is found by its panel and door number rather than by ID.
            Execute("UPDATE Doors SET bInterlock = @p2 WHERE IdPanel = @p0 AND wDoorNumber = @p1", pnl, door, interlock);
        }

        public void DeleteDoor(int id)
        {
            // References are set to 0 before the row is deleted, so no input or reader is left
            // pointing to a door ID that no longer exists.
            Execute("UPDATE Input SET DoorId = 0 WHERE DoorId = @p0", id);
            Execute("UPDATE Reader SET IdDoor = 0 WHERE IdDoor = @p0", id);
            DeleteEntity("Doors", id);
        }

        public void DeleteDoorByPanel(int pnl)
        {
            // Removes only the panel's Doors rows; Input and Reader rows are not touched here.
            Execute("DELETE FROM Doors WHERE IdPanel = @p0", pnl);
        }
    }
}
