using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>A system message was written: the message and its date.</summary>
    [Serializable]
    public class SystemEventArgs : EventArgs
    {
        public MessageInfo Message;
        public DateTime Date;

        public SystemEventArgs(MessageInfo message)
        {
            Message = message;
            Date = message == null ? DateTime.Now : message.dtDate;
        }
    }

    /// <summary>A defined report is due to run by itself.</summary>
    [Serializable]
    public class AutoReportEventArgs : EventArgs
    {
        public ReportObject Report;

        public AutoReportEventArgs(ReportObject report)
        {
            Report = report;
        }
    }
}
