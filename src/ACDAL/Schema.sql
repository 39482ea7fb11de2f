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
CREATE TABLE ReaderFormatRules (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReaderFormat INTEGER);
CREATE TABLE ReaderRuleData (ID INTEGER PRIMARY KEY, tDesc TEXT, IdReaderFormat INTEGER, eRuleType INTEGER, wByte BLOB);
CREATE TABLE ExtraAction (ID INTEGER PRIMARY KEY, tDesc TEXT, eAction INTEGER, tPath TEXT, iPeriodDays INTEGER, dtLastAction DATETIME);
CREATE TABLE UserGroupCarParking (ID INTEGER PRIMARY KEY, tDesc TEXT, iAccessAreaId INTEGER, UserGroupId INTEGER,
    iCarParkingCurrCount INTEGER, iCarParkingMaxCount INTEGER);


-- networks, panels, readers, doors, inputs, outputs, links and downloads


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


-- time and attendance


-- cameras, plate readers, vehicles and interlinks


