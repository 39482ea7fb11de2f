using System;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>The HASP dongle came or went.</summary>
    [Serializable]
    public class HaspStatusEventArgs : EventArgs
    {
        public bool HaspExists { get; private set; }

        public HaspStatusEventArgs(bool exists)
        {
            HaspExists = exists;
        }
    }

    /// <summary>A camera started or stopped recording, with the camera's options and the event it records.</summary>
    [Serializable]
    public class RecordStatusReceivedEventArgs : EventArgs
    {
        public BaseEntityInfo Camera { get; private set; }
        public bool Recording { get; private set; }
        public CameraOptionsInfo[] Options { get; private set; }
        public BaseEntityInfo Event { get; private set; }

        public RecordStatusReceivedEventArgs(BaseEntityInfo camera, bool recording, CameraOptionsInfo[] options, BaseEntityInfo evnt)
        {
            Camera = camera;
            Recording = recording;
            Options = options;
            Event = evnt;
        }
    }

    /// <summary>
    /// What the server tells its clients about devices, panels, events and its own state: a command code, the entities
    /// concerned, whether the device answered, and numbers (download figures, an id, a database job).
    /// </summary>
    [Serializable]
    public class ServerEventArgs : EventArgs
    {
        public AC215Commands Command { get; set; }
        public BaseEntityInfo[] Entities { get; set; }
        public bool Received { get; set; }
        public long[] Numbers { get; set; }
        /// <summary>The count of networks, panels and HLX panels in each status (SystemStatus).</summary>
        public int[][] Counts { get; set; }
        public eDataBaseAction DbAction { get; set; }
        public eModemStatus ModemStatus { get; set; }
        public string Text { get; set; }

        public BaseEntityInfo Entity
        {
            get { return Entities != null && Entities.Length > 0 ? Entities[0] : null; }
        }
    }
}
