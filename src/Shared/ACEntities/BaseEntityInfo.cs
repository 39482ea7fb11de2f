using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>
    /// Base of every entity the server stores and hands to its clients: a row of one table, keyed by ID.
    /// </summary>
    [Serializable]
    public class BaseEntityInfo
    {
        /// <summary>The date that stands for "no date".</summary>
        public static readonly DateTime DEFAULT_DATE = DateTime.MinValue;

        public int ID;
        public string tDesc = "";

        public BaseEntityInfo() { }

        /// <summary>The number two BCD digits of a byte stand for.</summary>
        public static int FromBcd(byte b)
        {
            return (b >> 4) * 10 + (b & 0x0F);
        }

        public BaseEntityInfo(int id)
        {
            ID = id;
        }

        public override string ToString()
        {
            return GetType().Name + " " + ID + " " + tDesc;
        }
    }

    /// <summary>
    /// An entity that a network works on (a network of panels, or an HLX panel): its status and whether it is polled,
    /// with the events that report their changes.
    /// </summary>
    public interface IStatusInfo
    {
        byte wStatus { get; set; }
        bool bEnabled { get; set; }
        event EventHandler<EntityStatusChangedEventArgs> StatusChanged;
        event EventHandler<EventArgs> EnabledChanged;
    }

    /// <summary>
    /// An entity with a status and an enabled flag kept in the columns bytStatus and bytEnabled (networks and panels):
    /// a change of either raises its event.
    /// </summary>
    [Serializable]
    public abstract class StatusEntityInfo : BaseEntityInfo, IStatusInfo
    {
        public byte bytStatus;
        public bool bytEnabled = true;

        [field: NonSerialized] public event EventHandler<EntityStatusChangedEventArgs> StatusChanged;
        [field: NonSerialized] public event EventHandler<EventArgs> EnabledChanged;

        /// <summary>The status (ePanelStatus or eNetworkStatus); a change raises StatusChanged.</summary>
        public byte wStatus
        {
            get { return bytStatus; }
            set
            {
                byte old = bytStatus;
                bytStatus = value;
                if (old != value && StatusChanged != null) StatusChanged(this, new EntityStatusChangedEventArgs(old));
            }
        }

        /// <summary>A copy without the event subscribers.</summary>
        protected StatusEntityInfo CloneWithoutSubscribers()
        {
            var c = (StatusEntityInfo)MemberwiseClone();
            c.StatusChanged = null;
            c.EnabledChanged = null;
            return c;
        }

        /// <summary>Whether the entity is polled; a change raises EnabledChanged.</summary>
        public bool bEnabled
        {
            get { return bytEnabled; }
            set
            {
                bool old = bytEnabled;
                bytEnabled = value;
                if (old != value && EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            }
        }
    }
}
