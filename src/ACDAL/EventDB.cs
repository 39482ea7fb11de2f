using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The events of the panels, the server and the cameras (table Event).</summary>
    public sealed class EventDB : BaseDB<EventDB>
    {
        private const string Period = "dtEventReal >= @p0 AND dtEventReal <= @p1";

        /// <summary>"a, b, c" of numbers, to write into an IN (...) list.</summary>
        internal static string InList(params int[] values)
        {
            return string.Join(", ", values.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        private EventPanelInfo[] Events(string condition, params object[] args)
        {
            return Query<EventPanelInfo>("SELECT * FROM Event WHERE " + condition + " ORDER BY dtEventReal, ID", args);
        }

        public EventPanelInfo InsertEvent(EventPanelInfo info)
        {
            info.ID = 0;
            InsertEntity("Event", info);
            return info;
        }

        /// <summary>Writes the events the buffer kept, in one transaction; each gets its ID.</summary>
        public void MassInsertEvent(EventPanelInfo[] evnts)
        {
            if (evnts == null || evnts.Length == 0) return;
            var fields = Columns(typeof(EventPanelInfo));
            string sql = "INSERT INTO Event (" + string.Join(", ", fields.Select(f => f.Name)) + ") VALUES (" +
                         string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
            using (var con = Open())
            using (var tr = con.BeginTransaction())
            {
                int id;
                using (var cmd = Command(con, "SELECT IFNULL(MAX(ID), 0) FROM Event", new object[0]))
                {
                    id = Convert.ToInt32(cmd.ExecuteScalar());
                }
                foreach (var info in evnts.Where(e => e != null))
                {
                    info.ID = ++id;
                    using (var cmd = Command(con, sql, fields.Select(f => f.GetValue(info)).ToArray()))
                    {
                        cmd.Transaction = tr;
                        cmd.ExecuteNonQuery();
                    }
                }
                tr.Commit();
            }
        }

        public EventPanelInfo GetEvent(int id)
        {
            return GetEntityById<EventPanelInfo>(id);
        }

        /// <summary>Deletes the events before the date, or all of them.</summary>
        public void DeleteEvent(bool hasdate, DateTime dt)
        {
            if (hasdate) Execute("DELETE FROM Event WHERE dtEventReal < @p0", dt);
            else Execute("DELETE FROM Event");
        }

        public EventPanelInfo[] GetEventsAccess(DateTime from, DateTime to)
        {
            return Events(Period + " AND iEventType IN (" + InList(EventPanelInfo.AccessTypes) + ")", from, to);
        }

        /// <summary>The alarms of the period that no operator has acknowledged yet.</summary>
        public EventPanelInfo[] GetEventsAlarms(DateTime from, DateTime to)
        {
            return Events(Period + " AND iEventType IN (" + InList(EventPanelInfo.AlarmTypes) + ") AND bHandled = 0", from, to);
        }

        /// <summary>The alarms of the period that were acknowledged (the archive of the alarms).</summary>
        public EventPanelInfo[] GetEventsArchive(DateTime from, DateTime to)
        {
            return Events(Period + " AND iEventType IN (" + InList(EventPanelInfo.AlarmTypes) + ") AND bHandled = 1", from, to);
        }

        public EventPanelInfo[] GetEventsCameras(DateTime from, DateTime to)
        {
            return Events(Period + " AND (CameraId > 0 OR iEventType IN (" + InList(EventPanelInfo.CameraTypes) + "))", from, to);
        }

        public EventPanelInfo[] GetEventsAll(DateTime from, DateTime to)
        {
            return Events(Period, from, to);
        }

        public EventPanelInfo[] GetEventsAccessByUserID(int IdEmpNum)
        {
            return Events("IdEmpNum = @p0 AND iEventType IN (" + InList(EventPanelInfo.AccessTypes) + ")", IdEmpNum);
        }

        /// <summary>Date of the last event the panel itself sent, or UNKNOWN_DATE when it sent none.</summary>
        public DateTime GetDateOfLastEvent(int pnlid)
        {
            object o = Scalar("SELECT MAX(dtEventReal) FROM Event WHERE IdPanel = @p0 AND iEventType > 16 AND iEventType < 208", pnlid);
            return o == null ? EventPanelInfo.UNKNOWN_DATE : (DateTime)FromDb(o, typeof(DateTime));
        }

        /// <summary>
        /// Places a panel event: the source byte names the reader (its low nibble is the reader's number less one); the
        /// event gets the reader, and its description becomes "panel - reader".
        /// </summary>
        public void EventLocation(byte evnts, BaseEntityInfo pnl, ref EventPanelInfo evnt_pnl)
        {
            if (pnl == null || evnt_pnl == null) return;
            evnt_pnl.IdPanel = pnl.ID;
            ReaderInfo reader = QueryFirst<ReaderInfo>("SELECT * FROM Reader WHERE IdPanel = @p0 AND wReader = @p1", pnl.ID, (evnts & 0x0F) + 1);
            if (reader.ID > 0)
            {
                evnt_pnl.IdReader = reader.ID;
                evnt_pnl.ReaderInfo = reader;
                evnt_pnl.tDesc = pnl.tDesc + " - " + reader.tDesc;
            }
            else
            {
                evnt_pnl.tDesc = pnl.tDesc;
            }
        }

        /// <summary>
        /// Deletes the events stored twice (a panel uploading again what it had sent): of the rows equal in panel, type,
        /// sub-type, source, date, user, card and camera the first stays.
        /// </summary>
        public int ClearDuplicateEvents()
        {
            return Execute("DELETE FROM Event WHERE ID NOT IN (SELECT MIN(ID) FROM Event GROUP BY IdPanel, IdNetwork, iEventType, " +
                           "iEventSubType, iEventSource, dtEventReal, IdEmpNum, iCardCode, iSiteCode, CameraId)");
        }

        /// <summary>An operator acknowledges an alarm: who, when, with what remark.</summary>
        public void UpdateEventAlarm(EventPanelInfo info)
        {
            Acknowledge(info, e => e.IsAlarmEvent(), "an alarm");
        }

        /// <summary>An operator acknowledges an anti-passback denial.</summary>
        public void UpdateEventAntipass(EventPanelInfo info)
        {
            Acknowledge(info, e => e.IsAntipassEvent(), "an anti-passback denial");
        }

        private void Acknowledge(EventPanelInfo info, Func<EventPanelInfo, bool> kind, string what)
        {
            EventPanelInfo stored = info == null ? new EventPanelInfo() : GetEvent(info.ID);
            if (stored.ID == 0) throw new ArgumentException("No event " + (info == null ? "" : info.ID.ToString()));
            if (!kind(stored)) throw new ArgumentException("Event " + stored.ID + " is not " + what);
            info.bHandled = true;
            if (info.dtHandled == default(DateTime)) info.dtHandled = DateTime.Now;
            Execute("UPDATE Event SET bHandled = 1, dtHandled = @p0, IdOperator = @p1, tOperator = @p2, tHandleDesc = @p3 WHERE ID = @p4",
                    info.dtHandled, info.IdOperator, info.tOperator, info.tHandleDesc, info.ID);
        }
    }
}
