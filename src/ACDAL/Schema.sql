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


-- networks, panels, readers, doors, inputs, outputs, links and downloads


-- events, system messages, reports and alarms


-- HLX alarm panels


-- time and attendance


-- cameras, plate readers, vehicles and interlinks


