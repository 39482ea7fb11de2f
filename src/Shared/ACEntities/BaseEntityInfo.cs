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
