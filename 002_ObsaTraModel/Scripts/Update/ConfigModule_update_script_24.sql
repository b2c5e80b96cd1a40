-- Update to database version 66 (each module database). The schema changes of version 66 are made
-- by DataLoader66 when the file is loaded; this script records the update.
INSERT INTO ChangeLog (version, scriptName, applied) VALUES (24, 'ConfigModule_update_script_24.sql', datetime('now'));
