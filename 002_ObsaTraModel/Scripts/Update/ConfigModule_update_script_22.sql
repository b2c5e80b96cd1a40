-- Update to database version 64 (each module database). The schema changes of version 64 are
-- made by DataLoader64 when the file is loaded; this script records the update.
INSERT INTO ChangeLog (version, scriptName, applied) VALUES (22, 'ConfigModule_update_script_22.sql', datetime('now'));
