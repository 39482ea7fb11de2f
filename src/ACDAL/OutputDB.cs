/*
 * Reads and changes the rows of table Output, addressed either by their own ID or by the pair of
 * panel and IdInOut. Group membership is looked up through OutputPanel, which shares that pair,
 * and deleting one output removes its memberships before the row.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Outputs of the panels (table Output); IdInOut is the output's number on its panel.</summary>
    public sealed class OutputDB : BaseDB<OutputDB>
    {
        protected override string AlarmLinkCondition
        {
            get
            {
                return "eSourceType = " + (int)eLinkSorce.Output +
                       " AND EXISTS (SELECT 1 FROM Output o WHERE o.ID = @p0 AND o.IdPanel = LinksPanel.IdPanel AND o.IdInOut = LinksPanel.wSource)";
            }
        }

        public InOutInfo GetOutputById(long id)
        {
            return QueryFirst<InOutInfo>("SELECT * FROM Output WHERE ID = @p0", id);
        }

        public InOutInfo[] GetOutputs()
        {
            return GetEntitys<InOutInfo>();
        }

        public InOutInfo[] GetOutputsByPanel(int pnl)
        {
            return Query<InOutInfo>("SELECT * FROM Output WHERE IdPanel = @p0 ORDER BY IdInOut", pnl);
        }

        /// <summary>The outputs that are members of the output group.</summary>
        public InOutInfo[] GetOutputsByGroup(int grp)
        {
            // The join uses both IdPanel and IdInOut because a membership names an output by its
            // panel and number, not by its ID.
            return Query<InOutInfo>("SELECT o.* FROM Output o JOIN OutputPanel g ON g.IdPanel = o.IdPanel AND g.IdInOut = o.IdInOut " +
                                    "WHERE g.IdInOutGroup = @p0 ORDER BY o.IdPanel, o.IdInOut", grp);
        }

        /// <summary>The outputs of these kinds on the panel (on all panels when pnl is 0).</summary>
        public InOutInfo[] GetOutputsByType(eInOutType[] types, int pnl)
        {
            if (types == null || types.Length == 0) return new InOutInfo[0];
            // Example: types {A, B} with pnl 3 give args [3, A, B] and list "@p1, @p2", so @p0
            // stays the panel and the types follow it. A pnl of 0 makes the first test true for
            // every row.
            object[] args = new object[] { pnl }.Concat(types.Cast<object>()).ToArray();
            string list = string.Join(", ", types.Select((t, i) => "@p" + (i + 1)));
            return Query<InOutInfo>("SELECT * FROM Output WHERE (@p0 = 0 OR IdPanel = @p0) AND eIOType IN (" + list + ") ORDER BY IdPanel, IdInOut", args);
        }

        public string GetOutputDescById(int output, int pnl)
        {
            // The argument order is reversed here: the panel is @p0 and the output number @p1. A
            // null result becomes an empty string.
            return (string)Scalar("SELECT tDesc FROM Output WHERE IdPanel = @p0 AND IdInOut = @p1", pnl, output) ?? "";
        }

        public void InsertOutput(InOutInfo info)
        {
            InsertEntity("Output", info);
        }

        public void UpdateOutput(InOutInfo info)
        {
            UpdateEntity("Output", info);
        }

        public void UpdateOutputStatus(InOutInfo info)
        {
            Execute("UPDATE Output SET wStatus = @p1, wStatusManual = @p2 WHERE ID = @p0", info.ID, info.wStatus, info.wStatusManual);
        }

        /// <summary>Deletes output number <paramref name="output"/> of the panel and its group memberships.</summary>
        public void DeleteOutput(int output, int pnl)
        {
            OutputPanelDB.Instance.DeleteOutputPanelByID(output, pnl);
            Execute("DELETE FROM Output WHERE IdPanel = @p0 AND IdInOut = @p1", pnl, output);
        }

        public void DeleteOutputByPanel(int pnl)
        {
            Execute("DELETE FROM Output WHERE IdPanel = @p0", pnl);
        }
    }
}
