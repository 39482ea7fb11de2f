using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Card automations; the cards one acted on have its ID in CardInfo.IdCardAutomation.</summary>
    public sealed class CardAutomationsDB : BaseDB<CardAutomationsDB>
    {
        public CardAutomationInfo GetCardAutomationById(int id) => GetEntityById<CardAutomationInfo>(id);

        public CardAutomationInfo[] GetCardAutomations() => GetEntitys<CardAutomationInfo>();

        /// <summary>The automations with the cards they acted on, leaving out the cards a report has shown when <paramref name="exceptShown"/>.</summary>
        public CardAutomationInfo[] GetCardAutomationsWithCards(bool exceptShown)
        {
            ILookup<int, CardInfo> cards = Query<CardInfo>("SELECT * FROM Cards WHERE IdCardAutomation > 0 AND (@p0 = 0 OR bShown = 0) ORDER BY ID", exceptShown)
                .ToLookup(c => c.IdCardAutomation);
            CardAutomationInfo[] autos = GetCardAutomations();
            foreach (CardAutomationInfo a in autos) a.Cards = cards[a.ID].ToArray();
            return autos;
        }

        public void DeleteCardAutomation(int id)
        {
            DeleteEntity(TableName, id);
            Execute("UPDATE Cards SET IdCardAutomation = 0, bShown = 0 WHERE IdCardAutomation = @p0", id);
        }

        public int InsertCardAutomation(CardAutomationInfo info) => InsertEntity(TableName, info);

        public void UpdateCardAutomation(CardAutomationInfo info) => UpdateEntity(TableName, info);
    }
}
