-- Empty module file of database version 66: the tables that the factories read and write
-- (DataFactory/*.cs), with the keys and defaults of the versioned DataLoaders. DB/make_templates.py
-- makes DB/Config/66_0_0/*.sqlite from these scripts.
CREATE TABLE TransactionTable (
    CREDITID INTEGER,
    CASHPLU INTEGER,
    KEYUSED INTEGER,
    TIMECREATED INTEGER,
    PRODUCTID INTEGER,
    ARTICLENAME TEXT,
    WORKINGMODE INTEGER
);
