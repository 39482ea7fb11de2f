using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>Arguments of a status change: the status before it.</summary>
    [Serializable]
    public class EntityStatusChangedEventArgs : EventArgs
    {
        public byte PrevStatus { get; private set; }

        public EntityStatusChangedEventArgs(byte prev)
        {
            PrevStatus = prev;
        }
    }
}
