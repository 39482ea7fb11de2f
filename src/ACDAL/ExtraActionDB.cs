using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The server's periodic jobs, one row per eExtraAction.</summary>
    public sealed class ExtraActionDB : BaseDB<ExtraActionDB>
    {
        public ExtraActionInfo[] GetExtraActions()
        {
            return GetEntitys<ExtraActionInfo>();
        }

        /// <summary>The job's row, or a new one (ID 0, never due) when it has none yet.</summary>
        public ExtraActionInfo GetExtraAction(eExtraAction action)
        {
            ExtraActionInfo info = QueryFirst<ExtraActionInfo>("SELECT * FROM ExtraAction WHERE eAction = @p0", action);
            info.eAction = action;
            return info;
        }

        /// <summary>Stores the job in its action's row, which it creates the first time.</summary>
        public void UpdateExtraAction(ExtraActionInfo info)
        {
            info.ID = ScalarInt("SELECT ID FROM ExtraAction WHERE eAction = @p0", info.eAction);
            if (info.ID > 0)
            {
                UpdateEntity(TableName, info);
            }
            else
            {
                InsertEntity(TableName, info);
            }
        }
    }
}
