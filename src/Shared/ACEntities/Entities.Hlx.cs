using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    [Serializable]
    public abstract class AbstractHlxCommunicationInfo : BaseEntityInfo
    {
        public string tPanelPhone;
        public eVoiceTimeout eVoiceTimeout;
        public bool bTwoWayVoice;
        public eDialingMethod eDialingMethod;
        public HlxCentralStationInfo CentralStation;
        public HlxPrivateReportingInfo PrivateReporting;
        public HlxPrivateReportingInfo PagerReporting;
        public HlxGprsInfo GPRSSettings;
    }

    [Serializable]
    public abstract class AbstractHlxPanelInfo : HlxInfo
    {
        public string tInstallerCodeOld;
        public string tInstallerCode;
        public eTimeFormat eTimeFormat;
        public eDateFormat eDateFormat;
        public byte[] AuthCode;
        public HlxAutomationSettingsInfo autoSettingsInfo;
    }

    [Serializable]
    public class HLX20PanelInfo : AbstractHlxPanelInfo
    {
        public HlxEnrollmentInfo enrollmentInfo;
        public HlxCommunicationInfo<HlxMiscellaneousInfo> commInfo;
    }

    [Serializable]
    public class HLX40PanelInfo : AbstractHlxPanelInfo
    {
        public HlxEnrollmentInfo enrollmentInfo;
        public HlxCommunicationInfo<HlxMiscellaneous40Info> commInfo;
    }

    [Serializable]
    public class HlxAutoArmingInfo : BaseEntityInfo
    {
        public eArmMode eArmMode;
        public DateTime dtArmTime;
        public int iArmDuration;
    }

    [Serializable]
    public class HlxAutomationSettingsInfo : BaseEntityInfo
    {
        public bool bPanelKeypadPGM;
        public HlxPGMInfo[] PGM;
    }

    [Serializable]
    public class HlxCSInfo : BaseEntityInfo
    {
        public string tPhoneNumber;
        public string tAccountCode;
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
        public HlxCSInfo CSPrimary;
        public HlxCSInfo CSSecondary;
        public byte wDialingAttempts;
        public eCSConnection eCSConnection;
        public eProtocol eProtocol;
        public byte wACFailMinutes;
        public byte wDaysLineTest;
        public TimeSpan dtLineTest;
    }

    [Serializable]
    public class HlxCommunicationInfo<TMisc> : AbstractHlxCommunicationInfo
    {
        public TMisc Miscellaneous;
    }

    [Serializable]
    public class HlxDelays20Info : BaseEntityInfo
    {
        public byte wExitDelay;
        public byte[] arrEntryDelay;
    }

    [Serializable]
    public class HlxDelays40Info : BaseEntityInfo
    {
        public byte wExitDelay;
        public byte wEntryDelay;
    }

    [Serializable]
    public class HlxDetectorInfo : HlxRFIDInfo
    {
        public eDetectorType eDetectorType;
    }

    [Serializable]
    public class HlxDownloadBlockInfo : BaseEntityInfo
    {
        public int iBlockNumber;
        public byte[] fwdata;
    }

    [Serializable]
    public class HlxEnrollmentInfo : BaseEntityInfo
    {
        public bool bDetectorState;
        public HlxRFIDInfo[] RemoteControls;
        public HlxDetectorInfo[] Detectors;
        public HlxRFIDInfo[] WireSirens;
        public HlxRFIDInfo[] Repeaters;
        public HlxRFIDInfo[] RemoteKeypad;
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

    [Serializable]
    public class HlxGeneralSecurity20Info : BaseEntityInfo
    {
        public ePanicButton ePanicButton;
        public bool bQuickArm;
        public bool bWireSounder;
        public eBacklightTime eBacklightTime;
        public bool bHideDisplay;
        public eBypassOption eBypassOption;
        public bool bKeyBeeps;
        public bool bInstantArm;
        public bool bMedicalAlert;
        public eTroubleBeeps eTroubleBeeps;
        public bool bFireAlert;
        public int iPartitionNumber;
        public bool bCancelAnnunciation;
        public bool bAbortAnnunciation;
        public bool bFireVerification;
        public bool bSilentExitEntry;
        public bool bRestartExit;
        public bool bUnvacatedPremises;
        public bool bSQUAWKbuzzer;
        public bool bSQUAWKsiren;
        public eJammingDetection eJammingDetection;
        public eSupervisionTime eSupervisionTime;
        public eNoActivityTimer eNoActivityTimer;
        public byte iAlarmCancelMinutes;
        public byte iAlarmAbortSeconds;
        public int iDuressCode;
        public eLanguage eLanguage;
    }

    [Serializable]
    public class HlxGeneralSecurityInfo : BaseEntityInfo
    {
        public eJammingDetection eJammingDetection;
        public eSupervisionTime eSupervisionTime;
        public eNoActivityTimer eNoActivityTimer;
        public byte iAlarmCancelMinutes;
        public byte iAlarmAbortSeconds;
        public string tDuressCode;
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
    public class HlxGprsInfo : BaseEntityInfo
    {
        public string tAPN;
        public string tUserName;
        public string tPassword;
        public byte[] wIp;
        public int iServerPort;
        public int iListenPort;
    }

    [Serializable]
    public abstract class HlxInfo : BaseEntityInfo
    {
        /// <summary>Swaps the two nibbles of a byte, as the HLX panels store BCD digits and ids.</summary>
        public static byte FlipNibbels(byte b)
        {
            return (byte)((b << 4) | (b >> 4));
        }
    }

    [Serializable]
    public class HlxMessageInfo : BaseEntityInfo
    {
        public bool bPanelKeypadMute;
        public bool bVoiceMute;
        public string[] CustomDescription;
        public string HouseName;
    }

    [Serializable]
    public class HlxMiscellaneous40Info : BaseEntityInfo
    {
        public byte wNumberOfRings;
        public bool bFaxDefeat;
        public eCountryRegion eCountryRegion;
        public eTwoWayMode eTwoWayMode;
    }

    [Serializable]
    public class HlxMiscellaneousInfo : BaseEntityInfo
    {
        public byte wNumberOfRings;
        public bool bFaxDefeat;
        public eCountryRegion eCountryRegion;
    }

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
        public eRemoteControl[] eRemoteControl;
        public eZone[] eZone;
    }

    [Serializable]
    public class HlxPrivateReportingInfo : BaseEntityInfo
    {
        public string[] arrPhoneNumber;
        public eTroubles eTroubles;
        public eAlerts eAlerts;
        public eBypass eBypass;
        public eAlarms eAlarms;
        public eRestore eRestore;
        public eArmDisarm eArmDisarm;
        public byte wDailingAttempts;
        public eLinkType eLinkType;
    }

    [Serializable]
    public class HlxRFIDInfo : HlxInfo
    {
        public int iRFID;
        public ePanicButton ePanicButton;
        public eOnButton eOnButton;
        public eOffButton eOffButton;
        public eHomeButton eHomeButton;
        public eStatusButton eStatusButton;
    }

    [Serializable]
    public class HlxSecurityInfo<TDelays, TGeneral> : BaseEntityInfo
    {
        public TGeneral GeneralSecurity;
        public TDelays delaysInfo;
        public HlxExtendedOptionInfo ExtendedOption;
        public HlxAutoArmingInfo[] autoArming;
        public HlxSirensInfo sirens;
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

    [Serializable]
    public class HlxZone20Info : BaseEntityInfo
    {
        public eZoneType eZoneType;
        public eChimeType eChimeType;
        public bool bActivity;
        public bool[] bPartition;
        public bool bCamera;
        public bool bCommon;
        public eZoneDesc eZoneDesc;
    }

    [Serializable]
    public class HlxZone40Info : BaseEntityInfo
    {
        public eZoneType eZoneType;
        public eChimeType eChimeType;
        public bool bActivity;
        public byte wSwingerTrips;
        public bool bAbortWindow;
        public eZoneDesc eZoneDesc;
        public byte wCrossZone;
        public byte wCrossTime;
    }

}
