-- Tables of the program's own settings database (Configurator.sqlite) that ObsaTraConfigDataLoader
-- reads and does not create itself: the system journal event texts and the dispenser templates.
CREATE TABLE IF NOT EXISTS Eventbeschreibungen (
    id INTEGER PRIMARY KEY NOT NULL,
    interneBezeichnung TEXT,
    bezeichnungInApp TEXT,
    textBaustein0 TEXT,
    textBaustein1 TEXT,
    textBaustein2 TEXT,
    textBaustein3 TEXT
);
CREATE TABLE IF NOT EXISTS TemplateDispencer (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type TEXT,
    description TEXT,
    description2 TEXT,
    image TEXT
);
CREATE TABLE IF NOT EXISTS TemplateDispencerData (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    templateDispencerId INTEGER,
    description TEXT,
    valveId INTEGER,
    valveTypeEnum INTEGER,
    valveMixPartnerId INTEGER,
    flowCounterId INTEGER,
    flowCounterTemplateID INTEGER,
    emptyIndicatorId INTEGER,
    emptyIndicatorType INTEGER,
    emptyIndicatorMode INTEGER,
    tapPoolId INTEGER,
    tapLayoutTypeEnum INTEGER
);
