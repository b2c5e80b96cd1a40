/*
 * View model for the scanner device form: it loads a scanner as a working copy, shows its values
 * in bound controls, writes control values back, and saves, deletes or closes the popup through
 * the base form logic. LoadData picks or creates the working copy and snapshots its starting
 * values, DisplayData fills the controls, and UpdateData copies the controls back into the copy
 * before any change check or save. A shared anzeigen flag stops the change handlers and UpdateData
 * from reacting while the code itself is filling controls. Changing the type or port dropdown
 * rebuilds dependent controls and visibility at once. After an edit is saved, NachSpeichernAsync
 * may run the product key creation dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    public partial class UcScannerViewModel : MaskeViewModel
    {
        /// <summary>
        /// Controllers from the data loader: the scanner controller holds the reservoir of stored
        /// scanners and does save, delete and key handling, while the serial interface controller
        /// provides serial settings for a port.
        /// </summary>
        private readonly ScannerCtl scannerCtl;
        private readonly SerialInterfaceCtl serialInterfaceCtl;
        /// <summary>
        /// Lazily filled by the Validator property and then reused for every later key check.
        /// </summary>
        private Model.Validater.ScannerValidator? scannerValidator;
        /// <summary>
        /// Working copy that all edits go into; null when no scanner is loaded or after a
        /// successful delete or non-popup insert.
        /// </summary>
        private Scanner? cloneScanner;
        /// <summary>
        /// When set, the type dropdown offers only this one type, and new scanners are initialised
        /// with it instead of type 0.
        /// </summary>
        private ScannerTypeEnum? festerTyp;

        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        public override string PopupKopfText => Ausgabetexte.Scanner;

        public override (int Breite, int Hoehe) PopupGroesse => (474, 344);

        /// <summary>
        /// True while the code itself fills controls; the change handlers and UpdateData return at
        /// once while it is set, so programmatic updates are not taken as user edits.
        /// </summary>
        private bool anzeigen;
        [ObservableProperty]
        private SelectorItem _drpScannerTyp;

        /// <summary>
        /// Maximum description length comes from the basic settings of the data loader factory, not
        /// from a constant.
        /// </summary>
        public int EdtDescriptionMaxLength => DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

        [ObservableProperty]
        private string _edtDescription;

        [ObservableProperty]
        private decimal? _nmPinLength;

        [ObservableProperty]
        private SelectorItem _drpSerialInterface;

        [ObservableProperty]
        private SelectorItem _drpBaudrate;

        [ObservableProperty]
        private SelectorItem _drpDatenbits;

        [ObservableProperty]
        private SelectorItem _drpParity;

        [ObservableProperty]
        private SelectorItem _drpStopbits;

        [ObservableProperty]
        private string _edtPrefix;

        [ObservableProperty]
        private bool _chkbxCutPrefix;

        [ObservableProperty]
        private string _edtPrefixKeyNr;

        [ObservableProperty]
        private bool _chkbxProductPreselectionEnabled;

        [ObservableProperty]
        private string _chkbxProductPreselectionText;

        public string LblDescription => Ausgabetexte.Description;

        public string LblInterface => Ausgabetexte.Interface;

        public string LblBaudrate => Ausgabetexte.Baudrate;

        public string LblParity => Ausgabetexte.Parität;

        public string LblDatabits => Ausgabetexte.Databits;

        public string LblStopbits => Ausgabetexte.Stoppbits;

        public string LblTyp => Ausgabetexte.Typ;

        public string LblPinLength => Ausgabetexte.PinLength;

        public string LblPrefixKeyNr => Ausgabetexte.ProductKey;

        public string BtnCrtKeyNr => Ausgabetexte.ProductKey + " " + Ausgabetexte.Create;

        public string ChkbxCutPrefixText => Ausgabetexte.CutPrefix;

        /// <summary>
        /// Builds the text "(0, 4 - 25 )" from literal values.
        /// </summary>
        public string LblPinLengthInfo => "(0, " + ((short)4) + " - " + ((short)25) + " )";

        public string LblProductPreselectionEnabled => Ausgabetexte.ProductPreselectionEnabled;

        [ObservableProperty]
        private string _lblPrefix;

        [ObservableProperty]
        private List<SelectorItem> _typItems = new List<SelectorItem>();
        public List<SelectorItem> BaudItems { get; } = new SelectorBaudrate().GetSelectors().ToList();
        public List<SelectorItem> DatabitsItems { get; } = new SelectorDatabits().GetSelectors().ToList();
        public List<SelectorItem> ParityItems { get; } = new SelectorParity().GetSelectors().ToList();
        public List<SelectorItem> StopbitsItems { get; } = new SelectorStopBits().GetSelectors().ToList();

        [ObservableProperty]
        private List<SelectorItem> _interfaceItems = new List<SelectorItem>();
        [ObservableProperty]
        private bool _pinSichtbar;
        [ObservableProperty]
        private bool _seriellSichtbar;
        [ObservableProperty]
        private bool _prefixSichtbar;
        [ObservableProperty]
        private bool _cutPrefixSichtbar;
        [ObservableProperty]
        private bool _prefixKeySichtbar;
        [ObservableProperty]
        private bool _btnCrtKeyNrEnabled;
        [ObservableProperty]
        private bool _preselectionSichtbar;

        /// <summary>
        /// Starts visible; set to false when there is no scanner to show, such as an empty key or
        /// after a delete whose tile could not be removed.
        /// </summary>
        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        public UcScannerViewModel()
        {
            scannerCtl = GetDataLoader().GetScannerCtl();
            serialInterfaceCtl = GetDataLoader().GetSerialInterfaceCtl();

            // Registers label and control pairs with a test that compares the working copy against
            // the values stored by TrackerStart. Each test dereferences cloneScanner, so it needs
            // a loaded scanner and a prior TrackerStart. Nulls become "" or -1 on both sides, so a
            // null description and an empty one do not count as a change.
            FeldVerfolgen("lblTyp", "drpScannerTyp", () => (int)cloneScanner!.Type != startType);
            FeldVerfolgen("lblDescription", "edtDescription", () => (cloneScanner!.Description ?? "") != startDescription);
            FeldVerfolgen("lblInterface", "drpSerialInterface", () => (cloneScanner!.Interface.GetTechnicalDescription() ?? "") != startInterface);
            FeldVerfolgen("lblPinLength", "nmPinLength", () => cloneScanner!.GetPinLength() != startPin);
            FeldVerfolgen("lblPrefix", "edtPrefix", () => (cloneScanner!.ScannerParameter.Prefix ?? "") != startPrefix);
            FeldVerfolgen("lblDatabits", "drpDatenbits", () => (cloneScanner!.Interface.Serial?.Bits ?? -1) != startBits);
            FeldVerfolgen("lblStopbits", "drpStopbits", () => (cloneScanner!.Interface.Serial?.Stop ?? -1) != startStop);
            FeldVerfolgen("lblParity", "drpParity", () => (cloneScanner!.Interface.Serial?.Parity ?? "") != startParity);
            FeldVerfolgen("lblBaudrate", "drpBaudrate", () => (cloneScanner!.Interface.Serial?.Baud ?? -1) != startBaud);
        }

        /// <summary>
        /// Creates the form as a popup in new-entry mode, optionally tied to one scanner type.
        /// </summary>
        public static UcScannerViewModel NeuPopup(ScannerTypeEnum? festerTyp = null)
        {
            var ucScanner = new UcScannerViewModel
            {
                PopupMode = true,
                festerTyp = festerTyp
            };

            // The popup node uses the DBKey of a scanner built for the current module with
            // int.MinValue as its number.
            ucScanner.PopupKnoten = new(FormConnectorEnum.SCANNER, (new Scanner(ucScanner.GetActModuleNr(), int.MinValue)).DBKey);
            ucScanner.SetNewEditMode(true);

            return ucScanner;
        }

        /// <summary>
        /// Liefert den ScannerValidator entweder aus der MDI fenster oder erstellt einen neuen,  
        /// lokalen validator wenn die Maske einzeln geöffnet wird.
        /// </summary>
        private ScannerValidator Validator => scannerValidator ??= (FormConnector?.TaltanorValidator as ScannerValidator ?? new ScannerValidator());

        /// <summary>
        /// The footer is told whether a scanner is loaded as well as whether this is a new entry.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(cloneScanner != null, newEntryMode);
        }

        /// <summary>
        /// Order matters: new mode must be set before LoadData so that it takes the InitScanner
        /// branch, and DisplayData needs the copy that LoadData produced.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// In new mode a fresh scanner is initialised; otherwise the stored scanner for the
        /// connector key is taken from the reservoir and passed through Scanner.Clone, so edits go
        /// into cloneScanner until SaveData.
        /// </summary>
        protected override SmartProduct? LoadData()
        {
            if (NeuAnlageModus)
                cloneScanner = InitDataManager.Instance.InitScanner(GetActModuleNr(), festerTyp ?? 0);
            else
            {
                // With no key to edit, the form hides its content and disables the footer instead
                // of loading anything.
                if (FormConnector.DBKeyIsEmpty())
                {
                    cloneScanner = null;
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                    return null;
                }
                cloneScanner = Scanner.Clone(scannerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));
            }

            if (cloneScanner is null)
                return null;

            // Header and highlighting are updated before the snapshot, and the snapshot is taken
            // last so the change tracking starts from the loaded values.
            SetHeaderInfos(cloneScanner);
            HighlightInvalidControls(TaltanorMessageContainer);

            TrackerStart();

            return cloneScanner;
        }

        /// <summary>
        /// Starting values captured by TrackerStart and compared by the tests registered in the
        /// constructor.
        /// </summary>
        private int startType;
        private string? startDescription;
        private string? startInterface;
        private int startPin;
        private string? startPrefix;
        private int startBits;
        private int startStop;
        private string? startParity;
        private int startBaud;

        /// <summary>
        /// Normalises nulls exactly as the tracking tests do: strings become "" and missing serial
        /// numbers become -1.
        /// </summary>
        private void TrackerStart()
        {
            startType = (int)cloneScanner!.Type;
            startDescription = cloneScanner.Description ?? "";
            startInterface = cloneScanner.Interface.GetTechnicalDescription() ?? "";
            startPin = cloneScanner.GetPinLength();
            startPrefix = cloneScanner.ScannerParameter.Prefix ?? "";
            startBits = cloneScanner.Interface.Serial?.Bits ?? -1;
            startStop = cloneScanner.Interface.Serial?.Stop ?? -1;
            startParity = cloneScanner.Interface.Serial?.Parity ?? "";
            startBaud = cloneScanner.Interface.Serial?.Baud ?? -1;
        }

        /// <summary>
        /// Fills every control under the anzeigen guard; the finally block clears the flag even if
        /// filling throws.
        /// </summary>
        protected override void DisplayData()
        {
            if (cloneScanner == null)
                return;

            anzeigen = true;

            try
            {
                TlpGlobalVisible = true;
                SetButtonFooter(true, NeuAnlageModus);

                FelderAnzeigen();

                // With a fixed type the list has that single entry, so the user cannot pick
                // another type.
                TypItems = festerTyp is null
                    ? new Selector(typeof(ScannerTypeEnum)).GetSelectors().ToList()
                    : new List<SelectorItem>() { new SelectorItem(festerTyp.Value.EnumTranslate(), (int)festerTyp) };
                // Yields null if the scanner's type is not in the list; the guard means the change
                // handler ignores this assignment.
                DrpScannerTyp = TypItems.FirstOrDefault(x => x.Id == (int)cloneScanner.Type);

                SchnittstellenFuellen();

                // The checkbox shows the inverse of ProductPreselectionEnabled, and UpdateData
                // inverts it back, so checked means preselection is off.
                ChkbxProductPreselectionEnabled = !cloneScanner.ScannerParameter.ProductPreselectionEnabled;
                ChkbxProductPreselectionText = ChkbxProductPreselectionEnabled ? Ausgabetexte.Yes : Ausgabetexte.No;
            }
            finally
            {
                anzeigen = false;
            }

            // Runs after anzeigen is cleared, because visibility depends on the final interface
            // and prefix values.
            SichtbarSetzen();

            if (!NeuAnlageModus && !PopupMode)
            {
                //!!!Wegen einer wohl unerklärlichen Race condition wird der initiale Warnungstest nicht durchgeführt wenn man bestätigen(OK-)Meldungen erhält. 
                //Deshalb Warnungen immer im ersten Durchgang erstellen und anzeigen
                //Dieser Aufruf kollidiert sonst mit dem Aufruf in SetHeaderInfos, da dieser Warnungen im Popup anzeigt
                var messageContainer = new TaltanorMessageContainer("Scanner");
                // Validation writes into a fresh container named "Scanner", and SetHeaderInfo then
                // receives that result.
                FormConnector.TaltanorValidator?.Validate(cloneScanner, messageContainer);
                SetHeaderInfo(messageContainer, cloneScanner);
            }
        }

        private void FelderAnzeigen()
        {
            EdtDescription = cloneScanner!.Description;
            NmPinLength = cloneScanner.GetPinLength();

            EdtPrefix = cloneScanner.ScannerParameter.Prefix;
            // Both prefix boxes show the same Prefix value; UpdateData decides which of them is
            // written back.
            EdtPrefixKeyNr = cloneScanner.ScannerParameter.Prefix;
            ChkbxCutPrefix = cloneScanner.ScannerParameter.CutPrefix;

            SetSerialInterfaceFields(cloneScanner.Interface.Serial);
        }

        private void SchnittstellenFuellen()
        {
            // The interface list is built from the scanner and the interfaces already in use
            // elsewhere.
            InterfaceItems = DropDownUtils.GetSelectorSerialInterface(cloneScanner!, DropDownUtils.GetUsedInterfaces()).ToList();
            // Selects the scanner's current port, falls back to the item with Id -1, and stays
            // null if neither item exists.
            var selectedItem = InterfaceItems.FirstOrDefault(x => x.Id == (int)cloneScanner.Interface.GetPortSelection());
            if (selectedItem == null)
                selectedItem = InterfaceItems.FirstOrDefault(x => x.Id == -1);
            DrpSerialInterface = selectedItem;
        }

        /// <summary>
        /// Derives every visibility flag from the scanner type or the interface base type; the pin
        /// field and prefix key follow the type, while the prefix follows the interface.
        /// </summary>
        private void SichtbarSetzen()
        {
            if (cloneScanner == null)
                return;

            InterfaceBaseTypeEnum baseType = cloneScanner.Interface.Type;
            PinSichtbar = MuxScanner.SupportParameterPinLength(cloneScanner.Type);
            PrefixSichtbar = MuxScanner.SupportParameterPrefix(baseType);

            bool cutPrefix = MuxScanner.SupportParameterCutPrefix(baseType);
            // Example: when a prefix is supported and cutting is supported, the cut checkbox is
            // shown only if the prefix is non-empty; when no prefix is supported, it shows
            // whenever cutting is supported.
            CutPrefixSichtbar = PrefixSichtbar ? (cutPrefix && (cloneScanner.ScannerParameter.Prefix ?? "").Length > 0) : cutPrefix;

            PrefixKeySichtbar = MuxScanner.SupportParameterPrefixKey(cloneScanner.Type);
            // The create-key button is enabled only while the validator finds no existing key for
            // this scanner.
            BtnCrtKeyNrEnabled = !Validator.DoesKeyExists(cloneScanner);
            PreselectionSichtbar = MuxScanner.SupportParameterProductPreselection(cloneScanner.Type);
            SeriellSichtbar = cloneScanner.Interface.IsSerial;
            LblPrefix = MuxScanner.GetPrefixLabel(cloneScanner.Type);
        }

        /// <summary>
        /// Three cases: a base type that does not use serial settings gets an interface without
        /// parameters; the same serial port as now keeps the current interface, so edited baud and
        /// parity survive; any other serial port gets the controller's stored or newly created
        /// default.
        /// </summary>
        private DeviceInterface NewInterfaceForPort(SerialInterfacePortEnum port)
        {
            InterfaceBaseTypeEnum baseType = MuxScanner.GetSerialInterfaceBaseType(port);
            if (!MuxInterface.UsesSerialInterface(baseType))
                return DeviceInterface.WithoutParameters(baseType);
            if (cloneScanner!.Interface.IsSerial && cloneScanner.Interface.GetPortSelection() == port)
                return cloneScanner.Interface;
            return DeviceInterface.ForSerial(serialInterfaceCtl.GetOrCreateDefault(cloneScanner.ModuleNr, baseType, (int)port));
        }

        /// <summary>
        /// A null serial object leaves the four dropdowns unchanged; they are hidden anyway because
        /// SeriellSichtbar follows IsSerial.
        /// </summary>
        private void SetSerialInterfaceFields(SerialInterface? s)
        {
            if (s != null)
            {
                DrpBaudrate = BaudItems.FirstOrDefault(x => x.Id == s.Baud);
                DrpDatenbits = DatabitsItems.FirstOrDefault(x => x.Id == s.Bits);
                DrpParity = ParityItems.FirstOrDefault(x => x.IdString == s.Parity);
                DrpStopbits = StopbitsItems.FirstOrDefault(x => x.Id == s.Stop);
            }
        }

        /// <summary>
        /// In new mode a type change rebuilds the whole scanner for the new type, dropping earlier
        /// entries, and re-displays its fields. In edit mode only Type changes. The new scanner
        /// then becomes the baseline for change tracking.
        /// </summary>
        partial void OnDrpScannerTypChanged(SelectorItem value)
        {
            if (anzeigen || cloneScanner == null || value == null)
                return;

            var neuerTyp = (ScannerTypeEnum)value.Id;
            // Guard set so the control updates below do not re-enter the handlers; it is cleared
            // before SichtbarSetzen.
            anzeigen = true;
            if (NeuAnlageModus)
            {
                cloneScanner = InitDataManager.Instance.InitScanner(cloneScanner.ModuleNr, neuerTyp);
                FelderAnzeigen();
            }
            else
                cloneScanner.Type = neuerTyp;

            SchnittstellenFuellen();
            anzeigen = false;
            SichtbarSetzen();

            if (NeuAnlageModus)
                TrackerStart();
        }

        /// <summary>
        /// The port choice is applied to the copy at once, so the serial fields and cut-prefix
        /// checkbox show the settings of the chosen interface.
        /// </summary>
        partial void OnDrpSerialInterfaceChanged(SelectorItem value)
        {
            if (anzeigen || cloneScanner == null || value == null)
                return;

            cloneScanner.SetInterface(NewInterfaceForPort((SerialInterfacePortEnum)value.Id));
            anzeigen = true;
            SetSerialInterfaceFields(cloneScanner.Interface.Serial);
            ChkbxCutPrefix = cloneScanner.ScannerParameter.CutPrefix;
            anzeigen = false;
            SichtbarSetzen();
        }

        /// <summary>
        /// Rechecks the key against the current working copy each time the key text changes.
        /// </summary>
        partial void OnEdtPrefixKeyNrChanged(string value)
        {
            if (cloneScanner != null)
                BtnCrtKeyNrEnabled = !Validator.DoesKeyExists(cloneScanner);
        }

        partial void OnChkbxProductPreselectionEnabledChanged(bool value)
        {
            ChkbxProductPreselectionText = value ? Ausgabetexte.Yes : Ausgabetexte.No;
        }

        /// <summary>
        /// Copies the controls into the working copy. DataChanged and SaveData call it first, so
        /// their checks see the values on screen.
        /// </summary>
        protected override void UpdateData()
        {
            if (cloneScanner == null || anzeigen)
                return;

            cloneScanner.Description = Text(EdtDescription, cloneScanner.Description);
            // A null type dropdown keeps the current type; a null pin value is written as 0.
            cloneScanner.Type = (ScannerTypeEnum)(DrpScannerTyp?.Id ?? (int)cloneScanner.Type);
            cloneScanner.ScannerParameter.PinLength = (int)(NmPinLength ?? 0);
            cloneScanner.ScannerParameter.CutPrefix = ChkbxCutPrefix;

            // The prefix is written in order: the interface prefix first, then the prefix key,
            // which overwrites it when both are supported. When neither is supported, the prefix
            // is cleared.
            if (MuxScanner.SupportParameterPrefix(cloneScanner.Interface.Type))
                cloneScanner.ScannerParameter.Prefix = EdtPrefix ?? "";

            if (MuxScanner.SupportParameterPrefixKey(cloneScanner.Type))
                cloneScanner.ScannerParameter.Prefix = EdtPrefixKeyNr ?? "";

            if (!MuxScanner.SupportParameterPrefix(cloneScanner.Interface.Type) && !MuxScanner.SupportParameterPrefixKey(cloneScanner.Type))
                cloneScanner.ScannerParameter.Prefix = string.Empty;

            // The interface is rebuilt from the dropdown; with no selection, port -1 is passed to
            // NewInterfaceForPort.
            cloneScanner.SetInterface(NewInterfaceForPort((SerialInterfacePortEnum)(DrpSerialInterface?.Id ?? -1)));
            if (cloneScanner.Interface.Serial != null)
            {
                // Each serial value falls back to the current one when its dropdown has no
                // selection.
                cloneScanner.Interface.Serial.Baud = (DrpBaudrate?.Id ?? cloneScanner.Interface.Serial.Baud);
                cloneScanner.Interface.Serial.Parity = (DrpParity?.IdString ?? cloneScanner.Interface.Serial.Parity);
                cloneScanner.Interface.Serial.Bits = (DrpDatenbits?.Id ?? cloneScanner.Interface.Serial.Bits);
                cloneScanner.Interface.Serial.Stop = (DrpStopbits?.Id ?? cloneScanner.Interface.Serial.Stop);
            }

            // Inverts the checkbox back, matching the inversion in DisplayData.
            cloneScanner.ScannerParameter.ProductPreselectionEnabled = !ChkbxProductPreselectionEnabled;
            // Keeps the parameter's type copy in line with the scanner's type.
            cloneScanner.ScannerParameter.ScannerTypeEnum = cloneScanner.Type;

            var newInterfaceType = cloneScanner.Interface.Type;
            if (MuxScanner.SupportParameterPrefix(newInterfaceType))
                CutPrefixSichtbar = MuxScanner.SupportParameterCutPrefix(newInterfaceType) && (cloneScanner.ScannerParameter.Prefix ?? "").Length > 0;
        }

        /// <summary>
        /// Reports no change when there is no connector or scanner, or when an edit has no key;
        /// otherwise it compares the updated copy with the stored reservoir instance.
        /// </summary>
        public override bool DataChanged()
        {
            if (FormConnector == null || cloneScanner == null || (FormConnector.DBKey == null && !NeuAnlageModus))
                return false;

            UpdateData();
            var result = !cloneScanner.Equals(scannerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));

            return result;
        }

        /// <summary>
        /// With no scanner loaded, the form counts as valid.
        /// </summary>
        protected override bool DataValid() => cloneScanner == null || DataValid(cloneScanner, false);

        public override bool SaveData()
        {
            // Cleared first so that a failed or new-entry save never starts the key dialog
            // afterwards.
            tasteNachSpeichern = false;
            if (cloneScanner == null)
                return false;
            UpdateData();

            if (!DataValid())
                return false;

            bool result = false;
            if (NeuAnlageModus)
            {
                // A new scanner is saved, then fetched back from the reservoir by its key. A popup
                // closes with that stored instance; otherwise the form leaves new mode and the
                // menu adds a tile for it.
                if (!scannerCtl.Save(cloneScanner, true))
                    return false;
                var neueInstanz = scannerCtl.GetReservoir().GetSmartProduct(cloneScanner.DBKey);

                if (PopupMode)
                {
                    PopupBeenden(neueInstanz);
                    return true;
                }

                cloneScanner = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(neueInstanz);
                return true;
            }

            // An edited scanner is saved, the connector gets the stored instance, and the flag is
            // set so NachSpeichernAsync offers key creation once.
            if (scannerCtl.Save(cloneScanner, false))
                result = true;
            else
                return false;

            FormConnector.Update(scannerCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey));
            tasteNachSpeichern = true;
            ResetData();
            return result;
        }

        private bool tasteNachSpeichern = false;

        /// <summary>
        /// Runs the key check only once per successful edit save, because the flag is cleared
        /// before the await.
        /// </summary>
        protected override async Task NachSpeichernAsync()
        {
            if (tasteNachSpeichern)
            {
                tasteNachSpeichern = false;
                await CheckKeyNodeNrAsync();
            }
        }

        /// <summary>
        /// Also bound as a command for the create-key button.
        /// </summary>
        [RelayCommand]
        private async Task CheckKeyNodeNrAsync()
        {
            if (cloneScanner == null)
                return;

            // Returns early when the controller creates no key, for example when none is missing.
            Key? key = scannerCtl.CreateMissingButtonInputKey(cloneScanner);
            if (key == null)
                return;

            DrinkArticleCtl drinkArticleCtl = GetDataLoader().GetDrinkArticleCtl();
            // The user picks the drink article for the new key; cancelling the selection ends the
            // command without saving anything.
            DrinkArticle? drinkArticle = await FrmSelectArticle.AuswaehlenAsync(Ausgabetexte.DrinkArticle, drinkArticleCtl.GetDrinkArticles(), null, SelectArtikelFormParmFactory.ProductKey(drinkArticleCtl.GetDrinkArticlesUnknownOrNotAssigned().Count));
            if (drinkArticle == null)
                return;

            key.SetDrinkArticle(drinkArticle);
            // Reuses the form's message container, creating one if needed, and clears it so only
            // this persist attempt's messages remain.
            TaltanorMessageContainer ??= new("");
            TaltanorMessageContainer.Clear();
            // The success dialog text is built by replacing "{0}" in the Created text with the
            // product key label.
            if (scannerCtl.PersistButtonInputKey(key, TaltanorMessageContainer))
                await Dialog.ZeigeAsync(Ausgabetexte.Created.Replace("{0}", Ausgabetexte.ProductKey), "");
            // Revalidation, header and visibility run whether or not persisting succeeded, so the
            // button's enabled state follows the new key situation.
            FormConnector.TaltanorValidator?.Validate(cloneScanner, TaltanorMessageContainer);
            SetHeaderInfos(cloneScanner);
            SichtbarSetzen();
        }

        protected override async Task DeleteDataAsync()
        {
            // No delete without a connector of known kind and a loaded scanner.
            if (FormConnector is null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN || cloneScanner == null)
                return;

            // The && short-circuits, so Delete runs only after the user confirms.
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Scanner, scannerCtl, cloneScanner) &&
                scannerCtl.Delete(cloneScanner, null))
            {
                cloneScanner = null;
                // When the menu is missing or cannot remove the tile, the form hides its content
                // and disables the footer instead.
                if (Menue?.EntferneKachel(FormConnector) != true)
                {
                    TlpGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden(); //beim löschen muss kontrolliert werden, ob bereits hinterlegte Scanner-Tasten verwendet werden um die 99wenigen Möglichkeiten freizugeben... auch wenn Tasten ev. noch nicht mit der Datenbasis synchron sind
            }
        }

        //Test B032
        public string TestZustand() =>
$"Typ '{DrpScannerTyp?.Text}' [{string.Join(", ", TypItems.Select(x => x.Text))}] '{EdtDescription}'" +
$"{(PinSichtbar ? $" Pin {NmPinLength}" : "")}" +
$" Schnittstelle '{DrpSerialInterface?.Text}' [{string.Join(", ", InterfaceItems.Select(x => x.Text))}]" +
$"{(SeriellSichtbar ? $" Seriell {DrpBaudrate?.Text} {DrpParity?.Text} {DrpDatenbits?.Text} {DrpStopbits?.Text}" : "")}" +
$"{(PrefixSichtbar ? $" {LblPrefix} '{EdtPrefix}'" + (CutPrefixSichtbar ? $" abschneiden {ChkbxCutPrefix}" : "") : "")}" +
$"{(PrefixKeySichtbar ? $" Taste '{EdtPrefixKeyNr}' anlegen {BtnCrtKeyNrEnabled}" : "")}" +
$"{(PreselectionSichtbar ? $" Produktauswahl sperren {ChkbxProductPreselectionEnabled}" : "")}" +
$" editierbar {Editierbar}";
    }
}
