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


