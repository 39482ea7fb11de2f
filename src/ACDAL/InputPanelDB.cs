using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Members of the input groups (table InputPanel): input number IdInOut of panel IdPanel in group IdInOutGroup.</summary>
    public sealed class InputPanelDB : BaseDB<InputPanelDB>
    {
        /// <summary>
        /// Rows come in the order GetEntitys gives; the other reads set their own order.
        /// </summary>
        public InOutPanelInfo[] GetInputPanels()
        {
            return GetEntitys<InOutPanelInfo>();
        }

        public InOutPanelInfo[] GetInputPanelByGroup(int grp)
        {
            // Ordered by panel and then input, so the members of one panel come together.
            return Query<InOutPanelInfo>("SELECT * FROM InputPanel WHERE IdInOutGroup = @p0 ORDER BY IdPanel, IdInOut", grp);
        }

        public InOutPanelInfo[] GetInputPanelByPanel(int pnl)
        {
            return Query<InOutPanelInfo>("SELECT * FROM InputPanel WHERE IdPanel = @p0 ORDER BY IdInOutGroup, IdInOut", pnl);
        }

        public InOutPanelInfo[] GetInputPanelByGroupPanel(int pnl, int grp)
        {
            return Query<InOutPanelInfo>("SELECT * FROM InputPanel WHERE IdPanel = @p0 AND IdInOutGroup = @p1 ORDER BY IdInOut", pnl, grp);
        }

        /// <summary>
        /// The members of the panel's groups on the page after <paramref name="range"/> (0: groups 1 to 64, 64: groups 65 to 128),
        /// for the AC-215 panel's group download, which sends a page in a message.
        /// </summary>
        public InOutPanelInfo[] GetInputForCommand(int range, int pnl)
        {
            // Pages are 64 groups wide and range is the page's start: 64 gives groups 65 to 128. A
            // range that is not a multiple of 64 gives a page starting at range + 1.
            return Query<InOutPanelInfo>("SELECT * FROM InputPanel WHERE IdPanel = @p0 AND IdInOutGroup > @p1 AND IdInOutGroup <= @p1 + 64 ORDER BY IdInOutGroup, IdInOut", pnl, range);
        }

        public void InsertInputPanel(InOutPanelInfo info)
        {
            InsertEntity("InputPanel", info);
        }

        public void UpdateInputPanel(InOutPanelInfo info)
        {
            UpdateEntity("InputPanel", info);
        }

        /// <summary>Adds the memberships to insert and removes those to delete (matched by panel, input and group).</summary>
        public void ChangeInputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
        {
            // A null array counts as empty. Deletions run before insertions, so a membership in
            // both arrays ends up stored.
            foreach (InOutPanelInfo d in delete ?? new InOutPanelInfo[0])
            {
                Execute("DELETE FROM InputPanel WHERE IdPanel = @p0 AND IdInOut = @p1 AND IdInOutGroup = @p2", d.IdPanel, d.IdInOut, d.IdInOutGroup);
            }
            foreach (InOutPanelInfo i in insert ?? new InOutPanelInfo[0])
            {
                // The ID is cleared so that each membership is inserted as a new row, whatever ID
                // the caller's object held.
                i.ID = 0;
                InsertEntity("InputPanel", i);
            }
        }

        public void DeleteInputPanelByGroup(int grp)
        {
            // Removes every panel's members of the group.
            Execute("DELETE FROM InputPanel WHERE IdInOutGroup = @p0", grp);
        }

        /// <summary>Removes input number <paramref name="input"/> of the panel from its groups.</summary>
        public void DeleteInputPanelByID(int input, int pnl)
        {
            // The SQL takes the panel as @p0, so the arguments go in the other order from the
            // method's parameters.
            Execute("DELETE FROM InputPanel WHERE IdPanel = @p0 AND IdInOut = @p1", pnl, input);
        }

        public void DeleteInputPanelByPanel(int pnl)
        {
            Execute("DELETE FROM InputPanel WHERE IdPanel = @p0", pnl);
        }
    }
}
