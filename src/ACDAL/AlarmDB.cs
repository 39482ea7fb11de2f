using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The alarms as the operators handle them. An alarm is an event (table Event) with the panel link that raised it; no table of its own.</summary>
    public sealed class AlarmDB : BaseDB<AlarmDB>
    {
        /// <summary>
        /// The stored alarm event with its link, for the PC named: the link the engine found (kept on the event) or the
        /// one kept before. The engine's camera snapshot of the event is carried over.
        /// </summary>
        public AlarmInfo GetAlarmsLinkHandler(EventPanelInfo info, string tpc)
        {
            if (info == null) throw new ArgumentNullException("info");
            EventPanelInfo evnt = EventDB.Instance.GetEvent(info.ID);
            if (evnt.ID == 0) throw new ArgumentException("No event " + info.ID);
            if (!evnt.IsAlarmEvent()) throw new ArgumentException("Event " + info.ID + " is not an alarm");
            if (info.LinksInfo != null && info.LinksInfo.ID != evnt.IdLink)
            {
                evnt.IdLink = info.LinksInfo.ID;
                Execute("UPDATE Event SET IdLink = @p0 WHERE ID = @p1", evnt.IdLink, evnt.ID);
            }
            evnt.LinksInfo = info.LinksInfo ?? (evnt.IdLink > 0 ? QueryFirst<LinksPanelInfo>("SELECT * FROM LinksPanel WHERE ID = @p0", evnt.IdLink) : null);
            evnt.CameraSnapshot = info.CameraSnapshot;
            evnt.ReaderInfo = info.ReaderInfo;
            evnt.Door = info.Door;
            return new AlarmInfo { ID = evnt.ID, tDesc = evnt.tDesc, EventInfo = evnt, tPCName = tpc ?? "" };
        }
    }
}
