/*
 * Reads and writes output groups through the base-class entity helpers. Membership rows in
 * OutputPanel are used to find a panel's groups and are removed together with their group.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Output groups (table OutputGroup); their members are in OutputPanel.</summary>
    public sealed class OutputGroupDB : BaseDB<OutputGroupDB>
    {
        public GroupInfo[] GetOutputGroups()
        {
            return GetEntitys<GroupInfo>();
        }

        public GroupInfo GetOutputGroupsByID(int id)
        {
            return GetEntityById<GroupInfo>(id);
        }

        /// <summary>The groups that have members on the panel.</summary>
        public GroupInfo[] GetOutputGroupsByPanel(int pnl)
        {
            // The IN subquery lists each group once, however many of its members sit on the panel.
            // Groups with no member there are left out.
            return Query<GroupInfo>("SELECT * FROM OutputGroup WHERE ID IN (SELECT IdInOutGroup FROM OutputPanel WHERE IdPanel = @p0) ORDER BY ID", pnl);
        }

        public int InsertOutputGroup(GroupInfo info)
        {
            return InsertEntity("OutputGroup", info);
        }

        public void UpdateOutputGroup(GroupInfo info)
        {
            UpdateEntity("OutputGroup", info);
        }

        /// <summary>Deletes the group with its memberships.</summary>
        public void DeleteOutputGroup(GroupInfo info)
        {
            // Memberships are deleted first, then the group row, so none is left pointing at a
            // deleted group.
            OutputPanelDB.Instance.DeleteOutputPanel(info.ID);
            DeleteEntity("OutputGroup", info.ID);
        }
    }
}
