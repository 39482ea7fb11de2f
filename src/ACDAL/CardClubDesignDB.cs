/*
 * Reads and writes card print design rows through the BaseDB helpers; deleting a design also
 * deletes the CardDesignField rows that point to it.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Card print designs; deleting one deletes its fields.</summary>
    public sealed class CardClubDesignDB : BaseDB<CardClubDesignDB>
    {
        public CardClubDesignInfo[] GetCardClubDesign() => GetEntitys<CardClubDesignInfo>();

        public CardClubDesignInfo GetCardClubDesignById(int id) => GetEntityById<CardClubDesignInfo>(id);

        /// <summary>
        /// True as soon as any design row exists.
        /// </summary>
        public bool GetCardDesignsExist() => GetEntityCount() > 0;

        public void DeleteCardClubDesign(int id)
        {
            DeleteEntity(TableName, id);
            // Removes the fields by their IdCardClubDesign after the design itself, so no fields
            // are left without a design.
            Execute("DELETE FROM CardDesignField WHERE IdCardClubDesign = @p0", id);
        }

        public int InsertCardClubDesign(CardClubDesignInfo info) => InsertEntity(TableName, info);

        public void UpdateCardClubDesign(CardClubDesignInfo info) => UpdateEntity(TableName, info);
    }
}
