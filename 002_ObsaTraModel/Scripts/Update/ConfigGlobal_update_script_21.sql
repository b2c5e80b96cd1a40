-- Update to database version 63 (global database). The schema changes of version 63 are made by
-- DataLoader63 when the file is loaded; this script records the update.
INSERT INTO ChangeLog (version, scriptName, applied) VALUES (21, 'ConfigGlobal_update_script_21.sql', datetime('now'));
