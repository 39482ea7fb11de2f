namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>Priority bits of the panel messages (a lower value is sent first).</summary>
    internal enum Priorities : byte
    {
        GET_REQUEST = 0x02,
        REQUEST = 0x80,
    }

    /// <summary>Layout of the linked-events block of a panel.</summary>
    internal static class LinkedEventsAddresses
    {
        /// <summary>Two header bytes and eight records of eight bytes, record n at n * 8.</summary>
        internal const int LINKS_BUFFER_LENGTH = 72;
    }

    internal static class LinksPanelAddresses
    {
        /// <summary>A link record is 1 &lt;&lt; 3 bytes long.</summary>
        internal const int LINK_EVENT_LENGTH_POW = 3;
    }

    /// <summary>Reader anti-passback mode bits of the AC-825 panel configuration.</summary>
    internal enum DEnMask : byte
    {
        eInput = 0x01,
        eREnabled = 0x02,
    }
}
