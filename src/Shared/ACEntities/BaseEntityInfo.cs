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
}
