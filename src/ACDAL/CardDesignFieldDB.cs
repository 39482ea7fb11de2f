/*
 * Plain reads and writes of card design field rows, each passed straight to a BaseDB helper with
 * this class's TableName; a design's fields are removed together by CardClubDesignDB.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The fields printed on a card design.</summary>
    public sealed class CardDesignFieldDB : BaseDB<CardDesignFieldDB>
    {
        public CardDesignFieldInfo[] GetCardDesignField() => GetEntitys<CardDesignFieldInfo>();

        public CardDesignFieldInfo GetCardDesignFieldById(int id) => GetEntityById<CardDesignFieldInfo>(id);

        public void DeleteCardDesignField(int id) => DeleteEntity(TableName, id);

        public int InsertCardDesignField(CardDesignFieldInfo info) => InsertEntity(TableName, info);

        public void UpdateCardDesignField(CardDesignFieldInfo info) => UpdateEntity(TableName, info);
    }
}
