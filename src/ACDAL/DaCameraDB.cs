using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Dahua cameras (DahuaCameraInfo); DB.DahuaCamera hands this class out and uses its generic members. The engine
    /// subscribes to its events: a command for a camera, and a recording to pass to the clients.
    /// </summary>
    public sealed class DaCameraDB : BaseDB<DaCameraDB>, IDahuaCamera
    {
        public event EventHandler<DahuaCommandEventArgs> DahuaCommand;

        public event EventHandler<EntityEventArgs> DahuaRecording;

        public void DoDahuaCommand(DahuaCameraInfo info, eDahuaCommand command, TimeSpan duration)
        {
            EventHandler<DahuaCommandEventArgs> handler = DahuaCommand;
            if (handler != null)
            {
                handler(this, new DahuaCommandEventArgs(info, command, duration));
            }
        }

        public void RaiseDahuaRecording(BaseEntityInfo evnt)
        {
            EventHandler<EntityEventArgs> handler = DahuaRecording;
            if (handler != null)
            {
                handler(this, new EntityEventArgs(evnt));
            }
        }
    }

    /// <summary>What the engine is to do on a Dahua camera.</summary>
    public sealed class DahuaCommandEventArgs : EventArgs
    {
        public DahuaCameraInfo Info { get; private set; }
        public eDahuaCommand Command { get; private set; }
        public TimeSpan RecordingDuration { get; private set; }

        public DahuaCommandEventArgs(DahuaCameraInfo info, eDahuaCommand command, TimeSpan duration)
        {
            Info = info;
            Command = command;
            RecordingDuration = duration;
        }
    }
}
