using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>A camera started or stopped seeing motion: its options, the event stored and the snapshot taken, if any.</summary>
    [Serializable]
    public class MotionStatusReceivedEventArgs : EventArgs
    {
        public BaseEntityInfo Camera { get; private set; }
        public bool Motion { get; private set; }
        public CameraOptionsInfo[] Options { get; private set; }
        public BaseEntityInfo Event { get; private set; }
        public CameraSnapshotsInfo Snapshot { get; private set; }

        public MotionStatusReceivedEventArgs(BaseEntityInfo camera, bool motion, CameraOptionsInfo[] options, BaseEntityInfo evnt,
                                             CameraSnapshotsInfo snapshot)
        {
            Camera = camera;
            Motion = motion;
            Options = options;
            Event = evnt;
            Snapshot = snapshot;
        }
    }

    /// <summary>A snapshot was stored for an event (a panel event or an HLX event).</summary>
    [Serializable]
    public class SnapshotReceivedEventArgs : EventArgs
    {
        public CameraSnapshotsInfo Snapshot { get; private set; }
        public BaseEntityInfo Event { get; private set; }

        public SnapshotReceivedEventArgs(CameraSnapshotsInfo snapshot, BaseEntityInfo evnt)
        {
            Snapshot = snapshot;
            Event = evnt;
        }
    }
}
