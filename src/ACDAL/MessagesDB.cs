using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The system messages: what the server, the panels' downloads and the operators did (table Messages).</summary>
    public sealed class MessagesDB : BaseDB<MessagesDB>
    {
        /// <summary>Writes the message; one without a date is dated now. Returns its ID.</summary>
        public int InsertMessage(MessageInfo info)
        {
            if (info == null) throw new ArgumentNullException("info");
            if (info.dtDate == default(DateTime)) info.dtDate = DateTime.Now;
            info.ID = 0;
            return InsertEntity("Messages", info);
        }

        /// <summary>Result of a download to a panel, written by the server. Returns the message stored.</summary>
        public MessageInfo InsertMessageDownload(bool success, string act, string acteng, string desc, int pnlid)
        {
            var info = new MessageInfo
            {
                eMessageType = MessageInfo.eMessageTypes.DownloadMessage, bSuccess = success, tAction = act, tActionEng = acteng,
                tDesc = desc, tDescEng = desc, IdPanel = pnlid, tOperator = "Server", tLocation = Environment.MachineName,
            };
            InsertMessage(info);
            return info;
        }

        /// <summary>What an operator did in a form of the client: action, entity, description, where and the details. Returns the message stored.</summary>
        public MessageInfo InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl,
                                             string op, int idop, string location, string details, string detailseng)
        {
            var info = new MessageInfo(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl, op, idop, location)
            {
                eMessageType = MessageInfo.eMessageTypes.FormMessage, tDetails = details ?? "", tDetailsEng = detailseng ?? "",
            };
            InsertMessage(info);
            return info;
        }

        public MessageInfo InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl)
        {
            return InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl, "", 0, Environment.MachineName, "", "");
        }

        public MessageInfo[] GetSystemEventsByDate(DateTime from, DateTime to)
        {
            return Query<MessageInfo>("SELECT * FROM Messages WHERE dtDate >= @p0 AND dtDate <= @p1 ORDER BY dtDate, ID", from, to);
        }

        /// <summary>Deletes the messages before the date, or all of them.</summary>
        public void DeleteMessage(bool hasdate, DateTime dt)
        {
            if (hasdate) Execute("DELETE FROM Messages WHERE dtDate < @p0", dt);
            else Execute("DELETE FROM Messages");
        }
    }
}
