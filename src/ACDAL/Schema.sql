-- Schema of the Brarenix Musketeer server's database (SQLite). One table per ACDAL class, named as the class without
-- its "DB" ending; the columns are named as the public fields of the entity the class stores (Hungarian names:
-- i/Id/w integers, b booleans 0/1, t text, dt DATETIME text 'yyyy-MM-dd HH:mm:ss.fff', ts TimeSpan ticks, e enums as
-- integers). DB.InitDB runs this file on a new database. Statements are separated by semicolons at line ends.

-- core

CREATE TABLE Run (ID INTEGER PRIMARY KEY, iVersionDB INTEGER, iVersionServer INTEGER, iLanguage INTEGER, Culture TEXT, NeitralCulture TEXT,
    bExternalPhotos INTEGER, bShowdownloadSucceed INTEGER, bSavePanelFailedMessages INTEGER, bPopupOnCommunicationLost INTEGER,
    bTimeKeeper INTEGER, bUseEventBuffer INTEGER);

-- people and credentials


-- access rules


-- networks, panels, readers, doors, inputs, outputs, links and downloads


-- events, system messages, reports and alarms


-- HLX alarm panels

CREATE TABLE HlxPanel (ID INTEGER PRIMARY KEY, tDesc TEXT, eHLXPanelType INTEGER, bEnabled INTEGER, bPooling INTEGER, wStatus INTEGER,
    wType INTEGER, wIp BLOB, iPort INTEGER, iSpeed INTEGER, fDBVersion DOUBLE, tFWVersion TEXT, AuthCode BLOB, tInstallerCodeOld TEXT,
    tInstallerCode TEXT, eTimeFormat INTEGER, eDateFormat INTEGER, tOwnerName TEXT, tOwnerAddress TEXT, tOwnerPhone TEXT, tOwnerMobile TEXT);
CREATE TABLE HlxZone (ID INTEGER PRIMARY KEY, tDesc TEXT, PanelId INTEGER, iNumber INTEGER, eZoneType INTEGER, eChimeType INTEGER,
    bActivity INTEGER, eZoneDesc INTEGER, bPartition TEXT, bCamera INTEGER, bCommon INTEGER, wSwingerTrips INTEGER, bAbortWindow INTEGER,
    wCrossZone INTEGER, wCrossTime INTEGER, UNIQUE (PanelId, iNumber));
CREATE TABLE HlxEnrollment (ID INTEGER PRIMARY KEY, tDesc TEXT, bDetectorState INTEGER, RemoteControls TEXT, Detectors TEXT,
    WireSirens TEXT, Repeaters TEXT, RemoteKeypad TEXT);
CREATE TABLE HlxSecurity (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE HlxGeneralSecurity (ID INTEGER PRIMARY KEY, tDesc TEXT, eJammingDetection INTEGER, eSupervisionTime INTEGER,
    eNoActivityTimer INTEGER, iAlarmCancelMinutes INTEGER, iAlarmAbortSeconds INTEGER, tDuressCode TEXT, ePanicButton INTEGER,
    bQuickArm INTEGER, bPanelTamper INTEGER, eBacklightTime INTEGER, bHideDisplay INTEGER, eBypassOption INTEGER, bKeyBeeps INTEGER,
    bInstantArm INTEGER, bStandardCPO1 INTEGER, eTroubleBeeps INTEGER, wRecentCloseTime INTEGER, wSwingerShutdownTime INTEGER,
    bCancelAnnunciation INTEGER, bAbortAnnunciation INTEGER, bFireVerification INTEGER, bSilentExitEntry INTEGER, bRestartExit INTEGER,
    bUnvacatedPremises INTEGER, bSQUAWKbuzzer INTEGER, bSQUAWKsiren INTEGER, eLanguage INTEGER, bWireSounder INTEGER, bMedicalAlert INTEGER,
    bFireAlert INTEGER, iPartitionNumber INTEGER, iDuressCode INTEGER);
CREATE TABLE HlxDelays (ID INTEGER PRIMARY KEY, tDesc TEXT, wExitDelay INTEGER, arrEntryDelay BLOB, wEntryDelay INTEGER);
CREATE TABLE HlxExtendedOption (ID INTEGER PRIMARY KEY, tDesc TEXT, iEventFilterCount INTEGER, bPowerFail INTEGER, bTamper INTEGER,
    bLowBattery INTEGER, bLineFail INTEGER, bSupervision INTEGER, bDialerFail INTEGER, bPanic INTEGER, bAccessMemory INTEGER,
    bAccessArmInstant INTEGER, bAccessSystemStatus INTEGER, bStandardCEN INTEGER);
CREATE TABLE HlxAutoArming (ID INTEGER PRIMARY KEY, tDesc TEXT, PanelId INTEGER, iNumber INTEGER, eArmMode INTEGER, dtArmTime TEXT,
    iArmDuration INTEGER, UNIQUE (PanelId, iNumber));
CREATE TABLE HlxSirens (ID INTEGER PRIMARY KEY, tDesc TEXT, iSirenMinutes INTEGER, eSirenRelay INTEGER, eSirenMode INTEGER,
    bInternalSiren INTEGER, bWiredSiren INTEGER);
CREATE TABLE HlxCommunication (ID INTEGER PRIMARY KEY, tDesc TEXT, tPanelPhone TEXT, eVoiceTimeout INTEGER, bTwoWayVoice INTEGER,
    eDialingMethod INTEGER);
CREATE TABLE HlxCentralStation (ID INTEGER PRIMARY KEY, tDesc TEXT, CSPrimary TEXT, CSSecondary TEXT, wDialingAttempts INTEGER,
    eCSConnection INTEGER, eProtocol INTEGER, wACFailMinutes INTEGER, wDaysLineTest INTEGER, dtLineTest INTEGER);
CREATE TABLE HlxPrivateReporting (ID INTEGER PRIMARY KEY, tDesc TEXT, PanelId INTEGER, eReportingType INTEGER, arrPhoneNumber TEXT,
    eTroubles INTEGER, eAlerts INTEGER, eBypass INTEGER, eAlarms INTEGER, eRestore INTEGER, eArmDisarm INTEGER, wDailingAttempts INTEGER,
    eLinkType INTEGER, UNIQUE (PanelId, eReportingType));
CREATE TABLE HlxGprs (ID INTEGER PRIMARY KEY, tDesc TEXT, tAPN TEXT, tUserName TEXT, tPassword TEXT, wIp BLOB, iServerPort INTEGER,
    iListenPort INTEGER);
CREATE TABLE HlxMiscellaneous (ID INTEGER PRIMARY KEY, tDesc TEXT, wNumberOfRings INTEGER, bFaxDefeat INTEGER, eCountryRegion INTEGER,
    eTwoWayMode INTEGER);
CREATE TABLE HlxAutomationSettings (ID INTEGER PRIMARY KEY, tDesc TEXT, bPanelKeypadPGM INTEGER, PGM TEXT);
CREATE TABLE HlxMessage (ID INTEGER PRIMARY KEY, tDesc TEXT, bPanelKeypadMute INTEGER, bVoiceMute INTEGER, CustomDescription TEXT,
    HouseName TEXT);
CREATE TABLE HlxEvent (ID INTEGER PRIMARY KEY, tDesc TEXT, PanelId INTEGER, EventType INTEGER, EventReporter INTEGER, EventDate TEXT,
    EventNum INTEGER, EventSaved TEXT, UNIQUE (PanelId, EventDate, EventType, EventReporter));
CREATE TABLE HLXACLink (ID INTEGER PRIMARY KEY, tDesc TEXT, HLXPanelId INTEGER, EventCode INTEGER, EventSubCode INTEGER,
    fEventSubCodeMask INTEGER, eHLXACLinkDestinType INTEGER, NetworkId INTEGER, PanelId INTEGER, DestinationId INTEGER, wOperation INTEGER,
    dtTime TEXT, eCameraType INTEGER, ServerVitraxId INTEGER, eCameraPopupOption INTEGER, dtVitraxRecording TEXT);
CREATE TABLE HLXACLinkVideoPopup (ID INTEGER PRIMARY KEY, tDesc TEXT, LinkId INTEGER, tPC TEXT, bPopup INTEGER, UNIQUE (LinkId, tPC));
CREATE TABLE HLXDoorRemoteActivation (ID INTEGER PRIMARY KEY, tDesc TEXT, HLXId INTEGER, DoorId INTEGER, eRemoteActivation INTEGER);
CREATE TABLE HLXReaderRemoteActivation (ID INTEGER PRIMARY KEY, tDesc TEXT, HLXId INTEGER, ReaderId INTEGER, eRemoteActivation INTEGER);


-- time and attendance


-- cameras, plate readers, vehicles and interlinks


