/*
 * Byte-backed enums name the setting values of panels and their devices, so each value fits in one
 * stored byte. Most hold only None = 0, and several give one value more than one name. An alias
 * compares equal to its base name, because only the number is kept.
 */
namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>
    /// Each value has three names: 3 is THREE, AC_IODO_BOARD_PDU and ioByCan alike. A switch may
    /// therefore list only one of them per value, since C# rejects two case labels with the same
    /// constant.
    /// </summary>
    public enum eACIODOBoardExist : byte
    {
        NONE = 0,
        AC_IODO_BOARD_NONE = NONE,
        ONE = 1,
        AC_IODO_BOARD_IO = ONE,
        ioByOne = ONE,
        TWO = 2,
        AC_IODO_BOARD_RELAY = TWO,
        doByOne = TWO,
        THREE = 3,
        AC_IODO_BOARD_PDU = THREE,
        ioByCan = THREE,
    }

    public enum eAlarms : byte
    {
        /// <summary>
        /// None is the only member, but a byte of any other value still casts to this type. For
        /// such a value Enum.IsDefined is false, and ToString gives the number.
        /// </summary>
        None = 0,
    }

    public enum eAlerts : byte
    {
        None = 0,
    }

    public enum eArmAway : byte
    {
        None = 0,
    }

    public enum eArmDisarm : byte
    {
        None = 0,
    }

    public enum eArmHome : byte
    {
        None = 0,
    }

    public enum eArmMode : byte
    {
        None = 0,
    }

    public enum eBacklightTime : byte
    {
        None = 0,
    }

    public enum eBypass : byte
    {
        None = 0,
    }

    public enum eBypassOption : byte
    {
        None = 0,
    }

    public enum eCSConnection : byte
    {
        None = 0,
    }

    public enum eCardAndCardUser : byte
    {
        None = 0,
    }

    public enum eChimeType : byte
    {
        None = 0,
    }

    public enum eCountryRegion : byte
    {
        None = 0,
    }

    public enum eDateFormat : byte
    {
        None = 0,
    }

    /// <summary>
    /// A field that was never set is 0, which reads as eOutput.
    /// </summary>
    public enum eDestinationPtzType : byte
    {
        eOutput = 0,
        ePTZPreset = 1,
    }

    public enum eDetectorType : byte
    {
        None = 0,
    }

    public enum eDialingMethod : byte
    {
        None = 0,
    }

    public enum eDisarm : byte
    {
        None = 0,
    }

    public enum eEvent : byte
    {
        None = 0,
    }

    public enum eHomeButton : byte
    {
        None = 0,
    }

    /// <summary>
    /// The values run from 0 to 11 with no gap, so a stored byte above 11 names no function.
    /// </summary>
    public enum eInputFunction : byte
    {
        AlarmInput = 0,
        ArmDisarm = 1,
        ArmDisarmLatch = 2,
        DualDoorRelay = 3,
        SingleDoorRelay = 4,
        Sound = 5,
        INFRA_RED_SIMPLE = 6,
        INFRA_RED_NORMAL = 7,
        ULTRA_SONIC = 8,
        MICRO_WAVE = 9,
        GLASS_BREAK_SHOCK_SENSOR = 10,
        GLASS_BREAK_MICROPHONE = 11,
    }

    public enum eJammingDetection : byte
    {
        None = 0,
    }

    public enum eKeypad : byte
    {
        None = 0,
    }

    public enum eLanguage : byte
    {
        None = 0,
    }

    public enum eLinkType : byte
    {
        None = 0,
    }

    /// <summary>
    /// Only OUTPUT (0) and CAMERA (1) exist, and any other stored byte matches neither.
    /// </summary>
    public enum eLinksDestinationType : byte
    {
        OUTPUT = 0,
        CAMERA = 1,
    }

    public enum eNoActivityTimer : byte
    {
        None = 0,
    }

    public enum eOffButton : byte
    {
        None = 0,
    }

    public enum eOnButton : byte
    {
        None = 0,
    }

    /// <summary>
    /// LATCH_OUTPUT_CITIZEN_INTRUSION and eInputGlobalAntipassback share the value 5, so ToString
    /// on 5 may return either name. Compare values rather than names.
    /// </summary>
    public enum eOperationLink : byte
    {
        OPEN_OUTPUTS_BY_EVENT = 0,
        OPEN_OUTPUTS_BY_EVENT_BYLOGIC = 1,
        OPEN_OUTPUTS_OF_GROUP = 2,
        OPEN_OUTPUTS_OF_GROUP_BYLOGIC = 3,
        OPEN_WHILE_ALARM = 4,
        LATCH_OUTPUT_CITIZEN_INTRUSION = 5,
        eInputGlobalAntipassback = LATCH_OUTPUT_CITIZEN_INTRUSION,
    }

    /// <summary>
    /// A field left at its default is 0, which is eTimezone.
    /// </summary>
    public enum eOperationMode : byte
    {
        eTimezone = 0,
        REPEAT_REVERSE_INPUT = 1,
    }

    public enum ePanic : byte
    {
        None = 0,
    }

    public enum ePanicButton : byte
    {
        None = 0,
    }

    public enum eProtocol : byte
    {
        None = 0,
    }

    public enum eReaderOperation : byte
    {
        None = 0,
    }

    public enum eRemoteControl : byte
    {
        None = 0,
    }

    public enum eRestore : byte
    {
        None = 0,
    }

    public enum eRuleType : byte
    {
        None = 0,
    }

    public enum eSirenMode : byte
    {
        None = 0,
    }

    public enum eSirenRelay : byte
    {
        None = 0,
    }

    public enum eStatusButton : byte
    {
        None = 0,
    }

    public enum eSupervisionTime : byte
    {
        None = 0,
    }

    public enum eTimeFormat : byte
    {
        None = 0,
    }

    public enum eTrouble : byte
    {
        None = 0,
    }

    public enum eTroubleBeeps : byte
    {
        None = 0,
    }

    public enum eTroubles : byte
    {
        None = 0,
    }

    public enum eTwoWayMode : byte
    {
        eMode0 = 0,
        eMode1 = 1,
    }

    public enum eVoiceTimeout : byte
    {
        None = 0,
    }

    public enum eZone : byte
    {
        None = 0,
    }

    public enum eZoneDesc : byte
    {
        None = 0,
    }

    public enum eZoneType : byte
    {
        None = 0,
    }

}
