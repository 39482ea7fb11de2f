using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Cards. A card is used when an existing employee holds it (IdEmpNum), free otherwise. A card exists when a row has
    /// its code and site code. Its slots in a panel come from the Slot table (IdPanel, iSlot, IdCard / IdUser).
    /// </summary>
    public sealed class CardsDB : BaseDB<CardsDB>
    {
        private const string Used = "IdEmpNum IN (SELECT ID FROM Employees)";

        /// <summary>The card's slot and its holder's slot in panel @p0, as columns IdCardSlot and IdUserSlot.</summary>
        private const string SlotCols = "IFNULL((SELECT s.iSlot FROM Slot s WHERE s.IdPanel = @p0 AND s.IdCard = c.ID), 0) AS IdCardSlot, " +
                                        "IFNULL((SELECT s.iSlot FROM Slot s WHERE s.IdPanel = @p0 AND s.IdUser = c.IdEmpNum AND c.IdEmpNum > 0), 0) AS IdUserSlot";

        public bool CardExist(ulong card, int site) => ScalarInt("SELECT COUNT(*) FROM Cards WHERE iCardCode = @p0 AND iSiteCode = @p1", card, site) > 0;

        /// <summary>Whether a card of the type and site code has a code from <paramref name="from"/> to <paramref name="to"/>.</summary>
        public bool CardRangeExist(byte card, short site, ulong from, ulong to) =>
            ScalarInt("SELECT COUNT(*) FROM Cards WHERE eCardType = @p0 AND iSiteCode = @p1 AND iCardCode BETWEEN @p2 AND @p3",
                      card, site, Math.Min(from, to), Math.Max(from, to)) > 0;

        /// <summary>The stored card of the first of <paramref name="cards"/> that exists (same codes and type), or null.</summary>
        public CardInfo CardsExist(CardInfo[] cards) =>
            cards.Select(c => GetCardByCodes(c.iCardCode, c.iSiteCode, c.eCardType)).FirstOrDefault(c => c.ID > 0);

        /// <summary>Whether none of the <paramref name="quan"/> cards from code <paramref name="startID"/> (type and site code given) is used.</summary>
        public bool GetIfCardsFree(ulong startID, int quan, byte eCardType, int iSiteCode) =>
            quan > 0 && ScalarInt("SELECT COUNT(*) FROM Cards WHERE eCardType = @p0 AND iSiteCode = @p1 AND iCardCode BETWEEN @p2 AND @p3 AND " + Used,
                                  eCardType, iSiteCode, startID, startID + (ulong)quan - 1) == 0;

        public CardInfo GetCardById(int id) => GetEntityById<CardInfo>(id);

        public CardInfo GetCardByCodes(ulong cardcode, int sitecode, byte eCardType) =>
            QueryFirst<CardInfo>("SELECT * FROM Cards WHERE iCardCode = @p0 AND iSiteCode = @p1 AND eCardType = @p2", cardcode, sitecode, eCardType);

        /// <summary>Card <paramref name="cardnum"/> (its ID) with its slots in the panel.</summary>
        public CardInfo GetCardByPanel(int cardnum, int pnlid) => QueryFirst<CardInfo>("SELECT c.*, " + SlotCols + " FROM Cards c WHERE c.ID = @p1", pnlid, cardnum);

        public CardInfo GetCardByPanelAndSlot(int IdSlot, int IdPanel) =>
            QueryFirst<CardInfo>("SELECT c.*, " + SlotCols + " FROM Cards c JOIN Slot s ON s.IdCard = c.ID WHERE s.IdPanel = @p0 AND s.iSlot = @p1", IdPanel, IdSlot);

        /// <summary>The cards download <paramref name="dwn"/> lists, with their slots in the panel.</summary>
        public CardInfo[] GetCardsByDownloadId(int dwn, int pnl) =>
            Query<CardInfo>("SELECT c.*, " + SlotCols + " FROM Cards c WHERE c.ID IN (" + IdList(DownloadIds(dwn)) + ") ORDER BY c.ID", pnl);

        public CardInfo[] GetCards() => GetEntitys<CardInfo>();

        public CardInfo[] GetCardsByUser(int usr) => Where("IdEmpNum = @p0", usr);

        /// <summary>The free cards, then the cards of the employee.</summary>
        public CardInfo[][] GetCardsFreeAndByUser(int usr) => new[] { GetFreeCards(), GetCardsByUser(usr) };

        public CardInfo[] GetCardsByUsers(CardFlt flt) => Where("IdEmpNum IN (" + IdList(flt.arrUsers) + ")" + (flt.bFree ? " OR NOT " + Used : ""));

        /// <summary>The site (facility) codes the cards of the type have.</summary>
        public int[] GetFacilityByCardType(eCardType card) => Query<int>("SELECT DISTINCT iSiteCode FROM Cards WHERE eCardType = @p0 ORDER BY 1", card);

        public CardInfo[] GetFreeCards() => Where("NOT " + Used);

        public CardInfo[] GetUsedCards() => Where(Used);

        public void DeleteCard(int id) => DeleteEntity(TableName, id);

        public void DeleteCards(int[] ids) => Execute("DELETE FROM Cards WHERE ID IN (" + IdList(ids) + ")");

        public int InsertCard(CardInfo info) => InsertEntity(TableName, info);

        /// <summary>Inserts the cards that do not exist yet and returns them with their IDs.</summary>
        public CardInfo[] MassInsertCards(CardInfo[] cards)
        {
            var inserted = new List<CardInfo>();
            foreach (CardInfo c in cards)
            {
                if (CardExist(c.iCardCode, c.iSiteCode)) continue;
                InsertCard(c);
                inserted.Add(c);
            }
            return inserted.ToArray();
        }

        /// <summary>As <see cref="MassInsertCards(CardInfo[])"/>, giving each inserted card a new employee of access group <paramref name="accgrp"/>.</summary>
        public CardInfo[] MassInsertCards(CardInfo[] cards, int accgrp)
        {
            CardInfo[] inserted = MassInsertCards(cards);
            foreach (CardInfo c in inserted)
            {
                string name = string.IsNullOrEmpty(c.tDesc) ? c.iCardCode.ToString(CultureInfo.InvariantCulture) : c.tDesc;
                EmployeesDB.Instance.InsertEmployee(new EmployeeInfo
                {
                    tDesc = name, tLastName = name, IdAccGrp = accgrp, EmpNumCompany = EmployeesDB.Instance.GetFreeEmpCompany(), UserCards = new[] { c },
                });
            }
            return inserted;
        }

        public void UpdateCard(CardInfo info) => UpdateEntity(TableName, info);

        public void MassUpdateCards(CardInfo[] infos)
        {
            foreach (CardInfo c in infos) UpdateCard(c);
        }

        /// <summary>Marks the cards that automation <paramref name="automationid"/> acted on as shown in a report.</summary>
        public void MarkCardsAsShown(int[] cardids, int automationid) =>
            Execute("UPDATE Cards SET bShown = 1 WHERE IdCardAutomation = @p0 AND ID IN (" + IdList(cardids) + ")", automationid);

        private CardInfo[] Where(string condition, params object[] args) => Query<CardInfo>("SELECT * FROM Cards WHERE " + condition + " ORDER BY ID", args);

        /// <summary>IDs written into SQL (integers only, so nothing to escape).</summary>
        internal static string IdList(IEnumerable<int> ids) => string.Join(",", ids ?? new int[0]);

        /// <summary>The IDs a download lists: Download.tMassIds, comma-separated.</summary>
        internal int[] DownloadIds(int dwn) =>
            (Scalar("SELECT tMassIds FROM Download WHERE ID = @p0", dwn) as string ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
    }
}
