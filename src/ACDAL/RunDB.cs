using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The Run table: one row with the versions of the database and the server and the run settings.</summary>
    public sealed class RunDB : BaseDB<RunDB>
    {
        public RunInfo GetRun()
        {
            RunInfo[] rows = Query<RunInfo>("SELECT * FROM Run ORDER BY ID LIMIT 1");
            return rows.Length > 0 ? rows[0] : null;
        }

        /// <summary>The run settings as the PC <paramref name="pcname"/> last saved them, else the server's.</summary>
        public RunInfo GetRun(string pcname)
        {
            RunInfo[] rows = Query<RunInfo>("SELECT * FROM Run WHERE tPCName = @p0 ORDER BY ID LIMIT 1", pcname);
            return rows.Length > 0 ? rows[0] : GetRun();
        }

        public void UpdateRun(RunInfo info, string pcname)
        {
            RunInfo cur = GetRun();
            info.ID = cur == null ? 0 : cur.ID;
            info.tPCName = pcname;
            if (cur == null)
            {
                InsertEntity(TableName, info);
            }
            else
            {
                UpdateEntity(TableName, info);
            }
        }

        /// <summary>Writes the Run row of a new database.</summary>
        internal void InsertRun(RunInfo info)
        {
            InsertEntity(TableName, info);
        }
    }
}
