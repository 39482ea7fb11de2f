using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The slots users and cards hold in the panels' memory. Users (IdCard 0) and cards number their slots apart, from 1
    /// to MaxSlot per panel; one slot per user or card and panel. A slot of 0 asks for the panel's lowest free one.
    /// </summary>
    public sealed class SlotDB : BaseDB<SlotDB>
    {
        /// <summary>Highest slot: the panels' events carry it as a signed 16-bit number.</summary>
        public const int MaxSlot = short.MaxValue;

        private const string User = "IdCard = 0";
        private const string Card = "IdCard <> 0";

        public SlotInfo[] GetSlotUsers()
        {
            return Query<SlotInfo>("SELECT * FROM Slot WHERE " + User + " ORDER BY IdPanel, iSlot");
        }

        public SlotInfo[] GetSlotCards()
        {
            return Query<SlotInfo>("SELECT * FROM Slot WHERE " + Card + " ORDER BY IdPanel, iSlot");
        }

        /// <summary>The user's slot in the panel, 0 when none.</summary>
        public int GetSlotUserById(int usr, int pnl)
        {
            return ScalarInt("SELECT iSlot FROM Slot WHERE " + User + " AND IdUser = @p0 AND IdPanel = @p1", usr, pnl);
        }

        public int GetSlotCardById(int card, int pnlid)
        {
            return ScalarInt("SELECT iSlot FROM Slot WHERE IdCard = @p0 AND IdPanel = @p1", card, pnlid);
        }

        /// <summary>The user in the panel's slot, 0 when none.</summary>
        public int GetUserIdBySlot(int usrslot, int pnlid)
        {
            return ScalarInt("SELECT IdUser FROM Slot WHERE " + User + " AND iSlot = @p0 AND IdPanel = @p1", usrslot, pnlid);
        }

        public int GetCardIdBySlot(int slot, int pnlid)
        {
            return ScalarInt("SELECT IdCard FROM Slot WHERE " + Card + " AND iSlot = @p0 AND IdPanel = @p1", slot, pnlid);
        }

        /// <summary>Gives the user a slot in the panel (info.iSlot, or the lowest free one when 0); false when it can't.</summary>
        public bool InsertSlotUser(SlotInfo info)
        {
            info.IdCard = 0;
            return Insert(info, User, User + " AND IdUser = @p1", info.IdUser);
        }

        public bool InsertSlotCard(SlotInfo info)
        {
            return info.IdCard != 0 && Insert(info, Card, "IdCard = @p1", info.IdCard);
        }

        /// <summary>Moves the user's slot row to info.iSlot; false when another user holds that slot in the panel.</summary>
        public bool UpdateSlotUser(SlotInfo info)
        {
            info.IdCard = 0;
            return Update(info, User);
        }

        public bool UpdateSlotCard(SlotInfo info)
        {
            return info.IdCard != 0 && Update(info, Card);
        }

        public void DeleteSlotUser(SlotInfo info)
        {
            Execute("DELETE FROM Slot WHERE " + User + " AND IdUser = @p0 AND IdPanel = @p1", info.IdUser, info.IdPanel);
        }

        public void DeleteSlotCard(SlotInfo info)
        {
            Execute("DELETE FROM Slot WHERE IdCard = @p0 AND IdPanel = @p1", info.IdCard, info.IdPanel);
        }

        /// <summary>Frees the slots of panels, users and cards that are gone (for each of those tables the database has).</summary>
        public void UpdateAllSlots()
        {
            foreach (string[] t in new[] { new[] { "Panels", "IdPanel" }, new[] { "Employees", "IdUser" }, new[] { "Cards", "IdCard" } })
            {
                if (ScalarInt("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", t[0]) > 0)
                {
                    Execute("DELETE FROM Slot WHERE " + t[1] + " <> 0 AND " + t[1] + " NOT IN (SELECT ID FROM " + t[0] + ")");
                }
            }
        }

        private bool Insert(SlotInfo info, string kind, string owner, int id)
        {
            info.ID = 0;
            if (id <= 0 || ScalarInt("SELECT COUNT(*) FROM Slot WHERE IdPanel = @p0 AND " + owner, info.IdPanel, id) > 0)
            {
                return false;
            }
            if (info.iSlot <= 0)
            {
                info.iSlot = ScalarInt("SELECT IFNULL(MIN(iSlot + 1), 1) FROM (SELECT 0 AS iSlot UNION SELECT iSlot FROM Slot WHERE IdPanel = @p0 AND " +
                                       kind + ") WHERE iSlot + 1 NOT IN (SELECT iSlot FROM Slot WHERE IdPanel = @p0 AND " + kind + ")", info.IdPanel);
            }
            if (info.iSlot > MaxSlot || Taken(info, kind))
            {
                return false;
            }
            InsertEntity(TableName, info);
            return true;
        }

        private bool Update(SlotInfo info, string kind)
        {
            if (info.iSlot <= 0 || info.iSlot > MaxSlot || Taken(info, kind))
            {
                return false;
            }
            return UpdateEntity(TableName, info) > 0;
        }

        private bool Taken(SlotInfo info, string kind)
        {
            return ScalarInt("SELECT COUNT(*) FROM Slot WHERE IdPanel = @p0 AND iSlot = @p1 AND ID <> @p2 AND " + kind, info.IdPanel, info.iSlot, info.ID) > 0;
        }
    }
}
