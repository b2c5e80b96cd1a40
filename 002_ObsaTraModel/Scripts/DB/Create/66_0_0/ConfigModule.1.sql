-- Empty module file of database version 66: the tables that the factories read and write
-- (DataFactory/*.cs), with the keys and defaults of the versioned DataLoaders. DB/make_templates.py
-- makes DB/Config/66_0_0/*.sqlite from these scripts.
CREATE TABLE AdditionalValidArticles (
    keyId INTEGER,
    pieces INTEGER,
    articleId INTEGER
);
CREATE TABLE AllowedTableRanges (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    start INTEGER,
    end INTEGER
);
CREATE TABLE AutoCleanerConfig (
    canNodeId INTEGER,
    flowCounterId INTEGER,
    lyeType INTEGER,
    maxWaterFlowMlPerSec INTEGER,
    maxSodaFlowMlPerSec INTEGER,
    maxLyeFlowMlPerSec INTEGER,
    lyeContainerVolumeMl INTEGER,
    supplyAmountMl INTEGER,
    aquastopAmountWaterL INTEGER,
    aquastopAmountSodaL INTEGER,
    inflowRateL10 INTEGER
);
CREATE TABLE AutoCleaningProgramTaplines (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    autoCleaningProgramId INTEGER,
    tapLayoutId INTEGER,
    waterPreFlushMultiplicator10 INTEGER,
    lyePreFlushMultiplicator10 INTEGER,
    lyePushingAmountMl INTEGER,
    lyePushingPauseSeconds INTEGER,
    lyePushingMaxRepeat INTEGER,
    lyeCleaningTimeSeconds INTEGER,
    flushMultiplicator10 INTEGER,
    co2CleaningMultiplicator10 INTEGER,
    disinfectPreFlushMultiplicator10 INTEGER,
    disinfectPushingAmountMl INTEGER,
    disinfectPushingPauseSeconds INTEGER,
    disinfectPushingMaxRepeat INTEGER,
    disinfectCleaningTimeSeconds INTEGER,
    rinseMultiplicator10 INTEGER,
    ventValveOpenTimeSeconds10 INTEGER,
    newProgramNumber INTEGER,
    oldProgramNumber INTEGER
);
CREATE TABLE AuxValves (
    controllingValveId INTEGER,
    auxiliaryValveId INTEGER
);
CREATE TABLE BaseLoadSwitchers (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    canNodeId INTEGER,
    baseLoadNumber INTEGER,
    maxAllowedActive INTEGER,
    pressureSensorSwitchingThreshold INTEGER,
    waitFirstSwitchingSeconds INTEGER,
    waitFurtherSwitchingSeconds INTEGER,
    emergencySetPressurePercent INTEGER,
    drainTimeSeconds10 INTEGER
);
CREATE TABLE BonParserCashes (
    cashId INTEGER,
    key TEXT,
    value TEXT
);
CREATE TABLE CanDisplays (
    canNodeId INTEGER,
    defaultTexts TEXT,
    keyMode INTEGER
);
CREATE TABLE CanFailureInputs (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    number INTEGER,
    severity INTEGER,
    text TEXT,
    displayIds TEXT,
    repeatIntervalSeconds INTEGER,
    lockWhenActive INTEGER,
    canNodeId INTEGER,
    delaySeconds INTEGER DEFAULT 0,
    share TEXT DEFAULT NULL,
    signalingValveId INTEGER DEFAULT NULL,
    disabled BOOL DEFAULT 0
);
CREATE TABLE CanNodeObjects (
    canNodeId INTEGER,
    objectIndex INTEGER,
    subIndex INTEGER,
    value INTEGER,
    length INTEGER,
    comment TEXT
);
CREATE TABLE CanNodes (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    busId INTEGER,
    description TEXT,
    type INTEGER,
    state0 INTEGER,
    state1 INTEGER,
    updateIntervalMs INTEGER,
    autoCleaning BOOL,
    canManualTerminated BOOL,
    productCode INTEGER,
    serialNumber INTEGER,
    revisionNumber INTEGER,
    lockType INTEGER,
    lockIndex INTEGER,
    doNotTouch BOOL,
    nodeInactive BOOL
);
CREATE TABLE CanSensors (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    canNodeId INTEGER,
    number INTEGER,
    text TEXT,
    info TEXT,
    type INTEGER,
    displayIds TEXT,
    repeatIntervalSeconds INTEGER,
    offsetUnits REAL,
    factor REAL,
    limitWarnHigher REAL,
    LimitWarnLower REAL,
    limitErrorHigher REAL,
    LimitErrorLower REAL,
    share TEXT,
    unit TEXT,
    format INTEGER,
    calPoint1Raw INTEGER,
    calPoint1Phys REAL,
    calPoint2Raw INTEGER,
    calPoint2Phys REAL,
    calPoint3Raw INTEGER,
    calPoint3Phys REAL,
    calPoint4Raw INTEGER,
    calPoint4Phys REAL,
    limitWarnDelaySeconds INTEGER,
    limitErrorDelaySeconds INTEGER,
    hysteresis REAL DEFAULT 1.0,
    warnSignValveId INTEGER DEFAULT NULL,
    errorSignValveId INTEGER DEFAULT NULL,
    disabled BOOL DEFAULT 0
);
CREATE TABLE CanTempSensors (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    number INTEGER,
    text TEXT,
    displayIds TEXT,
    repeatIntervalSeconds INTEGER,
    offsetDegrees REAL,
    factor REAL,
    limitWarnDegrees REAL,
    limitErrorDegrees REAL,
    canNodeId INTEGER
);
CREATE TABLE CashTicketPrinters (
    cashId INTEGER,
    cashIp TEXT,
    printerId INTEGER
);
CREATE TABLE Cashes (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    protocol INTEGER,
    description TEXT,
    flags INTEGER,
    timeoutMs INTEGER,
    mode INTEGER,
    forwardBon BOOL,
    printTicket BOOL,
    interfaceType INTEGER,
    interfaceId INTEGER
);
CREATE TABLE ChangeLog (
    version INTEGER,
    scriptName TEXT,
    applied DATETIME
);
CREATE TABLE CodeCapDevices (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    scannerId INTEGER,
    valveId INTEGER,
    lockType INTEGER,
    lockIndex INTEGER,
    onIntervalMs INTEGER,
    offIntervalMs INTEGER
);
CREATE TABLE ContainerScalePools (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    overToleranceMl INTEGER,
    overToleranceMaxMl INTEGER,
    overToleranceRangePercent INTEGER,
    lowTolerancePercent INTEGER,
    drawPauseSeconds INTEGER,
    preDrawAllowed BOOL,
    price REAL,
    articleId INTEGER,
    billableKeyId INTEGER,
    minusCreditDeleteMinutes INTEGER,
    poolSettleMinutes INTEGER,
    poolDebitConversionMinutes INTEGER,
    useGlobalSettings BOOL,
    staffAllowed BOOL,
    breakfastAllowed BOOL
);
CREATE TABLE DedicatedArticles (
    amount INTEGER,
    pieces INTEGER,
    keyId INTEGER,
    articleId INTEGER
);
CREATE TABLE DefaultUsers (
    type INTEGER,
    lockIndex INTEGER,
    timeEnabled INTEGER,
    userId INTEGER
);
CREATE TABLE Devices (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    protocol INTEGER,
    timeoutMs INTEGER,
    mode INTEGER,
    preDraw BOOL,
    offlineNotification BOOL,
    pollingIntervalMs INTEGER,
    flags INTEGER,
    lockType INTEGER,
    lockIndex INTEGER,
    interfaceType INTEGER,
    interfaceId INTEGER
);
CREATE TABLE DspiDevices (
    deviceId INTEGER,
    address INTEGER,
    billingActive BOOL
);
CREATE TABLE EmptyIndicators (
    Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    Name TEXT,
    Number INTEGER,
    State INTEGER,
    CanNodeId INTEGER,
    share TEXT DEFAULT NULL,
    Type INTEGER DEFAULT 0,
    Mode INTEGER DEFAULT 0,
    MinAmountMl INTEGER DEFAULT 0,
    signalingValveId INTEGER DEFAULT NULL
);
CREATE TABLE FlowCounters (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    name TEXT,
    number INTEGER,
    state INTEGER,
    impulsesPerLiter INTEGER,
    stopCorrectionImpulses INTEGER,
    thresholdLowImpPerSec INTEGER,
    canNodeId INTEGER,
    templateId INTEGER
);
CREATE TABLE InforCashes (
    cashId INTEGER,
    waiterId INTEGER,
    departmentId INTEGER,
    inquiryTimeoutSeconds INTEGER
);
CREATE TABLE KegSwitchers (
    id INTEGER,
    canNodeId INTEGER,
    feedLines INTEGER,
    maxAllowedActiveKegs INTEGER,
    pressureSensorSwitchingThreshold INTEGER,
    pressureBuildUpMaxWaitTimeSeconds10 INTEGER,
    waitAfterEmptySeconds10 INTEGER,
    maxVentAttempts INTEGER,
    maxVentTimeSeconds10 INTEGER,
    ventAttemptPauseSeconds10 INTEGER,
    ventTimeReductionSecondsPerHour INTEGER,
    automaticPostVents INTEGER,
    postVentTimeSeconds10 INTEGER,
    postVentPauseSeconds10 INTEGER,
    waterRinseDurationSeconds INTEGER,
    waterRinseWaitTimeSeconds INTEGER,
    additionalValvesFunction INTEGER,
    name TEXT,
    kegLineLengthMm INTEGER,
    kegLineDiameterMm10 INTEGER,
    kegLineVentOpenTimeSeconds10 INTEGER,
    tubeLengthMm INTEGER,
    tubeDiameterMm10 INTEGER,
    ventLineLengthMm INTEGER,
    ventLineDiameterMm10 INTEGER,
    tubeVentMode INTEGER,
    tubeVentOpenTimeSeconds10 INTEGER,
    waterFlushVentPresent INTEGER,
    PRIMARY KEY (id)
);
CREATE TABLE Keys (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    parentId INTEGER,
    sequenceNumber INTEGER,
    description TEXT,
    pieces INTEGER,
    price REAL,
    amount INTEGER,
    automode INTEGER,
    subCredit BOOL,
    extendedSettings INTEGER,
    timeEnabled INTEGER,
    timeDisabled INTEGER,
    colorScheme INTEGER,
    articleId INTEGER,
    debitPermPauseMs INTEGER,
    priceGroup INTEGER DEFAULT 1
);
CREATE TABLE Locks (
    type INTEGER,
    lockIndex INTEGER,
    lockGroup INTEGER,
    announceToIp TEXT,
    showInverted BOOL,
    defaultUserId INTEGER,
    PRIMARY KEY (type, lockIndex)
);
CREATE TABLE MaxCleaners (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    canNodeId INTEGER,
    waterSafetyTimeMinutes INTEGER,
    sodaSafetyTimeMinutes INTEGER,
    lyeSafetyTimeMinutes INTEGER,
    co2SurgeSafetyTimeMinutes INTEGER,
    co2SurgeValveActiveTimeSeconds10 INTEGER,
    co2SurgeValvePauseIntervalSeconds10 INTEGER,
    rinseActiveTimeSeconds INTEGER,
    rinseImpulses INTEGER,
    rinsePauseIntervalMinutes INTEGER,
    fillContainerImpulses INTEGER,
    co2SurgeCleaningFunction INTEGER,
    lyeCleaningFunction INTEGER
);
CREATE TABLE MixSequences (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    sequenceNumber INTEGER,
    type INTEGER,
    stepAmountMl INTEGER,
    rinseAmountMl INTEGER,
    additionRatio REAL,
    valvePulsingAmountMl INTEGER,
    pumpPowerPercent INTEGER,
    pauseMs INTEGER,
    foamIntervalMs INTEGER,
    tapLayoutId INTEGER,
    keyId INTEGER
);
CREATE TABLE Module (
    name TEXT PRIMARY KEY NOT NULL,
    language TEXT,
    timezone TEXT,
    confirmationWindowTimeoutSeconds INTEGER,
    screenSaverTimeoutMinutes INTEGER,
    workingMode INTEGER,
    creditMode INTEGER,
    preDraw BOOL,
    canTermination BOOL,
    postingExternalKeysDisabled BOOL,
    mdbAdvancePayment INTEGER,
    remoteLicenseKey TEXT,
    selfServiceTimeoutSeconds INTEGER,
    selfServiceConfirmationTimeoutSeconds INTEGER,
    selfServiceLoginTimeoutSeconds INTEGER,
    selfServiceLogoutTimeoutSeconds INTEGER,
    canNodeEnablesCleaner BOOL,
    pourButtonMode INTEGER,
    tapStartMode INTEGER,
    illuminationHighPercent INTEGER,
    illuminationLowPercent INTEGER,
    illuminationPowersavePercent INTEGER,
    emptyMessageTimeoutSeconds INTEGER,
    emptyMessageDisplays INTEGER,
    emptyMessageRepeatIntervalSeconds INTEGER,
    tableObligatory BOOL,
    placeNumberMax INTEGER,
    tableClearingSeconds INTEGER,
    tableReleaseMinutes INTEGER,
    tableOffset INTEGER,
    bonPrintFlags INTEGER,
    beepEnabled BOOL DEFAULT 1,
    poolCleaningDefaultEnabled BOOL DEFAULT 1,
    mainViewLayout TEXT DEFAULT NULL,
    hwPlattform INTEGER DEFAULT -1,
    screenOffTimeoutMinutes INTEGER,
    displayMode TEXT DEFAULT '0'
);
CREATE TABLE NetworkInterfaces (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    ip INTEGER,
    port INTEGER,
    protocol INTEGER
);
CREATE TABLE PouringDefaults (
    milliliters INTEGER,
    milliseconds INTEGER
);
CREATE TABLE PouringDevices (
    deviceId INTEGER,
    pauseMs INTEGER,
    startDelayMs INTEGER,
    heelCorrectionMs INTEGER,
    aeration BOOL
);
CREATE TABLE PressureControllers (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    saturationPress1Degrees INTEGER,
    saturationPress1Mbar INTEGER,
    saturationPress2Degrees INTEGER,
    saturationPress2Mbar INTEGER,
    overPressStandbyMbar INTEGER,
    overPressIdleMbar INTEGER,
    overPressLowMbar INTEGER,
    overPressHighMbar INTEGER,
    startFlowMl INTEGER,
    highFlowMl INTEGER,
    runTimePressIncrMbar INTEGER,
    runTimePressMaxMbar INTEGER,
    drinkTemperatureDegrees REAL DEFAULT 10.0,
    pressureSensorId INTEGER,
    temperatureSensorId INTEGER,
    emptyIndicatorKegId INTEGER,
    emptyIndicatorTapId INTEGER,
    emptyIndicatorId INTEGER,
    type INTEGER DEFAULT 0
);
CREATE TABLE Printers (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    description TEXT,
    interfaceType INTEGER,
    interfaceId INTEGER
);
CREATE TABLE ScaleDoorSensors (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    number INTEGER,
    canNodeId INTEGER
);
CREATE TABLE ScaleDoorUsers (
    userId INTEGER,
    scaleDoorId INTEGER
);
CREATE TABLE ScaleDoors (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    mode INTEGER,
    lockType INTEGER,
    lockIndex INTEGER,
    valveId INTEGER,
    doorSensorId INTEGER,
    isActive BOOL DEFAULT 0
);
CREATE TABLE Scales (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    number INTEGER,
    name TEXT,
    mode INTEGER,
    relevanceTimeoutSeconds INTEGER,
    relevanceThresholdDigits INTEGER,
    validityThresholdDigits INTEGER,
    driftThresholdDigits INTEGER,
    driftLimitMl INTEGER,
    adjustedTaraDigits INTEGER,
    adjustedGrossDigits INTEGER,
    adjustedContentUnits INTEGER,
    digitsPerContentUnit INTEGER,
    canNodeId INTEGER,
    doorId INTEGER,
    containerScalePoolId INTEGER,
    active INTEGER,
    capacity INTEGER,
    info TEXT DEFAULT NULL,
    unit TEXT DEFAULT '',
    format INTEGER DEFAULT 0,
    scalingFactor REAL DEFAULT 1.0
);
CREATE TABLE Scanners (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    description TEXT,
    interfaceType INTEGER,
    interfaceId INTEGER,
    parameters TEXT
);
CREATE TABLE SelfservicePoints (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    lockType INTEGER,
    lockIndex INTEGER,
    scannerId INTEGER,
    remoteSelfservicePoint INTEGER,
    parameters TEXT,
    pointType INTEGER DEFAULT 0
);
CREATE TABLE SelfserviceRemotePoints (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    parameters TEXT,
    description TEXT
);
CREATE TABLE SerialInterfaces (
    type INTEGER,
    port INTEGER,
    baud INTEGER,
    bits INTEGER,
    parity TEXT,
    stop INTEGER
);
CREATE TABLE SideUpKeys (
    keyId INTEGER,
    stationId INTEGER
);
CREATE TABLE SideUpStation (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    valveIndexS1 INTEGER,
    valveIndexV1 INTEGER,
    emptyIndexS2 INTEGER,
    valveIndexV2 INTEGER,
    timeoutS2 INTEGER,
    emptyIndexS3 INTEGER,
    valveIndexV3 INTEGER,
    timeoutS3 INTEGER,
    turnOffDelayS3 INTEGER,
    emptyIndexS4 INTEGER,
    valveIndexV4 INTEGER,
    timeoutS4 INTEGER,
    turnOffDelayS4 INTEGER,
    ledNodeId INTEGER,
    emptyIndexS1 INTEGER
);
CREATE TABLE TapKeys (
    keyId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    startKeyId INTEGER,
    startStopBehaviour INTEGER
);
CREATE TABLE TapLayouts (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    mixValveGroupId INTEGER,
    emptyCorrectionMl INTEGER,
    flowCounterId INTEGER,
    valveId INTEGER,
    emptyIndicatorId INTEGER,
    tapPoolId INTEGER,
    mixArticleId INTEGER,
    lineLengthMm INTEGER,
    lineDiameterMm10 INTEGER
);
CREATE TABLE TapPools (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    price REAL,
    minAmountMl INTEGER,
    preDrawAllowed BOOL,
    drawPauseSeconds INTEGER,
    drawBreakSeconds INTEGER,
    singlePortionDelayMs INTEGER,
    overToleranceMl INTEGER,
    overToleranceMaxMl INTEGER,
    overToleranceRangePercent INTEGER,
    lowTolerancePercent INTEGER,
    lockType INTEGER,
    lockIndex INTEGER,
    articleId INTEGER,
    billableKeyId INTEGER,
    mode INTEGER,
    minusCreditDeleteMinutes INTEGER,
    OutputPercentage INTEGER,
    poolSettleMinutes INTEGER,
    poolDebitConversionMinutes INTEGER,
    useGlobalSettings BOOL,
    staffAllowed BOOL,
    breakfastAllowed BOOL
);
CREATE TABLE TapStartVenting (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    ventingMaxNumber INTEGER,
    ventingTimeMsec INTEGER,
    ventingPauseMsec INTEGER,
    postVentingNumber INTEGER,
    postVentingTimeMsec INTEGER,
    postVentingPauseMsec INTEGER,
    waterFlushingTimeMsec INTEGER,
    waterFlushingDelayMsec INTEGER,
    emptyIndicatorId INTEGER,
    ventingValveId INTEGER,
    waterFlushingValveId INTEGER
);
CREATE TABLE TiltingKeys (
    keyId INTEGER PRIMARY KEY NOT NULL,
    stationId INTEGER,
    deactivationMl INTEGER,
    DescentPauseMs INTEGER DEFAULT 0,
    DescentTimeMs INTEGER DEFAULT 0
);
CREATE TABLE TiltingStation (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    description TEXT,
    state INTEGER,
    valveIndex INTEGER,
    startDelayMs INTEGER,
    deactivationPercent INTEGER,
    DescentValveIndex INTEGER DEFAULT NULL
);
CREATE TABLE Valves (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    number INTEGER,
    name TEXT,
    type INTEGER,
    flowTimePerLiterMs INTEGER,
    flowTimePerLiterMsAt25 INTEGER,
    flowTimePerLiterMsAt50 INTEGER,
    flowTimePerLiterMsAt75 INTEGER,
    flowTimePerLiterMsAt100 INTEGER,
    defaultPowerPercent INTEGER,
    refreshIntervalSeconds INTEGER,
    openTimeMs INTEGER,
    mode INTEGER,
    timeoutSeconds INTEGER,
    pumpMinPowerPercent INTEGER,
    canNodeId INTEGER,
    mixPartner INTEGER,
    mixRatio REAL,
    leverToKeyNum INTEGER
);
INSERT INTO Module (name, language, timezone, confirmationWindowTimeoutSeconds, screenSaverTimeoutMinutes, workingMode,
    creditMode, preDraw, canTermination, postingExternalKeysDisabled, mdbAdvancePayment, selfServiceTimeoutSeconds,
    selfServiceConfirmationTimeoutSeconds, selfServiceLoginTimeoutSeconds, selfServiceLogoutTimeoutSeconds,
    canNodeEnablesCleaner, pourButtonMode, tapStartMode, illuminationHighPercent, illuminationLowPercent,
    illuminationPowersavePercent, emptyMessageTimeoutSeconds, emptyMessageDisplays, emptyMessageRepeatIntervalSeconds,
    tableObligatory, placeNumberMax, tableClearingSeconds, tableReleaseMinutes, tableOffset, bonPrintFlags,
    hwPlattform, beepEnabled, screenOffTimeoutMinutes, poolCleaningDefaultEnabled, displayMode)
VALUES ('Modul 1', 'de', 'Europe/Berlin', 0, 5, 4,
    0, 0, 0, 0, 0, 15,
    0, 0, 0,
    0, 2, 1, 100, 50,
    10, 0, 0, 0,
    0, 0, 0, 0, 0, 0,
    21, 1, 30, 1, '0');
-- The module's main lock (onboard lock 0), to which the assistant gives the default user.
INSERT INTO Locks (type, lockIndex, showInverted) VALUES (0, 0, 0);
