/*
 * Reads and writes a panel's enrolled-device row in two passes. Plain columns map straight onto
 * Enrollment20Info or Enrollment40Info, while the five device lists live as XML text through
 * HlxPack and are read and written by separate queries on the same ID. Get is also called by the
 * panel reader with its own type.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Enrolled radio devices of the HLX panels (remote controls, detectors, sirens, repeaters, keypads): one row a
    /// panel, its ID the panel's ID, read as Enrollment20Info or Enrollment40Info by the panel's type.
    /// </summary>
    public sealed class HlxEnrollmentDB : BaseDB<HlxEnrollmentDB>
    {
        /// <summary>
        /// Holds the five packed columns as raw text so HlxPack can decode them into the entity's
        /// typed fields.
        /// </summary>
        private sealed class Devices
        {
            public string RemoteControls;
            public string Detectors;
            public string WireSirens;
            public string Repeaters;
            public string RemoteKeypad;
        }

        public HlxEnrollmentInfo GetHlxEnrollmentInfo(int id)
        {
            return HlxPanelDB.Instance.Is40(id) ? (HlxEnrollmentInfo)Get<Enrollment40Info>(id) : Get<Enrollment20Info>(id);
        }

        internal T Get<T>(int id) where T : HlxEnrollmentInfo, new()
        {
            T info = Query<T>("SELECT * FROM HlxEnrollment WHERE ID = @p0", id).FirstOrDefault();
            if (info != null)
            {
                // The first query found this ID, so the row is taken by index; an empty or NULL
                // column makes FromXml keep the value already in that field.
                Devices d = Query<Devices>("SELECT RemoteControls, Detectors, WireSirens, Repeaters, RemoteKeypad FROM HlxEnrollment WHERE ID = @p0", id)[0];
                info.RemoteControls = HlxPack.FromXml(d.RemoteControls, info.RemoteControls);
                info.Detectors = HlxPack.FromXml(d.Detectors, info.Detectors);
                info.WireSirens = HlxPack.FromXml(d.WireSirens, info.WireSirens);
                info.Repeaters = HlxPack.FromXml(d.Repeaters, info.Repeaters);
                info.RemoteKeypad = HlxPack.FromXml(d.RemoteKeypad, info.RemoteKeypad);
            }
            return info;
        }

        public void UpdateHlxEnrollmentInfo(HlxEnrollmentInfo info, bool noevents)
        {
            if (info.ID <= 0) throw new ArgumentException("HlxEnrollment needs the panel's ID");
            if (UpdateEntity(TableName, info) == 0) InsertEntity(TableName, info);
            // Runs after the upsert so the row exists. Each list is written as XML, and a null
            // list becomes a NULL column, which the next read turns back into the fallback.
            Execute("UPDATE HlxEnrollment SET RemoteControls = @p0, Detectors = @p1, WireSirens = @p2, Repeaters = @p3, RemoteKeypad = @p4 WHERE ID = @p5",
                    HlxPack.Xml(info.RemoteControls), HlxPack.Xml(info.Detectors), HlxPack.Xml(info.WireSirens),
                    HlxPack.Xml(info.Repeaters), HlxPack.Xml(info.RemoteKeypad), info.ID);
        }
    }
}
