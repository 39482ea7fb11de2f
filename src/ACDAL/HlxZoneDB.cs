using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Zones of the HLX panels: one row a zone, keyed by PanelId and the zone number iNumber (from 1).</summary>
    public sealed class HlxZoneDB : BaseDB<HlxZoneDB>
    {
        /// <summary>The panel's zones 1..size in order; a zone not stored yet comes with its defaults.</summary>
        public HlxZoneType[] GetHlxZoneInfosByPanelId<HlxZoneType>(int pnlid, int size) where HlxZoneType : HlxZoneInfo, new()
        {
            HlxZoneType[] rows = Query<HlxZoneType>("SELECT * FROM HlxZone WHERE PanelId = @p0 AND iNumber BETWEEN 1 AND @p1", pnlid, size);
            Unpack(rows, "PanelId = @p0", pnlid);
            var zones = new HlxZoneType[size];
            foreach (HlxZoneType z in rows) zones[z.iNumber - 1] = z;
            for (int i = 0; i < size; i++)
            {
                if (zones[i] == null) zones[i] = new HlxZoneType { PanelId = pnlid, iNumber = i + 1 };
            }
            return zones;
        }

        /// <summary>The zone of that ID, of its panel's type, or null.</summary>
        public HlxZoneInfo GetHlxZoneInfo(int id)
        {
            int panel = ScalarInt("SELECT PanelId FROM HlxZone WHERE ID = @p0", id);
            HlxZoneInfo[] rows = HlxPanelDB.Instance.Is40(panel)
                ? (HlxZoneInfo[])Query<HlxZone40Info>("SELECT * FROM HlxZone WHERE ID = @p0", id)
                : Query<HlxZone20Info>("SELECT * FROM HlxZone WHERE ID = @p0", id);
            Unpack(rows, "ID = @p0", id);
            return rows.FirstOrDefault();
        }

        /// <summary>Stores the zone as zone number num of its panel (zone.PanelId), replacing the one stored before.</summary>
        public void UpdateHlxZoneInfo(HlxZoneInfo zone, int num, bool noevents)
        {
            if (zone.PanelId <= 0 || num <= 0) throw new ArgumentException("An HLX zone needs its panel and a zone number");
            zone.iNumber = num;
            zone.ID = ScalarInt("SELECT ID FROM HlxZone WHERE PanelId = @p0 AND iNumber = @p1", zone.PanelId, num);
            if (zone.ID == 0) InsertEntity(TableName, zone);
            else UpdateEntity(TableName, zone);
            var z20 = zone as HlxZone20Info;
            if (z20 != null) Execute("UPDATE HlxZone SET bPartition = @p0 WHERE ID = @p1", HlxPack.Xml(z20.bPartition), zone.ID);
        }

        public void UpdateHlxZoneInfos(HlxZoneInfo[] zone, bool noevents)
        {
            foreach (HlxZoneInfo z in zone) UpdateHlxZoneInfo(z, z.iNumber, noevents);
        }

        private void Unpack(HlxZoneInfo[] rows, string where, int arg)
        {
            if (!rows.OfType<HlxZone20Info>().Any()) return;
            var packed = Query<HlxPack.Row>("SELECT ID, bPartition AS V FROM HlxZone WHERE " + where, arg).ToDictionary(r => r.ID, r => r.V);
            foreach (HlxZone20Info z in rows.OfType<HlxZone20Info>())
            {
                string v;
                if (packed.TryGetValue(z.ID, out v)) z.bPartition = HlxPack.FromXml(v, z.bPartition);
            }
        }
    }
}
