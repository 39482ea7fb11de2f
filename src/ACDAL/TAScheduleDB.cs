/*
 * Reads and writes the TASchedule rows of work schedules through the BaseDB helpers; breaks and
 * payment rules belong to a schedule by IdSchedule, so deleting a schedule removes them with it.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Work schedules of time and attendance.</summary>
    public sealed class TAScheduleDB : BaseDB<TAScheduleDB>
    {
        public TAScheduleInfo[] GetSchedule()
        {
            return GetEntitys<TAScheduleInfo>();
        }

        public TAScheduleInfo GetScheduleById(int id)
        {
            return GetEntityById<TAScheduleInfo>(id);
        }

        public int InsertSchedule(TAScheduleInfo info)
        {
            return InsertEntity(TableName, info);
        }

        public void UpdateSchedule(TAScheduleInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the schedule with its breaks and payment rules.</summary>
        public void DeleteSchedule(int id)
        {
            // The breaks and payment rules are deleted before the schedule, in the same Execute
            // call, so none is left pointing at the removed schedule ID.
            Execute("DELETE FROM TABreak WHERE IdSchedule = @p0; DELETE FROM TAPayment WHERE IdSchedule = @p0; DELETE FROM TASchedule WHERE ID = @p0", id);
        }
    }
}
