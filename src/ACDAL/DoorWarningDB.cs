/*
 * Keeps, per door and per client PC, one DoorWarning row; single rows go through the generic
 * BaseDB members, while reads and deletes by door are plain SQL on IdDoor.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Which client PCs pop up the warnings of a door.</summary>
    public sealed class DoorWarningDB : BaseDB<DoorWarningDB>
    {
        public DoorWarningInfo[] GetDoorWarning()
        {
            return GetEntitys<DoorWarningInfo>();
        }

        public DoorWarningInfo GetDoorWarningById(int id)
        {
            return GetEntityById<DoorWarningInfo>(id);
        }

        public DoorWarningInfo[] GetDoorWarningByDoor(int door)
        {
            // The door's rows come back in ID order, the order in which they were inserted.
            return Query<DoorWarningInfo>("SELECT * FROM DoorWarning WHERE IdDoor = @p0 ORDER BY ID", door);
        }

        public DoorWarningInfo GetDoorWarningByDoorAndPC(int door, string pcname)
        {
            // COLLATE NOCASE makes the PC name match without regard to ASCII case, so "DESK1"
            // finds a row stored as "desk1"; there is no ORDER BY, so SQLite decides which of
            // several matching rows comes first.
            return QueryFirst<DoorWarningInfo>("SELECT * FROM DoorWarning WHERE IdDoor = @p0 AND tPcName = @p1 COLLATE NOCASE", door, pcname);
        }

        public int InsertDoorWarning(DoorWarningInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateDoorWarning(DoorWarningInfo info)
        {
            UpdateEntity(TableName, info);
        }

        public void DeleteDoorWarning(int id)
        {
            DeleteEntity(TableName, id);
        }

        public void DeleteDoorWarningByDoor(int door)
        {
            // Removes every warning row of the door in one statement, where DeleteDoorWarning
            // removes one row by its ID.
            Execute("DELETE FROM DoorWarning WHERE IdDoor = @p0", door);
        }
    }
}
