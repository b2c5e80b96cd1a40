-- Update to database version 65 (each module database). The schema changes of version 65 are
-- made by DataLoader65 when the file is loaded; this script records the update.
INSERT INTO ChangeLog (version, scriptName, applied) VALUES (23, 'ConfigModule_update_script_23.sql', datetime('now'));
