using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The readers' side of the global anti-passbacks: no table of its own, it reads GlobalAp with the areas' readers
    /// (AccAreaReader), the readers (Reader: ID, tDesc, IdPanel, wReader), the panels (Panels: ID, IdHardware, IdNetwork)
    /// and the users' slots (Slot).
    /// </summary>
    public sealed class GlobalAntipReaderDB : BaseDB<GlobalAntipReaderDB>
    {
        protected override string TableName
        {
            get { return "GlobalAp"; }
        }

        /// <summary>The global anti-passback setting of each reader of the panel in reader order (none: not soft, time zone 0).</summary>
        public GlobalAntipReaderInfo[] GetReadersForCommand(int pnl)
        {
            return Query<GlobalAntipReaderInfo>(
                "SELECT r.ID, r.tDesc, IFNULL(MAX(g.bSoft), 0) AS bSoft, IFNULL(MAX(g.IdTimeZone), 0) AS IdTimeZone FROM Reader r " +
                "LEFT JOIN AccAreaReader ar ON ar.IdReader = r.ID LEFT JOIN GlobalAp g ON g.IdAccessArea = ar.IdAccessArea " +
                "WHERE r.IdPanel = @p0 GROUP BY r.ID, r.tDesc, r.wReader ORDER BY r.wReader, r.ID", pnl);
        }

        /// <summary>
        /// What the user's pass of the reader tells the other panels of each global anti-passback area the reader belongs
        /// to: for every reader of the area on another panel where the user has a slot, Blocked 2 when the user entered
        /// the area, 1 when he left it.
        /// </summary>
        public IEnumerable<GlobalAntipUserSlotInfo> CheckGlobalAnitpassback(int idrdr, int idusr)
        {
            return Query<GlobalAntipUserSlotInfo>(
                "SELECT s.iSlot AS UserSlot, r.wReader AS ReaderNum, CASE pass.bExit WHEN 1 THEN 1 ELSE 2 END AS Blocked, " +
                "p.IdNetwork AS NetworkId, p.IdHardware AS PanelIdHardware " +
                "FROM AccAreaReader pass JOIN GlobalAp g ON g.IdAccessArea = pass.IdAccessArea " +
                "JOIN AccAreaReader other ON other.IdAccessArea = pass.IdAccessArea AND other.IdPanel <> pass.IdPanel " +
                "JOIN Reader r ON r.ID = other.IdReader JOIN Panels p ON p.ID = other.IdPanel " +
                "JOIN Slot s ON s.IdPanel = other.IdPanel AND s.IdUser = @p1 AND s.IdCard = 0 " +
                "WHERE pass.IdReader = @p0 ORDER BY p.IdNetwork, p.IdHardware, r.wReader", idrdr, idusr);
        }
    }
}
