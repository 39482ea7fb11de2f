/*
 * Declares the serializable argument classes for HLX events, both the client requests that DB
 * raises and what the HLX networks report: device ids, requested or applied actions, firmware
 * blocks, panel uploads, command acknowledgements and timeouts, wrong block numbers, baud-rate
 * searches, linked messages, received events, keep-alive and bypass statuses, and camera links.
 * Each constructor only assigns its arguments to properties, without checking or combining them.
 * Apart from HlxEventsReceivedEventArgs.Events, every property has a private setter, so the values
 * set when the event is raised are the ones every handler reads. Classes name their device either
 * by an int ID or by an AbstractHlxPanelInfo object.
 */
using System;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    // Arguments of the HLX events: the client's requests that DB raises, and what the HLX networks report.

    [Serializable]
    public class DeviceIdEventArgs : EventArgs
    {
        public int Id { get; private set; }

        public DeviceIdEventArgs(int id)
        {
            Id = id;
        }
    }

    [Serializable]
    public class HlxRequestEventArgs : EventArgs
    {
        public int HlxId { get; private set; }
        /// <summary>
        /// Actions holds the caller's array itself, so changing its elements after the event is
        /// raised changes what handlers see.
        /// </summary>
        public eHlxActions[] Actions { get; private set; }

        public HlxRequestEventArgs(int hlxid, eHlxActions[] actions)
        {
            HlxId = hlxid;
            Actions = actions;
        }
    }

    [Serializable]
    public class HlxUpdateEventArgs : EventArgs
    {
        public AbstractHlxPanelInfo Hlx { get; private set; }
        public eHlxActions[] Actions { get; private set; }

        public HlxUpdateEventArgs(AbstractHlxPanelInfo hlx, eHlxActions[] actions)
        {
            Hlx = hlx;
            Actions = actions;
        }
    }

    /// <summary>
    /// Gets Id from DeviceIdEventArgs, which the constructor fills with hlxid.
    /// </summary>
    [Serializable]
    public class HlxFirmwareUpgradeEventArgs : DeviceIdEventArgs
    {
        public byte[] Firmware { get; private set; }
        /// <summary>
        /// BlockLength is a byte, so it ranges from 0 to 255; the constructor does not relate it to
        /// the length of Firmware.
        /// </summary>
        public byte BlockLength { get; private set; }

        public HlxFirmwareUpgradeEventArgs(int hlxid, byte[] firmware, byte blocklen) : base(hlxid)
        {
            Firmware = firmware;
            BlockLength = blocklen;
        }
    }

    /// <summary>An upload of a panel: the command, the new state (panel or status) and the panel before it.</summary>
    [Serializable]
    public class HLXDeviceEventArgs : EventArgs
    {
        public eHlxCommands Command { get; private set; }
        public BaseEntityInfo Entity { get; private set; }
        /// <summary>
        /// Entity can hold any BaseEntityInfo, such as a panel or a status object, while
        /// PreviousState, though typed the same, only receives an AbstractHlxPanelInfo or null
        /// through these constructors.
        /// </summary>
        public BaseEntityInfo PreviousState { get; private set; }

        public HLXDeviceEventArgs(eHlxCommands cmd, BaseEntityInfo entity, AbstractHlxPanelInfo previous)
        {
            Command = cmd;
            Entity = entity;
            PreviousState = previous;
        }

        /// <summary>
        /// With no earlier state PreviousState is null, so a handler must check it before comparing
        /// old and new.
        /// </summary>
        public HLXDeviceEventArgs(eHlxCommands cmd, AbstractHlxPanelInfo entity) : this(cmd, entity, null)
        {
        }
    }

    [Serializable]
    public class HlxCommandResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Carries an acknowledgement with a command and an ID; HlxTimeoutEventArgs carries the
        /// same command and ID without an acknowledgement.
        /// </summary>
        public eHlxAcknowledgeResponse Acknowledge { get; private set; }
        public eHlxCommands Command { get; private set; }
        public int ID { get; private set; }

        public HlxCommandResponseEventArgs(eHlxAcknowledgeResponse ack, eHlxCommands cmd, int id)
        {
            Acknowledge = ack;
            Command = cmd;
            ID = id;
        }
    }

    [Serializable]
    public class HlxWrongNumberEventArgs : EventArgs
    {
        public int BlockNumber { get; private set; }
        public eHlxCommands Command { get; private set; }
        public int ID { get; private set; }

        public HlxWrongNumberEventArgs(int num, eHlxCommands cmd, int id)
        {
            BlockNumber = num;
            Command = cmd;
            ID = id;
        }
    }

    [Serializable]
    public class HlxSearchStatusEventArgs : EventArgs
    {
        public int ID { get; private set; }
        public eBaudrateSearchStatus Status { get; private set; }
        public int Baudrate { get; private set; }

        public HlxSearchStatusEventArgs(int id, eBaudrateSearchStatus status, int baudrate)
        {
            ID = id;
            Status = status;
            Baudrate = baudrate;
        }
    }

    [Serializable]
    public class HlxLinkedMessageFinishedEventArgs : EventArgs
    {
        public eHlxCommands Command { get; private set; }
        public AbstractHlxPanelInfo Panel { get; private set; }
        public bool Success { get; private set; }

        /// <summary>
        /// Success is a single flag; no reason for a failure is carried.
        /// </summary>
        public HlxLinkedMessageFinishedEventArgs(eHlxCommands cmd, AbstractHlxPanelInfo panel, bool success)
        {
            Command = cmd;
            Panel = panel;
            Success = success;
        }
    }

    [Serializable]
    public class HlxEventsReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Only Events has a public setter, so a handler can replace the array, and any later
        /// reader of the same argument object sees the replacement.
        /// </summary>
        public HlxEventInfo[] Events { get; set; }
        public int ID { get; private set; }
        public int Offset { get; private set; }
        public bool Pooling { get; private set; }

        public HlxEventsReceivedEventArgs(HlxEventInfo[] events, int id, int offset, bool pooling)
        {
            Events = events;
            ID = id;
            Offset = offset;
            Pooling = pooling;
        }
    }

    [Serializable]
    public class HlxKeepAliveStatusReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// One event carries an array of keep-alive statuses together with a single ID.
        /// </summary>
        public HlxKeepAliveStatusInfo[] Statuses { get; private set; }
        public int ID { get; private set; }

        public HlxKeepAliveStatusReceivedEventArgs(HlxKeepAliveStatusInfo[] statuses, int id)
        {
            Statuses = statuses;
            ID = id;
        }
    }

    [Serializable]
    public class HlxSystemBypassStatusReceivedEventArgs : EventArgs
    {
        public SystemBypassInfo Status { get; private set; }
        public AbstractHlxPanelInfo Panel { get; private set; }

        public HlxSystemBypassStatusReceivedEventArgs(SystemBypassInfo status, AbstractHlxPanelInfo panel)
        {
            Status = status;
            Panel = panel;
        }
    }

    [Serializable]
    public class HlxTimeoutEventArgs : EventArgs
    {
        public eHlxCommands Command { get; private set; }
        public int ID { get; private set; }

        public HlxTimeoutEventArgs(eHlxCommands cmd, int id)
        {
            Command = cmd;
            ID = id;
        }
    }

    /// <summary>An HLX event raised a camera link: the panel, the camera, the link, the event, its snapshot and the pop-ups.</summary>
    [Serializable]
    public class HlxCameraLinkEventArgs : EventArgs
    {
        public AbstractHlxPanelInfo Panel { get; private set; }
        /// <summary>
        /// Camera is typed BaseEntityInfo, so it can hold any entity class, and Popups is an array
        /// that may hold several pop-ups for the one event.
        /// </summary>
        public BaseEntityInfo Camera { get; private set; }
        public HLXACLinkInfo Link { get; private set; }
        public HlxEventInfo Event { get; private set; }
        public CameraSnapshotsInfo Snapshot { get; private set; }
        public HLXACLinkVideoPopupInfo[] Popups { get; private set; }

        public HlxCameraLinkEventArgs(AbstractHlxPanelInfo panel, BaseEntityInfo camera, HLXACLinkInfo link, HlxEventInfo evt,
                                      CameraSnapshotsInfo snapshot, HLXACLinkVideoPopupInfo[] popups)
        {
            Panel = panel;
            Camera = camera;
            Link = link;
            Event = evt;
            Snapshot = snapshot;
            Popups = popups;
        }
    }
}
