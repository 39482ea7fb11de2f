using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Members of the output groups (table OutputPanel): output number IdInOut of panel IdPanel in group IdInOutGroup.</summary>
    public sealed class OutputPanelDB : BaseDB<OutputPanelDB>
    {
        /// <summary>
        /// Rows come in the order GetEntitys gives; the other reads set their own order.
        /// </summary>
        public InOutPanelInfo[] GetOutputPanels()
        {
            return GetEntitys<InOutPanelInfo>();
        }

        public InOutPanelInfo[] GetOutputPanelByGroup(int grp)
        {
            // Ordered by panel and then output, so the members of one panel come together.
            return Query<InOutPanelInfo>("SELECT * FROM OutputPanel WHERE IdInOutGroup = @p0 ORDER BY IdPanel, IdInOut", grp);
        }

        public InOutPanelInfo[] GetOutputPanelsByPanel(int pnl)
        {
            return Query<InOutPanelInfo>("SELECT * FROM OutputPanel WHERE IdPanel = @p0 ORDER BY IdInOutGroup, IdInOut", pnl);
        }

        public InOutPanelInfo[] GetOutputPanelByGroupPanel(int pnl, int grp)
        {
            return Query<InOutPanelInfo>("SELECT * FROM OutputPanel WHERE IdPanel = @p0 AND IdInOutGroup = @p1 ORDER BY IdInOut", pnl, grp);
        }

        /// <summary>
        /// The members of the panel's groups on the page after <paramref name="range"/> (0: groups 1 to 64, 64: groups 65 to 128),
        /// for the AC-215 panel's group download, which sends a page in a message.
        /// </summary>
        public InOutPanelInfo[] GetOutputForCommand(int range, int pnl)
        {
            // Pages are 64 groups wide and range is the page's start: 0 gives groups 1 to 64, 64
            // gives 65 to 128. Each page is sent in a message of its own.
            return Query<InOutPanelInfo>("SELECT * FROM OutputPanel WHERE IdPanel = @p0 AND IdInOutGroup > @p1 AND IdInOutGroup <= @p1 + 64 ORDER BY IdInOutGroup, IdInOut", pnl, range);
        }

        public void InsertOutputPanel(InOutPanelInfo info)
        {
            InsertEntity("OutputPanel", info);
        }

        public void UpdateOutputPanel(InOutPanelInfo info)
        {
            UpdateEntity("OutputPanel", info);
        }

        /// <summary>Adds the memberships to insert and removes those to delete (matched by panel, output and group).</summary>
        public void ChangeOutputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
        {
            // A null array counts as empty. Deletions run before insertions, so a membership in
            // both arrays ends up stored.
            foreach (InOutPanelInfo d in delete ?? new InOutPanelInfo[0])
            {
                Execute("DELETE FROM OutputPanel WHERE IdPanel = @p0 AND IdInOut = @p1 AND IdInOutGroup = @p2", d.IdPanel, d.IdInOut, d.IdInOutGroup);
            }
            foreach (InOutPanelInfo i in insert ?? new InOutPanelInfo[0])
            {
                // The ID is cleared so that each membership is inserted as a new row, whatever ID
                // the caller's object held.
                i.ID = 0;
                InsertEntity("OutputPanel", i);
            }
        }

        /// <summary>Removes all members of the output group.</summary>
        public void DeleteOutputPanel(int grp)
        {
            // Removes the group's members on every panel.
            Execute("DELETE FROM OutputPanel WHERE IdInOutGroup = @p0", grp);
        }

        /// <summary>Removes output number <paramref name="output"/> of the panel from its groups.</summary>
        public void DeleteOutputPanelByID(int output, int pnl)
        {
            // The SQL takes the panel as @p0, so the arguments go in the other order from the
            // method's parameters.
            Execute("DELETE FROM OutputPanel WHERE IdPanel = @p0 AND IdInOut = @p1", pnl, output);
        }

        public void DeleteOutputPanelByPanel(int pnl)
        {
            Execute("DELETE FROM OutputPanel WHERE IdPanel = @p0", pnl);
        }
    }
}
