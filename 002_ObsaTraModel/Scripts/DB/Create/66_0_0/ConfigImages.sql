-- Empty module file of database version 66: the tables that the factories read and write
-- (DataFactory/*.cs), with the keys and defaults of the versioned DataLoaders. DB/make_templates.py
-- makes DB/Config/66_0_0/*.sqlite from these scripts.
CREATE TABLE Images (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    type INTEGER,
    globalProdId INTEGER,
    cloudTS INTEGER,
    image TEXT
);
