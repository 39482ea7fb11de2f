#region SYSTEM

using System;

#endregion

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    #region COMMUNICATION
    #region Send



    #region SoundSelectedVoice
    /// <summary>
    /// Sound selected voice request
    /// </summary>
    public sealed class SoundSelectedVoiceMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="authcode"></param>
        /// <param name="filenum"></param>
        /// <remarks>filenum range is 1..20</remarks>
        public SoundSelectedVoiceMessage(int netid, byte[] authcode, byte filenum) : base(netid, authcode)
        {
            // The payload is the first two auth-code bytes followed by the file number. AuthCode
            // needs at least two bytes. The file number is written as given.
            Command = eHlxCommands.Message;
            ExpectedResponse = eHlxCommands.MessageResponse;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = filenum;
        }
    }
    #endregion



    #region EnrollingRequest
    /// <summary>
    /// Enrolling configuration request
    /// </summary>
    public sealed class EnrollingRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="authcode"></param>
        /// <param name="type"></param>
        public EnrollingRequestMessage(int netid, byte[] authcode, EnrollmentType type) : base(netid, authcode)
        {
            Command = eHlxCommands.EnrollingRequest;
            ExpectedResponse = eHlxCommands.EnrollingResponse;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The enrollment type is sent as its underlying value, truncated to one byte.
            Data[2] = (byte)type;
        }
    }
    #endregion

    #region EventsLogIndexRequest
    /// <summary>
    /// Events log index request
    /// </summary>
    public sealed class EventsLogIndexRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public EventsLogIndexRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            // The single-argument constructors below send the whole auth code as the payload, not
            // just its first two bytes.
            Command = eHlxCommands.EventsLogIndexRequest;
            ExpectedResponse = eHlxCommands.EventsLogIndexResponse;
            // This assigns the array reference, so Data and AuthCode share one buffer.
            Data = AuthCode;
        }

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public EventsLogIndexRequestMessage(int netid, byte[] authcode, bool pooling) : this(netid, authcode)
        {
            // This runs after the chained constructor, so it overrides whatever Pooling that
            // constructor left.
            Pooling = pooling;
        }
    }
    #endregion

    #region EventsLogRequest
    /// <summary>
    /// Events log request
    /// </summary>
    public sealed class EventsLogRequestMessage : BaseHlxMessage
    {
        #region PROPERTIES
        /// <summary>
        /// Log offset in HLX memory
        /// </summary>
        public byte Offset { get; private set; }
        #endregion

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="offset"></param>
        public EventsLogRequestMessage(int netid, byte[] authcode, byte offset, bool pooling) : base(netid, authcode)
        {
            // Offset is kept as a property and also sent as the third payload byte. Both always
            // hold the same value.
            Command = eHlxCommands.EventsLogRequest;
            ExpectedResponse = eHlxCommands.EventsLogResponse;
            Pooling = pooling;
            Offset = offset;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = offset;
        }
    }
    #endregion

    #region FullAutomationConfigurationRequest
    /// <summary>
    /// Automation configuration request
    /// </summary>
    /// <remarks>composed message</remarks>
    internal sealed class FullAutomationConfigurationRequestMessage : HlxLinkedMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public FullAutomationConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            // The parent only labels the group and carries an empty payload. The three child
            // requests do the work, and the first two differ only in their third argument, 0 and
            // 1.
            Command = eHlxCommands.AutomationConfigurationRequest;
            Data = new byte[0];
            AddMessage(new AutomationConfigurationRequestMessage(netid, authcode, 0));
            AddMessage(new AutomationConfigurationRequestMessage(netid, authcode, 1));
            AddMessage(new AutomationKeyOptionRequestMessage(netid, authcode));
        }
    }
    #endregion

    #region FullCommunicationRequest
    /// <summary>
    /// Communication configuration request
    /// </summary>
    /// <remarks>composed message</remarks>
    internal sealed class FullCommunicationRequestMessage : HlxLinkedMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public FullCommunicationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            // This is a composed request with an empty payload: numbers and codes, then GPRS
            // settings, then global settings.
            Command = eHlxCommands.CommunicationNumbersAndCodesRequest;
            Data = new byte[0];
            AddMessage(new CommunicationNumbersAndCodesRequestMessage(netid,
                                                                      authcode));
            AddMessage(new GPRSSettingsRequestMessage(netid, authcode));
            AddMessage(new GlobalCommunicationSettingsRequestMessage(netid, authcode));
        }
    }
    #endregion

    #region FullEnrollingRequest
    /// <summary>
    /// Enrolling configuration request
    /// </summary>
    /// <remarks>composed message</remarks>
    internal sealed class FullEnrollingRequestMessage : HlxLinkedMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public FullEnrollingRequestMessage(int netid, byte[] authcode, bool isHlx40) : base(netid, authcode)
        {
            // The first three enrollment databases are always requested. The printers database is
            // added only when isHlx40 is true.
            Command = eHlxCommands.EnrollingRequest;
            Data = new byte[0];
            AddMessage(new EnrollingRequestMessage(netid,
                                                   authcode,
                                                   EnrollmentType.EnrollingUsersDB));
            AddMessage(new EnrollingRequestMessage(netid,
                                                   authcode,
                                                   EnrollmentType.EnrolledUsersDB));
            AddMessage(new EnrollingRequestMessage(netid,
                                                   authcode,
                                                   EnrollmentType.EnrollingCardDB));
            //Check if the device is HLX40
            if (isHlx40)
            {
                AddMessage(new EnrollingRequestMessage(netid,
                                                       authcode,
                                                       EnrollmentType.PrintersDB));
            }
        }
    }
    #endregion

    #region FullEventsLogRequest
    /// <summary>
    /// Full events log request. Events amount in packet is fixed to 31. 
    /// Constructor get desired number of events, so the number of required
    /// packets is calculated. Max number of events is fixed to 250.
    /// </summary>
    /// <remarks>composed message</remarks>
    internal sealed class FullEventsLogRequestMessage : HlxLinkedMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="eventsnum">desired number of events. The max value is 250</param>
        public FullEventsLogRequestMessage(int netid, byte[] authcode, int eventsnum, bool pooling):base(netid, authcode)
        {
            Command = eHlxCommands.EventsLogRequest;
            Data = new byte[0];
            Pooling = pooling;

            // Requests above 250 are clamped. A zero or negative count yields no child messages.
            if (eventsnum > 250) eventsnum = 250;
            //"31" events per packet
            var qty = (byte) (eventsnum / 31 + (eventsnum % 31 > 0 ? 1 : 0));
            for (byte i = 0; i < qty; i++)
            {
                
                // The offset passed is the packet index 0..qty-1, not an event count. The maximum
                // of 9 packets fits the byte loop counter.
                AddMessage(new EventsLogRequestMessage(netid,authcode, i, pooling));
            }
        }
    }
    #endregion

    #region GlobalCommunicationSettings
    /// <summary>
    /// Global communication settings request
    /// </summary>
    public sealed class GlobalCommunicationSettingsRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public GlobalCommunicationSettingsRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.GlobalCommunicationSettingsRequest;
            ExpectedResponse = eHlxCommands.GlobalCommunicationSettingsResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region GPRSSettingsRequest
    /// <summary>
    /// GPRS settings request
    /// </summary>
    public sealed class GPRSSettingsRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public GPRSSettingsRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.GPRSSettingsRequest;
            ExpectedResponse = eHlxCommands.GPRSSettingsResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region InstallerCodeRequest
    /// <summary>
    /// Installer code request
    /// </summary>
    public sealed class InstallerCodeRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public InstallerCodeRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.InstallerCodeRequest;
            ExpectedResponse = eHlxCommands.InstallerCodeResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region KeepAliveRequest
    /// <summary>
    /// Keep alive request
    /// </summary>
    public sealed class KeepAliveRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="pooling"></param>
        public KeepAliveRequestMessage(int netid, bool pooling) : base(netid, null)
        {
            // No auth code is passed, so this message never reads AuthCode and sends an empty
            // payload.
            Command = eHlxCommands.KeepAliveRequest;
            ExpectedResponse = eHlxCommands.KeepAliveResponse;
            Pooling = pooling;
            Data = new byte[0];
        }
    }
    #endregion

    #region MaintenanceConfigurationRequest
    /// <summary>
    /// Maintenance configuration request
    /// </summary>
    public sealed class MaintenanceConfigurationRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public MaintenanceConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.MaintenanceConfigurationRequest;
            ExpectedResponse = eHlxCommands.MaintenanceConfigurationResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region MessagesConfigurationRequest
    /// <summary>
    /// Messages configuration request
    /// </summary>
    public sealed class MessagesConfigurationRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public MessagesConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.MessagesConfigurationRequest;
            ExpectedResponse = eHlxCommands.MessagesConfigurationResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region PanelInformationRequester
    /// <summary>
    /// Panel information request
    /// </summary>
    public sealed class PanelInformationRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public PanelInformationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.PanelInformationRequest;
            ExpectedResponse = eHlxCommands.PanelInformationResponse;
            Data = AuthCode;
        }
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public PanelInformationRequestMessage(int netid, byte[] authcode, bool pooling) : this(netid,authcode)
        {
            Pooling = pooling;
        }
    }
    #endregion

    #region SecurityConfiguration
    /// <summary>
    /// Security configuration request
    /// </summary>
    public sealed class SecurityConfigurationRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public SecurityConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.SecurityConfigurationRequest;
            ExpectedResponse = eHlxCommands.SecurityConfigurationResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region SystemStatus69
    /// <summary>
    /// System status download message
    /// </summary>
    /// <remarks>data field set to the given date</remarks>
    public sealed class SystemStatusDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public SystemStatusDownloadMessage(int netid, byte[] authcode, DateTime date)
            : base(netid, authcode)
        {
            Command = eHlxCommands.SystemStatusDownload;
            // The panel is expected to answer with a plain MessageResponse, not a status response.
            ExpectedResponse = eHlxCommands.MessageResponse;
            // The layout is 2 auth-code bytes, minute, hour, 2 bytes of day-of-year with
            // day-of-week, and a 2-digit year.
            Data = new byte[7];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)date.Minute;
            Data[3] = (byte)date.Hour;
            // DayOfYear can reach 366, so it needs 9 bits. This byte holds only the low 8.
            Data[4] = (byte)(date.DayOfYear & 0xFF); //lower byte
            // The low nibble takes bits 8..11 of DayOfYear and the high nibble takes DayOfWeek
            // (Sunday = 0). For example, day 300 (0x12C) on a Friday (5) gives 0x2C in the byte
            // above and 0x01 + 0x50 = 0x51 here.
            Data[5] = (byte)(((date.DayOfYear & 0xF00) >> 8) + ((int)date.DayOfWeek << 4)); //higher 4 bits
            // The year is sent as an offset from 2000, which fits a byte for years 2000..2255.
            // Outside that range the cast keeps only the low 8 bits.
            Data[6] = (byte)(date.Year - 2000);
        }
    }
    #endregion

    #region SystemBypassInformation
    /// <summary>
    /// System bypass information request
    /// </summary>
    public sealed class SystemBypassInfoRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public SystemBypassInfoRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.SystemBypassInfoRequest;
            ExpectedResponse = eHlxCommands.SystemBypassInfoResponse;
            Data = AuthCode;
        }
    }
    #endregion

    #region SystemStatusRequest
    /// <summary>
    /// System status request
    /// </summary>
    public sealed class SystemStatusRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public SystemStatusRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.SystemStatusRequest;
            ExpectedResponse = eHlxCommands.SystemStatus;
            Data = AuthCode;
        }
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public SystemStatusRequestMessage(int netid, byte[] authcode, bool pooling) : this(netid,authcode)
        {
            Pooling = pooling;
        }

        /// <summary>
        /// Special system status request
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="partition">partition number</param>
        public SystemStatusRequestMessage(int netid, byte[] authcode, int partition):base(netid, authcode)
        {
            // This overload does not chain to the two-argument one, so it sets Command and
            // ExpectedResponse itself.
            Command = eHlxCommands.SystemStatusRequest;
            ExpectedResponse = eHlxCommands.SystemStatus;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The partition number is truncated to one byte, so values outside 0..255 wrap.
            Data[2] = (byte) partition;
        }
    }
    #endregion

    #region ZoneInformationRequest
    /// <summary>
    /// Zone information request
    /// </summary>
    public sealed class ZoneInformationRequestMessage : BaseHlxMessage
    {

        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public ZoneInformationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.ZoneInformationRequest;
            ExpectedResponse = eHlxCommands.ZoneInformationResponse;
            Data = AuthCode;
        }
    }
    #endregion
    #endregion
    #endregion

    #region Reset
    #region ResetPanel
    /// <summary>
    /// Panel reset request
    /// </summary>
    public sealed class ResetPanelMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public ResetPanelMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            // No ExpectedResponse is set for a reset.
            Command = eHlxCommands.ResetApplication;
            Data = AuthCode;
        }
    }
    #endregion
    #endregion

    #region Default
    #region RestorePanelToDefaults
    /// <summary>
    /// Restore panel to default message
    /// </summary>
    public sealed class RestorePanelToDefaultsMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public RestorePanelToDefaultsMessage(int netid, byte[] authcode, eHlxDefault defmode) : base(netid, authcode)
        {
            // No ExpectedResponse is set here either.
            Command = eHlxCommands.DefaultPanel;
            Data = new byte[3];
            // This reads the constructor argument rather than the AuthCode property.
            Data[0] = authcode[0];
            Data[1] = authcode[1];
            // The default mode is sent as its underlying value, cast to one byte.
            Data[2] = (byte)defmode;
        }
    }
    #endregion
    #endregion

    #region RSSI
    #region RSSIRequest
    /// <summary>
    /// RSSI request
    /// </summary>
    public sealed class RSSIRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="netid"></param>
        public RSSIRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            Command = eHlxCommands.RSSIRequest;
            ExpectedResponse = eHlxCommands.RSSIResponse;
            Data = AuthCode;
        }
    }
    #endregion
    #endregion

    #region SystemStatusRemote

    #region SystemStatusRemotePcActivation
    /// <summary>
    /// Remote PC manual system command
    /// </summary>
    public sealed class SystemStatusRemotePcActivationMessage : BaseHlxMessage
    {
        /// <summary>
        /// Ctor with all parameters
        /// </summary>
        /// <param name="type"></param>
        /// <param name="zone"></param>
        public SystemStatusRemotePcActivationMessage(int netid, byte[] authcode, eRemoteActivationType type, int zone) : base(netid, authcode)
        {
            // This overload sends 4 bytes. Data[3] carries the zone only for the two zone-based
            // modes and is zero otherwise, since a new array starts zeroed.
            Command = eHlxCommands.SystemStatusRemotePcActivationRequest;
            Data = new byte[4];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)type;
            // Every other activation type ignores the zone argument.
            switch (type)
            {
                case eRemoteActivationType.BypassZoneMode:
                case eRemoteActivationType.ForceArmToZoneMode:
                    Data[3] = (byte)zone;
                    break;
            }
        }

        /// <summary>
        /// This overload sends 6 bytes: the same first four, then the partition number. Data[5] is
        /// left at zero.
        /// </summary>
        public SystemStatusRemotePcActivationMessage(int netid, byte[] authcode, eRemoteActivationType type, int zone, int partnum) : base(netid, authcode)
        {
            Command = eHlxCommands.SystemStatusRemotePcActivationRequest;
            Data = new byte[6];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)type;
            switch (type)
            {
                case eRemoteActivationType.BypassZoneMode:
                case eRemoteActivationType.ForceArmToZoneMode:
                    Data[3] = (byte)zone;
                    break;
            }
            // The partition number is written for every activation type, unlike the zone.
            Data[4] = (byte)partnum;
        }
    }
    #endregion

    #endregion
}
