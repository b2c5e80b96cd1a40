using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.TALTANORConfig;
using ObsaTra.Desktop.Menue;
using ObsaTra.DevUtils;
using ObsaTra.Model;
using ObsaTra.Model.Mux;
using Svg.Skia;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace ObsaTra.Desktop.ViewModels
{
    public partial class HauptfensterViewModel : ViewModelBase
    {
        /// <summary>
        /// Modules shown in the installation selection.
        /// </summary>
        private List<ObsaTraModule> _modules = [];
        /// <summary>
        /// Form connectors that are shown as folder nodes.
        /// </summary>
        private static readonly HashSet<FormConnectorEnum> OrdnerKnoten =
        [
            FormConnectorEnum.Automaten,
            FormConnectorEnum.Symbole,
            FormConnectorEnum.Schluessel,
            FormConnectorEnum.Benutzer,
            FormConnectorEnum.Preise,
            FormConnectorEnum.Artikel,
            FormConnectorEnum.VendingMaschinen,
            FormConnectorEnum.Automatensteuerung,
            FormConnectorEnum.Ueblich,
            FormConnectorEnum.AddOns,
            FormConnectorEnum.Promotionen,
            FormConnectorEnum.SonderFunktionen,
            FormConnectorEnum.Bonus,
            FormConnectorEnum.IndividuellePreise,
        ];
        /// <summary>
        /// The default path sits next to the application binaries and can be replaced through the
        /// setter.
        /// </summary>
        public static string QSupportPfad { get; set; } =
            Path.Combine(AppContext.BaseDirectory, "DALRETIA-QSupport", "DALRETIA-QSupport.exe");

        private static readonly IBrush PwaOnline = new SolidColorBrush(Colors.GreenYellow, 1d);
        private static readonly IBrush PwaOffline = new SolidColorBrush(Colors.Red, 1d);

        /// <summary>
        /// Deletes the module with the given number after confirmation and reloads the active module.
        /// </summary>
        /// <param name="nr">The <see cref="ObsaTraModule"/> nr to be deleted</param>
        public async Task ModulLoeschenAsync(short nr)
        {
            var factory = DataLoaderFactory.Instance;
            var modul = factory.GetModuls().Find(x => x.Number == nr);
            if (modul == null)
                return;

            // The active module cannot be deleted; the user is told and nothing is changed.
            if (modul.Number == factory.GetActiveModuleNr())
            {
                await Dialog.ZeigeAsync(Ausgabetexte.DeleteNotAllowedOnActualModule, "Confirmation",
                    DialogKnoepfe.Ok);
                return;
            }

            // Unsaved data in the open mask can cancel the delete before any confirmation is
            // shown.
            if (Maske != null)
            {
                //Abbruch auf grund von ungespeicherten Daten
                bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                if (nichtGespeichert)
                    return;
            }

            var result = await Dialog.ZeigeAsync(
                Ausgabetexte.DeleteModule.Replace("{0}", modul.Description),
                "Confirmation",
                DialogKnoepfe.OkAbbrechen);

            if (result != DialogErgebnis.Ok)
                return;

            DataLoader loader = factory.GetDataLoader();

            // A second confirmation is needed only when a CAN domain name controller exists and
            // the module belongs to a domain, that is, when GetDomain does not return
            // int.MinValue.
            if (loader.GetCanDomainNameCtl() != null &&
                loader.GetCanDomainCtl().GetDomain(modul.Number) != int.MinValue)
            {
                var result1 = await Dialog.ZeigeAsync(
                    Ausgabetexte.DeleteModuleOnDomain.Replace("{0}", modul.Description),
                    "Confirmation",
                    DialogKnoepfe.OkAbbrechen);

                if (result1 != DialogErgebnis.Ok)
                    return;
            }

            // Any failure in the delete steps is captured here rather than thrown, so the data
            // loader swap and module reload below still run after the error dialog.
            Exception? ex = null;
            try
            {
                // A connection for the module's main database is opened before its data is cleared
                // and is closed again before the module file is deleted.
                var con = factory.GetConnection(DbId.Main, modul.Number);
                // Module data is cleared before its file is removed and before the key-value
                // store, drink articles in use and images drop the module, so a failure part way
                // leaves the file still on disk.
                factory.ClearClearModuleData(modul.Number);
                factory.CloseConnection(con);
                File.Delete(Path.Combine(modul.FilePath, modul.FileName));
                loader.GetKeyValueStoreCtl().RemoveModule(modul);
                loader.GetDrinkArticlesInUseCtl(false).DeleteModule(modul);
                loader.GetSmartImageCtl()?.DeleteModuleImages(modul.Number);
            }
            catch (Exception e)
            {
                ex = e;
            }
            if (ex != null)
            {
                await Dialog.ZeigeAsync(Ausgabetexte.Error + " " + ex.Message, "", DialogKnoepfe.Ok);
            }

            // After deletion the active module is reloaded, because the module being deleted can
            // never be the active one (checked above).
            this.PrepareDataLoaderSwap();
            await this.ModulNeuLadenAsync(factory.GetActiveModuleNr());
        }

        [RelayCommand]
        public async Task Synchronisieren()
        {
            var synchronizer = new Synchronizer();
            Maske = await synchronizer.SynchronisierenAsync();

            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            // The sync finish time is set five seconds ahead of the moment synchronisation
            // returns.
            syncFinishTime = DateTime.Now.AddSeconds(5);
            PwaOn = HtmlParsing.PwaOnline;
            ModulNurAnzeigen = false;
            InTALTANORLader = false;
            BackgroundColor = "GreenYellow";
        }

        [RelayCommand]
        public async Task TestVorlagen()
        {
            var analyzer = new Analyzer();
            Maske = await analyzer.AnalyseAsync();
            if (Maske == null)
                return;
            Maske.Mediator = Mediator;
        }

        [RelayCommand]
        public async Task BerechtigungMenue()
        {
            var dataLoader = DataLoaderFactory.Instance.GetDataLoader();
            var domainCtl = dataLoader.GetCanDomainCtl();
            var domainNameCtl = dataLoader.GetCanDomainNameCtl();
            var menCtl = domainNameCtl.GetMenCtl();

            // Permission editing is refused on the default menu path.
            if (menCtl.MenuePath == Ausgabetexte.DefaultMenuePath)
            {
                var result1 = await Dialog.ZeigeAsync(
                    Ausgabetexte.NotSuportedOnDefaultMenu,
                    "Confirmation",
                    DialogKnoepfe.Ok);
                return;
            }

            if (Maske != null)
            {
                bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                if (nichtGespeichert)
                    return;
            }

            // This check always holds here, because the default path returned above; the
            // confirmation is therefore always shown.
            if (menCtl.MenuePath != Ausgabetexte.DefaultMenuePath)
            {
                var result = await Dialog.ZeigeAsync(
                    Ausgabetexte.MenueFdlPath,
                    "Confirmation",
                    DialogKnoepfe.OkAbbrechen);

                if (result != DialogErgebnis.Ok)
                    return;
            }

            Maske = new BerechtigungMenueMask(menCtl);
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public void SystemJournal()
        {
            // Here the unsaved-data check blocks on .Result and reads Maske without a null check.
            bool nichtGespeichert = Maske.AbbruchWegenUngespeicherterDatenAsync().Result;
            if (nichtGespeichert)
                return;

            var mask1 = new SystemJournalMask();
            // The mask is shown only when its data loads.
            bool result = mask1.LoadData();
            if (result != true)
                return;

            Maske = mask1;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;

        }

        [RelayCommand]
        public void Transaktionen()
        {
            // The unsaved-data check blocks on .Result and reads Maske without a null check.
            bool nichtGespeichert = Maske.AbbruchWegenUngespeicherterDatenAsync().Result;
            if (nichtGespeichert)
                return;

            var mask1 = new TransaktionenMask();
            bool result = mask1.LoadData();
            if (result != true)
                return;

            Maske = mask1;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;

        }
        [RelayCommand]
        public void FeldBerechtigung()
        {
            // The unsaved-data check blocks on .Result and reads Maske without a null check.
            bool nichtGespeichert = Maske.AbbruchWegenUngespeicherterDatenAsync().Result;
            if (nichtGespeichert)
                return;

            var mask1 = new FelderBerechtigungMask();
            bool result = mask1.LoadData();
            if (result != true)
                return;

            Maske = mask1;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;

        }

        /// <summary>
        /// Removes leading, trailing and duplicated spaces from a string
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static string NormalisiereWhitespace(string t) =>
    string.Join(" ", (t ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries));
        /// <summary>
        /// Builds the image name for the network state and number of the given module.
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string BuildeModulImagePath(ObsaTraModule m) =>
    MuxTaltanorModule.GetModuleNrImageName(
    DataLoaderFactory.Instance.TaltanorComposite
        .GetTaltanorModule((short)m.Number)?.NetworkState ?? TaltanorCompositeNetworkState.NoModule,
    m.Number);

        /// <summary>
        /// Describes a menu entry with its state and its children as text.
        /// </summary>
        private static string BeschreibeMenueEintrag(object o)
        {
            // Anything that is not a menu entry is described as a dash.
            if (o is not MenueEintrag eintrag)
                return "—";

            // Children are described recursively in brackets, and inactive entries get a "(grau)"
            // suffix; for example "Preise (grau) [A, B]".
            string kinder = eintrag.Kinder == null
                ? ""
                : " [" + string.Join(", ", eintrag.Kinder.Select(BeschreibeMenueEintrag)) + "]";
            return eintrag.Text + (eintrag.Aktiv ? "" : " (grau)") + kinder;
        }

        [RelayCommand]
        public async Task CanNodeObjekte()
        {
            try
            {
                // Without any module in the CAN domain there is nothing to draw.
                if (DataLoaderFactory.Instance.GetDataLoader().GetCanDomainCtl().CountModules() == 0)
                    return;

                if (Maske != null)
                {
                    bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                    if (nichtGespeichert)
                        return;
                }

                // Multimaster, check if current module is domain master and if not redirect
                // for configure only domain master is allowed!.
                uint cannodezaehler;
                short domainMasterNr;
                bool bisher_nicht_gespeichert;
                short modulenr = DataLoaderFactory.Instance.GetActiveModuleNr();
                (domainMasterNr, cannodezaehler, bisher_nicht_gespeichert) =
                    await DomainCannodeCtl.ZeichneCanNodeAsync(this);

                // Only the domain master may configure the CAN nodes; when another module is
                // active the user is offered a switch to the master.
                if (domainMasterNr == modulenr)
                    return;

                var action = await Dialog.ZeigeAsync(
                    Ausgabetexte.CanbusModuleMaster,
                    "Confirmation",
                    DialogKnoepfe.OkAbbrechen);

                if (action == DialogErgebnis.Ok)
                    await this.ModulNeuLadenAsync(domainMasterNr);
            }
            finally
            {
                // The display flags are reset on every exit path, including early returns and
                // exceptions.
                ModulNurAnzeigen = false;
                ZeigeDreheAnMuenzspeicher = false;
                InTALTANORLader = false;
            }
        }

        [RelayCommand]
        public async Task Optionen()
        {
            if (Maske != null)
            {
                //Abbruch auf grund von ungespeicherten Daten
                bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                if (nichtGespeichert)
                    return;
            }

            Maske = new OptionenMask();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task ProdukttastenLayout()
        {
            if (Maske != null)
            {
                //Abbruch auf grund von ungespeicherten Daten
                bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                if (nichtGespeichert)
                    return;
            }

            Maske = new KeyMatrixMask();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task Info()
        {
            Maske = new InfoMask();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task Lizenzen()
        {
            Maske = new LizenzenMask();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public void LogAnzeigen()
        {
            // The unsaved-data check blocks on .Result and reads Maske without a null check.
            bool nichtGespeichert = Maske.AbbruchWegenUngespeicherterDatenAsync().Result;
            if (nichtGespeichert)
                return;

            var mask1 = new LogMask();
            bool result = mask1.LoadData();
            if (result != true)
                return;

            Maske = mask1;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task Hinweis()
        {

            Maske = new HinweisMask();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task UploadReport()
        {

            var xmlHandler = new XMLHandler();
            // Support is started only after the report export succeeds and the support executable
            // exists.
            if (!await xmlHandler.ExportReportAsync())
            {
                return;
            }
            var machineID = DataLoaderFactory.Instance.TaltanorComposite.GetActiveTaltanorModule().MachineId;

            if (!File.Exists(QSupportPfad))
                return;

            // The support executable and the machine id are passed to explorer.exe as separate
            // arguments, so ArgumentList quotes each one on its own.
            var psi = new ProcessStartInfo
            {
                FileName = "explorer.exe",
                UseShellExecute = false
            };
            psi.ArgumentList.Add(QSupportPfad);
            psi.ArgumentList.Add($"{machineID}");

            var proc = new Process { StartInfo = psi };
            proc.Start();
        }

        [RelayCommand]
        public async Task DatenPruefen()
        {

            var o = new DataCheckMask();
            var res = o.LoadData();
            ArtikelSyncInitFarbeSetzen();

            Maske = o;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

        }

        [RelayCommand]
        public async Task ExportArtikel()
        {
            var exp = new ArticleWarengruppeExportMask();

            Maske = exp;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

        }

        [RelayCommand]
        public async Task ExportBenutzerUndSchluessel()
        {
            var imexp = new SchluesselBenutzerImExportCtl();
            var result = imexp.ExportPasswordUsers();

            // The current mask is set to a dead end whether the export succeeds or fails.
            Maske.SetStateToDeadEnd();
            zeigeButKeyOriginalListe();

            if (result != true)
            {
                return;
            }
            result = await Dialog.ZeigeAsync(Ausgabetexte.ExportFinished,
               "Confirmation",
                DialogKnoepfe.Ok) == DialogErgebnis.Ok;

        }

        [RelayCommand]
        public async Task ExportRcd()
        {
            var exp = new RCDExportMask();
            exp.SetKleineSchrift();
            var res = exp.LoadData();
            // The previous mask is set to a dead end even if the new one fails to load.
            if (Maske != null)
                Maske.SetStateToDeadEnd();
            if (res != true)
            {
                return;
            }

            Maske = exp;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

        }

        [RelayCommand]
        public async Task ExportSystem()
        {
            bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
            if (nichtGespeichert)
                return;

            // The system export is offered only for module types ordered at or above VendCAN;
            // lower types only get a warning.
            if (DataLoaderFactory.Instance.TaltanorComposite.GetActiveTaltanorModule().ModuleType >= TaltanorModuleTypeEnum.VendCAN)
            {
                Maske = new ExportunSystemMask();
                if (Maske is SubmaskWithStateBase submask)
                    submask.Mediator = Mediator;

                InTALTANORLader = false;
            }
            else
            {
                var result = await Dialog.ZeigeAsync(Ausgabetexte.ModuleBetriebsart,
                                                      "Warning",
                                                       DialogKnoepfe.Ok);
            }

        }

        [RelayCommand]
        public async Task ExportCan()
        {
            bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
            if (nichtGespeichert)
                return;

            Maske = new CanDomainNameMask();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task ImportRcd()
        {
            var imp = new RCDImportMask();
            imp.SetKleineSchrift();
            var res = imp.LoadData();
            if (Maske != null)
                Maske.SetStateToDeadEnd();
            if (res != true)
            {
                return;
            }

            Maske = imp;
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;
        }
        [RelayCommand]
        public async Task DatenExport()
        {
            var imp = new ModulExportCtl();
            imp.DoExportAll();
        }
        [RelayCommand]
        public async Task ImportArtikel()
        {
            bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
            if (nichtGespeichert)
                return;

            Maske = new ArtikelImportMaske();
            if (Maske is SubmaskWithStateBase submask)
                submask.Mediator = Mediator;

            InTALTANORLader = false;
        }

        [RelayCommand]
        public async Task ImportBenutzerUndSchluessel()
        {
            var imexp = new SchluesselBenutzerImExportCtl();
            var result = imexp.ImportPasswordUsers();

            // The current mask is set to a dead end whether the import succeeds or fails.
            Maske.SetStateToDeadEnd();
            zeigeButKeyOriginalListe();

            if (result != true)
            {
                return;
            }
            result = await Dialog.ZeigeAsync(Ausgabetexte.ImportFinished,
              "Confirmation",
                DialogKnoepfe.Ok) == DialogErgebnis.Ok;

        }

        [RelayCommand]
        public async Task WechsleModul(short nr)
        {
            // Only modules in the list last loaded by AnlageAuswaehlenAsync can be switched to; an
            // unknown number is ignored.
            var item = _modules.Find(m => m.Number == nr);
            if (item == null)
                return;

            // Selecting the module that is already current does nothing.
            if (item.Number == currentModulNr)
                return;

            if (Maske != null)
            {
                //Abbruch auf grund von ungespeicherten Daten
                bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                if (nichtGespeichert)
                    return;
            }

            // A module without a strategy cannot be loaded, and the dialog points to the licence.
            if (string.IsNullOrEmpty(item.Strategy))
            {
                await Dialog.ZeigeAsync("Anlage kann nicht geladen werden, bitte Lizenz überprüfen", "Warning", Masken.DialogKnoepfe.Ok);
                return;
            }
            // The current loader is prepared for a swap before OnModuleChanged; a positive error
            // number restores the previous loader instead of loading the new module.
            PrepareDataLoaderSwap();
            //Loader wird wieder ausgetauscht wenn der neue geladen wird
            short errorNr = DataLoaderFactory.Instance.OnModuleChanged(item.Number);
            // Zero or a negative value from OnModuleChanged counts as success.
            if (errorNr <= 0)
                await this.ModulNeuLadenAsync(item.Number);
            else
                DataLoaderFactory.Instance.RestoreDataLoader();

        }

        private async Task ModulNeuLadenAsync(short nr) => await ModulNeuLadenAsync(nr, false, "");


        /// <summary>
        /// Wählt ein Modul aus
        /// </summary>
        [RelayCommand]
        public async Task AnlageAuswaehlenAsync()
        {
            try
            {
                if (DataLoaderFactory.Instance.MuxDataLoader == null)
                    return;

                // If the installation overview is already shown, only the active module is marked
                // in it and no new mask is built.
                if (Maske is AnlageAuswaehlen)
                {
                    // aktives Modul markieren wenn die Anlagenübersicht schon sichbar ist.
                    var dummy = (AnlageAuswaehlen)Maske;
                    dummy.MarkiertesModulSetzen(currentModulNr);
                    return;
                }

                if (Maske != null)
                {
                    //Abbruch auf grund von ungespeicherten Daten
                    bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                    if (nichtGespeichert)
                        return;
                }

                // The module list is refreshed here, and WechsleModul later looks modules up in
                // this list.
                _modules = DataLoaderFactory.Instance.GetModuls();
                var mask = new AnlageAuswaehlen();
                mask.SetModules(_modules);
                mask.AktivesModulSetzen(DataLoaderFactory.Instance.GetActiveModuleNr());
                mask.DialogKopie = Masken.Dialog.IsDialogMode;
                mask.Init();

                Maske = mask;
                if (Maske is SubmaskWithStateBase submask)
                    submask.Mediator = Mediator;

                XMLHandler handler = new XMLHandler();
                // The report import is started without being awaited, so the overview is shown
                // while it runs.
                _ = handler.ImportReportAsync();
            }
            finally
            {
                // These flags are set on every exit path, including the early returns.
                ModulNurAnzeigen = true;
                ZeigeDreheAnMuenzspeicher = false;
                InTALTANORLader = false;
            }
        }
        /// <summary>
        /// Wechselt in eine Webansicht und öffnet die PWA IP Adresse. 
        /// </summary>        
        [RelayCommand]
        public async Task PwaMitGeraetArbeitenAsync()
        {
            try
            {
                string ip = HtmlParsing.IPAdresse;
                string port = HtmlParsing.WebPort;
                // Without an IP address no web view is opened; the dialog is not awaited.
                if (String.IsNullOrEmpty(ip))
                {
                    _ = Dialog.ZeigeAsync(Ausgabetexte.IpAdressErrorState, Ausgabetexte.KeyValueCtlInvalidMessageTitel, DialogKnoepfe.Ok);
                    return;
                }

                // The installation overview holds no data to save, so it is not asked about
                // unsaved changes.
                if(Maske != null && !(Maske is AnlageAuswaehlen))
                {
                    //Abbruch auf grund von ungespeicherten Daten
                    bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                    if (nichtGespeichert)
                        return;
                }

                Maske = new WebansichtMask(this);

            }
            finally
            {
                ZeigeDreheAnMuenzspeicher = false;
                // Every call blocks the calling thread for 1.5 seconds, including the early
                // returns.
                Thread.Sleep(1500);
            }
        }
    }
}
