using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Inputs of the panels (table Input); IdInOut is the input's number on its panel, DoorId the door it serves.</summary>
    public sealed class InputDB : BaseDB<InputDB>
    {
        protected override string AlarmLinkCondition
        {
            get
            {
                return "eSourceType = " + (int)eLinkSorce.Input +
                       " AND EXISTS (SELECT 1 FROM Input i WHERE i.ID = @p0 AND i.IdPanel = LinksPanel.IdPanel AND i.IdInOut = LinksPanel.wSource)";
            }
        }

        public InOutInfo GetInputById(long id)
        {
            return QueryFirst<InOutInfo>("SELECT * FROM Input WHERE ID = @p0", id);
        }

        public InOutInfo[] GetInputs()
        {
            return GetEntitys<InOutInfo>();
        }

        public InOutInfo[] GetInputsByPanel(int pnl)
        {
            return Query<InOutInfo>("SELECT * FROM Input WHERE IdPanel = @p0 ORDER BY IdInOut", pnl);
        }

        /// <summary>The inputs that are members of the input group.</summary>
        public InOutInfo[] GetInputsByGroup(int grp)
        {
            return Query<InOutInfo>("SELECT i.* FROM Input i JOIN InputPanel g ON g.IdPanel = i.IdPanel AND g.IdInOut = i.IdInOut " +
                                    "WHERE g.IdInOutGroup = @p0 ORDER BY i.IdPanel, i.IdInOut", grp);
        }

        /// <summary>The inputs of these kinds on the panel (on all panels when pnl is 0).</summary>
        public InOutInfo[] GetInputsByType(eInOutType[] types, int pnl)
        {
            if (types == null || types.Length == 0) return new InOutInfo[0];
            object[] args = new object[] { pnl }.Concat(types.Cast<object>()).ToArray();
            string list = string.Join(", ", types.Select((t, i) => "@p" + (i + 1)));
            return Query<InOutInfo>("SELECT * FROM Input WHERE (@p0 = 0 OR IdPanel = @p0) AND eIOType IN (" + list + ") ORDER BY IdPanel, IdInOut", args);
        }

        public string GetInputDescById(int input, int pnl)
        {
            return (string)Scalar("SELECT tDesc FROM Input WHERE IdPanel = @p0 AND IdInOut = @p1", pnl, input) ?? "";
        }

        /// <summary>The door the input serves (0 for none).</summary>
        public int GetDoorID(int id)
        {
            return ScalarInt("SELECT DoorId FROM Input WHERE ID = @p0", id);
        }

        public InOutInfo GetInputByDoorId(int door)
        {
            return QueryFirst<InOutInfo>("SELECT * FROM Input WHERE DoorId = @p0 ORDER BY IdInOut", door);
        }

        /// <summary>The inputs of the panel that serve doors set for 425 monitoring (Input425Monitor).</summary>
        public int[] GetInput425MonitorByPanel(int pnl)
        {
            return Query<int>("SELECT i.ID FROM Input i JOIN Doors d ON d.ID = i.DoorId WHERE i.IdPanel = @p0 AND d.Input425Monitor = 1 ORDER BY i.IdInOut", pnl);
        }

        public void InsertInput(InOutInfo info)
        {
            InsertEntity("Input", info);
        }

        public void UpdateInput(InOutInfo info)
        {
            UpdateEntity("Input", info);
        }

        public void UpdateInputStatus(InOutInfo info)
        {
            Execute("UPDATE Input SET wStatus = @p1, wStatusManual = @p2, wInputArmed = @p3 WHERE ID = @p0", info.ID, info.wStatus, info.wStatusManual, info.wInputArmed);
        }

        /// <summary>Deletes input number <paramref name="input"/> of the panel and its group memberships.</summary>
        public void DeleteInput(int input, int pnl)
        {
            InputPanelDB.Instance.DeleteInputPanelByID(input, pnl);
            Execute("DELETE FROM Input WHERE IdPanel = @p0 AND IdInOut = @p1", pnl, input);
        }

        public void DeleteInputByPanel(int pnl)
        {
            Execute("DELETE FROM Input WHERE IdPanel = @p0", pnl);
        }
    }
}
