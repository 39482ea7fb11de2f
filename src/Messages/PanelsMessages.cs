/*
 * Messages for adding, changing and removing a panel share a read-only ID set by the base
 * constructor; insert and update take it from the panel info's hardware id, while delete takes it
 * directly.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages
{
    public abstract class PanelMessage
    {
        public int ID { get; private set; }

        protected PanelMessage(int id)
        {
            ID = id;
        }
    }

    public sealed class InsertPanelMessage : PanelMessage
    {
        public PanelInfo Info { get; private set; }
        public bool GetCounters { get; private set; }

        /// <summary>
        /// Because the base call reads info.IdHardware, a null info throws before construction
        /// finishes.
        /// </summary>
        public InsertPanelMessage(PanelInfo info, bool getcounters)
            : base(info.IdHardware)
        {
            Info = info;
            GetCounters = getcounters;
        }
    }

    public sealed class UpdatePanelMessage : PanelMessage
    {
        public PanelInfo Info { get; private set; }

        public UpdatePanelMessage(PanelInfo info)
            : base(info.IdHardware)
        {
            Info = info;
        }
    }

    public sealed class DeletePanelMessage : PanelMessage
    {
        public DeletePanelMessage(int id)
            : base(id)
        {
        }
    }

}
