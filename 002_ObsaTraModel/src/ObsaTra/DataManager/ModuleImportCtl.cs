/*
 * Helpers for importing a module configuration into the loaded setup, all working on the shared
 * DataLoaderFactory.Instance. ExtractImportSource unpacks a tar.bz2 file into a time-stamped
 * temporary folder, and that folder is then passed to GetImportMajorVersion and
 * FixConfigGlobalAndReload. The module number helpers find a free number, read the number from a
 * file name and check a new number against the range and the existing file names. CopyModule
 * copies the module database and marks the configuration as changed, and FixConfigGlobalAndReload
 * adjusts the global configuration and reloads.
 */
using System;
using System.IO;

using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    class ModuleImportCtl
    {
        /// <summary>
        /// Read from the shared settings on every access; the TaltanorBasicSettings constructor
        /// sets it to 32.
        /// </summary>
        internal int MaxModuleCount { get { return DataLoaderFactory.Instance.TaltanorBasicSettings.MaxModuleCount; } }

        internal Int16 GetNextFreeModuleNr()
        {

            // Returns the lowest number from 1 to MaxModuleCount that no loaded module uses, for
            // example 3 when modules 1, 2 and 4 exist. If all numbers are taken, the result is 0.
            for (Int16 x = 1; x <= MaxModuleCount; x++)
            {
                if (DataLoaderFactory.Instance.GetModuls().Find(delegate(ObsaTraModule ssmod) { return ssmod.Number == x; }) == null)
                {
                    return x;
                }
            }

            return 0;
        }

        internal string ExtractImportSource(string taltanorFileName)
        {
            string timeFolderName = DataLoaderFactory.Instance.CreateNewTimeStamp();

            string sourceFolder = FileUtilities.ExtractTarBZip2ToTempFolder(taltanorFileName, timeFolderName);

            return sourceFolder;
        }

        internal int GetImportMajorVersion(string sourceFolder)
        {
            int mainVersion = 0;

            string obsaTraSystemVersion = DataLoaderFactory.Instance.ReadObsaTraVersion(sourceFolder);
            mainVersion = DBUtilities.GetSystemVersion(obsaTraSystemVersion);
            return mainVersion;
        }

        internal Int16 GetModuleNrFromFileName(string moduleFileName)
        {
            // Removes the prefix and the extension and parses the rest, so "ConfigModule.7.sqlite"
            // gives 7. Any other leftover text makes Convert.ToInt16 throw.
            return Convert.ToInt16(moduleFileName.Replace("ConfigModule.", "").Replace(".sqlite", ""));
        }

        internal NewModuleNumberState CheckNewModuleNr(Int16 newModuleNr, string sourceModuleFileName, Int16 sourceModuleFileNr, out string newModuleFileName)
        {
            newModuleFileName = null;
            
            // Modulnummer gültig?
            if (newModuleNr < 1 || newModuleNr > MaxModuleCount)
            {
                return NewModuleNumberState.OutOfRange;
            }

            // Code bastelt schon mal einen Möglichen Namen
            string fileName = sourceModuleFileName.Replace(sourceModuleFileNr.ToString(), newModuleNr.ToString());
            newModuleFileName = fileName;
            
            // Modulnummer nicht schon vorhanden?
            if (DataLoaderFactory.Instance.GetModuls().Find(delegate(ObsaTraModule ssmod) { return ssmod.FileName.ToLower().Equals(fileName.ToLower()); }) != null)
            {
                return NewModuleNumberState.AlreadyExists;
            }

            return NewModuleNumberState.Valid;
        }

        internal bool CopyModule(string sourceFilePath, string sourceModuleFileName, string sourceDescription, string newModuleFilePath, string newModuleFileName, Int16 newModuleNr, int setEmptyModuleNr)
        {
            try
            {
                DataLoaderCopyModul copyModuleDataLoader = new DataLoaderCopyModul();
                copyModuleDataLoader.ExecuteCopy(sourceFilePath, sourceModuleFileName, sourceDescription, newModuleFilePath, newModuleFileName, newModuleNr, setEmptyModuleNr);
                // The configuration is flagged as changed, with the current time, only after the
                // copy finished without an exception.
                DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(true, DateTime.Now);
            }
            catch (Exception ex)
            {
                // Any exception is logged twice, once with the source path and once in full, and
                // the method returns false.
                LogWriter.Instance.Log(MessageType.ERROR, " Fehler bein Kopieren von " + Path.Combine(sourceFilePath, sourceModuleFileName));
                LogWriter.Instance.Log(MessageType.ERROR, ex.ToString());
                return false;
            }

            return true;
        }

        internal DataLoader FixConfigGlobalAndReload(string sourceFolder, string targetFolder, Int16 sourceModuleNr, Int16 newModuleNr)
        {
            // Configuration connections are closed both before and after the global fix, and the
            // reloaded DataLoader is returned.
            DataLoaderFactory.Instance.CloseKonfigConnections();
            DataLoaderCopyModul copyModule = new DataLoaderCopyModul();
            copyModule.ExecuteFixConfigGlobal(sourceFolder, targetFolder, sourceModuleNr, newModuleNr);
            DataLoaderFactory.Instance.CloseKonfigConnections();
            

            return DataLoaderFactory.Instance.LoadModule(Int16.MinValue, null);
        }


    }
}
