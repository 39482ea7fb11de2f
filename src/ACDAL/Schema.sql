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
CREATE TABLE Networks (ID INTEGER PRIMARY KEY, tDesc TEXT, b825 INTEGER, wType INTEGER, wIp1 INTEGER, wIp2 INTEGER, wIp3 INTEGER,
    wIp4 INTEGER, iPort INTEGER, iComPort INTEGER, iSpeed INTEGER, tPassword TEXT, IdNetworksDaylight INTEGER, dtConnected DATETIME,
    bytStatus INTEGER, bytEnabled INTEGER, wTimeZone INTEGER, eModemCommand INTEGER, tInitStrPC TEXT, tInitStrPanel TEXT,
    tNetModDialStr TEXT, tNumPCModem TEXT, wModDisc INTEGER, wModRetr INTEGER, wNetRetr INTEGER);
CREATE TABLE NetworksDaylight (ID INTEGER PRIMARY KEY, tDesc TEXT, dtStart DATETIME, dtEnd DATETIME, iShiftMinutes INTEGER);
CREATE TABLE Panels (ID INTEGER PRIMARY KEY, tDesc TEXT, b825 INTEGER, IdNetwork INTEGER, IdHardware INTEGER, wACType INTEGER,
    wIODOBoardExist INTEGER, bDoublePanel INTEGER, bAnalog INTEGER, iEventNum INTEGER, iFullUploadNum INTEGER, bFWUpdating INTEGER,
    bVersionOK INTEGER, tFirmware TEXT, tBootloader TEXT, dtLastDate DATETIME, dtPanelClock DATETIME, lTimespanTicks INTEGER,
    bAntipassSoft INTEGER, IdTimezoneAntipass INTEGER, wEventFilter INTEGER, wUSBAlarmRange INTEGER, iTimeZoneLocation INTEGER,
    bDayLight INTEGER, bPTZpresetCamera1 INTEGER, bPTZpresetCamera2 INTEGER, dtCommunicationTimeout DATETIME,
    bCurrentUserCount INTEGER, wSounder INTEGER, wSounderManual INTEGER, bytStatus INTEGER, bytEnabled INTEGER,
    bytVoltageStatus INTEGER, bCaseTamper INTEGER, bVOutStatus INTEGER, bVInStatus INTEGER, bBatteryStatus INTEGER,
    bAuxStatus INTEGER, bReadersVoltage INTEGER);
CREATE TABLE PanelFilter (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, BitFilter INTEGER, ByteFilter INTEGER);
CREATE TABLE Doors (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, wDoorNumber INTEGER, IdOutput INTEGER, bRex INTEGER,
    bPolarity INTEGER, wAutoRelock INTEGER, bFirstDelay INTEGER, dtStrikeExtended DATETIME, dtHeldAlert DATETIME, dtStrike DATETIME,
    dtForced DATETIME, bHeldAlert INTEGER, bForced INTEGER, Input425Monitor INTEGER, bInterlock INTEGER, eCameraType INTEGER,
    iCamera INTEGER, iCameraOption INTEGER, dtVitraxRecording DATETIME, wStatus INTEGER, wStatusManual INTEGER);
CREATE TABLE Input (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, IdInOut INTEGER, eIOType INTEGER, eType INTEGER,
    dtDelay DATETIME, DoorId INTEGER, iRelaySlot INTEGER, wInputArmed INTEGER, wStatus INTEGER, wStatusManual INTEGER);
CREATE TABLE Output (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, IdInOut INTEGER, eIOType INTEGER, eType INTEGER,
    dtDelay DATETIME, DoorId INTEGER, iRelaySlot INTEGER, wInputArmed INTEGER, wStatus INTEGER, wStatusManual INTEGER);
CREATE TABLE InputGroup (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE OutputGroup (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE InputPanel (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, IdInOut INTEGER, IdInOutGroup INTEGER);
CREATE TABLE OutputPanel (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, IdInOut INTEGER, IdInOutGroup INTEGER);
CREATE TABLE Reader (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, wReader INTEGER, IdDoor INTEGER, IdReaderFormat INTEGER,
    eReader INTEGER, eReader2 INTEGER, eKeypad INTEGER, eOperation INTEGER, eOperationTZ INTEGER, IdTimezone INTEGER,
    bReaderOut INTEGER, bOpenDoor INTEGER, bCounter INTEGER, bAntipassEnabled INTEGER, IdTimezoneAntipass INTEGER,
    bAntipassSoft INTEGER, iTimeAntipassMinutes INTEGER, bCheckSite INTEGER, bRLed INTEGER, eCardAndCardUser INTEGER,
    IsRuleType INTEGER, eCameraType INTEGER, iCamera INTEGER, iCameraOption INTEGER, dtVitraxRecording DATETIME,
    bCameraLogged INTEGER, bCameraGranted INTEGER, bCameraDenied INTEGER, bCameraRecorded INTEGER, wStatus INTEGER,
    wStatusManual INTEGER);
CREATE TABLE LinksPanel (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, wSource INTEGER, eSourceType INTEGER, bEnabled INTEGER,
    iPriority INTEGER, eEvent INTEGER, bGlobalOutput INTEGER, eOperation INTEGER, eDestinationType INTEGER, wDestination INTEGER,
    IdTimeZone INTEGER, bAlarm INTEGER, wPTZPresetPozition INTEGER, dtTime DATETIME, ToggleClose INTEGER);
CREATE TABLE LinkAlarmPC (ID INTEGER PRIMARY KEY, tDesc TEXT, IdLink INTEGER, tPCName TEXT, bPopup INTEGER);
CREATE TABLE Download (ID INTEGER PRIMARY KEY, tDesc TEXT, IdNetwork INTEGER, IdPanel INTEGER, eCommand INTEGER, IdRecord INTEGER,
    iTemp1 INTEGER, iTemp2 INTEGER, bFailed INTEGER, tMassIds TEXT);
CREATE TABLE StatusMaps (ID INTEGER PRIMARY KEY, tDesc TEXT, IdMapParent INTEGER, IdOperator INTEGER, arrImage BLOB);
CREATE TABLE StatusMapItems (ID INTEGER PRIMARY KEY, tDesc TEXT, IdStatusMap INTEGER, eItemType INTEGER, IdItem INTEGER, iX INTEGER,
    iY INTEGER);


-- events, system messages, reports and alarms


-- HLX alarm panels


-- time and attendance


-- cameras, plate readers, vehicles and interlinks


