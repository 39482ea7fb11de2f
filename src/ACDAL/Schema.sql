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


