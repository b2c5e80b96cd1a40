/*
 * Creates and fills module configuration databases and imports global configuration between SQLite
 * files. ExecuteCopy copies an existing module file, renames it, can strip its device tables, and
 * gives each tap and container-scale pool of the module its own copy of its drink article.
 * ExecuteNewModule builds a module from the versioned empty template and, for a slave, takes
 * settings, table ranges and CAN domain from a template module. ExecuteFixConfigGlobal imports
 * articles, groups, users, access codes, system images and a lock entry from a source folder, and
 * remaps article ids in the target module's tables. The private SQL helpers all act on the
 * newModulConnection field, so they only work after an Execute method has opened it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using ObsaTra.Model;

namespace ObsaTra.DataManager

{
    using ObsaTra.Model.DataCtl;
    using ObsaTra.Model.DataFactory;
    using ObsaTra.Model.Data;
    using ObsaTra.Model.Reservoir;

    /// <summary>
    /// Each Execute method overwrites the two fields below, so the helpers always see the
    /// connection set by the most recent call.
    /// </summary>
    internal class DataLoaderCopyModul
    {
        /// <summary>
        /// Connection to the module file being written. ExecuteCopy and ExecuteNewModule set and
        /// open it, and SetModuleName, DeleteTable, DeleteCashInterfaces, SetCanNodesDoNotTouch and
        /// DeleteCanDisplays use it implicitly.
        /// </summary>
        private SQLiteTaltanorConnection newModulConnection;
        /// <summary>
        /// Ids of the articles inserted during the current ExecuteFixConfigGlobal run. While it is
        /// non-null, ReplaceDrinkArticleGroup touches only those articles; when it is null, it
        /// touches every article.
        /// </summary>
        private HashSet<int> importedArticleIds;
        public DataLoaderCopyModul() { }

        /// <summary>
        /// Returns true whenever it reaches the end; failures such as an existing destination file
        /// surface as exceptions rather than as false. setEmptyModuleNr uses int.MinValue as "not
        /// set": any other value empties the device and assignment tables and registers the new
        /// module in that bus domain.
        /// </summary>
        internal bool ExecuteCopy(
            string argSourceFilePath, string argSourceFileName, string argSourceDescription,
            string argNewModuleFilePath, string argNewModuleFileName, short newNumber, int setEmptyModuleNr)
        {

            var sourceModulePath = Path.Combine(argSourceFilePath, argSourceFileName);
            var destModulePath = Path.Combine(argNewModuleFilePath, argNewModuleFileName);

            LogWriter.Instance.Log(MessageType.INFO, " Die Datei " + sourceModulePath + " wird nach " + destModulePath + " kopiert");
            // File.Copy without the overwrite flag throws if destModulePath already exists, so
            // nothing below runs in that case.
            File.Copy(sourceModulePath, destModulePath);

            string moduleDescription = "Copy of " + argSourceDescription;

            // The connection string is built from the loader's temp folder and
            // argNewModuleFileName, and newNumber is passed along as the connection's module
            // number.
            newModulConnection = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DataLoaderFactory.Instance.GetTempFolder(), argNewModuleFileName), newNumber);
            newModulConnection.Open();

            // The name is written before the optional clearing, so the copy is renamed even when
            // it keeps its contents. The UPDATE has no WHERE clause and renames every Module row.
            SetModuleName(moduleDescription);

            // Each listed table is emptied by an unconditional DELETE, so the copy keeps no
            // valves, scales, keys, pools or other rows from those tables.
            if (setEmptyModuleNr != int.MinValue)
            {
                DeleteTable(TableName.AuxValves);
                DeleteTable(TableName.Valves);
                DeleteTable(TableName.FlowCounters);
                DeleteTable(TableName.EmptyIndicators);
                DeleteTable(TableName.TapLayouts);
                DeleteTable(TableName.Scales);
                DeleteTable(TableName.ScaleDoors);
                DeleteTable(TableName.ScaleDoorUsers);
                DeleteTable(TableName.ScaleDoorSensors);
                DeleteTable(TableName.TapKeys);
                DeleteTable(TableName.MixSequences);
                DeleteTable(TableName.DedicatedArticles);
                DeleteTable(TableName.Keys);
                DeleteTable(TableName.CodeCapDevices);
                DeleteTable(TableName.ContainerScalePools);
                DeleteTable(TableName.TapPools);

                // CAN nodes are kept but all flagged DoNotTouch, and then the display-module nodes
                // among them are removed outright.
                SetCanNodesDoNotTouch();
                DeleteCanDisplays();
                // setEmptyModuleNr is used here as the bus domain number, and the module is
                // entered with ModuleNr 0.
                AddToDomain(newNumber, setEmptyModuleNr);
            }

            // Each pool of module newNumber gets a fresh article. For example, two pools that
            // share article 40 each end up with their own separate copy.
            TapPoolCtl tapPoolCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl(newModulConnection);
            foreach (TapPool tapPool in tapPoolCtl.GetReservoir().GetSmartProducts(newNumber))
            {
                // The pool's article fields are copied into a new object and Id is reset to
                // int.MinValue, the unset marker, so Insert stores a separate article instead of
                // writing over the shared one.
                DrinkArticle dA = new DrinkArticle();
                dA.Update(tapPool.DrinkArticle);
                dA.Id = int.MinValue;
                DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().Insert(dA);
                tapPool.SetDrinkArticle(dA);
                // The billable key is cleared, so the copied pool has none until one is assigned
                // again.
                tapPool.SetBillableKey(null);
                // The update is keyed by the pool's existing DBKey, so the pool row is rewritten
                // in place and now points at the new article.
                tapPoolCtl.Update(tapPool, tapPool.DBKey);
            }

            // Same per-pool article duplication as above, applied to container-scale pools.
            ContainerScalePoolCtl containerScalePoolCtl = DataLoaderFactory.Instance.GetDataLoader().GetContainerScalePoolCtl(newModulConnection);
            foreach (ContainerScalePool containerScalePool in containerScalePoolCtl.GetReservoir().GetSmartProducts(newNumber))
            {
                DrinkArticle dA = new DrinkArticle();
                dA.Update(containerScalePool.DrinkArticle);
                dA.Id = int.MinValue;
                DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().Insert(dA);
                containerScalePool.SetDrinkArticle(dA);
                containerScalePool.SetBillableKey(null);
                containerScalePoolCtl.Update(containerScalePool, containerScalePool.DBKey);
            }


            // Close also forces a garbage collection and waits for finalizers before returning.
            Close(newModulConnection);
            return true;
        }



        /// <summary>
        /// Returns false only when the empty template could not be copied; otherwise it returns
        /// true, and later failures propagate as exceptions. templateObsaTraModule is used for the
        /// global lock entry and the module images even when newModuleIsSlave is false.
        /// </summary>
        internal bool ExecuteNewModule(
            ObsaTraModule newObsaTraModule,ObsaTraModule templateObsaTraModule, bool newModuleIsSlave, bool copyGlobalLocks)
        {
            bool retval = true;

            // Only the major version picks the empty-database folder. For example, major version
            // 53 yields "53.0.0".
            string version = DataLoaderFactory.Instance.GetMajorVersion().ToString() + ".0.0";
            // An empty string is returned when the copy fails; the module is then not created.
            string newModulName = CreateNewModule(DataLoaderFactory.Instance.GetTempFolder(), newObsaTraModule.Number, version);
            if (string.IsNullOrEmpty(newModulName))
            {
                return false;
            }

            newModulConnection = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DataLoaderFactory.Instance.GetTempFolder(), newModulName), newObsaTraModule.Number);
            newModulConnection.Open();
            // The new connection is registered with the factory as a CONFIG_MODULE connection
            // before any data is loaded through it.
            DataLoaderFactory.Instance.AddConnections(DbId.CONFIG_MODULE, newModulConnection);

            Module newModule = new Module(newObsaTraModule.Number);

            // The new module is seeded from the currently active module, and then its name is
            // replaced with the new module's description.
            newModule.FirstTimeInitModule(DataLoaderFactory.Instance.GetActModule());
            newModule.Name = newObsaTraModule.Description;

            DataFactory df = new DataFactory(DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion());
            ModuleFactory mdlf = df.CrtModuleFactory();
            // The reservoir is built for just the new module number, since this controller only
            // loads and updates that module.
            ModuleCtl moduleCtl = new ModuleCtl(mdlf, new ModulReservoir(new List<short>(new short[] { newObsaTraModule.Number })));

            mdlf.LoadData(moduleCtl, newModulConnection);

            // Bon print settings are applied to newModule before its first Update, so they are
            // stored together with it.
            mdlf.SetModuleBonPrint(newModule);
            moduleCtl.Update(newModule, newModule.DBKey);

            // A slave module takes over the template's table handling, timeouts, illumination and
            // bon print flags, joins its CAN domain and gets its allowed table ranges. Its cashes
            // and their interfaces are removed.
            if (newModuleIsSlave)
            {
                SQLiteTaltanorConnection templateModulConnection =
                    DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_MODULE, templateObsaTraModule.Number);
                templateModulConnection.Open();

                // If there is no CAN domain controller, the slave is not added to any domain.
                // AddToDomain itself does nothing when the domain number is int.MinValue.
                if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl() != null)
                {
                    this.AddToDomain(newObsaTraModule.Number,
                        DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().GetDomain(templateObsaTraModule.Number));
                }
                df = new DataFactory(DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion());
                ModuleFactory oldMdlf = df.CrtModuleFactory();
                // Loaded with all known module numbers, so the template module can be picked out
                // of it by number.
                ModuleCtl oldModuloCtl = new ModuleCtl(oldMdlf, new ModulReservoir(DataLoaderFactory.Instance.ModuleNumbers));

                oldMdlf.LoadData(oldModuloCtl, templateModulConnection);

                // Indexing with [0] throws if the template file yields no module for
                // templateObsaTraModule.Number.
                Module oldModule = oldModuloCtl.GetReservoir().GetSmartProducts(templateObsaTraModule.Number)[0];
                newModule.TableClearingSeconds = oldModule.TableClearingSeconds;
                newModule.TableObligatory = oldModule.TableObligatory;
                newModule.TableOffset = oldModule.TableOffset;
                newModule.TableReleaseMinutes = oldModule.TableReleaseMinutes;
                newModule.PlaceNumberMax = oldModule.PlaceNumberMax;

                AllowedTableRangeFactory oldAllowedTableRangeFactory = new AllowedTableRangeFactory();
                AllowedTableRangeCtl allowedTableRangeCtlOld = new AllowedTableRangeCtl(oldAllowedTableRangeFactory, new AllowedTableRangeReservoir(DataLoaderFactory.Instance.ModuleNumbers));

                oldAllowedTableRangeFactory.LoadData(allowedTableRangeCtlOld, templateModulConnection);

                AllowedTableRangeFactory newAllowedTableRangeFactory = new AllowedTableRangeFactory();
                AllowedTableRangeCtl allowedTableRangeCtlNew = new AllowedTableRangeCtl(newAllowedTableRangeFactory, new AllowedTableRangeReservoir(DataLoaderFactory.Instance.ModuleNumbers));
                // The new file's ranges are deleted before it is loaded, so the new controller
                // holds only the template ranges inserted below.
                DeleteTable(TableName.AllowedTableRanges);
                newAllowedTableRangeFactory.LoadData(allowedTableRangeCtlNew, newModulConnection);
                // Ranges are selected by the template module number and inserted through the
                // controller loaded from the new file.
                foreach (AllowedTableRange element in allowedTableRangeCtlOld.GetReservoir().GetSmartProducts(templateObsaTraModule.Number))
                {
                    allowedTableRangeCtlNew.Insert(element);
                }

                newModule.ConfirmationWindowTimeoutSeconds = oldModule.ConfirmationWindowTimeoutSeconds;
                newModule.PostingExternalKeysDisabled = oldModule.PostingExternalKeysDisabled;
                newModule.ScreenSaverTimeoutMinutes = oldModule.ScreenSaverTimeoutMinutes;
                newModule.ScreenOffTimeoutMinutes = oldModule.ScreenOffTimeoutMinutes;
                newModule.EmptyMessageRepeatIntervalSeconds = oldModule.EmptyMessageRepeatIntervalSeconds;
                newModule.EmptyMessageTimeoutSeconds = oldModule.EmptyMessageTimeoutSeconds;
                newModule.SelfServiceTimeoutSeconds = oldModule.SelfServiceTimeoutSeconds;
                newModule.SelfServiceConfirmationTimeoutSeconds = oldModule.SelfServiceConfirmationTimeoutSeconds;
                newModule.SelfServiceLoginTimeoutSeconds = oldModule.SelfServiceLoginTimeoutSeconds;
                newModule.SelfServiceLogoutTimeoutSeconds = oldModule.SelfServiceLogoutTimeoutSeconds;
                newModule.IlluminationHighPercent = oldModule.IlluminationHighPercent;
                newModule.IlluminationLowPercent = oldModule.IlluminationLowPercent;
                newModule.IlluminationPowersavePercent = oldModule.IlluminationPowersavePercent;
                newModule._ModuleBonPrintFlags = oldModule._ModuleBonPrintFlags;
                
                // DeleteCashInterfaces has to run before Cashes is emptied, because both of its
                // statements find the interfaces to delete through the Cashes rows.
                DeleteCashInterfaces();
                DeleteTable(TableName.Cashes);

                // The reservoir's test flag is switched off only around this second Update of
                // newModule and switched back on right after it.
                moduleCtl.GetReservoir().SetTestNachUpdate(false);
                moduleCtl.Update(newModule, newModule.DBKey);
                moduleCtl.GetReservoir().SetTestNachUpdate(true);

                // The template connection is released the same way as the new one, including the
                // forced collection.
                Close(templateModulConnection);
            }

            // The new module file is closed before the global lock and image steps, which work
            // through the loader's own controllers.
            Close(newModulConnection);

            // Global locks are handled only for major versions above 52. For example, version 52
            // skips this block and 53 runs it.
            if (DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion() > 52)
            {
                GlobalLock lockEntry = DataLoaderFactory.Instance.GetDataLoader().GetGlobalLockCtl().GetGlobalLockByModulNr(templateObsaTraModule.Number);
                if (lockEntry != null)
                {
                    // The template's lock entry is copied into a new object and pointed at the new
                    // module number, so the template's own entry stays unchanged.
                    GlobalLock newLockEntry = new GlobalLock();
                    newLockEntry.Update(lockEntry);
                    newLockEntry.ModuleId = newObsaTraModule.Number;
                    // Without copyGlobalLocks, the three lock groups are set to int.MinValue, the
                    // unset marker, so the new module starts in no lock group.
                    if (!copyGlobalLocks)
                    {
                        newLockEntry.LockGroup1 = int.MinValue;
                        newLockEntry.LockGroup2 = int.MinValue;
                        newLockEntry.LockGroup3 = int.MinValue;
                    }
                    DataLoaderFactory.Instance.GetDataLoader().GetGlobalLockCtl().Insert(newLockEntry);
                }
            }

            // The null-conditional call skips image copying when the loader has no image
            // controller.
            DataLoaderFactory.Instance.GetDataLoader().GetSmartImageCtl()?.CopyModuleImages(templateObsaTraModule.Number, newObsaTraModule.Number);

            return retval;
        }

        /// <summary>
        /// Copies the empty template to destinationFolder under the file name for newModuleNr and
        /// returns that file name without the folder. The template is always the module-1 file in
        /// the folder for version. Any exception, including an existing destination file, is logged
        /// and turned into an empty return value.
        /// </summary>
        internal string CreateNewModule(string destinationFolder, short newModuleNr, string version)
        {
            var emptyModuleFullPath = Path.Combine(ObsaTraConfig.Instance.GetEmptyDBFilePath(version), DataLoaderFactory.Instance.GetModulSQLiteName(1));
            var emptyModuleName = DataLoaderFactory.Instance.GetModulSQLiteName(newModuleNr);
            var destinationModuleFullPath = Path.Combine(destinationFolder, emptyModuleName);
            try
            {
                File.Copy(emptyModuleFullPath, destinationModuleFullPath);
                return emptyModuleName;
            }
            catch (Exception exp)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Datei " + emptyModuleFullPath + " konnte nicht nach " + destinationModuleFullPath + " kopiert werden.");
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, exp.ToString());
                return string.Empty;
            }
        }




        /// <summary>
        /// Inserts one CanDomain row that ties module newNumber to bus domain domainNr with
        /// ModuleNr 0. int.MinValue means no domain and inserts nothing.
        /// </summary>
        internal void AddToDomain(short newNumber, int domainNr)
        {
            if (domainNr != int.MinValue)
            {
                CanDomain domain = new CanDomain();
                domain.BusDomain = domainNr;
                domain.ModuleId = newNumber;
                domain.ModuleNr = 0;
                DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().Insert(domain);
            }
        }


        /// <summary>
        /// The description is bound as a parameter, so its text is stored exactly as given.
        /// </summary>
        private void SetModuleName(string moduleDescription)
        {
            using (SQLiteCommand command = new SQLiteCommand(newModulConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE Module SET name=:name";
                command.Parameters.Add("name", DbType.String).Value = moduleDescription;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes all rows of the named table. The name is spliced in as text because SQL
        /// parameters can bind values but not identifiers, and it comes from the TableName enum's
        /// ToString, so the enum member names must match the table names.
        /// </summary>
        private void DeleteTable(TableName tableName)
        {
            using (SQLiteCommand command = new SQLiteCommand(newModulConnection.SQLiteConnection))
            {
                command.CommandText = "DELETE FROM ?".Replace("?", tableName.ToString());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the interface records that cashes point to. Network interfaces referenced by a
        /// network-type cash are deleted without further checks. A serial interface is deleted only
        /// when a cash uses its type and port and no printer, scanner or device uses the same type
        /// and port.
        /// </summary>
        private void DeleteCashInterfaces()
        {
            using (SQLiteCommand command = new SQLiteCommand(newModulConnection.SQLiteConnection))
            {
                const InterfaceBaseTypeEnum boCashInterface = InterfaceBaseTypeEnum.NETWORK;

                // The enum is written into the SQL as its integer value, so this matches cashes
                // whose interfaceType column holds that number.
                command.CommandText =
                    "DELETE FROM NetworkInterfaces WHERE id IN (SELECT interfaceId FROM Cashes WHERE interfaceType = "
                    + ((int)boCashInterface).ToString() + ")";
                command.ExecuteNonQuery();

                // SQLite's DELETE cannot join directly, so the inner SELECT does the join and the
                // NOT EXISTS checks, and rowid carries the matching rows out to the outer DELETE.
                command.CommandText =
                    "DELETE FROM SerialInterfaces " +
                    "WHERE rowid IN ( " +
                    "SELECT s.rowid " +
                    "FROM SerialInterfaces s " +
                    "JOIN Cashes c ON c.interfaceType = s.type AND c.interfaceId = s.port " +
                    "WHERE NOT EXISTS (SELECT 1 FROM Printers p WHERE p.interfaceType = s.type AND p.interfaceId = s.port)   " +
                    "AND NOT EXISTS (SELECT 1 FROM Scanners x WHERE x.interfaceType = s.type AND x.interfaceId = s.port)   " +
                    "AND NOT EXISTS (SELECT 1 FROM Devices d WHERE d.interfaceType = s.type AND d.interfaceId = s.port))";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets DoNotTouch to true on every CanNodes row. The table name is spliced in for the same
        /// reason as in DeleteTable.
        /// </summary>
        private void SetCanNodesDoNotTouch()
        {
            using (SQLiteCommand command = new SQLiteCommand(newModulConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE ? SET DoNotTouch=:DoNotTouch".Replace("?", TableName.CanNodes.ToString());
                command.Parameters.Add("DoNotTouch", DbType.Boolean).Value = true;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the CAN nodes whose Type equals the DISPLAY_MODULE enum value. ExecuteCopy calls
        /// this after the flagging step, so display rows are removed whatever their flag.
        /// </summary>
        private void DeleteCanDisplays()
        {
            using (SQLiteCommand command = new SQLiteCommand(newModulConnection.SQLiteConnection))
            {
                command.CommandText = "DELETE FROM ? WHERE Type=:Type".Replace("?", TableName.CanNodes.ToString());
                command.Parameters.Add("Type", DbType.Int32).Value = CanNodeTypeEnum.DISPLAY_MODULE;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Accepts null. After closing, it forces a full garbage collection and waits for pending
        /// finalizers, so leftover objects tied to the connection are finalized before the caller
        /// continues.
        /// </summary>
        private void Close(SQLiteTaltanorConnection sQLiteConnection)
        {
            sQLiteConnection?.Close();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Imports global data from the database files under quelleSourcePath into the loader's
        /// current global data and remaps article ids in module file moduleNr under zielSourcePath.
        /// The order matters: importedArticleIds is created before the article import so it can
        /// record the new ids, it is still set while groups are imported so only those articles are
        /// regrouped, and it is reset to null afterwards.
        /// </summary>
        internal void ExecuteFixConfigGlobal(string quelleSourcePath, string zielSourcePath, short sourceModuleNr, short moduleNr)
        {
            importedArticleIds = new HashSet<int>();
            SettDrinkArticle(quelleSourcePath, zielSourcePath, moduleNr);
            SettDrinkArticleGroups(quelleSourcePath);
            importedArticleIds = null;
            InsertUser(quelleSourcePath);
            InsertAccesscode(quelleSourcePath);
            // sourceModuleNr selects whose system images are copied, and moduleNr receives them.
            SettSystemImages(quelleSourcePath, sourceModuleNr, moduleNr);
            // This runs last, so the imported module ends up without a lock group even if it
            // already had an entry.
            InsertGlobalLockWithoutLockGroup(moduleNr);
        }

        /// <summary>
        /// Does nothing when the loader has no global lock controller. The global configuration
        /// connection is opened only around the lookup and the write.
        /// </summary>
        private void InsertGlobalLockWithoutLockGroup(short moduleNr)
        {
            GlobalLockCtl globalLockCtl = DataLoaderFactory.Instance.GetDataLoader().GetGlobalLockCtl();
            if (globalLockCtl == null)
            {
                return;
            }

            SQLiteTaltanorConnection tmpGlobalConnection = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_GLOBAL);
            tmpGlobalConnection.Open();

            // Importierten Modulen soll kein Lock zugewiesen werden daher überschreiben wir 
            // Im Anschluss für das importierte Modul alle Zuweisungen mit Min.Int
            // Vorhandene Zuweisungen wollen wir unabhängig bezgl. ob diese null sind auch behalten. 
            // Daher holen wir evtl. vorhandenes Modul
            var globalLock = globalLockCtl.GetGlobalLockByModulNr(moduleNr);
            // Cloning an existing entry keeps its other fields; only the module id and the three
            // lock groups are overwritten below.
            var newGlobalLock = globalLock == null ? new GlobalLock() : GlobalLock.Clone(globalLock);

            newGlobalLock.ModuleId = moduleNr;
            newGlobalLock.LockGroup1 = int.MinValue;
            newGlobalLock.LockGroup2 = int.MinValue;
            newGlobalLock.LockGroup3 = int.MinValue;
            // A new entry is inserted and an existing one is updated by its DBKey, so no second
            // entry is created for a module that already has one.
            if (globalLock == null)
            {
                globalLockCtl.Insert(newGlobalLock);
            }
            else
            {
                globalLockCtl.Update(newGlobalLock, newGlobalLock.DBKey);
            }

            tmpGlobalConnection.Close();
            LogWriter.Instance.Log(MessageType.INFO, "#5708: Importiertes Modul " + moduleNr + " keiner Schlossgruppe zugeordnet");
        }

        /// <summary>
        /// Copies the system images owned by sourceModuleNr from the source images database to
        /// module newModuleNr, leaving out shared images. It returns early when there is no image
        /// controller or when the data factory gives no image factory for this version.
        /// </summary>
        private void SettSystemImages(string quelleSourcePath, short sourceModuleNr, short newModuleNr)
        {
            SmartImageCtl smartImageCtl = DataLoaderFactory.Instance.GetDataLoader().GetSmartImageCtl();
            if (smartImageCtl == null)
            {
                return;
            }
            DataFactory df = new DataFactory(DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion());
            ImageFactory imageFactory = df.CrtImageFactory();
            if (imageFactory == null)
            {
                return;
            }

            // The source file is opened with module number 0, like the other source databases in
            // this import.
            SQLiteTaltanorConnection tmpImagesConnection =
                new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_IMAGES, quelleSourcePath),0);
            tmpImagesConnection.Open();

            imageFactory.SetFixConnection(tmpImagesConnection);
            SmartImageCtl sourceImageCtl = new SmartImageCtl(imageFactory, new SmartImageReservoir());
            imageFactory.LoadData(sourceImageCtl, tmpImagesConnection);

            List<SmartImage> systemImages = sourceImageCtl.GetReservoir().GetSmartProducts().Where(
                x => x.IsSystemImage() && !x.IsShared() && x.OwnerModuleNr == sourceModuleNr).ToList();

            // The target images connection is opened only when there is something to insert, and
            // only around InsertAsModuleImages.
            if (systemImages.Count > 0)
            {
                SQLiteTaltanorConnection control = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_IMAGES);
                control.Open();

                smartImageCtl.InsertAsModuleImages(systemImages, newModuleNr);

                control.Close();
            }

            tmpImagesConnection.Close();
        }

        /// <summary>
        /// Adds the source groups that the target lacks, matching on Type plus Number rather than
        /// on id. Each added group gets a fresh id, and ReplaceDrinkArticleGroup moves the imported
        /// articles from the source id to the new id. A group that already exists by Type and
        /// Number is neither inserted nor remapped.
        /// </summary>
        private void SettDrinkArticleGroups(string quelleSourcePath)
        {
            if (DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl() == null)
            {
                return;
            }

            SQLiteTaltanorConnection tmpGlobalSourceConnection =
                new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, quelleSourcePath),0);
            tmpGlobalSourceConnection.Open();

            // The target global connection stays open for the whole loop, around the inserts and
            // the article updates.
            SQLiteTaltanorConnection tmpGlobalConnection = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_GLOBAL);
            tmpGlobalConnection.Open();

            DataFactory df = new DataFactory(DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion());
            DrinkArticleGroupsFactory drinkArticleGroupsFactory = df.CrtDrinkArticleGroupsFactory();
            drinkArticleGroupsFactory.SetFixConnection(tmpGlobalSourceConnection);
            DrinkArticleGroupsCtl sourceDrinkArticleGroupsCtl = new DrinkArticleGroupsCtl(drinkArticleGroupsFactory, new DrinkArticleGroupsReservoir());
            drinkArticleGroupsFactory.LoadData(sourceDrinkArticleGroupsCtl, tmpGlobalSourceConnection);

            foreach (DrinkArticleGroup sourceDrinkArticleGroup in sourceDrinkArticleGroupsCtl.GetReservoir().GetSmartProducts())
            {
                DrinkArticleGroup bonDrinkArticleGroup =
                    DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProduct(sourceDrinkArticleGroup.Type, sourceDrinkArticleGroup.Number);
                if (bonDrinkArticleGroup == null)
                {
                    bonDrinkArticleGroup = DrinkArticleGroup.Clone(sourceDrinkArticleGroup);
                    bonDrinkArticleGroup.Id = int.MinValue;
                    DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().Insert(bonDrinkArticleGroup);
                    // For example, a source POOL group with id 3 that is inserted as id 17 makes
                    // every just-imported article whose group id is 3 point at group 17.
                    ReplaceDrinkArticleGroup(sourceDrinkArticleGroup.Type, sourceDrinkArticleGroup.Id, bonDrinkArticleGroup.Id);
                }
            }

            tmpGlobalConnection.Close();
            tmpGlobalSourceConnection.Close();
        }

        /// <summary>
        /// Rewrites article group references from oldId to newId and logs how many articles
        /// changed. A POOL group is stored as a group object on the article and a PRODUCT group as
        /// the numeric ProductGroupId__obsolete; any other group type changes nothing. Outside an
        /// import run, importedArticleIds is null and every article is checked.
        /// </summary>
        internal void ReplaceDrinkArticleGroup(DrinkArticleGroupTypeEnum groupType, int oldId, int newId)
        {
            DrinkArticleCtl drinkArticleCtl = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl();
            // If the new group is not in the reservoir, the articles get a group object that
            // carries only newId instead.
            DrinkArticleGroup newDrinkArticleGroup = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir()
                .GetSmartProduct(new DBKey(0, newId), true);
            int replaceCounter = 0;

            foreach (DrinkArticle article in drinkArticleCtl.GetReservoir().GetSmartProducts())
            {
                // During an import run, articles that were already in the target are skipped, so
                // their group references stay as they were.
                if (importedArticleIds != null && !importedArticleIds.Contains(article.Id))
                {
                    continue;
                }
                bool needUpdate = false;
                if (groupType == DrinkArticleGroupTypeEnum.POOL)
                {
                    if (article.DrinkArticleGroup != null && article.DrinkArticleGroup.Id == oldId)
                    {
                        article.DrinkArticleGroup = newDrinkArticleGroup ?? new DrinkArticleGroup(newId);
                        needUpdate = true;
                    }
                }
                if (groupType == DrinkArticleGroupTypeEnum.PRODUCT)
                {
                    if (article.ProductGroupId__obsolete == oldId)
                    {
                        article.ProductGroupId__obsolete = newId;
                        needUpdate = true;
                    }
                }
                // Only changed articles are written back, and replaceCounter counts those writes.
                if (needUpdate)
                {
                    drinkArticleCtl.Update(article, article.DBKey);
                    replaceCounter++;
                }
            }
            LogWriter.Instance.Log(MessageType.INFO, "DrinkArticles (" + groupType.ToString() + "): "
                + oldId + "-->" + newId + " = " + replaceCounter);
        }


        /// <summary>
        /// Indexes images by their Image value. When two images share a value, the later one in the
        /// list wins.
        /// </summary>
        private Dictionary<string, SmartImage> CreateImageIndex(List<SmartImage> objects)
        {
            Dictionary<string, SmartImage> resultDict = new Dictionary<string, SmartImage>();

            foreach (SmartImage image in objects)
            {
                resultDict[image.Image] = image;
            }
            return resultDict;
        }

        /// <summary>
        /// Imports source drink articles into the current global data and remaps article ids in the
        /// target module's tables. An article with a positive PLU that the target already has is
        /// not inserted; its source id is mapped to the target's id when the two differ. Every
        /// other article is cloned, has its image resolved or imported, is inserted with an id
        /// outside the set of source ids, and its source id is mapped to that new id.
        /// ReplaceArticles applies the whole map at the end.
        /// </summary>
        private void SettDrinkArticle(string quelleSourcePath, string zielSourcePath, short moduleNr)
        {
            // Die SmartImages müssen für die Artikel im Pfad für die Ergänzungen angelegt sein.
            //      Sonst bekommt die Soft-9 einen Fehler, wenn diese in der ConfigSmartImagesTable nicht gefunden wird

            // Vorbereiten der Ergänzungen
            SmartImageCtl configImageCtl = null;
            Dictionary<string, SmartImage> imageDict = null;
            // Without an images connection, imageDict and configImageCtl stay null and the image
            // section below is skipped for every article.
            SQLiteTaltanorConnection myConnection = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_IMAGES);
            if (myConnection != null)
            {
                myConnection.Open();
                configImageCtl = DataLoaderFactory.Instance.GetDataLoader().GetSmartImageCtl();
                imageDict = CreateImageIndex(configImageCtl.GetReservoir().GetSmartProducts());
            }

            // Vorbereitung für das Importieren der Artikeln
            SQLiteTaltanorConnection tmpGlobalSourceConnection =
                new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, quelleSourcePath),0);
            tmpGlobalSourceConnection.Open();

            // This is the module file for moduleNr under zielSourcePath; ReplaceArticles rewrites
            // its article references at the end.
            SQLiteTaltanorConnection tmpModuleConnection =
                new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_MODULE, zielSourcePath, DBUtilities.GetModuleName(moduleNr)), moduleNr);
            tmpModuleConnection.Open();

            SQLiteTaltanorConnection tmpGlobalConnection = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_GLOBAL);
            tmpGlobalConnection.Open();

            DataFactory df = new DataFactory(DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion());
            DrinkArticleFactory drinkArticleFactory = df.CrtDrinkArticleFactory();
            drinkArticleFactory.SetFixConnection(tmpGlobalSourceConnection);
            DrinkArticleCtl sourceDrinkArticleCtl = new DrinkArticleCtl(drinkArticleFactory, new DrinkArticleReservoir());
            drinkArticleFactory.LoadData(sourceDrinkArticleCtl, tmpGlobalSourceConnection);

            SmartImageCtl sourceImageCtl = null;
            SQLiteTaltanorConnection tmpImagesConnection = null;
            // If there is no image factory for this version, sourceImageCtl and
            // tmpImagesConnection stay null; both uses below check imageFactory first.
            ImageFactory imageFactory = df.CrtImageFactory();
            if (imageFactory != null)
            {
                tmpImagesConnection=
                    new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_IMAGES, quelleSourcePath),0);
                tmpImagesConnection.Open();

                imageFactory.SetFixConnection(tmpImagesConnection);
                sourceImageCtl = new SmartImageCtl(imageFactory, new SmartImageReservoir());
                imageFactory.LoadData(sourceImageCtl, tmpImagesConnection);
            }

            // Import der Artikeln
            List<int> idSpace = new List<int>();
            // idSpace collects every source article id. For example, source ids 1, 2 and 5 force
            // each newly inserted article onto an id other than 1, 2 or 5.
            foreach (DrinkArticle article in sourceDrinkArticleCtl.GetReservoir().GetSmartProducts().OrderBy(x => x.Id))
            {
                idSpace.Add(article.Id);
            }
            
            Dictionary<int, int> articleIdMap = new Dictionary<int, int>();
            // Articles without a positive PLU are always imported below with a fresh id; articles
            // with a PLU are imported only when no target article has that PLU.
            foreach (DrinkArticle sourceDrinkArticle in sourceDrinkArticleCtl.GetReservoir().GetSmartProducts().OrderBy(x => x.Id))
            {
                DrinkArticle newDrinkArticle = null;
                if (sourceDrinkArticle.Plu <= 0)
                {
                    // Left null, so the import branch below inserts a copy with a fresh id and its image.
                }
                else
                {
                    // A PLU hit among the target articles means the existing article is reused and
                    // only an id mapping may be recorded.
                    newDrinkArticle = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().GetArticleByPlu(sourceDrinkArticle.Plu);
                }

                // Reached when the article has no positive PLU or the PLU lookup found nothing, so
                // the source article is cloned and inserted as new.
                if (newDrinkArticle == null)
                {
                    newDrinkArticle = DrinkArticle.Clone(sourceDrinkArticle);

                    #region Import Image: Die SmartImages müssen für die Artikel im Pfad für die Ergänzungen angelegt sein.
                    // Images are reused by their Image value when the target already holds one,
                    // otherwise cloned and inserted; the note above gives the reason.
                    if (sourceDrinkArticle.ImageId != int.MinValue
                        && imageFactory != null && configImageCtl != null)
                    {
                        // The image is looked up by id among the source images and then matched by
                        // its Image value against the target index.
                        SmartImage sourceImage = sourceImageCtl.GetReservoir()
                            .GetSmartProduct(new DBKey(0,sourceDrinkArticle.ImageId),true);

                        if (imageDict.ContainsKey(sourceImage.Image))
                        {
                            SmartImage newImage = imageDict[sourceImage.Image];
                            newDrinkArticle.ImageId = newImage.Id;
                        }
                        else
                        {
                            SmartImage newImage = SmartImage.Clone(sourceImage);
                            newImage.Id = int.MinValue;
                            configImageCtl.Insert(newImage);
                            newDrinkArticle.ImageId = newImage.Id;
                            // The new image is added to the index, so later articles with the same
                            // Image value reuse it instead of inserting it again.
                            imageDict[newImage.Image] = newImage;
                        }
                    }
                    #endregion

                    InsertUntilNotInSpace(newDrinkArticle, idSpace);
                    // Recorded so that SettDrinkArticleGroups limits its regrouping to articles
                    // added here.
                    importedArticleIds?.Add(newDrinkArticle.Id);
                    // The mapping is recorded after the insert because only then is the new id known.
                    articleIdMap[sourceDrinkArticle.Id] = newDrinkArticle.Id;
                }
                else if (newDrinkArticle == null || newDrinkArticle.Id != sourceDrinkArticle.Id)
                {
                    // For example, source article 5 with PLU 100 and target article 9 with PLU 100
                    // give the map entry 5 to 9. If the target article were also 5, no entry would
                    // be made.
                    if (newDrinkArticle != null && newDrinkArticle.Id != sourceDrinkArticle.Id)
                    {
                        articleIdMap[sourceDrinkArticle.Id] = newDrinkArticle.Id;
                    }
                }
            }
            // The map is applied to the module file while all connections are still open. The
            // images connections are closed only if they were opened.
            ReplaceArticles(articleIdMap, tmpModuleConnection);
            tmpGlobalConnection.Close();
            tmpModuleConnection.Close();
            tmpGlobalSourceConnection.Close();
            tmpImagesConnection?.Close();
            myConnection?.Close();
        }

        /// <summary>
        /// Inserts the article and tries again while the id it received is one of the source ids,
        /// each time deleting the stored row and dropping it from the reservoir. Id is reset to
        /// int.MinValue before every attempt so each Insert stores a new row, and the loop ends
        /// only once Insert gives an id outside idSpace. For example, with idSpace 1, 2, 5 an
        /// insert that yields 5 is undone, and a following 6 is kept.
        /// </summary>
        private void InsertUntilNotInSpace(DrinkArticle newDrinkArticle, List<int> idSpace)
        {
            bool storedSuccessfully = false;
            while (!storedSuccessfully)
            {
                newDrinkArticle.Id = int.MinValue;
                DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().Insert(newDrinkArticle);
                if (idSpace.Contains(newDrinkArticle.Id))
                {
                    DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().GetFactory().DeleteData(newDrinkArticle);
                    DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleCtl().GetReservoir().Remove(newDrinkArticle);
                }
                else
                {
                    storedSuccessfully = true;
                }
            }
        }

        /// <summary>
        /// Rewrites articleId from oldId to newId in the same five module tables that
        /// ReplaceArticles covers, with one UPDATE per table, and logs each table's row count. When
        /// several pairs are applied by repeated calls, a row already moved to newId moves again if
        /// a later call uses that value as oldId; ReplaceArticles avoids this by handling all pairs
        /// in one statement.
        /// </summary>
        internal void ReplaceArticle(int oldId, int newId, SQLiteTaltanorConnection tmpModuleConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(tmpModuleConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE AdditionalValidArticles SET articleId = :newId WHERE articleId = :oldId";
                command.Parameters.Add("newId", DbType.Int32).Value = newId;
                command.Parameters.Add("oldId", DbType.Int32).Value = oldId;
                int rowsAffected = command.ExecuteNonQuery();
                LogWriter.Instance.Log(MessageType.INFO,
                    "AdditionalValidArticles: " + oldId + "-->" + newId + " = " + rowsAffected);
            }

            using (SQLiteCommand command = new SQLiteCommand(tmpModuleConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE ContainerScalePools SET articleId = :newId WHERE articleId = :oldId";
                command.Parameters.Add("newId", DbType.Int32).Value = newId;
                command.Parameters.Add("oldId", DbType.Int32).Value = oldId;
                int rowsAffected = command.ExecuteNonQuery();
                LogWriter.Instance.Log(MessageType.INFO,
                    "ContainerScalePools: " + oldId + "-->" + newId + " = " + rowsAffected);
            }

            using (SQLiteCommand command = new SQLiteCommand(tmpModuleConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE DedicatedArticles SET articleId = :newId WHERE articleId = :oldId";
                command.Parameters.Add("newId", DbType.Int32).Value = newId;
                command.Parameters.Add("oldId", DbType.Int32).Value = oldId;
                int rowsAffected = command.ExecuteNonQuery();
                LogWriter.Instance.Log(MessageType.INFO,
                    "DedicatedArticles: " + oldId + "-->" + newId + " = " + rowsAffected);
            }

            using (SQLiteCommand command = new SQLiteCommand(tmpModuleConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE Keys SET articleId = :newId WHERE articleId = :oldId";
                command.Parameters.Add("newId", DbType.Int32).Value = newId;
                command.Parameters.Add("oldId", DbType.Int32).Value = oldId;
                int rowsAffected = command.ExecuteNonQuery();
                LogWriter.Instance.Log(MessageType.INFO,
                    "Keys: " + oldId + "-->" + newId + " = " + rowsAffected);
            }

            using (SQLiteCommand command = new SQLiteCommand(tmpModuleConnection.SQLiteConnection))
            {
                command.CommandText = "UPDATE TapPools SET articleId = :newId WHERE articleId = :oldId";
                command.Parameters.Add("newId", DbType.Int32).Value = newId;
                command.Parameters.Add("oldId", DbType.Int32).Value = oldId;
                int rowsAffected = command.ExecuteNonQuery();
                LogWriter.Instance.Log(MessageType.INFO,
                    "TapPools: " + oldId + "-->" + newId + " = " + rowsAffected);
            }
        }

        /// <summary>
        /// Applies the whole id map with a single UPDATE per table, so each row is rewritten at
        /// most once, from its original value. For example, the map 5 to 9 and 8 to 20 builds CASE
        /// articleId WHEN :oldId0 THEN :newId0 WHEN :oldId1 THEN :newId1 END WHERE articleId IN
        /// (:oldId0,:oldId1) and binds 5, 9, 8 and 20.
        /// </summary>
        private void ReplaceArticles(Dictionary<int, int> idMap, SQLiteTaltanorConnection tmpModuleConnection)
        {
            // An empty map would produce a CASE with no WHEN branch, so the method returns before
            // building any SQL.
            if (idMap.Count == 0)
            {
                return;
            }
            List<int> oldIds = idMap.Keys.ToList();
            // Parameter names use the list index, so oldIdN and newIdN always belong to the same
            // map entry.
            string caseText = string.Concat(oldIds.Select((x, i) => " WHEN :oldId" + i + " THEN :newId" + i));
            string inText = string.Join(",", oldIds.Select((x, i) => ":oldId" + i));
            foreach (string table in new[] { "AdditionalValidArticles", "ContainerScalePools", "DedicatedArticles", "Keys", "TapPools" })
            {
                using (SQLiteCommand command = new SQLiteCommand(tmpModuleConnection.SQLiteConnection))
                {
                    command.CommandText = "UPDATE " + table + " SET articleId = CASE articleId" + caseText
                        + " END WHERE articleId IN (" + inText + ")";
                    // The parameters are added again for every table, because each table gets its
                    // own SQLiteCommand.
                    for (int i = 0; i < oldIds.Count; i++)
                    {
                        command.Parameters.Add("oldId" + i, DbType.Int32).Value = oldIds[i];
                        command.Parameters.Add("newId" + i, DbType.Int32).Value = idMap[oldIds[i]];
                    }
                    int rowsAffected = command.ExecuteNonQuery();
                    LogWriter.Instance.Log(MessageType.INFO, table + ": " + idMap.Count + " ids = " + rowsAffected);
                }
            }
        }

        /// <summary>
        /// Adds the source users whose Id is missing in the target. The clone keeps the source Id,
        /// and users already present under that Id are left unchanged.
        /// </summary>
        private void InsertUser(string quelleSourcePath)
        {
            SQLiteTaltanorConnection tmpGlobalSourceConnection =
                new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, quelleSourcePath),0);
            tmpGlobalSourceConnection.Open();

            SQLiteTaltanorConnection tmpGlobalConnection = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_GLOBAL);
            tmpGlobalConnection.Open();

            DataFactory df = new DataFactory(DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion());
            UserFactory userFactory = df.CrtUserFactory();
            userFactory.SetFixConnection(tmpGlobalSourceConnection);
            UserCtl sourceUserCtl = new UserCtl(userFactory, new UserReservoir());
            userFactory.LoadData(sourceUserCtl, tmpGlobalSourceConnection);

            foreach (User sourceUser in sourceUserCtl.GetReservoir().GetSmartProducts().OrderBy(x => x.Id))
            {
                User newUser = null;
                newUser = DataLoaderFactory.Instance.GetDataLoader().GetUserCtl().GetUser(sourceUser.Id);
                if (newUser == null)
                {
                    newUser = User.Clone(sourceUser);
                    DataLoaderFactory.Instance.GetDataLoader().GetUserCtl().Insert(newUser);
                }

            }
            tmpGlobalConnection.Close();
            tmpGlobalSourceConnection.Close();
        }
        /// <summary>
        /// Adds the source access codes whose Code value the target does not already have. Matching
        /// is by code, not by id, and each added code gets a fresh id through int.MinValue.
        /// </summary>
        private void InsertAccesscode(string quelleSourcePath)
        {
            SQLiteTaltanorConnection tmpGlobalSourceConnection =
                new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_GLOBAL, quelleSourcePath),0);
            tmpGlobalSourceConnection.Open();

            SQLiteTaltanorConnection tmpGlobalConnection = DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_GLOBAL);
            tmpGlobalConnection.Open();

            AccessCodeFactory acF = new AccessCodeFactory();
            acF.SetFixConnection(tmpGlobalSourceConnection);
            AccessCodeCtl sourceAccessCodeCtl = new AccessCodeCtl(acF, new AccessCodeReservoir());
            acF.LoadData(sourceAccessCodeCtl, tmpGlobalSourceConnection);

            foreach (AccessCode sourceAccessCode in sourceAccessCodeCtl.GetReservoir().GetSmartProducts().OrderBy(x => x.Id))
            {
                if (!DataLoaderFactory.Instance.GetDataLoader().GetAccessCodeCtl().CheckCodeExist(sourceAccessCode.Code))
                {
                    AccessCode newAccessCode = AccessCode.Clone(sourceAccessCode);
                    newAccessCode.Id = int.MinValue;
                    DataLoaderFactory.Instance.GetDataLoader().GetAccessCodeCtl().Insert(newAccessCode);
                }

            }
            tmpGlobalConnection.Close();
            tmpGlobalSourceConnection.Close();
        }
    }
}
