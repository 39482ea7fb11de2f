-- Schema of the Brarenix Musketeer server's database (SQLite). One table per ACDAL class, named as the class without
-- its "DB" ending; the columns are named as the public fields of the entity the class stores (Hungarian names:
-- i/Id/w integers, b booleans 0/1, t text, dt DATETIME text 'yyyy-MM-dd HH:mm:ss.fff', ts TimeSpan ticks, e enums as
-- integers). DB.InitDB runs this file on a new database. Statements are separated by semicolons at line ends.

-- core

CREATE TABLE Run (ID INTEGER PRIMARY KEY, tDesc TEXT, iVersionDB INTEGER, iVersionServer INTEGER, iLanguage INTEGER, Culture TEXT,
    NeitralCulture TEXT, tPCName TEXT, bExternalPhotos INTEGER, bShowdownloadSucceed INTEGER, bSavePanelFailedMessages INTEGER,
    bPopupOnCommunicationLost INTEGER, bTimeKeeper INTEGER, bUseEventBuffer INTEGER);
CREATE TABLE Backup (ID INTEGER PRIMARY KEY, tDesc TEXT, eDataBaseAction INTEGER, iPeriodDays INTEGER, dtDataBaseAction DATETIME,
    dtLastAction DATETIME, tBackUpFolder TEXT, tFilePrefix TEXT, tExportDBName TEXT, bExportAccDenied INTEGER, bExportAccGrant INTEGER,
    bExportAccRecord INTEGER);

-- people and credentials

CREATE TABLE Employees (ID INTEGER PRIMARY KEY, tDesc TEXT, tFirstName TEXT, tLastName TEXT, tIdNumber TEXT, EmpNumCompany INTEGER,
    IdDepartment INTEGER, IdAccGrp INTEGER, IdCarParkingGroup INTEGER, tCarParking TEXT, iEmpSlot INTEGER, tCodePIN TEXT, tCodePINDuress TEXT,
    dtStartDate DATETIME, dtStopDate DATETIME, bValidDate INTEGER, IdOutputsGroup INTEGER, bExtended INTEGER, bHandicap INTEGER,
    bAccessDenied INTEGER, bMasterUser INTEGER, bEnabledCount INTEGER, bNewCounter INTEGER, iCounter INTEGER, IdTZReader BLOB,
    wParkingSubGroup INTEGER, wCardAndCardGroup INTEGER, iAntipassbackImmunity INTEGER, bHLXArm INTEGER, cColor INTEGER,
    eVisitorDisable INTEGER, iVisitorEnableArea INTEGER, arrPicture BLOB);
CREATE INDEX IX_Employees_EmpNumCompany ON Employees (EmpNumCompany);
CREATE TABLE Cards (ID INTEGER PRIMARY KEY, tDesc TEXT, iCardCode INTEGER, iSiteCode INTEGER, eCardType INTEGER, IdEmpNum INTEGER, wStatus INTEGER,
    dtSaved DATETIME, IdCardSlot INTEGER, IdUserSlot INTEGER, IdCardAutomation INTEGER, bShown INTEGER);
CREATE INDEX IX_Cards_Code ON Cards (iCardCode, iSiteCode);
CREATE INDEX IX_Cards_IdEmpNum ON Cards (IdEmpNum);
CREATE TABLE EmployeeUserField (ID INTEGER PRIMARY KEY, tDesc TEXT, IdUser INTEGER, IdField INTEGER, tValue TEXT);
CREATE TABLE UserField (ID INTEGER PRIMARY KEY, tDesc TEXT, iType INTEGER, iOrder INTEGER);
CREATE TABLE UserFieldList (ID INTEGER PRIMARY KEY, tDesc TEXT, IdField INTEGER);
CREATE TABLE UserStatus (ID INTEGER PRIMARY KEY, tDesc TEXT, PanelId INTEGER, IdEmp INTEGER, bCounter INTEGER, iCounter INTEGER);
CREATE TABLE UserCardAndCardGroup (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE CardAutomations (ID INTEGER PRIMARY KEY, tDesc TEXT, bEnabled INTEGER, iDays INTEGER, wCardStatus INTEGER);
CREATE TABLE CardClubDesign (ID INTEGER PRIMARY KEY, tDesc TEXT, bLandscape INTEGER, arrBackground BLOB);
CREATE TABLE CardDesignField (ID INTEGER PRIMARY KEY, tDesc TEXT, IdCardClubDesign INTEGER, tField TEXT, iLeft INTEGER, iTop INTEGER, iFontSize INTEGER);
CREATE TABLE Department (ID INTEGER PRIMARY KEY, tDesc TEXT);
INSERT INTO Department (ID, tDesc) VALUES (10000, 'Visitors');
CREATE TABLE Operators (ID INTEGER PRIMARY KEY, tDesc TEXT, tPassword TEXT);
INSERT INTO Operators (ID, tDesc, tPassword) VALUES (1, 'admin', 'pbkdf2$10000$bXVza2V0ZWVyLWFkbWluIQ==$HCkN0OLrMIZfqP0y1Ezo3f9ITDw=');
CREATE TABLE CompanyDetails (ID INTEGER PRIMARY KEY, tDesc TEXT, tAddress TEXT, tPhone TEXT, tEmail TEXT, arrLogo BLOB);
CREATE TABLE Color (ID INTEGER PRIMARY KEY, tDesc TEXT, cAccessGranted INTEGER, cAccessDenied INTEGER, cAlarm INTEGER, cOther INTEGER);
CREATE TABLE Site (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE SiteCode (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReader INTEGER, IdSiteCode INTEGER);

-- access rules

CREATE TABLE AccGrp (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE AccReaderTZ (ID INTEGER PRIMARY KEY, tDesc TEXT, IdAccGrp INTEGER, IdReader INTEGER, IdTimeZone INTEGER);
CREATE TABLE Timezones (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE TimezoneDay (ID INTEGER PRIMARY KEY, tDesc TEXT, IdTimezone INTEGER, eDay INTEGER, tStart DATETIME, tEnd DATETIME);
CREATE TABLE Holiday (ID INTEGER PRIMARY KEY, tDesc TEXT, dtDate DATETIME, bEvery INTEGER);
CREATE TABLE AccArea (ID INTEGER PRIMARY KEY, tDesc TEXT, IdParent INTEGER, iLevel INTEGER, IsParking INTEGER, tDescCarParking TEXT,
    bCarParkingByGroup INTEGER, iCarParkingCurrCounter INTEGER, iCarParkingMaxCounter INTEGER);
CREATE TABLE AccAreaReader (ID INTEGER PRIMARY KEY, tDesc TEXT, IdAccessArea INTEGER, IdReader INTEGER, IdPanel INTEGER, bExit INTEGER);
CREATE TABLE GlobalAp (ID INTEGER PRIMARY KEY, tDesc TEXT, IdAccessArea INTEGER, bSoft INTEGER, IdTimeZone INTEGER);
CREATE TABLE Slot (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, iSlot INTEGER, IdUser INTEGER, IdCard INTEGER);
CREATE TABLE ReaderAccess (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReader INTEGER, tPcName TEXT);
CREATE TABLE DoorWarning (ID INTEGER PRIMARY KEY, tDesc TEXT, IdDoor INTEGER, tPcName TEXT, bPopupEnabled INTEGER);
CREATE TABLE ReaderFormat (ID INTEGER PRIMARY KEY, tDesc TEXT, wNumberOfBytes INTEGER, eAuxType INTEGER, bFasility INTEGER,
    iMaxFasility INTEGER, iMaxCardID INTEGER);
INSERT INTO ReaderFormat (ID, tDesc) VALUES (2, 'Unique card'), (12, 'Unique PIN');
CREATE TABLE ReaderFormatRules (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReaderFormat INTEGER);
CREATE TABLE ReaderRuleData (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReaderFormat INTEGER, eRuleType INTEGER, wByte BLOB);
CREATE TABLE ExtraAction (ID INTEGER PRIMARY KEY, tDesc TEXT, eAction INTEGER, tPath TEXT, iPeriodDays INTEGER, dtLastAction DATETIME);
CREATE TABLE UserGroupCarParking (ID INTEGER PRIMARY KEY, tDesc TEXT, iAccessAreaId INTEGER, UserGroupId INTEGER,
    iCarParkingCurrCount INTEGER, iCarParkingMaxCount INTEGER);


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
    IdTimeZone INTEGER, bAlarm INTEGER, wPTZPresetPozition INTEGER, dtTime DATETIME, ToggleClose INTEGER,
    tEventDesc TEXT, iCamera INTEGER, eCameraType INTEGER, eCameraPopupOption INTEGER, dtVitraxRecording DATETIME);
CREATE TABLE LinkAlarmPC (ID INTEGER PRIMARY KEY, tDesc TEXT, IdLink INTEGER, tPCName TEXT, bPopup INTEGER);
CREATE TABLE Download (ID INTEGER PRIMARY KEY, tDesc TEXT, IdNetwork INTEGER, IdPanel INTEGER, eCommand INTEGER, IdRecord INTEGER,
    iTemp1 INTEGER, iTemp2 INTEGER, bFailed INTEGER, tMassIds TEXT);
CREATE TABLE StatusMaps (ID INTEGER PRIMARY KEY, tDesc TEXT, IdMapParent INTEGER, IdOperator INTEGER, arrImage BLOB);
CREATE TABLE StatusMapItems (ID INTEGER PRIMARY KEY, tDesc TEXT, IdStatusMap INTEGER, eItemType INTEGER, IdItem INTEGER, iX INTEGER,
    iY INTEGER);


-- events, system messages, reports and alarms

CREATE TABLE Event (ID INTEGER PRIMARY KEY, tDesc TEXT, iEventType INTEGER, iEventSubType INTEGER, iEventSource INTEGER, iEventNum INTEGER,
    IdPanel INTEGER, IdNetwork INTEGER, IdReader INTEGER, IdEmpNum INTEGER, IdEmpSlot INTEGER, IdCardSlot INTEGER, CameraId INTEGER,
    dtEventUpload TEXT, dtEventReal TEXT, tFullName TEXT, iCardCode INTEGER, iSiteCode INTEGER, wCarParkingSubGroup INTEGER, cColor INTEGER,
    IdLink INTEGER, bHandled INTEGER, dtHandled TEXT, IdOperator INTEGER, tOperator TEXT, tHandleDesc TEXT);
CREATE INDEX IX_Event_Real ON Event (dtEventReal);
CREATE INDEX IX_Event_Panel ON Event (IdPanel, dtEventReal);
CREATE INDEX IX_Event_Emp ON Event (IdEmpNum, dtEventReal);
CREATE TABLE EventFilter (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, tPCName TEXT, iEventType INTEGER);
CREATE TABLE Messages (ID INTEGER PRIMARY KEY, tDesc TEXT, eMessageType INTEGER, dtDate TEXT, bSuccess INTEGER, tAction TEXT, tActionEng TEXT,
    tEntity TEXT, tEntityEng TEXT, tDescEng TEXT, IdPanel INTEGER, tOperator TEXT, IdOperator INTEGER, tLocation TEXT, tDetails TEXT, tDetailsEng TEXT);
CREATE INDEX IX_Messages_Date ON Messages (dtDate);
CREATE TABLE Report (ID INTEGER PRIMARY KEY, tDesc TEXT, dtDate TEXT, dtFirst TEXT, dtLast TEXT, tsTotal INTEGER, iCount INTEGER, IdEmpNum INTEGER,
    tFullName TEXT, tDepartment TEXT, tAccessGroup TEXT, dtStartDate TEXT, dtStopDate TEXT, IdReader INTEGER, tReader TEXT, IdPanel INTEGER,
    tPanel TEXT, IdArea INTEGER, tArea TEXT, bExit INTEGER, iEventType INTEGER, iEventSubType INTEGER, iCardCode INTEGER, iSiteCode INTEGER,
    IdOperator INTEGER, tOperator TEXT, tAction TEXT, tDetails TEXT, IdTimezone INTEGER, tTimezone TEXT);
CREATE TABLE ReportObject (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReport TEXT UNIQUE, tPath TEXT, tComp TEXT, tReportType TEXT, tObj TEXT,
    iType INTEGER, iReportNumber INTEGER);
CREATE TABLE ReportAuto (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReport TEXT UNIQUE, bEnabled INTEGER, ePeriod INTEGER, iInterval INTEGER,
    dtStart TEXT, dtNextTime TEXT, tEmail TEXT, tExportPath TEXT);
CREATE TABLE LogonServer (ID INTEGER PRIMARY KEY, tDesc TEXT, LogonTime TEXT, LastInLiveTime TEXT);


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

CREATE TABLE TASchedule (ID INTEGER PRIMARY KEY, tDesc TEXT, tsStart INTEGER, tsEnd INTEGER, iWorkDays INTEGER, iGraceMinutes INTEGER);
CREATE TABLE TABreak (ID INTEGER PRIMARY KEY, tDesc TEXT, IdSchedule INTEGER, wLevel INTEGER, tsStart INTEGER, tsEnd INTEGER, bPaid INTEGER);
CREATE TABLE TAPayment (ID INTEGER PRIMARY KEY, tDesc TEXT, IdSchedule INTEGER, eLevel INTEGER, iFromMinutes INTEGER, iRatePercent INTEGER);
CREATE TABLE TATimegroup (ID INTEGER PRIMARY KEY, tDesc TEXT, IdSchedule INTEGER, IdDepartment INTEGER);
CREATE TABLE TAReaders (ID INTEGER PRIMARY KEY, tDesc TEXT, IdTimegroup INTEGER, IdReader INTEGER, bEntry INTEGER);
CREATE TABLE TAReport (ID INTEGER PRIMARY KEY, tDesc TEXT, IdTimegroup INTEGER, IdDepartment INTEGER, tUsers TEXT, dtFrom TEXT, dtTo TEXT,
    bExcept INTEGER);
CREATE TABLE TAEvents (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReport INTEGER, IdUser INTEGER, IdEvent INTEGER, IdReader INTEGER, bEntry INTEGER,
    dtEvent TEXT);
CREATE TABLE TAPreview (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReport INTEGER, IdUser INTEGER, dtDate TEXT, dtIn TEXT, dtOut TEXT,
    iWorkedMinutes INTEGER, iBreakMinutes INTEGER, iLateMinutes INTEGER, iEarlyMinutes INTEGER, bAbsent INTEGER);
CREATE TABLE TADetail (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPreview INTEGER, eLevel INTEGER, iMinutes INTEGER, iRatePercent INTEGER);
-- The TimeKeeper database (AxTraxNGTimeKeeper) is made from this same schema; the server fills its TK tables (users by
-- their company number, cards with their holder's company number) and takes back once each row of the TimeKeeper
-- change log (eChange: TimeKeeperDB.eTKChange, IdEntity: company number or card ID).
CREATE TABLE TimeKeeper (ID INTEGER PRIMARY KEY, eChange INTEGER, IdEntity INTEGER, dtChanged TEXT, bTaken INTEGER DEFAULT 0);
CREATE TABLE TKUser (ID INTEGER PRIMARY KEY, tDesc TEXT, tFirstName TEXT, tLastName TEXT, IdDepartment INTEGER);
CREATE TABLE TKCard (ID INTEGER PRIMARY KEY, tDesc TEXT, iCardCode INTEGER, iSiteCode INTEGER, eCardType INTEGER, IdEmpNum INTEGER);
CREATE TABLE TKAccGrp (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE TKDepartment (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE TKPanel (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE TKReader (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE TKEvent (ID INTEGER PRIMARY KEY, tDesc TEXT, dtEvent TEXT, IdReader INTEGER, iEventType INTEGER, EmpNumCompany INTEGER,
    iCardCode INTEGER);


-- cameras, plate readers, vehicles and interlinks

CREATE TABLE ViTraxServer (ID INTEGER PRIMARY KEY, tDesc TEXT, tIPAddress TEXT, iPort INTEGER, tUserName TEXT, tPassword TEXT, bEnabled INTEGER);
CREATE TABLE CameraViTrax (ID INTEGER PRIMARY KEY, tDesc TEXT, ServerVitraxId INTEGER, tCameraIdent TEXT, NetworkId INTEGER, PanelId INTEGER,
    IdReader INTEGER, IdOperator INTEGER, bChanelB INTEGER, bRecordStatus INTEGER, bMotionSnapshot INTEGER, bLPREnabled INTEGER,
    dOpenGateDelay REAL, Type INTEGER, TransmitTo INTEGER);
CREATE TABLE CameraOptions (ID INTEGER PRIMARY KEY, tDesc TEXT, IdCamera INTEGER, eCameraType INTEGER, tPCName TEXT, bLiveVideo INTEGER,
    bPopupMotion INTEGER);
CREATE TABLE CameraSnapshots (ID INTEGER PRIMARY KEY, tDesc TEXT, IdEvent INTEGER, IdHlxEvent INTEGER, CameraId INTEGER, eCameraType INTEGER,
    tCompName TEXT, tSnapLocation TEXT, dtSnapshot TEXT, Snapshot BLOB);
CREATE TABLE HikVisionServer (ID INTEGER PRIMARY KEY, tDesc TEXT, tIPAddress TEXT, iPort INTEGER, tUserName TEXT, tPassword TEXT);
CREATE TABLE HikVisionCamera (ID INTEGER PRIMARY KEY, tDesc TEXT, IdHikVisionServer INTEGER, iChannel INTEGER, bEnabled INTEGER, wStatus INTEGER,
    bMotionDetector INTEGER, bMotionSnapshot INTEGER);
CREATE TABLE DaServer (ID INTEGER PRIMARY KEY, tDesc TEXT, tIPAddress TEXT, iPort INTEGER, tUserName TEXT, tPassword TEXT);
CREATE TABLE DaCamera (ID INTEGER PRIMARY KEY, tDesc TEXT, IdDahuaServer INTEGER, iChannel INTEGER, IsMotionDetection INTEGER, SaveSnapshot INTEGER);
CREATE TABLE LprServer (ID INTEGER PRIMARY KEY, tDesc TEXT, tIPAddress TEXT, iPort INTEGER, MonitorPath TEXT, DataPlatePath TEXT);
CREATE TABLE LprCamera (ID INTEGER PRIMARY KEY, tDesc TEXT, IdLPRServer INTEGER, tCameraIdent TEXT);
CREATE TABLE InputLpr (ID INTEGER PRIMARY KEY, tDesc TEXT, IdPanel INTEGER, IdCamera INTEGER, wInputSlot INTEGER, bEntry INTEGER);
CREATE TABLE LPROutput (ID INTEGER PRIMARY KEY, tDesc TEXT, LPRCameraId INTEGER, PanelId INTEGER, wOtputSlot INTEGER);
CREATE TABLE Vehicle (ID INTEGER PRIMARY KEY, tDesc TEXT, VehiclePlateInfo TEXT, AccessGroup INTEGER, VehicleType INTEGER, tManufactor TEXT,
    tModel TEXT, tColor TEXT, IdEmployee INTEGER);
CREATE TABLE VehiclType (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE VehicleManufator (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE VehicleAccessGroup (ID INTEGER PRIMARY KEY, tDesc TEXT);
CREATE TABLE VehicleAccessGrpCameraTZ (ID INTEGER PRIMARY KEY, tDesc TEXT, IdVehicleAccessGroup INTEGER, IdLPRCamera INTEGER, IdTimeZone INTEGER);
CREATE TABLE Interlink (ID INTEGER PRIMARY KEY, tDesc TEXT, bEnabled INTEGER, IdPanel INTEGER, IdReader INTEGER, iEventType INTEGER, IdCamera INTEGER,
    eCameraType INTEGER, IdOutputPanel INTEGER, wOutputSlot INTEGER);


