/*
 * Serializable entity classes hold an HLX panel's configuration and state, and the Parse*Upload
 * methods of AbstractHlxPanelInfo decode payload bytes into them field by field, with HlxCodec
 * doing the length checks and the text, BCD and phone-number decoding. The generic HLXPanelInfo
 * fixes the concrete zone, enrollment, security, delay and miscellaneous types for each panel
 * size. Its abstract properties let the parse code work through base types and cast down only
 * where the 20- and 40-zone layouts differ. Each public parse method calls HlxCodec.Need before it
 * writes any field, so a short payload throws ArgumentException and leaves the entities as they
 * were. The event, link and status classes at the end compare records: HLXACLinkInfo.Matches tests
 * an event against a masked reporter byte, and HlxSystemStatusInfo.GetDifferences names the
 * members that changed between two status reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities.HLX;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    // HLX alarm panels. A panel (HLX20PanelInfo or HLX40PanelInfo, 20 or 40 zones) carries its whole configuration:
    // zones, enrollment, security (general, delays, extended options, auto-arming, sirens), communication (central
    // station, private and pager reporting, GPRS, miscellaneous), automation (PGMs) and messages. Each settings group
    // has the panel's ID as its own ID.
    //
    // Upload frames: the Parse*Upload(data, offset) methods read the payload of a panel's upload frame starting at
    // data[offset]. The payload of each upload is laid out as the Data of the matching download message without its
    // two auth-code bytes (payload[k] = download Data[k + 2]), so a configuration downloaded and uploaded again reads
    // back the same. Uploads that have no download (panel information beyond the format byte, system status) are
    // described at their parse method.

    public enum eHLXPanelType : byte
    {
        /// <summary>
        /// Each value equals the panel's zone count, so ZoneNumber only casts it, and that count
        /// sizes the zone array and the PGM zone tables.
        /// </summary>
        HLX_20 = 20,
        HLX_40 = 40,
    }

    /// <summary>Which of the panel's two private reporting groups.</summary>
    public enum eHlxReportingType : byte
    {
        Private = 0,
        Pager = 1,
    }

    /// <summary>Event code of an HLX log record (the first byte of the record).</summary>
    public enum eHlxEventType : byte
    {
        None = 0,
    }

    /// <summary>What a client asks the server to request from or download to an HLX panel.</summary>
    public enum eHlxActions
    {
        SystemStatus = 0,
        PanelInformation = 1,
        ZoneInformation = 2,
        Enrolling = 3,
        SecurityConfiguration = 4,
        Communication = 5,
        Automation = 6,
        MessagesConfiguration = 7,
    }

    public enum eBaudrateSearchStatus
    {
        InProgress = 0,
        Success = 1,
        Failed = 2,
    }

    /// <summary>What an HLX event link acts on.</summary>
    public enum eHLXACLinkDestinationType : byte
    {
        ServerRemoteRelay = 0,
        ServerVitrax = 1,
        ServerRemoteAcRelay = 2,
    }

    // shared: owned by events, system messages, reports and alarms
    public enum eCameraPopupOption : byte
    {
        /// <summary>
        /// Each option has two names with one value, so a stored 0 or 1 reads back the same under
        /// either name, though ToString may return either name.
        /// </summary>
        Snapshots = 0, ePopupOption_CameraSnapshot = Snapshots,
        Recording = 1, ePopupOption_VitraxLiveView = Recording,
    }

    /// <summary>Array helpers the engine uses on the panel's zone and auto-arming arrays.</summary>
    public static class HlxArrayExtensions
    {
        /// <summary>Copies the values into the array, as far as both reach.</summary>
        public static void SetValues<T>(this T[] target, T[] values)
        {
            // A null on either side does nothing; only the shorter length is copied, so 7 values
            // into a 4-element array copy the first 4, and 2 values into it leave elements 2 and 3
            // as they were.
            if (target == null || values == null) return;
            Array.Copy(values, target, Math.Min(target.Length, values.Length));
        }
    }

    [Serializable]
    public abstract class HlxInfo : BaseEntityInfo
    {
        /// <summary>Swaps the two nibbles of a byte, as the HLX panels store BCD digits and ids.</summary>
        public static byte FlipNibbels(byte b)
        {
            // Worked: 0x12 shifted left is 0x120 and shifted right is 0x01; the OR gives 0x121,
            // and the cast to byte keeps 0x21.
            return (byte)((b << 4) | (b >> 4));
        }
    }

    [Serializable]
    public abstract class AbstractHlxPanelInfo : HlxInfo, IStatusInfo
    {
        /// <summary>Baud rates the baud-rate search tries, in order.</summary>
        public static readonly int[] BAUDRATES = { 9600, 14400, 19200, 38400, 57600, 115200 };

        /// <summary>Lowest panel database version the server talks to (0 = not read yet).</summary>
        public const double MIN_DB_VERSION = 1.0;

        /// <summary>
        /// Set once by the constructor; ZoneNumber and every zone-dependent size below are derived
        /// from it.
        /// </summary>
        public eHLXPanelType eHLXPanelType;
        public bool bEnabled = true;
        public bool bPooling = true;
        public byte wStatus;
        public eHlxNetworkType wType;
        /// <summary>
        /// Four address bytes; IPAddress joins them with dots.
        /// </summary>
        public byte[] wIp = { 127, 0, 0, 1 };
        public int iPort;
        /// <summary>
        /// The default is the first entry of BAUDRATES.
        /// </summary>
        public int iSpeed = 9600;
        /// <summary>
        /// Stays 0 until ParsePanelInfoUpload fills it, so IsVersionValid is false for a panel
        /// whose information has not been read.
        /// </summary>
        public double fDBVersion;
        public string tFWVersion = "";
        /// <summary>
        /// The two auth-code bytes that lead a download message's Data; uploads come without them.
        /// </summary>
        public byte[] AuthCode = { 0, 0 };
        public string tInstallerCodeOld = "0000";
        /// <summary>
        /// Four BCD digits as ParseInstallerCodeUpload decodes them.
        /// </summary>
        public string tInstallerCode = "0000";
        public eTimeFormat eTimeFormat;
        public eDateFormat eDateFormat;
        public string tOwnerName = "";
        public string tOwnerAddress = "";
        public string tOwnerPhone = "";
        public string tOwnerMobile = "";
        /// <summary>
        /// Sized by the zone count, so each PGM gets one zone entry per zone of the panel.
        /// </summary>
        public HlxAutomationSettingsInfo autoSettingsInfo;
        public HlxMessageInfo messageInfo;

        protected AbstractHlxPanelInfo(eHLXPanelType type)
        {
            // Must come before the next line: ZoneNumber reads this field, and with the default 0
            // the PGM zone tables would be created with no entries.
            eHLXPanelType = type;
            autoSettingsInfo = new HlxAutomationSettingsInfo(ZoneNumber);
            messageInfo = new HlxMessageInfo();
        }

        /// <summary>Number of zones: 20 or 40.</summary>
        public int ZoneNumber
        {
            // 20 for HLX_20 and 40 for HLX_40.
            get { return (int)eHLXPanelType; }
        }

        /// <summary>Whether the panel's database version is known and supported.</summary>
        public bool IsVersionValid
        {
            // Worked: version bytes 1 and 0 give 1.0, which passes; 0 and 9 give 0.9, which does
            // not; an unread 0 never passes.
            get { return fDBVersion >= MIN_DB_VERSION; }
        }

        /// <summary>
        /// Base-typed views of the typed fields of HLXPanelInfo, so the parse methods can read and
        /// write either panel size through one code path.
        /// </summary>
        public abstract HlxZoneInfo[] Zones { get; set; }
        public abstract HlxEnrollmentInfo Enrollment { get; set; }
        public abstract AbstractHlxSecurityInfo Security { get; set; }
        public abstract AbstractHlxCommunicationInfo Communication { get; set; }

        public string IPAddress()
        {
            return wIp == null ? "" : string.Join(".", wIp.Select(b => b.ToString()).ToArray());
        }

        // IStatusInfo for HlxNetwork's base: wStatus and bEnabled stay fields (columns of HlxPanel), so they raise no events.
        byte IStatusInfo.wStatus { get { return wStatus; } set { wStatus = value; } }
        bool IStatusInfo.bEnabled { get { return bEnabled; } set { bEnabled = value; } }
        /// <summary>
        /// Handlers added through IStatusInfo are discarded, so subscribers through this interface
        /// are never called.
        /// </summary>
        event EventHandler<EntityStatusChangedEventArgs> IStatusInfo.StatusChanged { add { } remove { } }
        event EventHandler<EventArgs> IStatusInfo.EnabledChanged { add { } remove { } }

        /// <summary>A deep copy: the network parses uploads into the copy, not into the panel it works with.</summary>
        public object Clone()
        {
            // BinaryFormatter walks the whole object graph, so every type a panel reaches must be
            // [Serializable]; one field of a type without it makes Serialize throw. The result is
            // typed object and the caller casts it.
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, this);
                // Rewinds the stream; Deserialize reads from the current position, which after
                // Serialize is the end.
                ms.Position = 0;
                return bf.Deserialize(ms);
            }
        }

        /// <summary>Text of a negative answer of the panel, for the system message.</summary>
        public string HlxAcknowledgeResponse(eHlxAcknowledgeResponse ack)
        {
            // The enum value is turned into its name by the string concatenation; Success gives
            // the fixed text instead.
            return ack == eHlxAcknowledgeResponse.Success ? "Success" : "Panel " + tDesc + " answered " + ack;
        }

        #region uploads

        /// <summary>
        /// Panel information: [0] time/date format as PanelInformationDownloadMessage writes it (bit 0 time format, bits 1+
        /// date format), [1] number of zones (20 or 40), [2] database version major, [3] database version tenths,
        /// [4..19] firmware version (ASCII, 0-padded). False when the panel is of the other type.
        /// </summary>
        public bool ParsePanelInfoUpload(byte[] data, int offset)
        {
            // Four single bytes plus the 16-byte firmware text.
            HlxCodec.Need(data, offset, 20);
            // Checked before any write, so an upload from a panel of the other size changes none
            // of this panel's fields.
            if (data[offset + 1] != ZoneNumber) return false;
            // Worked: a first byte of 0x05 gives time format 1 (bit 0) and date format 2 (0x05 >>
            // 1).
            eTimeFormat = (eTimeFormat)(data[offset] & 0x01);
            eDateFormat = (eDateFormat)(data[offset] >> 1);
            // The two version bytes are whole number and tenths: 2 and 3 give 2.3.
            fDBVersion = data[offset + 2] + data[offset + 3] / 10.0;
            tFWVersion = HlxCodec.Text(data, offset + 4, 16);
            return true;
        }

        /// <summary>Installer code: as InstallerCodeDownloadMessage (old code, new code); the panel's code is the new one.</summary>
        public void ParseInstallerCodeUpload(byte[] data, int offset)
        {
            HlxCodec.Need(data, offset, 4);
            // Bytes 0-1 hold the old code and 2-3 the new one, four digits low nibble first; only
            // the new one is decoded.
            tInstallerCode = HlxCodec.Bcd(data, offset + 2, 4, false);
            // Both fields end up equal, so the old code kept matches the one the panel now holds.
            tInstallerCodeOld = tInstallerCode;
        }

        /// <summary>Zones: as ZoneInformationDownloadMessage (3 bytes a zone for 20 zones; 2 bytes a zone and 3 tables for 40).</summary>
        public void ParseZoneInformationUpload(byte[] data, int offset)
        {
            HlxZoneInfo[] zones = Zones;
            // ZoneInfo's runtime array type tells the layout; 0xC8 is 200 bytes: 40 two-byte
            // entries (80) and three tables of 40 at 0x50, 0x78 and 0xA0.
            HlxCodec.Need(data, offset, zones is HlxZone40Info[] ? 0xC8 : zones.Length * 3);
            for (int i = 0; i < zones.Length; i++)
            {
                var z40 = zones[i] as HlxZone40Info;
                if (z40 != null)
                {
                    // 40-zone layout: a type byte and a trouble byte per zone, zone i at 2*i.
                    byte b = data[offset + 2 * i], t = data[offset + 2 * i + 1];
                    // Worked: b = 0xA3 gives chime 5 (top three bits), activity off (bit 4 clear)
                    // and zone type 3 (low nibble).
                    z40.eChimeType = (eChimeType)(b >> 5);
                    z40.bActivity = (b & 0x10) != 0;
                    z40.eZoneType = (eZoneType)(b & 0x0F);
                    z40.bAbortWindow = (t & 0x10) != 0;
                    z40.wSwingerTrips = (byte)(t & 0x0F);
                    // Description, cross zone and cross time sit in separate 40-byte tables,
                    // indexed by zone.
                    z40.eZoneDesc = (eZoneDesc)data[offset + 0x50 + i];
                    z40.wCrossZone = data[offset + 0x78 + i];
                    z40.wCrossTime = data[offset + 0xA0 + i];
                }
                else
                {
                    // On a 20-zone panel every entry is an HlxZone20Info, so this cast holds for
                    // arrays the constructor built.
                    var z20 = (HlxZone20Info)zones[i];
                    // 20-zone layout: three bytes per zone (type, partitions, description), zone i
                    // at 3*i.
                    byte b = data[offset + 3 * i], p = data[offset + 3 * i + 1];
                    // Worked: b = 0x65 gives chime 1 (top two bits), activity on (0x20) and zone
                    // type 5 (low five bits).
                    z20.eChimeType = (eChimeType)(b >> 6);
                    z20.bActivity = (b & 0x20) != 0;
                    z20.eZoneType = (eZoneType)(b & 0x1F);
                    // Bits 0-3 are partitions 1-4: p = 0x15 sets partitions 1 and 3 and, through
                    // 0x10, the common flag; the camera flag (0x20) stays off.
                    for (int k = 0; k < z20.bPartition.Length; k++) z20.bPartition[k] = (p & (1 << k)) != 0;
                    z20.bCamera = (p & 0x20) != 0;
                    z20.bCommon = (p & 0x10) != 0;
                    z20.eZoneDesc = (eZoneDesc)data[offset + 3 * i + 2];
                }
            }
        }

        /// <summary>Security: as SecurityInfoDownloadMessage for the panel's type (0x37 bytes for 20 zones, 0x36 for 40).</summary>
        public void ParseSecurityUpload(byte[] data, int offset)
        {
            AbstractHlxSecurityInfo s = Security;
            HlxGeneralSecurityInfo g = s.General;
            var g20 = g as HlxGeneralSecurity20Info;
            bool is20 = g20 != null;
            // 0x37 bytes for 20 zones (language at index 0x36) and 0x36 for 40 (language at 0x35),
            // as the offsets below add up.
            HlxCodec.Need(data, offset, is20 ? 0x37 : 0x36);
            // b0 and b1 mix general-security and siren bits; b2 differs between the two layouts
            // and is read in the branches below.
            byte b0 = data[offset], b1 = data[offset + 1], b2 = data[offset + 2];
            g.ePanicButton = (ePanicButton)(b0 & 0x03);
            s.sirens.eSirenMode = (eSirenMode)((b0 >> 2) & 0x01);
            s.sirens.eSirenRelay = (eSirenRelay)((b0 >> 3) & 0x01);
            s.sirens.bInternalSiren = (b0 & 0x10) != 0;
            g.bQuickArm = (b0 & 0x40) != 0;
            g.eBacklightTime = (eBacklightTime)(b0 >> 7);
            g.eBypassOption = (eBypassOption)(b1 & 0x03);
            s.sirens.bWiredSiren = (b1 & 0x04) != 0;
            g.bHideDisplay = (b1 & 0x08) != 0;
            g.bKeyBeeps = (b1 & 0x10) != 0;
            g.bInstantArm = (b1 & 0x20) != 0;
            HlxExtendedOptionInfo x = s.ExtendedOption;
            // Bytes 3 and 4 carry the extended-option flags; only the bits read here are decoded.
            byte e0 = data[offset + 3], e1 = data[offset + 4];
            x.bLowBattery = (e0 & 0x01) != 0;
            x.bPowerFail = (e0 & 0x02) != 0;
            x.bTamper = (e0 & 0x04) != 0;
            x.bSupervision = (e0 & 0x08) != 0;
            x.bDialerFail = (e0 & 0x10) != 0;
            x.bLineFail = (e0 & 0x20) != 0;
            x.bPanic = (e0 & 0x40) != 0;
            x.bAccessMemory = (e0 & 0x80) != 0;
            x.bAccessSystemStatus = (e1 & 0x01) != 0;
            x.bAccessArmInstant = (e1 & 0x02) != 0;
            x.bStandardCEN = (e1 & 0x80) != 0;
            // 5 for 20 zones; 7 for 40, whose recent-close and swinger-shutdown times take bytes 5
            // and 6.
            int p; // start of the annunciation byte
            if (is20)
            {
                // Bit 5 of b0 is the wire sounder on a 20-zone panel and the panel tamper on a
                // 40-zone one.
                g20.bWireSounder = (b0 & 0x20) != 0;
                g.eTroubleBeeps = (eTroubleBeeps)(b2 & 0x03);
                g20.bMedicalAlert = (b2 & 0x04) != 0;
                g20.bFireAlert = (b2 & 0x08) != 0;
                // The high nibble is the number of partitions: b2 = 0x4D gives 4 partitions,
                // trouble beeps 1, medical alert on, fire alert on.
                g20.iPartitionNumber = b2 >> 4;
                p = 5;
            }
            else
            {
                g.bPanelTamper = (b0 & 0x20) != 0;
                // On 40 zones the trouble-beep value takes seven bits and bit 7 is the CPO1 flag.
                g.eTroubleBeeps = (eTroubleBeeps)(b2 & 0x7F);
                g.bStandardCPO1 = (b2 & 0x80) != 0;
                g.wRecentCloseTime = data[offset + 5];
                g.wSwingerShutdownTime = data[offset + 6];
                p = 7;
            }
            byte a = data[offset + p];
            g.bAbortAnnunciation = (a & 0x01) != 0;
            g.bCancelAnnunciation = (a & 0x02) != 0;
            g.bFireVerification = (a & 0x04) != 0;
            g.bSilentExitEntry = (a & 0x08) != 0;
            g.bRestartExit = (a & 0x10) != 0;
            g.bUnvacatedPremises = (a & 0x20) != 0;
            g.bSQUAWKbuzzer = (a & 0x40) != 0;
            g.bSQUAWKsiren = (a & 0x80) != 0;
            x.iEventFilterCount = data[offset + p + 1];
            byte st = data[offset + p + 2];
            if (is20)
            {
                // the 20-zone download adds both into one byte: supervision time in bits 0-1, jamming in bits 2-3
                g.eSupervisionTime = (eSupervisionTime)(st & 0x03);
                g.eJammingDetection = (eJammingDetection)(st & 0x0C);
            }
            else
            {
                // On 40 zones the byte splits into nibbles: 0x23 gives supervision 3 and jamming
                // 2.
                g.eSupervisionTime = (eSupervisionTime)(st & 0x0F);
                g.eJammingDetection = (eJammingDetection)(st >> 4);
            }
            g.eNoActivityTimer = (eNoActivityTimer)data[offset + p + 3];
            HlxDelaysInfo d = s.Delays;
            d.wExitDelay = data[offset + p + 4];
            // The entry delays follow at q; their length differs by panel size, so every later
            // offset is taken from q.
            int q = p + 5; // after the exit delay
            var d20 = d as HlxDelays20Info;
            if (d20 != null)
            {
                // Four entry delays on 20 zones (q advances by 4), one on 40 (q advances by 1).
                for (int i = 0; i < d20.arrEntryDelay.Length; i++) d20.arrEntryDelay[i] = data[offset + q + i];
                q += 4;
            }
            else
            {
                ((HlxDelays40Info)d).wEntryDelay = data[offset + q];
                q += 1;
            }
            s.sirens.iSirenMinutes = data[offset + q];
            g.iAlarmCancelMinutes = data[offset + q + 1];
            g.iAlarmAbortSeconds = data[offset + q + 2];
            byte c0 = data[offset + q + 3], c1 = data[offset + q + 4];
            if (is20)
            {
                // A plain 16-bit number, high byte first: 0x12, 0x34 gives 4660.
                g20.iDuressCode = (c0 << 8) | c1;
            }
            else
            {
                // Four BCD digits low nibble first: 0x21, 0x43 gives "1234"; 0xFF 0xFF marks no
                // code and gives an empty string.
                g.tDuressCode = c0 == 0xFF && c1 == 0xFF ? "" : HlxCodec.Bcd(data, offset + q + 3, 4, false);
            }
            // The auto-arming entries follow, five bytes each: mode, minute, hour and a 16-bit
            // duration, high byte first.
            int j = offset + q + 5;
            for (int i = 0; i < s.autoArming.Length; i++, j += 5)
            {
                HlxAutoArmingInfo aa = s.autoArming[i];
                aa.eArmMode = (eArmMode)data[j];
                // Only hour and minute are kept on DateTime.MinValue; out-of-range bytes wrap, so
                // hour 25 reads as 01.
                aa.dtArmTime = DateTime.MinValue.AddHours(data[j + 2] % 24).AddMinutes(data[j + 1] % 60);
                aa.iArmDuration = (data[j + 3] << 8) | data[j + 4];
            }
            // The language byte comes after 35 bytes of auto-arming, 7 entries of 5, whatever the
            // array length above.
            g.eLanguage = (eLanguage)data[offset + q + 5 + 35];
        }

        /// <summary>Messages: as MessagesConfigurationDownloadMessage (mute flags, house name, 5 custom descriptions of 16 characters).</summary>
        public void ParseMessageUpload(byte[] data, int offset)
        {
            // 97 bytes: one flag byte, the 16-byte house name and five 16-byte descriptions.
            HlxCodec.Need(data, offset, 97);
            // A panel whose messageInfo is null gets a new one here, so the upload always has a
            // target.
            HlxMessageInfo m = messageInfo ?? (messageInfo = new HlxMessageInfo());
            m.bPanelKeypadMute = (data[offset] & 0x01) != 0;
            m.bVoiceMute = (data[offset] & 0x02) != 0;
            // Text drops trailing NUL and blank bytes, so a short name comes back without its
            // padding.
            m.HouseName = HlxCodec.Text(data, offset + 1, 16);
            for (int i = 0; i < m.CustomDescription.Length; i++)
            {
                m.CustomDescription[i] = HlxCodec.Text(data, offset + 17 + i * 16, 16);
            }
        }

        /// <summary>GPRS settings: as GPRSSettingsDownloadMessage.</summary>
        public void ParseGPRSSettingsUpload(byte[] data, int offset)
        {
            // Three 16-byte texts at 0x00, 0x10 and 0x20, the IP at 0x30 and two 2-byte ports:
            // 0x38 bytes.
            HlxCodec.Need(data, offset, 0x38);
            HlxGprsInfo g = Communication.GPRSSettings;
            g.tAPN = HlxCodec.Text(data, offset, 16);
            g.tUserName = HlxCodec.Text(data, offset + 0x10, 16);
            g.tPassword = HlxCodec.Text(data, offset + 0x20, 16);
            // A new four-byte array, so the settings do not share the upload buffer.
            g.wIp = data.Skip(offset + 0x30).Take(4).ToArray();
            // High byte first: 0x1F, 0x90 gives 8080.
            g.iServerPort = (data[offset + 0x34] << 8) | data[offset + 0x35];
            g.iListenPort = (data[offset + 0x36] << 8) | data[offset + 0x37];
        }

        /// <summary>Global communication settings: as GlobalCommunicationSettingsDownloadMessage.</summary>
        public void ParseGlobalCommunicationSettingsUpload(byte[] data, int offset)
        {
            HlxCodec.Need(data, offset, 0x1D);
            AbstractHlxCommunicationInfo c = Communication;
            HlxCentralStationInfo cs = c.CentralStation;
            // Bytes 0-3 are the private and pager reporting options, two bytes each; 4-7 are the
            // primary and secondary station flags.
            ReadReporting(c.PrivateReporting, data[offset], data[offset + 1]);
            ReadReporting(c.PagerReporting, data[offset + 2], data[offset + 3]);
            ReadStation(cs.CSPrimary, data[offset + 4], data[offset + 5]);
            ReadStation(cs.CSSecondary, data[offset + 6], data[offset + 7]);
            // Byte 8 is the private reporting's dialing attempts and byte 9 the central station's.
            c.PrivateReporting.wDailingAttempts = data[offset + 8];
            cs.wDialingAttempts = data[offset + 9];
            c.eVoiceTimeout = (eVoiceTimeout)data[offset + 0x0B];
            c.bTwoWayVoice = (data[offset + 0x0C] & 0x01) != 0;
            HlxMiscellaneousInfo misc = c.MiscellaneousInfo;
            misc.wNumberOfRings = data[offset + 0x0D];
            c.eDialingMethod = (eDialingMethod)data[offset + 0x0E];
            cs.eCSConnection = (eCSConnection)data[offset + 0x0F];
            cs.eProtocol = (eProtocol)data[offset + 0x11];
            byte w = data[offset + 0x12];
            var m40 = misc as HlxMiscellaneous40Info;
            // Bit 0 is decoded only on a 40-zone panel, whose miscellaneous settings carry the
            // two-way mode; bits 1 and 2 are the stations' call-wait-cancel flags.
            if (m40 != null) m40.eTwoWayMode = (w & 0x01) != 0 ? eTwoWayMode.eMode1 : eTwoWayMode.eMode0;
            cs.CSPrimary.bBitmapCallWaitCancel = (w & 0x02) != 0;
            cs.CSSecondary.bBitmapCallWaitCancel = (w & 0x04) != 0;
            cs.wACFailMinutes = data[offset + 0x13];
            misc.bFaxDefeat = (data[offset + 0x14] & 0x01) != 0;
            cs.wDaysLineTest = data[offset + 0x15];
            // Byte 0x17 is the hour and 0x16 the minute, both wrapped into range: 0x19 and 0x3C
            // give 01:00.
            cs.dtLineTest = new TimeSpan(data[offset + 0x17] % 24, data[offset + 0x16] % 60, 0);
            misc.eCountryRegion = (eCountryRegion)data[offset + 0x1A];
            byte l = data[offset + 0x1B];
            // One link-type bit each: bit 0 private reporting, bit 1 primary station, bit 2
            // secondary station.
            c.PrivateReporting.eLinkType = (eLinkType)(l & 0x01);
            cs.CSPrimary.eLinkType = (eLinkType)((l >> 1) & 0x01);
            cs.CSSecondary.eLinkType = (eLinkType)((l >> 2) & 0x01);
        }

        /// <summary>
        /// Four 2-bit options in b0 (alarms, troubles, alerts, bypass), then arm/disarm in the low
        /// two bits of b1 and restore in the rest.
        /// </summary>
        private static void ReadReporting(HlxPrivateReportingInfo r, byte b0, byte b1)
        {
            r.eAlarms = (eAlarms)(b0 & 0x03);
            r.eTroubles = (eTroubles)((b0 >> 2) & 0x03);
            r.eAlerts = (eAlerts)((b0 >> 4) & 0x03);
            r.eBypass = (eBypass)(b0 >> 6);
            r.eArmDisarm = (eArmDisarm)(b1 & 0x03);
            r.eRestore = (eRestore)(b1 >> 2);
        }

        /// <summary>
        /// Only the low bit of each 2-bit position is read: bits 0, 2, 4 and 6 of b0, bits 0 and 2
        /// of b1.
        /// </summary>
        private static void ReadStation(HlxCSInfo cs, byte b0, byte b1)
        {
            cs.bAlarms = (b0 & 0x01) != 0;
            cs.bTroubles = (b0 & 0x04) != 0;
            cs.bAlerts = (b0 & 0x10) != 0;
            cs.bBypass = (b0 & 0x40) != 0;
            cs.bArmDisarm = (b1 & 0x01) != 0;
            cs.bRestore = (b1 & 0x04) != 0;
        }

        /// <summary>Communication numbers and codes: as CommunicationNumbersAndCodesDownloadMessage (phone digits as flipped nibbles, F = end).</summary>
        public void ParseCommunicationsUpload(byte[] data, int offset)
        {
            HlxCodec.Need(data, offset, 79);
            AbstractHlxCommunicationInfo c = Communication;
            HlxCentralStationInfo cs = c.CentralStation;
            // Three private-reporting numbers, 8 bytes each, at offsets 8, 16 and 24 (i << 3).
            for (int i = 0; i < 3; i++)
            {
                c.PrivateReporting.arrPhoneNumber[i] = HlxCodec.Phone(data, offset + 8 + (i << 3), 8);
            }
            // The station numbers and the panel's own number follow at 40, 48 and 56, also 8 bytes
            // each.
            cs.CSPrimary.tPhoneNumber = HlxCodec.Phone(data, offset + 40, 8);
            cs.CSSecondary.tPhoneNumber = HlxCodec.Phone(data, offset + 48, 8);
            c.tPanelPhone = HlxCodec.Phone(data, offset + 56, 8);
            // Three bytes hold up to six digits; an F nibble ends the code earlier.
            cs.CSPrimary.tAccountCode = HlxCodec.Phone(data, offset + 67, 3);
            cs.CSSecondary.tAccountCode = HlxCodec.Phone(data, offset + 70, 3);
            cs.CSPrimary.iAcknowlegeTimeout = data[offset + 73];
            // The signal gain is low byte first, unlike the GPRS ports: 0x10, 0x02 gives 528.
            cs.CSPrimary.iSignalGain = data[offset + 74] | (data[offset + 75] << 8);
            cs.CSSecondary.iAcknowlegeTimeout = data[offset + 76];
            cs.CSSecondary.iSignalGain = data[offset + 77] | (data[offset + 78] << 8);
        }

        /// <summary>Enrolling: as EnrollingDownloadMessage; [0] is the enrollment type, which says which part follows.</summary>
        public void ParseEnrollingUpload(byte[] data, int offset)
        {
            // 101 bytes: the type byte and 100 data bytes, 20 slots of 5.
            HlxCodec.Need(data, offset, 101);
            HlxEnrollmentInfo e = Enrollment;
            // A type not named below changes nothing.
            switch ((EnrollmentType)data[offset])
            {
                case EnrollmentType.Keyfob:
                    // Detectors 1-20, one 5-byte slot each: a 2-byte id and a type byte, the rest
                    // unused here.
                    for (int i = 0; i < 20 && i < e.Detectors.Length; i++) ReadDetector(e.Detectors[i], data, offset + 1 + 5 * i);
                    break;
                // On a 20-zone panel Detectors has 20 entries, so the loop below reads nothing and
                // only bDetectorState changes; on 40 it fills indexes 20 to 38.
                case EnrollmentType.RemoteSensors:
                    // the detector state is written over the last detector's bytes [96..98] and [99]: that detector does not come back
                    for (int i = 0; i + 20 < e.Detectors.Length && i < 19; i++) ReadDetector(e.Detectors[i + 20], data, offset + 1 + 5 * i);
                    // A 0x00 byte means the state is on; any other value turns it off.
                    e.bDetectorState = data[offset + 99] == 0x00;
                    break;
                case EnrollmentType.Accessories:
                    // Each group starts 20 bytes after the last, four 5-byte slots per group.
                    ReadIds(e.WireSirens, data, offset + 1);
                    ReadIds(e.RemoteKeypad, data, offset + 21);
                    ReadIds(e.Repeaters, data, offset + 41);
                    // Remote controls have 8 entries, so this group runs from 61 to byte 100.
                    ReadIds(e.RemoteControls, data, offset + 61);
                    break;
                case EnrollmentType.Customization:
                    // Each remote control's five button settings take one 5-byte slot from offset
                    // 41.
                    for (int i = 0; i < e.RemoteControls.Length; i++)
                    {
                        int n = offset + 41 + 5 * i;
                        HlxRFIDInfo r = e.RemoteControls[i];
                        r.ePanicButton = (ePanicButton)data[n];
                        r.eOnButton = (eOnButton)data[n + 1];
                        r.eOffButton = (eOffButton)data[n + 2];
                        r.eHomeButton = (eHomeButton)data[n + 3];
                        r.eStatusButton = (eStatusButton)data[n + 4];
                    }
                    break;
            }
        }

        private static int ReadId(byte[] data, int n)
        {
            // An all-0xFF slot means nothing is enrolled (-1); otherwise each byte is
            // nibble-flipped and joined high byte first: 0x21, 0x43 gives 0x1234.
            return data[n] == 0xFF && data[n + 1] == 0xFF ? -1 : (FlipNibbels(data[n]) << 8) | FlipNibbels(data[n + 1]);
        }

        private static void ReadDetector(HlxDetectorInfo d, byte[] data, int n)
        {
            d.iRFID = ReadId(data, n);
            // The type byte is stored nibble-swapped too.
            d.eDetectorType = (eDetectorType)FlipNibbels(data[n + 2]);
        }

        private static void ReadIds(HlxRFIDInfo[] infos, byte[] data, int n)
        {
            // One 5-byte slot per entry; only the 2-byte id is read.
            for (int i = 0; i < infos.Length; i++) infos[i].iRFID = ReadId(data, n + 5 * i);
        }

        /// <summary>One PGM: as AutomationConfigurationDownloadMessage; [0] is the PGM number.</summary>
        public void ParseAutomationConfigurationUpload(byte[] data, int offset)
        {
            // 58 bytes: PGM number, nine single settings, 8 remote-control bytes at 10 and 40 zone
            // bytes at 18.
            HlxCodec.Need(data, offset, 58);
            // A null automation object is recreated, sized by the panel's zone count.
            HlxAutomationSettingsInfo a = autoSettingsInfo ?? (autoSettingsInfo = new HlxAutomationSettingsInfo(ZoneNumber));
            int id = data[offset];
            // A PGM number past the panel's two outputs is ignored without error.
            if (id >= a.PGM.Length) return;
            HlxPGMInfo p = a.PGM[id];
            p.iPulseTime = data[offset + 1];
            p.eArmAway = (eArmAway)data[offset + 2];
            p.eArmHome = (eArmHome)data[offset + 3];
            p.eDisarm = (eDisarm)data[offset + 4];
            p.bAlarm = data[offset + 5] != 0;
            p.ePanic = (ePanic)data[offset + 6];
            p.eTrouble = (eTrouble)data[offset + 7];
            p.bAcLoss = data[offset + 8] != 0;
            p.wExitEntryAnnunciation = data[offset + 9];
            for (int i = 0; i < p.eRemoteControl.Length && i < 8; i++) p.eRemoteControl[i] = (eRemoteControl)data[offset + 10 + i];
            // Reads as many zone bytes as the table holds, at most 40; a 20-zone panel leaves
            // bytes 38-57 unread.
            for (int i = 0; i < p.eZone.Length && i < 40; i++) p.eZone[i] = (eZone)data[offset + 18 + i];
        }

        /// <summary>Key option: as AutomationKeyOptionDownloadMessage.</summary>
        public void ParseAutomationKeyOptionUpload(byte[] data, int offset)
        {
            HlxCodec.Need(data, offset, 1);
            HlxAutomationSettingsInfo a = autoSettingsInfo ?? (autoSettingsInfo = new HlxAutomationSettingsInfo(ZoneNumber));
            // Any nonzero byte turns the option on.
            a.bPanelKeypadPGM = data[offset] != 0;
        }

        /// <summary>
        /// System status: [0..4] the panel's clock as SystemStatusDownloadMessage writes it (minute, hour, day of the year low
        /// byte, high nibble + day of the week, year - 2000), then 2 status bytes for each of 4 partitions with the bits of
        /// the keep-alive status. PanelTime is DateTime.MinValue when the clock is not valid.
        /// </summary>
        public HlxSystemStatusInfo ParseSystemStatusUpload(byte[] data, int offset)
        {
            HlxCodec.Need(data, offset, 13);
            // A new status object, not stored on the panel; it only takes the panel's ID and
            // description.
            var s = new HlxSystemStatusInfo { ID = ID, tDesc = tDesc };
            // The day of the year is 12 bits: the low byte plus the low nibble of byte 3 as bits
            // 8-11, so 0x2C and 0x01 give 300; the high nibble is not used.
            int min = data[offset], hour = data[offset + 1], doy = data[offset + 2] | ((data[offset + 3] & 0x0F) << 8);
            int year = 2000 + data[offset + 4];
            // Day-of-year 1 is the year's first day; 366 passes only in a leap year, and 0 or
            // anything later falls to DateTime.MinValue.
            s.PanelTime = min < 60 && hour < 24 && doy >= 1 && doy <= (DateTime.IsLeapYear(year) ? 366 : 365)
                ? new DateTime(year, 1, 1, hour, min, 0).AddDays(doy - 1)
                : DateTime.MinValue;
            for (int i = 0; i < s.Partitions.Length; i++)
            {
                // Two status bytes per partition from byte 5: partition i uses bytes 5+2i and
                // 6+2i, so the four end at byte 12.
                s.Partitions[i] = HlxKeepAliveStatusInfo.FromBytes(data[offset + 5 + 2 * i], data[offset + 6 + 2 * i]);
            }
            return s;
        }

        #endregion
    }

    /// <summary>A panel of one type: the generic parts typed for its zones, enrollment, security and communication.</summary>
    [Serializable]
    public abstract class HLXPanelInfo<TZone, TEnrollment, TSecurity, TDelays, TGeneral, TMisc> : AbstractHlxPanelInfo
        where TZone : HlxZoneInfo, new()
        where TEnrollment : HlxEnrollmentInfo, new()
        where TSecurity : HlxSecurityInfo<TDelays, TGeneral>, new()
        where TDelays : HlxDelaysInfo, new()
        where TGeneral : HlxGeneralSecurityInfo, new()
        where TMisc : HlxMiscellaneousInfo, new()
    {
        public TZone[] ZoneInfo;
        public TEnrollment enrollmentInfo;
        public TSecurity securityInfo;
        public HlxCommunicationInfo<TMisc> commInfo;

        protected HLXPanelInfo(eHLXPanelType type) : base(type)
        {
            // Zones are numbered 1 to ZoneNumber; the base constructor has already set the type,
            // so ZoneNumber is valid here.
            ZoneInfo = Enumerable.Range(1, ZoneNumber).Select(n => new TZone { iNumber = n }).ToArray();
            enrollmentInfo = new TEnrollment();
            securityInfo = new TSecurity();
            commInfo = new HlxCommunicationInfo<TMisc>();
        }

        public override HlxZoneInfo[] Zones
        {
            get { return ZoneInfo; }
            // Each element is cast to the panel's zone type, so zones of the other panel size
            // throw InvalidCastException; null clears the zones.
            set { ZoneInfo = value == null ? null : value.Cast<TZone>().ToArray(); }
        }

        public override HlxEnrollmentInfo Enrollment
        {
            get { return enrollmentInfo; }
            // Same rule: only the panel's own enrollment type is accepted.
            set { enrollmentInfo = (TEnrollment)value; }
        }

        public override AbstractHlxSecurityInfo Security
        {
            get { return securityInfo; }
            set { securityInfo = (TSecurity)value; }
        }

        public override AbstractHlxCommunicationInfo Communication
        {
            get { return commInfo; }
            set { commInfo = (HlxCommunicationInfo<TMisc>)value; }
        }
    }

    [Serializable]
    public class HLX20PanelInfo : HLXPanelInfo<HlxZone20Info, Enrollment20Info, HlxSecurity20Info, HlxDelays20Info, HlxGeneralSecurity20Info, HlxMiscellaneousInfo>
    {
        public HLX20PanelInfo() : base(eHLXPanelType.HLX_20)
        {
        }
    }

    [Serializable]
    public class HLX40PanelInfo : HLXPanelInfo<HlxZone40Info, Enrollment40Info, HlxSecurity40Info, HlxDelays40Info, HlxGeneralSecurityInfo, HlxMiscellaneous40Info>
    {
        public HLX40PanelInfo() : base(eHLXPanelType.HLX_40)
        {
        }
    }

    #region zones

    [Serializable]
    public abstract class HlxZoneInfo : BaseEntityInfo
    {
        /// <summary>
        /// The panel the zone belongs to.
        /// </summary>
        public int PanelId;
        /// <summary>Zone number on the panel, from 1.</summary>
        public int iNumber;
        public eZoneType eZoneType;
        public eChimeType eChimeType;
        public bool bActivity;
        public eZoneDesc eZoneDesc;
    }

    [Serializable]
    public class HlxZone20Info : HlxZoneInfo
    {
        /// <summary>
        /// One flag per partition, filled from bits 0-3 of the zone's second byte.
        /// </summary>
        public bool[] bPartition = new bool[4];
        public bool bCamera;
        public bool bCommon;
    }

    [Serializable]
    public class HlxZone40Info : HlxZoneInfo
    {
        /// <summary>
        /// The low nibble of the 40-zone trouble byte.
        /// </summary>
        public byte wSwingerTrips;
        public bool bAbortWindow;
        public byte wCrossZone;
        public byte wCrossTime;
    }

    #endregion

    #region enrollment

    [Serializable]
    public class HlxRFIDInfo : HlxInfo
    {
        /// <summary>Radio id, -1 when nothing is enrolled.</summary>
        public int iRFID = -1;
        public ePanicButton ePanicButton;
        public eOnButton eOnButton;
        public eOffButton eOffButton;
        public eHomeButton eHomeButton;
        public eStatusButton eStatusButton;
    }

    [Serializable]
    public class HlxDetectorInfo : HlxRFIDInfo
    {
        public eDetectorType eDetectorType;
    }

    [Serializable]
    public class HlxEnrollmentInfo : BaseEntityInfo
    {
        /// <summary>
        /// Set by the remote-sensors enrollment upload.
        /// </summary>
        public bool bDetectorState;
        public HlxRFIDInfo[] RemoteControls;
        public HlxDetectorInfo[] Detectors;
        public HlxRFIDInfo[] WireSirens;
        public HlxRFIDInfo[] Repeaters;
        public HlxRFIDInfo[] RemoteKeypad;

        /// <summary>
        /// The default size is 20 detectors, as on a 20-zone panel.
        /// </summary>
        public HlxEnrollmentInfo() : this(20)
        {
        }

        protected HlxEnrollmentInfo(int detectors)
        {
            // Eight remote controls, four each of sirens, repeaters and keypads; the accessory
            // upload reads exactly these counts.
            RemoteControls = New<HlxRFIDInfo>(8);
            Detectors = New<HlxDetectorInfo>(detectors);
            WireSirens = New<HlxRFIDInfo>(4);
            Repeaters = New<HlxRFIDInfo>(4);
            RemoteKeypad = New<HlxRFIDInfo>(4);
        }

        private static T[] New<T>(int n) where T : new()
        {
            // A separate new object per slot, so slots never share state.
            return Enumerable.Range(0, n).Select(i => new T()).ToArray();
        }
    }

    [Serializable]
    public class Enrollment20Info : HlxEnrollmentInfo
    {
        public Enrollment20Info() : base(20)
        {
        }
    }

    [Serializable]
    public class Enrollment40Info : HlxEnrollmentInfo
    {
        /// <summary>
        /// Forty detectors: the keyfob upload fills 1-20 and the remote-sensors upload the rest.
        /// </summary>
        public Enrollment40Info() : base(40)
        {
        }
    }

    #endregion

    #region security

    [Serializable]
    public class HlxAutoArmingInfo : BaseEntityInfo
    {
        public int PanelId;
        /// <summary>Place of the entry in the panel's auto-arming table, from 1.</summary>
        public int iNumber;
        public eArmMode eArmMode;
        public DateTime dtArmTime;
        public int iArmDuration;
    }

    [Serializable]
    public abstract class HlxDelaysInfo : BaseEntityInfo
    {
        public byte wExitDelay;
    }

    [Serializable]
    public class HlxDelays20Info : HlxDelaysInfo
    {
        public byte[] arrEntryDelay = new byte[4];
    }

    [Serializable]
    public class HlxDelays40Info : HlxDelaysInfo
    {
        public byte wEntryDelay;
    }

    [Serializable]
    public class HlxExtendedOptionInfo : BaseEntityInfo
    {
        public byte iEventFilterCount;
        public bool bPowerFail;
        public bool bTamper;
        public bool bLowBattery;
        public bool bLineFail;
        public bool bSupervision;
        public bool bDialerFail;
        public bool bPanic;
        public bool bAccessMemory;
        public bool bAccessArmInstant;
        public bool bAccessSystemStatus;
        public bool bStandardCEN;
    }

    /// <summary>General security of a 40-zone panel, and the base of the 20-zone one.</summary>
    [Serializable]
    public class HlxGeneralSecurityInfo : BaseEntityInfo
    {
        public eJammingDetection eJammingDetection;
        public eSupervisionTime eSupervisionTime;
        public eNoActivityTimer eNoActivityTimer;
        public byte iAlarmCancelMinutes;
        public byte iAlarmAbortSeconds;
        public string tDuressCode = "";
        public ePanicButton ePanicButton;
        public bool bQuickArm;
        public bool bPanelTamper;
        public eBacklightTime eBacklightTime;
        public bool bHideDisplay;
        public eBypassOption eBypassOption;
        public bool bKeyBeeps;
        public bool bInstantArm;
        public bool bStandardCPO1;
        public eTroubleBeeps eTroubleBeeps;
        public byte wRecentCloseTime;
        public byte wSwingerShutdownTime;
        public bool bCancelAnnunciation;
        public bool bAbortAnnunciation;
        public bool bFireVerification;
        public bool bSilentExitEntry;
        public bool bRestartExit;
        public bool bUnvacatedPremises;
        public bool bSQUAWKbuzzer;
        public bool bSQUAWKsiren;
        public eLanguage eLanguage;

        /// <summary>The language byte of the security configuration download.</summary>
        public byte GetLanguageByte()
        {
            return (byte)eLanguage;
        }
    }

    [Serializable]
    public class HlxGeneralSecurity20Info : HlxGeneralSecurityInfo
    {
        public bool bWireSounder;
        public bool bMedicalAlert;
        public bool bFireAlert;
        public int iPartitionNumber;
        public int iDuressCode;
    }

    [Serializable]
    public class HlxSirensInfo : BaseEntityInfo
    {
        public byte iSirenMinutes;
        public eSirenRelay eSirenRelay;
        public eSirenMode eSirenMode;
        public bool bInternalSiren;
        public bool bWiredSiren;
    }

    /// <summary>Security of a panel: its general security, delays, extended options, 7 auto-arming entries and sirens.</summary>
    [Serializable]
    public abstract class AbstractHlxSecurityInfo : BaseEntityInfo
    {
        /// <summary>
        /// Seven entries of five bytes match the fixed 35-byte step before the language byte in
        /// ParseSecurityUpload.
        /// </summary>
        public const int AUTO_ARMING_COUNT = 7;

        public HlxExtendedOptionInfo ExtendedOption = new HlxExtendedOptionInfo();
        /// <summary>
        /// Numbered 1 to 7 in table order.
        /// </summary>
        public HlxAutoArmingInfo[] autoArming =
            Enumerable.Range(1, AUTO_ARMING_COUNT).Select(n => new HlxAutoArmingInfo { iNumber = n }).ToArray();
        public HlxSirensInfo sirens = new HlxSirensInfo();

        public abstract HlxGeneralSecurityInfo General { get; set; }
        public abstract HlxDelaysInfo Delays { get; set; }
    }

    [Serializable]
    public class HlxSecurityInfo<TDelays, TGeneral> : AbstractHlxSecurityInfo
        where TDelays : HlxDelaysInfo, new()
        where TGeneral : HlxGeneralSecurityInfo, new()
    {
        /// <summary>
        /// Typed for the panel size; General and Delays expose these through the base types and
        /// cast on set.
        /// </summary>
        public TGeneral GeneralSecurity = new TGeneral();
        public TDelays delaysInfo = new TDelays();

        public override HlxGeneralSecurityInfo General
        {
            get { return GeneralSecurity; }
            set { GeneralSecurity = (TGeneral)value; }
        }

        public override HlxDelaysInfo Delays
        {
            get { return delaysInfo; }
            set { delaysInfo = (TDelays)value; }
        }
    }

    [Serializable]
    public class HlxSecurity20Info : HlxSecurityInfo<HlxDelays20Info, HlxGeneralSecurity20Info>
    {
    }

    [Serializable]
    public class HlxSecurity40Info : HlxSecurityInfo<HlxDelays40Info, HlxGeneralSecurityInfo>
    {
    }

    #endregion

    #region communication

    [Serializable]
    public class HlxCSInfo : BaseEntityInfo
    {
        /// <summary>
        /// Up to 16 digits, two per byte, as the 8-byte upload slot holds.
        /// </summary>
        public string tPhoneNumber = "";
        public string tAccountCode = "";
        public int iAcknowlegeTimeout;
        public int iSignalGain;
        public bool bTroubles;
        public bool bAlarms;
        public bool bBypass;
        public bool bAlerts;
        public bool bRestore;
        public bool bArmDisarm;
        public bool bBitmapCallWaitCancel;
        public eLinkType eLinkType;
    }

    [Serializable]
    public class HlxCentralStationInfo : BaseEntityInfo
    {
        /// <summary>
        /// Primary and secondary stations; the uploads fill both from neighboring bytes.
        /// </summary>
        public HlxCSInfo CSPrimary = new HlxCSInfo();
        public HlxCSInfo CSSecondary = new HlxCSInfo();
        public byte wDialingAttempts;
        public eCSConnection eCSConnection;
        public eProtocol eProtocol;
        public byte wACFailMinutes;
        public byte wDaysLineTest;
        /// <summary>
        /// Only hours and minutes are set, from the global communication upload.
        /// </summary>
        public TimeSpan dtLineTest;
    }

    [Serializable]
    public class HlxPrivateReportingInfo : BaseEntityInfo
    {
        /// <summary>The panel the reporting group belongs to.</summary>
        public int PanelId;
        public eHlxReportingType eReportingType;
        /// <summary>
        /// Three numbers, filled from the communication upload's slots at 8, 16 and 24.
        /// </summary>
        public string[] arrPhoneNumber = { "", "", "" };
        public eTroubles eTroubles;
        public eAlerts eAlerts;
        public eBypass eBypass;
        public eAlarms eAlarms;
        public eRestore eRestore;
        public eArmDisarm eArmDisarm;
        /// <summary>
        /// Set only for the private group, from byte 8 of the global communication upload.
        /// </summary>
        public byte wDailingAttempts;
        public eLinkType eLinkType;
    }

    [Serializable]
    public class HlxGprsInfo : BaseEntityInfo
    {
        public string tAPN = "";
        public string tUserName = "";
        public string tPassword = "";
        /// <summary>
        /// Four address bytes, replaced by a copy from the GPRS upload.
        /// </summary>
        public byte[] wIp = new byte[4];
        public int iServerPort;
        public int iListenPort;
    }

    [Serializable]
    public class HlxMiscellaneousInfo : BaseEntityInfo
    {
        public byte wNumberOfRings;
        public bool bFaxDefeat;
        public eCountryRegion eCountryRegion;
    }

    [Serializable]
    public class HlxMiscellaneous40Info : HlxMiscellaneousInfo
    {
        /// <summary>
        /// Only the 40-zone panel has this; bit 0 of byte 0x12 picks eMode1 or eMode0.
        /// </summary>
        public eTwoWayMode eTwoWayMode;
    }

    [Serializable]
    public abstract class AbstractHlxCommunicationInfo : BaseEntityInfo
    {
        public string tPanelPhone = "";
        public eVoiceTimeout eVoiceTimeout;
        public bool bTwoWayVoice;
        public eDialingMethod eDialingMethod;
        public HlxCentralStationInfo CentralStation = new HlxCentralStationInfo();
        /// <summary>
        /// The reporting type separates the two groups, which share one class.
        /// </summary>
        public HlxPrivateReportingInfo PrivateReporting = new HlxPrivateReportingInfo { eReportingType = eHlxReportingType.Private };
        public HlxPrivateReportingInfo PagerReporting = new HlxPrivateReportingInfo { eReportingType = eHlxReportingType.Pager };
        public HlxGprsInfo GPRSSettings = new HlxGprsInfo();

        public abstract HlxMiscellaneousInfo MiscellaneousInfo { get; set; }
    }

    [Serializable]
    public class HlxCommunicationInfo<TMisc> : AbstractHlxCommunicationInfo where TMisc : HlxMiscellaneousInfo, new()
    {
        /// <summary>
        /// Typed by the panel size; MiscellaneousInfo casts on set.
        /// </summary>
        public TMisc Miscellaneous = new TMisc();

        public override HlxMiscellaneousInfo MiscellaneousInfo
        {
            get { return Miscellaneous; }
            set { Miscellaneous = (TMisc)value; }
        }
    }

    #endregion

    #region automation and messages

    [Serializable]
    public class HlxPGMInfo : BaseEntityInfo
    {
        public int iPulseTime;
        public eArmAway eArmAway;
        public eArmHome eArmHome;
        public eDisarm eDisarm;
        public bool bAlarm;
        public ePanic ePanic;
        public eTrouble eTrouble;
        public bool bAcLoss;
        public byte wExitEntryAnnunciation;
        public eRemoteControl[] eRemoteControl = new eRemoteControl[8];
        /// <summary>
        /// Twenty by default; HlxAutomationSettingsInfo replaces it with one entry per zone of the
        /// panel.
        /// </summary>
        public eZone[] eZone = new eZone[20];
    }

    [Serializable]
    public class HlxAutomationSettingsInfo : BaseEntityInfo
    {
        public bool bPanelKeypadPGM;
        /// <summary>The panel's two PGM outputs.</summary>
        public HlxPGMInfo[] PGM;

        public HlxAutomationSettingsInfo() : this(20)
        {
        }

        public HlxAutomationSettingsInfo(int zones)
        {
            // Exactly two PGMs, so ParseAutomationConfigurationUpload accepts PGM numbers 0 and 1
            // only.
            PGM = Enumerable.Range(0, 2).Select(i => new HlxPGMInfo { eZone = new eZone[zones] }).ToArray();
        }
    }

    [Serializable]
    public class HlxMessageInfo : BaseEntityInfo
    {
        public bool bPanelKeypadMute;
        public bool bVoiceMute;
        /// <summary>
        /// Five descriptions; the message upload fills each from a 16-byte slot.
        /// </summary>
        public string[] CustomDescription = { "", "", "", "", "" };
        public string HouseName = "";
    }

    #endregion

    #region events, links and remote activations

    /// <summary>A record of an HLX panel's event log.</summary>
    [Serializable]
    public class HlxEventInfo : BaseEntityInfo
    {
        public int PanelId;
        public eHlxEventType EventType;
        public byte EventReporter;
        public DateTime EventDate;
        /// <summary>Place of the record in the panel's log when it was read.</summary>
        public int EventNum;
        /// <summary>When the server stored the event.</summary>
        public DateTime EventSaved;

        /// <summary>Whether the last InsertHlxEvent stored this event (false when it was stored before).</summary>
        public bool SavedNow { get; set; }

        /// <summary>
        /// Used by HLXACLinkInfo.Matches together with the event and reporter codes.
        /// </summary>
        public int ControllerId
        {
            get { return PanelId; }
        }

        public byte bEventCode
        {
            get { return (byte)EventType; }
        }

        public byte bEventSubCode
        {
            get { return EventReporter; }
        }
    }

    /// <summary>
    /// A link from an HLX panel's event (event code and a masked reporter) to an AC panel's relay or a camera
    /// (snapshot, recording, pop-ups per computer in HLXACLinkVideoPopupInfo).
    /// </summary>
    [Serializable]
    public class HLXACLinkInfo : BaseEntityInfo
    {
        public int HLXPanelId;
        public byte EventCode;
        public byte EventSubCode;
        /// <summary>
        /// 0xFF keeps every reporter bit, so the reporter must match exactly; fewer bits widen the
        /// match.
        /// </summary>
        public int fEventSubCodeMask = 0xFF;
        public eHLXACLinkDestinationType eHLXACLinkDestinType;
        public int NetworkId;
        /// <summary>The AC panel of the relay.</summary>
        public int PanelId;
        /// <summary>The relay (output) or the camera.</summary>
        public int DestinationId;
        public byte wOperation;
        public DateTime dtTime;
        public eCameraType eCameraType;
        public int ServerVitraxId;
        public eCameraPopupOption eCameraPopupOption;
        public DateTime dtVitraxRecording;

        public int ControllerId
        {
            get { return HLXPanelId; }
        }

        public int MaskedEventSubMask
        {
            // The link's own reporter code with the mask applied.
            get { return EventSubCode & fEventSubCodeMask; }
        }

        /// <summary>Whether the event raises this link: its panel, its event code and its masked reporter.</summary>
        public bool Matches(HlxEventInfo evt)
        {
            // Worked: with mask 0xF0 and sub code 0x35, a reporter of 0x3A matches (0x30 on both
            // sides) and 0x45 does not.
            return ControllerId == evt.ControllerId && EventCode == evt.bEventCode &&
                   MaskedEventSubMask == (evt.bEventSubCode & fEventSubCodeMask);
        }
    }

    /// <summary>On which computer a camera link of an HLX event pops up the video.</summary>
    [Serializable]
    public class HLXACLinkVideoPopupInfo : BaseEntityInfo
    {
        public int LinkId;
        public string tPC = "";
        public bool bPopup = true;
    }

    [Serializable]
    public class HLXDoorRemoteActivationInfo : BaseEntityInfo
    {
        public int HLXId;
        public int DoorId;
        public eRemoteActivationType eRemoteActivation;
    }

    [Serializable]
    public class HLXReaderRemoteActivationInfo : BaseEntityInfo
    {
        public int HLXId;
        public int ReaderId;
        public eRemoteActivationType eRemoteActivation;
    }

    #endregion

    #region panel states

    [Serializable]
    public class HlxKeepAliveStatusInfo
    {
        public bool Ready;
        public eArmMode Arm;
        public bool AcFail;
        public bool LowBattery;
        public bool SystemTamper;
        public bool SystemSupervision;
        public bool RFJamming;
        public bool NoTelephoneLine;
        public bool Panic;
        public bool MemoryAlarm;

        public static HlxKeepAliveStatusInfo FromBytes(byte b0, byte b1)
        {
            // b0: bit 0 ready, bits 1-2 arm mode, bits 3-7 AC fail, low battery, tamper,
            // supervision and jamming; b1: bits 0-2 phone line, panic and memory alarm.
            return new HlxKeepAliveStatusInfo
            {
                Ready = (b0 & 0x01) != 0, Arm = (eArmMode)((b0 >> 1) & 0x03), AcFail = (b0 & 0x08) != 0,
                LowBattery = (b0 & 0x10) != 0, SystemTamper = (b0 & 0x20) != 0, SystemSupervision = (b0 & 0x40) != 0,
                RFJamming = (b0 & 0x80) != 0, NoTelephoneLine = (b1 & 0x01) != 0, Panic = (b1 & 0x02) != 0,
                MemoryAlarm = (b1 & 0x04) != 0,
            };
        }

        public override bool Equals(object obj)
        {
            var o = obj as HlxKeepAliveStatusInfo;
            // Compares every public field by reflection, so a field added later is compared
            // without changing this method.
            return o != null && typeof(HlxKeepAliveStatusInfo).GetFields().All(f => Equals(f.GetValue(this), f.GetValue(o)));
        }

        public override int GetHashCode()
        {
            // Uses only Ready and Arm; both are among the fields Equals compares, so equal objects
            // get equal hashes.
            return (Ready ? 1 : 0) + ((int)Arm << 1);
        }
    }

    [Serializable]
    public class HlxSystemStatusInfo : BaseEntityInfo
    {
        public DateTime PanelTime;
        /// <summary>
        /// Four partitions, each filled by ParseSystemStatusUpload.
        /// </summary>
        public HlxKeepAliveStatusInfo[] Partitions = new HlxKeepAliveStatusInfo[4];

        /// <summary>Names of the members that differ from the other status ("PanelTime", "Partitions[i]").</summary>
        public IEnumerable<string> GetDifferences(HlxSystemStatusInfo other)
        {
            // A null status counts as different in every member, so each name is returned.
            if (other == null || PanelTime != other.PanelTime) yield return "PanelTime";
            for (int i = 0; i < Partitions.Length; i++)
            {
                // Entries are compared with static Equals, so two null entries count as equal.
                if (other == null || i >= other.Partitions.Length || !Equals(Partitions[i], other.Partitions[i]))
                    yield return "Partitions[" + i + "]";
            }
        }
    }

    [Serializable]
    public class SystemBypassInfo : BaseEntityInfo
    {
        public float FirmVersion;
        public int SubVersion;
        public int EEPromVersion;
        public bool[] ZoneBypassed;

        /// <summary>
        /// Forty zones unless another count is given.
        /// </summary>
        public SystemBypassInfo() : this(40)
        {
        }

        public SystemBypassInfo(int zones)
        {
            ZoneBypassed = new bool[zones];
        }
    }

    [Serializable]
    public class HlxRSSIInfo : BaseEntityInfo
    {
        /// <summary>
        /// Signed bytes, so readings below zero can be stored.
        /// </summary>
        public sbyte[] Zones = new sbyte[40];
        public sbyte[] Sirens = new sbyte[4];
        public sbyte[] Repeaters = new sbyte[4];
        public sbyte[] Keypads = new sbyte[4];
    }

    [Serializable]
    public class HlxDownloadBlockInfo : BaseEntityInfo
    {
        public int iBlockNumber;
        /// <summary>
        /// The bytes of one numbered block.
        /// </summary>
        public byte[] fwdata;
    }

    #endregion
}

namespace Brarenix.Musketeer.Shared.ACEntities.HLX
{
    /// <summary>Byte codings of the HLX frames: texts, BCD digits and phone numbers.</summary>
    public static class HlxCodec
    {
        public static void Need(byte[] data, int offset, int length)
        {
            // The payload must hold length bytes from offset; a null array or a negative offset
            // fails the same way.
            if (data == null || offset < 0 || data.Length < offset + length)
                throw new ArgumentException("HLX upload shorter than " + length + " bytes");
        }

        /// <summary>A text of up to n characters, without its 0 and blank padding.</summary>
        public static string Text(byte[] data, int offset, int n)
        {
            var chars = new char[n];
            // Each byte becomes the char of the same code, 0 to 255.
            for (int i = 0; i < n; i++) chars[i] = (char)data[offset + i];
            // Only trailing NULs and blanks go; padding inside the text stays.
            return new string(chars).TrimEnd('\0', ' ');
        }

        /// <summary>Decimal digits two a byte, the first digit in the low nibble (or the high one when highFirst).</summary>
        public static string Bcd(byte[] data, int offset, int digits, bool highFirst)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < digits; i++)
            {
                // Two digits per byte, so digit i comes from byte i/2.
                byte b = data[offset + (i >> 1)];
                // With highFirst false, even digits take the low nibble: 0x21 gives "12". A nibble
                // above 9 gives a character after '9'.
                int d = ((i & 1) == 0) != highFirst ? b & 0x0F : b >> 4;
                sb.Append((char)('0' + d));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A phone number of n bytes: two digits a byte with flipped nibbles; A stands for '*', C for '#', F ends it.
        /// </summary>
        public static string Phone(byte[] data, int offset, int n)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < n; i++)
            {
                // After the flip the high nibble is the first digit: 0x21 becomes 0x12 and reads
                // "12".
                byte b = HlxInfo.FlipNibbels(data[offset + i]);
                foreach (int d in new[] { b >> 4, b & 0x0F })
                {
                    // An F ends the number at once: 0xF3 flips to 0x3F and gives "3"; a first byte
                    // of 0xFF gives an empty string.
                    if (d == 0x0F) return sb.ToString();
                    // A and C become '*' and '#'; B, D and E come out as letters from the table.
                    sb.Append(d == 0x0A ? '*' : d == 0x0C ? '#' : "0123456789ABCDEF"[d]);
                }
            }
            return sb.ToString();
        }
    }
}
