/*
 * Reads and writes input groups through the shared BaseDB helpers. A group's members are rows in
 * InputPanel: GetInputGroupsByPanel reads them, and DeleteInputGroup clears them before it removes
 * the group.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Input groups (table InputGroup); their members are in InputPanel.</summary>
    public sealed class InputGroupDB : BaseDB<InputGroupDB>
    {
        public GroupInfo[] GetInputGroups()
        {
            return GetEntitys<GroupInfo>();
        }

        public GroupInfo GetInputGroupsByID(int id)
        {
            return GetEntityById<GroupInfo>(id);
        }

        /// <summary>The groups that have members on the panel.</summary>
        public GroupInfo[] GetInputGroupsByPanel(int pnl)
        {
            // A group comes back once however many of its members sit on the panel; groups with no
            // members on the panel are left out.
            return Query<GroupInfo>("SELECT * FROM InputGroup WHERE ID IN (SELECT IdInOutGroup FROM InputPanel WHERE IdPanel = @p0) ORDER BY ID", pnl);
        }

        public int InsertInputGroup(GroupInfo info)
        {
            return InsertEntity("InputGroup", info);
        }

        public void UpdateInputGroup(GroupInfo info)
        {
            UpdateEntity("InputGroup", info);
        }

        /// <summary>Deletes the group with its memberships.</summary>
        public void DeleteInputGroup(int id)
        {
            // Memberships go first so no InputPanel row keeps the ID of a removed group.
            InputPanelDB.Instance.DeleteInputPanelByGroup(id);
            DeleteEntity("InputGroup", id);
        }
    }
}
