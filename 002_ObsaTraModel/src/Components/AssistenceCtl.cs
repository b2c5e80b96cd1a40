/*
 * Runs a multi-page assistant that collects answers for a new configuration, builds a .taltanor
 * archive from empty template databases, and fills that archive with starting data. Pages are
 * meant to be requested in order 1 to 4, and each page is built from the answers already given.
 * The platform choice decides which questions pages 2 and 3 hold, and the counts decide how many
 * name buttons page 3 shows. Requesting page 4 already creates the archive and loads it into
 * myDataLoader. CreateConfigPart4 then writes the page 4 answers into that loaded data, shuts the
 * loader down and packs the result again over the same path that GetFileName returns.
 * AssitenceQuestionPage and AssitenceQuestionButton are the containers the pages are made of: a
 * page is a list of buttons, and a button holds one or more questions.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
/* --------------------------- Classe AssistenceCtl ---------------------- */
#nullable disable
namespace ObsaTra.Model.Components
{
    /// <summary>
    /// Holds every question of the assistant as a field, so answers given on one page stay readable
    /// when later pages and the archive are built.
    /// </summary>
    public class AssistenceCtl
    {
        /// <summary>
        /// Set when page 4 is requested; stays null if the archive could not be created or loaded,
        /// and CreateConfigPart4 then does nothing.
        /// </summary>
        private DataLoader myDataLoader;
        public AssitenceQuestionButton HwPlattform;
        public AssitenceQuestionButton NewVersion;
        public AssitenceQuestionButton FilePath;
        public AssitenceQuestionButton FileName;
        private readonly AssitenceQuestionButton FirstModuleNr;
        private readonly AssitenceQuestionButton CountModuleNr;
        private readonly AssitenceQuestionButton CountDisplays;
        private readonly AssitenceQuestionButton UseCanDomain;
        private readonly AssitenceQuestionButton CanDomainName;
        /// <summary>
        /// Starts with one unnumbered entry; page 3 grows or shrinks it to the module count on
        /// SSA21. Later steps read one entry per module, in order, from this list.
        /// </summary>
        private readonly List<AssitenceQuestionButton> ModuleNames;
        /// <summary>
        /// Starts empty and is only filled on page 3 for SSA16. Each entry holds four questions: a
        /// description plus three text lines.
        /// </summary>
        private readonly List<AssitenceQuestionButton> DisplayNames;
        private readonly AssitenceQuestionButton WorkingMode;
        private readonly AssitenceQuestionButton DefaultUser;
        /// <summary>
        /// Stays -1 until CreateConfigSaveFile copies a module template and reads the first module
        /// number. Page 4 and the SSA16 lock setup use it.
        /// </summary>
        private short startModuleNr = -1;
        /// <summary>
        /// Target archive path. It is written once when page 4 creates the archive, and written
        /// again over the same path by CreateConfigPart4.
        /// </summary>
        private string NewActiveTaltanorFile;

        public AssistenceCtl()
        {
            // Version choices come from the template database files that are available up to the
            // highest supported main version. Each file name has its underscores turned into dots,
            // so a file named 5_2 is offered as 5.2.
            List<string> aVersions = new List<string>();
            DBUpdate dBUpdate = new DBUpdate();
            string dBFilePath = ObsaTraConfig.Instance.GetEmptyDBFilePath(null);
            List<string> avalableDBFiles = dBUpdate.GetAvalableDBFiles(dBFilePath, DBUtilities.GetMaxSupportedMainDBVersion());
            foreach (var filePath in avalableDBFiles)
            {
                string fileName = Path.GetFileName(filePath);
                aVersions.Add(fileName.Replace("_", "."));
            }
            List<string> aHwPlattform = new()
            {
                Util.EnumTranslate(HwPlattformEnum.SSA16),
                Util.EnumTranslate(HwPlattformEnum.SSA21)
            };
            HwPlattform = new AssitenceQuestionButton(new AssitenceQuestion(Ausgabetexte.HwPlattform, aHwPlattform, Util.EnumTranslate(HwPlattformEnum.SSA21)));
            // aVersions[0] is the default, so at least one template database file must exist; with
            // none, indexing the empty list throws.
            NewVersion = new AssitenceQuestionButton(Ausgabetexte.Version, aVersions, aVersions[0]);
            FilePath = new AssitenceQuestionButton(Ausgabetexte.FilePath, QuestionType.STRING, ObsaTraConfig.Instance.GetConfigValueStr(ObsaTraConfigEnum.DEFAULT_DATABASE_DIRECTORY));
            FileName = new AssitenceQuestionButton(Ausgabetexte.FileName, QuestionType.STRING);

            // Yes/No choice, read later through AnswerBool; it defaults to Yes.
            UseCanDomain = new AssitenceQuestionButton("Unterstützen " + Ausgabetexte.CanDomain, [Ausgabetexte.Yes, Ausgabetexte.No], Ausgabetexte.Yes);

            // The counts and the first module number default to "1". On SSA16 the module count is
            // never shown, so it stays at this value.
            CountModuleNr = new AssitenceQuestionButton(Ausgabetexte.Count + " " + Ausgabetexte.Modul, QuestionType.INTEGER, "1");
            CountDisplays = new AssitenceQuestionButton(Ausgabetexte.Count + " " + Ausgabetexte.Display, QuestionType.INTEGER, "1");
            FirstModuleNr = new AssitenceQuestionButton(Ausgabetexte.FirstModuleNumber, QuestionType.INTEGER, "1");
            CanDomainName = new AssitenceQuestionButton(Ausgabetexte.CanDomain + " " + Ausgabetexte.Description, QuestionType.STRING);
            ModuleNames = new List<AssitenceQuestionButton>();
            ModuleNames.Add(new AssitenceQuestionButton(new AssitenceQuestion("ModuleName", QuestionType.STRING)));
            DisplayNames = new List<AssitenceQuestionButton>();
            // Choices are the translated names of every WorkingModeEnum value, and UNRESTRICTED is
            // preselected.
            WorkingMode = new AssitenceQuestionButton(Ausgabetexte.WorkingMode, GetTranslatedEnumNames<WorkingModeEnum>(), Util.EnumTranslate(WorkingModeEnum.UNRESTRICTED));
            // Starts with no choices and no default; page 4 fills it from the loaded data.
            DefaultUser = new AssitenceQuestionButton(Ausgabetexte.DefaultUser, new List<string>(), null);
        }

        /// <summary>
        /// Builds display texts with Util.EnumTranslate in the order Enum.GetValues yields, which
        /// is sorted by underlying value. This matches how GetEnumValueFromString maps a text back.
        /// </summary>
        private List<string> GetTranslatedEnumNames<T>() where T : struct
        {
            List<string> names = new List<string>();
            foreach (T value in System.Enum.GetValues(typeof(T)))
            {
                names.Add(Util.EnumTranslate(value as System.Enum));
            }
            return names;
        }

        /// <summary>
        /// Reverses GetTranslatedEnumNames by comparing translated names case-insensitively. When
        /// no name matches, it returns default(T), the enum member with value zero.
        /// </summary>
        private static T GetEnumValueFromString<T>(string value) where T : struct
        {
            foreach (T enumValue in System.Enum.GetValues(typeof(T)))
            {
                if (Util.EnumTranslate(enumValue as System.Enum).Equals(value, System.StringComparison.OrdinalIgnoreCase))
                {
                    return enumValue;
                }
            }
            return default;
        }

        /// <summary>
        /// First page: platform, CAN domain support, database version, target folder and file name.
        /// These answers drive everything built later.
        /// </summary>
        public AssitenceQuestionPage GetAssitenceQuestionsPage1()
        {
            AssitenceQuestionPage ret = new AssitenceQuestionPage();
            ret.AddButton(HwPlattform);
            ret.AddButton(UseCanDomain);
            ret.AddButton(NewVersion);
            ret.AddButton(FilePath);
            ret.AddButton(FileName);
            return ret;
        }

        /// <summary>
        /// On SSA16 the page shows the first module number, the module name list and the display
        /// count. On any other answer it shows the first module number and the module count.
        /// </summary>
        public AssitenceQuestionPage GetAssitenceQuestionsPage2()
        {
            AssitenceQuestionPage ret = new AssitenceQuestionPage();
            if (HwPlattformSSA16())
            {                                                            
                ret.AddButton(FirstModuleNr);
                ret.AddButtons(ModuleNames);
                ret.AddButton(CountDisplays);
            }
            else
            {
                ret.AddButton(FirstModuleNr);
                ret.AddButton(CountModuleNr);
            }
            return ret;
        }

        /// <summary>
        /// On SSA21, resizes ModuleNames to the module count and returns them as one page. On SSA16
        /// with a non-zero display count, it does the same with DisplayNames. Otherwise it returns
        /// null, and callers must cope with there being no third page.
        /// </summary>
        public AssitenceQuestionPage GetAssitenceQuestionsPage3()
        {
            if (SupportCountModules())
            {
                AssitenceQuestionPage ret = new();
                AdjustListSize(ModuleNames, CountModuleNr.AssitenceQuestions[0].AnswerInt, "ModuleNames");
                ret.AddButtons(ModuleNames);
                return ret;
            }

            if (SupportCountDisplays())
            {
                AssitenceQuestionPage ret = new();                
                AdjustListSize(DisplayNames, CountDisplays.AssitenceQuestions[0].AnswerInt, "DisplayNames");
                ret.AddButtons(DisplayNames);
                return ret;
            }
            return null;

        }

        /// <summary>
        /// Has a side effect: it builds the archive on disk and loads it before returning
        /// questions. Pages 1 to 3 must therefore be answered before this is called.
        /// </summary>
        public AssitenceQuestionPage GetAssitenceQuestionPage4()
        {
            myDataLoader = CreateConfigSaveFile();

            AssitenceQuestionPage ret = new AssitenceQuestionPage();            
            // The CAN domain name question only appears when CAN domain support was answered Yes.
            // It is added before the null check, so it is shown even if loading failed.
            if (UseCanDomain.AssitenceQuestions[0].AnswerBool)
            {
                ret.AddButton(CanDomainName);
            }
            if (myDataLoader == null)
            {
                return ret;
            }
            // The "no user" entry is always the first choice and the initial default. After it
            // come the users that the user group controller offers for locks.
            DefaultUser.AssitenceQuestions[0].SetDefault(myDataLoader!.GetUserCtl().GetNoUserUsed().DisplayMember);
            DefaultUser.AssitenceQuestions[0].AvailableAnswers.Clear();
            DefaultUser.AssitenceQuestions[0].AvailableAnswers.Add(myDataLoader.GetUserCtl().GetNoUserUsed().DisplayMember);
            DefaultUser.AssitenceQuestions[0].AvailableAnswers.AddRange(myDataLoader.GetUserGroupCtl().GetUserAvailableForLock().Select(x => x.DisplayMember).ToList());
                        
            // When the first module has a main lock that has its own default user, that user
            // replaces the "no user" preselection.
            Lock mainLock = Lock.Clone(myDataLoader.GetLockCtl().GetMainLock(startModuleNr));
            if (mainLock != null)
            {
                User user = mainLock.DefaultUser;
                if (user == null)
                {
                    DefaultUser.AssitenceQuestions[0].SetDefault(myDataLoader.GetUserCtl().GetNoUserUsed().DisplayMember);
                }
                else
                {

                    DefaultUser.AssitenceQuestions[0].SetDefault(user.DisplayMember);
                }
            }            
            ret.AddButton(WorkingMode);
            ret.AddButton(DefaultUser);            
            return ret;
        }

        /// <summary>
        /// Grows the list with 1-based numbers that continue from its current size, or cuts it from
        /// the end. Example: a list of 1 and newSize 3 adds "ModuleName 2" and "ModuleName 3";
        /// newSize 0 empties it. The prefix selects the kind of button, and an unknown prefix
        /// throws.
        /// </summary>
        private void AdjustListSize(List<AssitenceQuestionButton> list, int newSize, string namePrefix)
        {
            int currentSize = list.Count;
            if (newSize > currentSize)
            {
                for (int i = currentSize + 1; i <= newSize; i++)
                {
                    if (namePrefix.Equals("DisplayNames"))
                    {
                        list.Add(CrtDisplayQuestionButton(i));
                    }
                    else if (namePrefix.Equals("ModuleNames"))
                    {
                        AssitenceQuestionButton newQuestionButton = new AssitenceQuestionButton(Ausgabetexte.ModuleName + " " + i.ToString(), QuestionType.STRING);
                        list.Add(newQuestionButton);
                    }
                    else
                    {
                        // The exception is raised inside the loop, so an unknown prefix only
                        // throws when the list actually has to grow.
                        throw new System.Exception(namePrefix + " ist nicht definiert");
                    }
                }
            }
            else if (newSize < currentSize)
            {
                list.RemoveRange(newSize, currentSize - newSize);
            }
        }

        /// <summary>
        /// Displays are only configured on SSA16, and only when the count answer is not zero.
        /// </summary>
        private bool SupportCountDisplays()
        {
            return HwPlattformSSA16() && (CountDisplays.AssitenceQuestions[0].AnswerInt != 0);
        }

        private bool SupportCountModules()
        {
            return HwPlattformSSA21();
        }

        /// <summary>
        /// The platform is compared by its translated text, exactly as it was offered in the
        /// constructor.
        /// </summary>
        private bool HwPlattformSSA16()
        {
            return HwPlattform.AssitenceQuestions[0].AnswerString == Util.EnumTranslate(HwPlattformEnum.SSA16);
        }
        private bool HwPlattformSSA21()
        {
            return HwPlattform.AssitenceQuestions[0].AnswerString == Util.EnumTranslate(HwPlattformEnum.SSA21);
        }

        /// <summary>
        /// Copies the empty template databases into a new temporary folder, packs them into the
        /// .taltanor archive and loads that archive. Returns null when the folder cannot be created or
        /// loading fails.
        /// </summary>
        private DataLoader CreateConfigSaveFile()
        {
            // The archive path is the folder and file name from page 1, with an extension set from
            // the chosen version.
            string destinationPath = Path.Combine(FilePath.GetAnswerString(), FileName.GetAnswerString());
            NewActiveTaltanorFile = FileUtilities.SetTaltanorExtension(destinationPath, NewVersion.GetAnswerString());

            DateTime dateTime = DateTime.Now;
            // Year, month, day, hour, minute and second are joined without separators or zero
            // padding. This gives a scratch folder below the Taltanor temp folder.
            string tmpSubFolder = dateTime.Year.ToString()
                                    + dateTime.Month.ToString()
                                    + dateTime.Day.ToString()
                                    + dateTime.Hour.ToString()
                                    + dateTime.Minute.ToString()
                                    + dateTime.Second.ToString();

            // The name is lowercased and ".taltanor" is stripped, so the folder name carries no
            // extension even when the version is part of the extension.
            string assitenceFileName = Path.GetFileNameWithoutExtension(NewActiveTaltanorFile.ToLower()).Replace(".taltanor", "");
            string extractPath = Path.Combine(Util.GetTaltanorTmpFolder(), tmpSubFolder, assitenceFileName);
            try
            {
                // A failure to create the folder is logged and turns into a null result; page 4
                // then shows no user choices.
                Directory.CreateDirectory(extractPath);
            }
            catch (System.Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler bei Verzeichnis erstellen " + extractPath + " --> " + ex.ToString());
                return null;
            }

            // Sorted by name as on Windows: ConfigGlobal is copied before the module files, whose
            // CAN domain step writes into it.
            string[] emptyFiles = Directory.GetFiles(ObsaTraConfig.Instance.GetEmptyDBFilePath(NewVersion.GetAnswerString())).OrderBy(x => x, StringComparer.Ordinal).ToArray();
            foreach (string emptyFilePath in emptyFiles)
            {
                string dbFilePath = Path.Combine(extractPath, Path.GetFileName(emptyFilePath));
                // Only the module template, whose path contains "1.sqlite", is multiplied. All
                // other templates are copied once under their own names.
                if (dbFilePath.Contains("1.sqlite"))
                {
                    startModuleNr = Convert.ToInt16(FirstModuleNr.AssitenceQuestions[0].AnswerInt);
                    int cntModules = CountModuleNr.AssitenceQuestions[0].AnswerInt;
                    // One copy is made per module, numbered from the first module number on.
                    // Example: first 5 and count 3 give 5.sqlite, 6.sqlite and 7.sqlite. With a
                    // count of 0, no module file is created.
                    for (int moduleNr = startModuleNr; moduleNr <= startModuleNr + cntModules - 1; moduleNr++)
                    {
                        string newString = dbFilePath.Replace("1.sqlite", moduleNr.ToString() + ".sqlite");
                        File.Copy(emptyFilePath, newString);
                        // System version 52 and above stores the hardware platform in each module
                        // file. Only versions above 52 also get CAN domain data per module.
                        if (DBUtilities.GetSystemVersion(NewVersion.GetAnswerString()) >= 52)
                        {
                            HwPlattformEnum selectedHwPlattform = GetEnumValueFromString<HwPlattformEnum>(HwPlattform.GetAnswerString());
                            DataLoaderFactory.Instance.InitModuleHwPlattform(extractPath, Path.GetFileName(newString), (int)selectedHwPlattform);
                        }
                        if (UseCanDomain.AssitenceQuestions[0].AnswerBool && DBUtilities.GetSystemVersion(NewVersion.GetAnswerString()) > 52)
                        {
                            DataLoaderFactory.Instance.InitDomainPlattformModule(moduleNr, extractPath);
                        }
                    }
                    if (UseCanDomain.AssitenceQuestions[0].AnswerBool && DBUtilities.GetSystemVersion(NewVersion.GetAnswerString()) > 52)
                    {
                        // After all module files exist, the domain name entry is written once,
                        // with "Name" and an empty description.
                        DataLoaderFactory.Instance.InitDomainPlattformName("Name", string.Empty, extractPath);
                    }

                }
                else
                {
                    File.Copy(emptyFilePath, dbFilePath);
                }
            }

            // The scratch folder is packed into the archive and then loaded back as the data to
            // work on.
            FileUtilities.CreateTarBZip2(extractPath, NewActiveTaltanorFile, new List<string>());
            return InitConfigData(NewActiveTaltanorFile);
        }

        /// <summary>
        /// Loads the new archive and seeds it. Settings for old versions are set first, then the
        /// admin access code and lock groups. After that, each module gets a name, its platform and
        /// a main lock with the default user. Returns null when loading fails.
        /// </summary>
        private DataLoader InitConfigData(string configFilePath)
        {
            DataLoader dataLoader = DataLoaderFactory.Instance.LoadModule(configFilePath, true, short.MinValue, null, false);
            if (dataLoader == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Beim erstellen der Konfiguration in AssistenceCtl ist was schief gelaufen!");
                return null;
            }
            BasicInitBevoreV63(dataLoader);
            InitAccessCode(dataLoader);
            InitLockGroups(dataLoader);

            User defaultUser = InitDefaultUser(dataLoader); 
            foreach (ObsaTraModule module in DataLoaderFactory.Instance.GetModuls())
            {
                Module modulData = dataLoader.GetModuleCtl().GetModule(module.Number);
                modulData.FirstTimeInitModule();
                // These names are placeholders; CreateConfigPart4 later replaces them with the
                // names typed on page 3.
                modulData.Name = "Module " + module.Number.ToString();
                HwPlattformEnum selectedHwPlattform = GetEnumValueFromString<HwPlattformEnum>(HwPlattform.GetAnswerString());
                modulData.HwPlattform = (int)selectedHwPlattform;
                dataLoader.GetModuleCtl().Update(modulData, modulData.DBKey);

                // If a module has no main lock yet, a new onboard lock with index 0 is created for
                // it, so every module leaves here with a main lock.
                Lock mainLock = dataLoader.GetLockCtl().GetMainLock(modulData.ModuleNr) ?? new Lock(modulData.ModuleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
                dataLoader.GetLockCtl().SetAndUpdateDefaultUser(defaultUser, mainLock);
                dataLoader.GetLockCtl().Update(mainLock, mainLock.DBKey);
            }
            return dataLoader;
        }

        /// <summary>
        /// Does the same per-module setup as the loop in InitConfigData, but takes the name and
        /// platform as arguments.
        /// </summary>
        private static Module InitModule(DataLoader dataLoader, short moduleNr, HwPlattformEnum hwPlattformEnum, string moduleName)
        {
            Module modul = dataLoader.GetModuleCtl().GetModule(moduleNr);
            modul.FirstTimeInitModule();
            modul.Name = moduleName;
            modul.HwPlattform = (int)hwPlattformEnum;            
            dataLoader.GetModuleCtl().Update(modul, modul.DBKey);
            return modul;
        }

        /// <summary>
        /// True when page 1 received a non-empty file name.
        /// </summary>
        internal bool HasFileName()
        {
            return !string.IsNullOrEmpty(FileName.GetAnswerString());
        }

        /// <summary>
        /// Final step after page 4: writes the CAN domain name, module names, working mode and
        /// default user into the loaded data, then repacks the archive. It returns at once if page
        /// 4 could not load the data.
        /// </summary>
        internal void CreateConfigPart4()
        {
            if (myDataLoader == null)
            {
                return;
            }
            if (UseCanDomain.AssitenceQuestions[0].AnswerBool)
            {
                // The domain entry with id 1 gets the page 4 answer as both its name and its
                // description.
                DataLoaderFactory.Instance.GetDataLoader().GetCanDomainNameCtl().UpdateNameAndDescription(1, CanDomainName.GetAnswerString(), CanDomainName.GetAnswerString());                
            }

            Module firstModule = null;
            int moduleNameIdx = 0;
            foreach (ObsaTra.DataManager.ObsaTraModule module in ObsaTra.DataManager.DataLoaderFactory.Instance.GetModuls())
            {
                Module moduleData = myDataLoader.GetModuleCtl().GetModule(module.Number);
                // The first module is initialised on its own; every later module is initialised
                // with the first one passed in.
                moduleData.FirstTimeInitModule(firstModule);
                if (firstModule == null)
                {
                    firstModule = moduleData;
                }
                // Names are taken by position, so ModuleNames needs at least as many entries as
                // there are loaded modules.
                moduleData.Name = ModuleNames[moduleNameIdx].AssitenceQuestions[0].GetAnswer();
                moduleData.WorkingMode = GetEnumValueFromString<WorkingModeEnum>(WorkingMode.GetAnswerString());                
                myDataLoader.GetModuleCtl().Update(moduleData, moduleData.DBKey);
                User noUser = myDataLoader.GetUserCtl().GetNoUserUsed();
                // The default user is matched by its display text. If nothing matches, the main
                // lock is left unchanged; if several users share the text, each is set in turn and
                // the last one stays.
                if (DefaultUser.GetAnswerString().Equals(noUser.DisplayMember))
                {
                    Lock mainLock = myDataLoader.GetLockCtl().GetMainLock(moduleData.ModuleNr);
                    myDataLoader.GetLockCtl().SetAndUpdateDefaultUser(noUser, mainLock);
                }
                else
                {
                    List<User> availableUser = myDataLoader.GetUserGroupCtl().GetUserAvailableForLock();
                    foreach (User user in availableUser)
                    {
                        if (user.DisplayMember.Equals(DefaultUser.GetAnswerString()))
                        {
                            Lock mainLock = myDataLoader.GetLockCtl().GetMainLock(moduleData.ModuleNr);
                            myDataLoader.GetLockCtl().SetAndUpdateDefaultUser(user, mainLock);
                        }
                    }
                }
                moduleNameIdx++;
            }

            // When the chosen default user's text contains "996", every cash entry of every module
            // is deleted.
            if (DefaultUser.GetAnswerString().Contains("996"))
            {
                foreach (ObsaTra.DataManager.ObsaTraModule module in ObsaTra.DataManager.DataLoaderFactory.Instance.GetModuls())
                {
                    Cash[] casheCtl = myDataLoader.GetCasheCtl().GetReservoir().GetSmartProducts(module.Number).ToArray();
                    foreach (Cash cash in casheCtl)
                    {
                        myDataLoader.GetCasheCtl().Delete(cash);
                    }
                }
            }

            // Under the same "996" condition, both delete times in the global settings are set to
            // 0 minutes.
            if (DefaultUser.GetAnswerString().Contains("996"))
            {
                GlobalSettings globalSettings = myDataLoader.GetGlobalSettingsCtl().GetGetGlobalSettings();
                globalSettings.HeelDeleteMinutes = 0;
                globalSettings.LowerDeleteMinutes = 0;
                myDataLoader.GetGlobalSettingsCtl().Update(globalSettings, globalSettings.DBKey);
            }

            // System images follow the platform of the first module; nothing is set when no module
            // was loaded or no image controller exists.
            if (firstModule != null)
            {
                myDataLoader.GetSmartImageCtl()?.SetSystemImages(firstModule.HwPlattform);
            }

            string tempFolder = DataLoaderFactory.Instance.GetTempFolder();
            // Shutting down first makes sure the databases in the temp folder are finished before
            // they are packed over the same .taltanor file.
            DataLoaderFactory.Instance.ShutDown(false);
            FileUtilities.CreateTarBZip2(tempFolder, NewActiveTaltanorFile, new List<string>());
        }

        private AssitenceQuestionButton CrtDisplayQuestionButton(int number)
        {
            AssitenceQuestionButton ret = new AssitenceQuestionButton(Ausgabetexte.Description, QuestionType.STRING)
            {
                AssitenceQuestions =
                {
                    new AssitenceQuestion(Ausgabetexte.Zeile + " 1", QuestionType.STRING),
                    new AssitenceQuestion(Ausgabetexte.Zeile + " 2", QuestionType.STRING),
                    new AssitenceQuestion(Ausgabetexte.Zeile + " 3", QuestionType.STRING)
                },
                DescriptionR = $"DisplayName {number}"
            };
            return ret;
        }        

        private void CreateDisplays(DataLoader dataLoader, Module module, List<AssitenceQuestionButton> assitenceQuestions)
        {
            for (int i = 0; i < assitenceQuestions.Count; i++)
            {
                CanNode displayModul = new(module.ModuleNr);
                displayModul.BusId = i + 2;
                displayModul.Type = CanNodeTypeEnum.DISPLAY_MODULE;
                displayModul.Description = assitenceQuestions[i].AssitenceQuestions[0].AnswerString;
                displayModul.UpdateIntervalMs = 250;
                displayModul.InitNewNodeState();
                displayModul.AutoCleaning = true;
                displayModul.ProductCode.SetValue("28000000");
                dataLoader.GetCanNodeCtl().Insert(displayModul);

                CanDisplay canDisplay = new CanDisplay(displayModul);
                canDisplay.Number = i + 1;
                canDisplay.KeyMode = 3;
                canDisplay.SetText(assitenceQuestions[i].AssitenceQuestions[1].AnswerString, 0);
                canDisplay.SetText(assitenceQuestions[i].AssitenceQuestions[2].AnswerString, 1);
                canDisplay.SetText(assitenceQuestions[i].AssitenceQuestions[3].AnswerString, 2);
                dataLoader.GetCanDisplayCtl().Insert(canDisplay);
            }
        }

        /// <summary>
        /// Only for major versions below 63: takes the first stored global and billing settings, or
        /// new "default" ones, sets fixed start values and passes them to Alter.
        /// </summary>
        private void BasicInitBevoreV63(DataLoader dataLoader)
        {
            GlobalSettingsCtl globalSettingsCtl = dataLoader.GetGlobalSettingsCtl();
            BillingSettingCtl billingSettingCtl = dataLoader.GetBillingSettingCtl();
            if (DataLoaderFactory.Instance.GetMajorVersion() < 63)
            {
                GlobalSettings globalSettings = globalSettingsCtl.GetReservoir().GetSmartProducts().FirstOrDefault() ?? new GlobalSettings("default");
                globalSettings.CurrencySymbol = "€";
                globalSettings.CurrencyText = "EUR";
                globalSettings.PoolSettleMinutes = 3;
                globalSettings.HeelDeleteMinutes = 12;
                globalSettings.PoolDebitConversionMinutes = 15;                
                globalSettings.FreeDrawingsToCash = true;
                globalSettings.AllDebitToCash = true;
                globalSettings.MinusCreditDeleteMinutes = 30;
                globalSettingsCtl.Alter(globalSettings);

                BillingSetting billingSetting = billingSettingCtl.GetReservoir().GetSmartProducts().FirstOrDefault() ?? new BillingSetting("default");                
                billingSetting.ListModeUnauthDrawings = UnauthDrawingsEnum.LIST_TIME;
                billingSetting.ListModeUnauthTapActivities = 1;
                billingSetting.SummarizedUserView = SummarizedUserViewEnum.ALL;
                billingSettingCtl.Alter(billingSetting);
            }
        }

        /// <summary>
        /// Looks up the factory user by id: 63 from major version 48 on, 25 below that. If the user
        /// is missing, it is created with user group 2, team 0, deletable and billing group 1000.
        /// </summary>
        private User InitDefaultUser(DataLoader dataLoader)
        {
            UserCtl UserCtl = dataLoader.GetUserCtl();
            UserGroupCtl UserGroupCtl = dataLoader.GetUserGroupCtl();

            User defaultUser;
            if (dataLoader.GetMajorVersion() >= 48)
            {
                defaultUser = UserCtl.GetReservoir().GetSmartProduct(new DBKey(0, 63), false);
                if (defaultUser == null)
                {
                    User factoryUser = new()
                    {
                        Id = 63,
                        CustomName = null
                    };
                    factoryUser.SetUserGroup(UserGroupCtl.GetReservoir().GetSmartProduct(new DBKey(0, 2), true));
                    factoryUser.Team = 0;
                    factoryUser.Deletable = 1;
                    factoryUser.BillingGroup = 1000;
                    UserCtl.Insert(factoryUser);
                    defaultUser = factoryUser;
                }
            }
            else
            {
                defaultUser = UserCtl.GetReservoir().GetSmartProduct(new DBKey(0, 25), false);
                if (defaultUser == null)
                {
                    User factoryUser = new User
                    {
                        Id = 25,
                        CustomName = null
                    };
                    factoryUser.SetUserGroup(UserGroupCtl.GetReservoir().GetSmartProduct(new DBKey(0, 2), true));
                    factoryUser.Team = 0;
                    factoryUser.Deletable = 1;
                    factoryUser.BillingGroup = 1000;
                    UserCtl.Insert(factoryUser);
                    defaultUser = factoryUser;
                }
            }
            return defaultUser;
        }

        /// <summary>
        /// Makes sure an admin access code exists in the new data.
        /// </summary>
        private void InitAccessCode(DataLoader dataLoader)
        {
            dataLoader.GetAccessCodeCtl().GetOrCreateAdminAccessCode();
        }

        /// <summary>
        /// SSA16 with displays gets display nodes plus display locks on the first module. SSA21
        /// gets lock groups and a global lock per module.
        /// </summary>
        private void InitLockGroups(DataLoader dataLoader)
        {
            if (HwPlattformSSA16() && SupportCountDisplays())
            {
                CreateDisplays(dataLoader, dataLoader.GetModuleCtl().GetModule(startModuleNr), DisplayNames);
                CreateLocksSSA16(dataLoader, DisplayNames);
            }
            if (HwPlattformSSA21())
            {
                CreateLocksSSA21(dataLoader, ModuleNames);
            }
        }

        /// <summary>
        /// Needs more than one display. The left lock takes index 2 and the right lock takes index
        /// count + 1, and the two are linked as partners. Example: 4 displays give indices 2 and 5,
        /// with displays 1 and 2 on the left lock and 3 and 4 on the right. With 5 displays, half
        /// is 2, so the right lock gets three displays.
        /// </summary>
        private void CreateLocksSSA16(DataLoader dataLoader, List<AssitenceQuestionButton> displayNames)
        {
            if (HwPlattformSSA16() && (displayNames.Count > 1))
            {
                int halfDisplays = displayNames.Count / 2;
                int displayNr = 0;

                int firstLockIdx = 2;
                Lock leftLock = new Lock(startModuleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, firstLockIdx);
                dataLoader.GetLockCtl().Alter(leftLock);

                int secondLockIdx = displayNames.Count + 1;
                Lock rightLock = new Lock(startModuleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, secondLockIdx);
                dataLoader.GetLockCtl().Alter(rightLock);

                dataLoader.GetLockCtl().UpdateLocksAndPartner(leftLock, rightLock);

                Lock lockToREmember = leftLock;
                foreach (CanDisplay displayToAssign in dataLoader.GetCanDisplayCtl().GetCanDisplays(startModuleNr))
                {
                    if (displayNr >= halfDisplays)
                    {
                        lockToREmember = rightLock;
                    }
                    displayNr++;
                    displayToAssign.CanNode.LockDisplayLock = new LockDisplayLock(startModuleNr, lockToREmember.Type, lockToREmember.LockIndex);
                    dataLoader.GetCanNodeCtl().Update(displayToAssign.CanNode, displayToAssign.CanNode.DBKey);
                    dataLoader.GetLockCtl().SetAndUpdateDefaultUser(lockToREmember.DefaultUser, lockToREmember);
                }
            }
        }

        /// <summary>
        /// Needs more than one module name. It reuses the first stored lock group, or creates it
        /// with id 1, naming it "M01". It adds two groups with the next two ids; with 4 modules
        /// they are named "S04" and "M01S04".
        /// </summary>
        private void CreateLocksSSA21(DataLoader dataLoader, List<AssitenceQuestionButton> moduleNames)
        {
            if (HwPlattformSSA21() && (moduleNames.Count > 1))
            {                
                LockGroup Signallock1 = dataLoader.GetLockGroupCtl().GetReservoir().GetSmartProducts().FirstOrDefault();
                if (Signallock1 == null)
                {
                    Signallock1 = new LockGroup();
                    Signallock1.LockGroupId = 1;                                        
                    Signallock1.Name = Ausgabetexte.LockGroup + " M01";
                    Signallock1.Description = "Default";
                    dataLoader.GetLockGroupCtl().Insert(Signallock1);
                }
                else
                {                    
                    Signallock1.Name = Ausgabetexte.LockGroup + " M01";
                    dataLoader.GetLockGroupCtl().Update(Signallock1, Signallock1.DBKey);
                }

                LockGroup lockGroupLeft = new LockGroup();
                lockGroupLeft.LockGroupId = Signallock1.LockGroupId + 1;
                lockGroupLeft.Name = Ausgabetexte.LockGroup + " S" + moduleNames.Count.ToString("D2");
                lockGroupLeft.Description = "";
                dataLoader.GetLockGroupCtl().Insert(lockGroupLeft);

                LockGroup lockGroupRight = new LockGroup();
                lockGroupRight.LockGroupId = lockGroupLeft.LockGroupId + 1;
                lockGroupRight.Name = Ausgabetexte.LockGroup + " M01S" + moduleNames.Count.ToString("D2");
                lockGroupRight.Description = "";
                dataLoader.GetLockGroupCtl().Insert(lockGroupRight);

                // Each loaded module gets a global lock. The first half of the modules, by the
                // name count, use the reused group as group 1 and the rest use the left group.
                // Every module uses the right group as group 2, and group 3 is int.MinValue.
                // Example with 4 modules: modules 1 and 2 use the first group, 3 and 4 use the
                // left group.
                int halfModules = moduleNames.Count / 2;
                int moduleNr = 0;
                LockGroup lockGroup = Signallock1;
                foreach (ObsaTra.DataManager.ObsaTraModule module in ObsaTra.DataManager.DataLoaderFactory.Instance.GetModuls())
                {
                    if (moduleNr >= halfModules)
                    {
                        lockGroup = lockGroupLeft;
                    }
                    moduleNr++;
                    GlobalLock globalLock = new GlobalLock();
                    globalLock.ModuleId = module.Number;
                    globalLock.LockGroup1 = lockGroup.LockGroupId;
                    globalLock.LockGroup2 = lockGroupRight.LockGroupId;
                    globalLock.LockGroup3 = int.MinValue;
                    dataLoader.GetGlobalLockCtl().Insert(globalLock);
                }
            }

        }

        /// <summary>
        /// Path of the archive written by page 4 and by CreateConfigPart4; it is null before page 4
        /// was requested.
        /// </summary>
        internal string GetFileName()
        {
            return NewActiveTaltanorFile;
        }
    }

    /// <summary>
    /// A page is just the ordered list of buttons to show.
    /// </summary>
    public class AssitenceQuestionPage
    {
        public List<AssitenceQuestionButton> AssistenceQuestionButtons { get; set; }

        public AssitenceQuestionPage()
        {
            AssistenceQuestionButtons = new List<AssitenceQuestionButton>();
        }
        public void AddButton(AssitenceQuestionButton assistenceQuestionButton)
        {
            AssistenceQuestionButtons.Add(assistenceQuestionButton);
        }
        /// <summary>
        /// Null entries are skipped, so a list with gaps still gives a page without nulls.
        /// </summary>
        public void AddButtons(List<AssitenceQuestionButton> assitenceQuestionButtons)
        {
            foreach (var question in assitenceQuestionButtons)
            {
                if (question != null)
                {
                    AddButton(question);
                }
            }
        }
    }

    /// <summary>
    /// A button shows one or more questions; ButtonLeftText is taken from the first question when
    /// it is built from a single question.
    /// </summary>
    public class AssitenceQuestionButton
    {
        public string DescriptionR { get; set; }
        public string ButtonLeftText { get; set; }
        public List<AssitenceQuestion> AssitenceQuestions { get; set; }        

        public AssitenceQuestionButton()
        {
            AssitenceQuestions = new List<AssitenceQuestion>();
        }

        public AssitenceQuestionButton(AssitenceQuestion assitenceQuestion)
        {
            AssitenceQuestions = new List<AssitenceQuestion>();
            AssitenceQuestions.Add(assitenceQuestion);
            ButtonLeftText = assitenceQuestion.Question;
        }

        public AssitenceQuestionButton(string question, QuestionType questionType, string defaultValue = null)
        {
            AssitenceQuestions = new List<AssitenceQuestion>();
            AssitenceQuestions.Add(new AssitenceQuestion(question, questionType, defaultValue));
            ButtonLeftText = question;
        }

        public AssitenceQuestionButton(string question, List<string> avalableAnswers, string defaultValue = null)
        {
            AssitenceQuestions = new List<AssitenceQuestion>();
            AssitenceQuestions.Add(new AssitenceQuestion(question, avalableAnswers, defaultValue));
            ButtonLeftText = question;
        }

        /// <summary>
        /// Only valid for buttons with exactly one question. It throws when there are more, as on
        /// display buttons, or when there are none.
        /// </summary>
        public string GetAnswerString()
        {
            if (AssitenceQuestions != null)
            {
                if (AssitenceQuestions.Count == 1)
                {
                    return AssitenceQuestions[0].AnswerString;
                }
                else
                {
                    throw new System.Exception("Für AssitenceQuestions gibt es " + AssitenceQuestions.Count.ToString() + " Antworten");
                }
            }
            throw new System.NullReferenceException("AssitenceQuestions ist NULL");
        }

        /// <summary>
        /// Applies the same one-question rule as GetAnswerString, returning that question's integer
        /// answer.
        /// </summary>
        public int GetAnswerInt()
        {
            if (AssitenceQuestions != null)
            {
                if (AssitenceQuestions.Count == 1)
                {
                    return AssitenceQuestions[0].AnswerInt;
                }
                else
                {
                    throw new System.Exception("Für AssitenceQuestions gibt es " + AssitenceQuestions.Count.ToString() + " Antworten");
                }
            }
            throw new System.NullReferenceException("AssitenceQuestions ist NULL");
        }
    }
}
