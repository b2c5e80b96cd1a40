-- Empty module file of database version 66: the tables that the factories read and write
-- (DataFactory/*.cs), with the keys and defaults of the versioned DataLoaders. DB/make_templates.py
-- makes DB/Config/66_0_0/*.sqlite from these scripts.
CREATE TABLE AccessCodes (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    code TEXT,
    userId INTEGER
);
CREATE TABLE AutoCleaningPrograms (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    name TEXT,
    description TEXT,
    waitTimeSec INTEGER,
    cleaningMasterModuleId INTEGER,
    flushMedium INTEGER DEFAULT 0,
    rinseMedium INTEGER DEFAULT 0
);
CREATE TABLE BillingSettings (
    description TEXT PRIMARY KEY NOT NULL,
    autoBilling BOOL,
    listCredits INTEGER,
    listPools BOOL,
    poolsDetailed BOOL,
    exportFile BOOL,
    listSystemJournal BOOL,
    listModeUnauthDrawings INTEGER,
    maxCountUnauthDrawings INTEGER,
    listModeUnauthTapActivities INTEGER,
    maxCountUnauthTapActivities INTEGER,
    listModeUnusedCredits INTEGER,
    maxCountUnusedCredits INTEGER,
    listErrors BOOL,
    listLogEvents BOOL,
    listFlowCounterValues BOOL,
    userStartDisabled BOOL,
    emailSettings INTEGER,
    summarizedUserView INTEGER,
    shiftReport BOOL,
    shiftDayTimes TEXT,
    shiftTransitionMinutes INTEGER,
    automaticBillingGroup INTEGER
);
CREATE TABLE CanDomainNames (
    busDomain INTEGER,
    description TEXT,
    name TEXT
);
CREATE TABLE CanDomains (
    busDomain INTEGER,
    moduleId INTEGER
);
CREATE TABLE CanSensorTemplates (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER DEFAULT 11,
    name TEXT,
    description TEXT,
    unit TEXT DEFAULT '°C',
    format INTEGER DEFAULT 0,
    calPoint1Raw INTEGER DEFAULT 0,
    calPoint1Phys REAL DEFAULT -100.0,
    calPoint2Raw INTEGER DEFAULT 1000,
    calPoint2Phys REAL DEFAULT 0.0,
    calPoint3Raw INTEGER DEFAULT 1500,
    calPoint3Phys REAL DEFAULT 50.0,
    calPoint4Raw INTEGER DEFAULT 2000,
    calPoint4Phys REAL DEFAULT 100.0,
    hysteresis REAL DEFAULT 1.0,
    selectable INTEGER DEFAULT 0
);
CREATE TABLE ChangeLog (
    version INTEGER,
    scriptName TEXT,
    applied DATETIME
);
CREATE TABLE DrinkArticleGroups (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    name TEXT,
    number INTEGER,
    deleteable INTEGER
);
CREATE TABLE DrinkArticles (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    name TEXT,
    shortName TEXT,
    plu INTEGER,
    state INTEGER,
    groupId INTEGER,
    productGroupId INTEGER,
    pluRange INTEGER,
    cashArticleName TEXT,
    defaultAmount INTEGER,
    poolGroupId INTEGER,
    globalArticleId INTEGER,
    imageId INTEGER,
    description TEXT,
    type INTEGER,
    price1InCent INTEGER DEFAULT 0,
    price2InCent INTEGER DEFAULT 0,
    price3InCent INTEGER DEFAULT 0,
    price4InCent INTEGER DEFAULT 0,
    drinkArticleGroupId INTEGER
);
CREATE TABLE DrinkArticlesInUse (
    articleId INTEGER,
    moduleId INTEGER
);
CREATE TABLE EmailAccounts (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    host TEXT,
    sender TEXT,
    auth TEXT,
    user TEXT,
    password TEXT,
    port INTEGER
);
CREATE TABLE EmailRecipients (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    email TEXT,
    actionId INTEGER,
    accountId INTEGER
);
CREATE TABLE FlowCounterTemplates (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    name TEXT,
    impulsesPerLiter INTEGER,
    stopCorrectionImpulses INTEGER,
    thresholdLowImpPerSec INTEGER,
    adjustTolerancePercent INTEGER
);
CREATE TABLE GlobalArticles (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    number INTEGER,
    manufacturer INTEGER,
    supplier INTEGER
);
CREATE TABLE GlobalLocks (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    moduleId INTEGER,
    lockGroup1 INTEGER,
    lockGroup2 INTEGER,
    lockGroup3 INTEGER
);
CREATE TABLE GlobalSettings (
    description TEXT PRIMARY KEY NOT NULL,
    dayChangeTime INTEGER,
    creditMaxAmount INTEGER,
    creditPluValidation INTEGER,
    creditDeleteMinutes INTEGER,
    minusCreditDeleteMinutes INTEGER,
    heelDeleteMinutes INTEGER,
    lowerDeleteMinutes INTEGER,
    poolSettleMinutes INTEGER,
    poolDebitConversionMinutes INTEGER,
    valveSettleMinutes INTEGER,
    articleSettleMinutes INTEGER,
    currencySymbol TEXT,
    currencyText TEXT,
    allDebitToCash BOOL,
    freeDrawingsToCash BOOL,
    cashSpecialsDisabled BOOL,
    unusedCreditsUserId INTEGER,
    cloudSynchronisation INTEGER,
    cashShowWarnings BOOL,
    selfserviceToCash BOOL
);
CREATE TABLE HappyHours (
    priceGroup INTEGER,
    timeStart INTEGER,
    userGroupId INTEGER
);
CREATE TABLE KeyValueStore (
    key TEXT PRIMARY KEY NOT NULL,
    value TEXT,
    searchString TEXT
);
CREATE TABLE Locations (
    description TEXT PRIMARY KEY NOT NULL,
    name TEXT,
    name2 TEXT,
    address TEXT,
    zip TEXT,
    city TEXT,
    country TEXT
);
CREATE TABLE LockGroups (
    lockGroupId INTEGER PRIMARY KEY NOT NULL,
    description TEXT,
    name TEXT
);
CREATE TABLE PouringTransponders (
    id TEXT PRIMARY KEY NOT NULL,
    articleId INTEGER
);
CREATE TABLE SelfserviceRemotePoints (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    parameters TEXT,
    description TEXT
);
CREATE TABLE UserGroups (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    timeEnabled INTEGER,
    timeDisabled INTEGER,
    lockGroup1 BOOL,
    lockGroup2 BOOL,
    lockGroup3 BOOL
);
CREATE TABLE Users (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    customName TEXT,
    team INTEGER,
    deletable INTEGER,
    billingGroup INTEGER,
    userGroupId INTEGER,
    priceGroup INTEGER DEFAULT 0
);
INSERT INTO KeyValueStore (key, value) VALUES ('obsaTraVersion', '66.0.0');
INSERT INTO FlowCounterTemplates (name, impulsesPerLiter, stopCorrectionImpulses, thresholdLowImpPerSec, adjustTolerancePercent) VALUES
    ('Sonstiger', 250, 0, 0, 5);
-- The sensor templates every file has from version 63 on (as DataLoader63 adds them).
INSERT INTO CanSensorTemplates (type, name, description, unit, format, calPoint1Raw, calPoint1Phys, calPoint2Raw, calPoint2Phys, calPoint3Raw, calPoint3Phys, calPoint4Raw, calPoint4Phys, hysteresis, selectable) VALUES
    (10, 'Unbekannt',                     ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  1,   0),
    (11, 'KTY-81',                        ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  1,   1),
    (12, 'NTC-1k',                        ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  1,   1),
    (13, 'NTC-1k8',                       ' ',                      '°C',  0,  0,   -100,    1000,      0,   1500,     50,   2000,    100,  5,   1),
    (20, 'Unbekannt',                     ' ',                     'bar',  3,  0,      0,    1000,    2.5,   1500,   3.75,   2000,      5,  0.01, 0),
    (21, 'Hygiene-Sensor 0…5 bar',        'absolut',               'bar',  3,  0,      0,    1000,      2,   1500,      3,   2000,      5,  0.01, 1),
    (22, 'HUBA 505 0…4 bar',              'relativ',               'bar',  3,  0,      0,    1000,    2.5,   1500,   3.75,   2000,      5,  0.01, 1),
    (23, 'HUBA 505 0…12 bar',             'absolut',               'bar',  3,  0,      0,    1000,      6,   1500,      9,   2000,     12,  0.01, 1);
-- User groups (UserGroupEnum), valid the whole day, and the two administrators (SpecialUserEnum).
INSERT INTO UserGroups (id, timeEnabled, timeDisabled, lockGroup1, lockGroup2, lockGroup3) VALUES
    (1, 0, 86399, 1, 0, 0), (2, 0, 86399, 1, 0, 0), (3, 0, 86399, 1, 0, 0), (4, 0, 86399, 1, 0, 0),
    (5, 0, 86399, 1, 0, 0), (6, 0, 86399, 1, 0, 0), (7, 0, 86399, 1, 0, 0), (8, 0, 86399, 1, 0, 0),
    (9, 0, 86399, 1, 0, 0), (10, 0, 86399, 1, 0, 0), (11, 0, 86399, 1, 0, 0), (12, 0, 86399, 1, 0, 0),
    (13, 0, 86399, 1, 0, 0), (14, 0, 86399, 1, 0, 0), (15, 0, 86399, 1, 0, 0), (16, 0, 86399, 1, 0, 0);
INSERT INTO Users (id, team, deletable, billingGroup, userGroupId, priceGroup) VALUES
    (9000, 0, 0, 1000, 9, 0), (9999, 0, 0, 1000, 9, 0);
-- The one set of global settings and billing settings (as the new file assistant sets them).
INSERT INTO GlobalSettings (description, dayChangeTime, creditMaxAmount, creditPluValidation, creditDeleteMinutes,
    minusCreditDeleteMinutes, heelDeleteMinutes, lowerDeleteMinutes, poolSettleMinutes, poolDebitConversionMinutes,
    valveSettleMinutes, articleSettleMinutes, currencySymbol, currencyText, allDebitToCash, freeDrawingsToCash,
    cashSpecialsDisabled, cloudSynchronisation, cashShowWarnings, selfserviceToCash)
VALUES ('default', 0, 0, 0, 0, 30, 12, 0, 3, 15, 0, 0, '€', 'EUR', 1, 1, 0, 0, 0, 0);
INSERT INTO BillingSettings (description, autoBilling, listCredits, listPools, poolsDetailed, exportFile, listSystemJournal,
    listModeUnauthDrawings, maxCountUnauthDrawings, listModeUnauthTapActivities, maxCountUnauthTapActivities,
    listModeUnusedCredits, maxCountUnusedCredits, listErrors, listLogEvents, listFlowCounterValues, userStartDisabled,
    emailSettings, summarizedUserView, shiftReport, shiftDayTimes, shiftTransitionMinutes, automaticBillingGroup)
VALUES ('default', 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, '', 0, 0);
