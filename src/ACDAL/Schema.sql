-- Schema of the Brarenix Musketeer server's database (SQLite). One table per ACDAL class, named as the class without
-- its "DB" ending; the columns are named as the public fields of the entity the class stores (Hungarian names:
-- i/Id/w integers, b booleans 0/1, t text, dt DATETIME text 'yyyy-MM-dd HH:mm:ss.fff', ts TimeSpan ticks, e enums as
-- integers). DB.InitDB runs this file on a new database. Statements are separated by semicolons at line ends.

-- core

CREATE TABLE Run (ID INTEGER PRIMARY KEY, iVersionDB INTEGER, iVersionServer INTEGER, iLanguage INTEGER, Culture TEXT, NeitralCulture TEXT,
    bExternalPhotos INTEGER, bShowdownloadSucceed INTEGER, bSavePanelFailedMessages INTEGER, bPopupOnCommunicationLost INTEGER,
    bTimeKeeper INTEGER, bUseEventBuffer INTEGER);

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


-- networks, panels, readers, doors, inputs, outputs, links and downloads


-- events, system messages, reports and alarms


-- HLX alarm panels


-- time and attendance


-- cameras, plate readers, vehicles and interlinks


