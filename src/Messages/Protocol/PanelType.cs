namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Types of access panels supported by protocol
    /// </summary>
    internal enum PanelType
    {
        DoesntExist = 0x00,
        SingleDoor  = 0x02,
        TwoDoors    = 0x03,
        FourDoors   = 0x04,
        /// <summary>
        /// These aliases reuse the byte values above, so each pair puts the same code on the wire.
        /// </summary>
        MultiPanel  = DoesntExist,
        SinglePanel = SingleDoor,
        DoublePanel = TwoDoors
    }
}
