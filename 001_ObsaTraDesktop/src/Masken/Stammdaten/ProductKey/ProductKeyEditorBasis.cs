/*
 * Base view model for a product key editor mask. SetData binds a helper, fills the module and
 * color lists and the controls from the key, and lets the subclass add its own data. During this
 * the laden flag stops the change handlers from writing back. It then refreshes the derived view
 * state and takes a snapshot of the tracked values. After loading, edits flow through the change
 * handlers into the key or the helper. CheckFormComponendTracker compares the current key values
 * with the snapshot and flags, for each label, whether its value has changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public abstract partial class ProductKeyEditorBasis : ViewModelBase
    {
        public ProductKeyHelper Helper { get; private set; }
        protected KeyComponentsAssembly Kca => Helper.KeyComponentsAssembly;
        protected Model.Data.Key Key => Helper.KeyComponentsAssembly.Key;

        public string LblBusId => Ausgabetexte.Modul; 
        public string LblSequenceNumber => Ausgabetexte.Keynumber;
        public string LblDrinkArticle => Ausgabetexte.Article;
        public string LblAdditionalText => Ausgabetexte.AdditionalText;
        public string LblColorScheme => Ausgabetexte.ColorScheme;

        #region === Steuerelemente ===
        // Stammdaten
        public List<SelectorItem> ModulItems { get; private set; } = new List<SelectorItem>();
        // Schlüsselnummer
        public List<KeyColor> FarbItems { get; private set; } = new List<KeyColor>();
        #endregion

        /// <summary>
        /// Maps each tracked label to 1 when its current value differs from its start value,
        /// otherwise 0. It is always replaced as a whole dictionary, so the generated property
        /// raises a change notification.
        /// </summary>
        [ObservableProperty] private Dictionary<string, int> _marke = new Dictionary<string, int>();

        /// <summary>
        /// Getters are stored rather than values, so each comparison reads the key's current state;
        /// trackerStart holds the strings captured at initialisation.
        /// </summary>
        private readonly Dictionary<string, Func<string>> tracker = new Dictionary<string, Func<string>>();
        private readonly Dictionary<string, string> trackerStart = new Dictionary<string, string>();

        #region === Masken-Handling ===
        /// <summary>
        /// True while SetData copies key values into the controls, so the change handlers do not
        /// write those same values back.
        /// </summary>
        protected bool laden;

        // Basics
        [ObservableProperty] private SelectorItem _drpBusId;
        [ObservableProperty] private decimal? _nmSequenceNumber;
        [ObservableProperty] private decimal _nmSequenceMax = 1;
        [ObservableProperty] private string _lblPageNumber;
        [ObservableProperty] private string _sequenceWarnBild;
        [ObservableProperty] private string _sequenceWarnTooltip;

        partial void OnDrpBusIdChanged(SelectorItem value)
        {
            // Only a selection whose Tag is a CanNode reaches the helper; a null selection or any
            // other tag is ignored.
            if (!laden && value?.Tag is CanNode cn) Helper.SetCanNode(cn);
        }

        partial void OnNmSequenceNumberChanged(decimal? value)
        {
            // The cast truncates, so 3.7 becomes 3; clearing the field (null) leaves the sequence
            // number unchanged.
            if (!laden && value.HasValue) Helper.SetSequenceNumber((int)value.Value);
        }

        // Schlüssel
        [ObservableProperty] private string _btnDrinkArticle;
        [ObservableProperty] private Avalonia.Media.Imaging.Bitmap _pbArticleImage;
        [ObservableProperty] private bool _bildStattFarbe;
        [ObservableProperty] private string _edtAdditionalText;
        [ObservableProperty] private KeyColor _drpColorScheme;

        partial void OnEdtAdditionalTextChanged(string value)
        {
            if (!laden) Key.Description = value;
        }

        partial void OnDrpColorSchemeChanged(KeyColor value)
        {
            // The scheme is stored as the item's position in FarbItems; an item not in the list
            // would store -1.
            if (!laden && value != null) Key.ColorScheme = FarbItems.IndexOf(value);
        }
        #endregion /*===*/

        #region === Schlüsselnummer (CRUD) ===
        protected abstract void SetAssemblyData();

        public void SetData(ProductKeyHelper helper)
        {
            Helper = helper;
            laden = true;

            ModulItems = Helper.ModulListe(Kca.ActModuleNr);
            OnPropertyChanged(nameof(ModulItems));
            // If no module matches the key's bus id, FirstOrDefault yields null and the dropdown
            // shows no selection.
            DrpBusId = ModulItems.FirstOrDefault(s => s.Id == Key.GetBusId())!;

            NmSequenceMax = Helper.GetMaxSequence();
            NmSequenceNumber = Key.SequenceNumber;

            ArtikelAnzeigen();
            // The available colors depend on the bus id, so the list is rebuilt for each key.
            FarbItems = ProductKeyHelper.FarbListe(Key.GetBusId());
            OnPropertyChanged(nameof(FarbItems));
            DrpColorScheme = ProductKeyHelper.FarbWahl(FarbItems, Key.ColorScheme)!;
            EdtAdditionalText = Key.Description;

            // Runs while laden is still true, so the subclass's own property assignments also skip
            // write-back.
            SetAssemblyData();

            laden = false;

            // Runs after laden is cleared so derived labels and images reflect the fully loaded
            // key.
            ApplyStateToView();

            // Initialised last, so the start snapshot matches the key after all loading.
            InitFormComponendTracker();
        }

        /// <summary>
        /// Hier kann ein sich dynamisch änderener Zustand auf die Masken-Komponenten übertragen werden.
        /// Diese Methode sollte nur ausgerufen werden, wenn sich der Zustand zur Laufzeit ändert.
        /// </summary>
        public virtual void ApplyStateToView()
        {
            // Masken-ID
            LblPageNumber = $"{Ausgabetexte.Page} {Helper.GetPageNumber(Key.SequenceNumber)}";

            // Schlüsselnummer
            NmSequenceMax = Helper.GetMaxSequence();

            // Schlüssel
            BildStattFarbe = Helper.ShowDrinkArticleImage();
            PbArticleImage = Helper.ArtikelBild();
            (SequenceWarnBild, SequenceWarnTooltip) = Helper.SequenceWarnung();
        }

        /// <summary>
        /// JA wenn richtiger Ablauf, NEIN wenn Fehler.
        /// </summary>
        /// <returns>TRUE Bei Nachfolgemaske öffnen, sonst FALSE</returns>
        public virtual bool SaveData() => true;

        protected void ArtikelAnzeigen()
        {
            BtnDrinkArticle = Key.DrinkArticle?.DisplayMember ?? string.Empty;
            PbArticleImage = Helper.ArtikelBild();
        }

        [RelayCommand]
        private async Task ArtikelWaehlenAsync()
        {
            if (await Helper.SelectArticleAsync())
            {
                ArtikelAnzeigen();
                // Reports the article change to the helper once a new article was chosen; an edit
                // of the existing article only refreshes the display.
                Helper.Melden("drinkArticle");
            }
        }

        [RelayCommand]
        private async Task ArtikelBearbeitenAsync()
        {
            if (await Helper.EditArticleAsync())
                ArtikelAnzeigen();
        }

        #endregion

        #region === FormComponentTracker ===
        /// <summary>
        /// Registering an existing label again replaces its getter, so subclasses can override a
        /// base field.
        /// </summary>
        protected void Verfolge(string label, Func<string> wert) => tracker[label] = wert;

        public void InitFormComponendTracker()
        {
            tracker.Clear();
            // Basics
            Verfolge("lblBusId", () => Key.GetBusId().ToString());
            Verfolge("lblSequenceNumber", () => Key.SequenceNumber.ToString());

            // Schlüsselnummer
            Verfolge("lblDrinkArticle", () => Util.ToTechStringOrEmpty(Key.DrinkArticle));
            Verfolge("lblAdditionalText", () => Key.Description);
            Verfolge("lblColorScheme", () => Key.ColorScheme.ToString());

            TypFelderVerfolgen();

            trackerStart.Clear();
            // Each getter is invoked once here to fix the baseline.
            foreach (var t in tracker)
                trackerStart[t.Key] = t.Value.Invoke();

            // Every tracked label starts unmarked.
            Marke = tracker.Keys.ToDictionary(k => k, _ => 0);
        }
        /// <summary>
        /// Abhängige Elemente der jeweiligen Maske in den FormTracker einfügen.
        /// </summary>
        protected virtual void TypFelderVerfolgen() { }

        /// <summary>
        /// Prüft, ob alle durch den FormTracker verfolgten Felder noch mit
        /// den gespeicherten Inhalten übereinstimmen. Änderung bewirkt jede
        /// Melden()-Operation.
        /// </summary>
        public void CheckFormComponendTracker()
        {
            // A label without a start value counts as unchanged. Example: if the color scheme was
            // "2" at start and is now "4", the entry becomes 1; setting it back to 2 resets it to
            // 0.
            var neu = tracker.ToDictionary(t => t.Key, t => trackerStart.TryGetValue(t.Key, out var s) && s != t.Value.Invoke() ? 1 : 0);
            // Marke is only reassigned when an entry differs or is missing, which avoids needless
            // change notifications.
            if (neu.Any(n => !Marke.TryGetValue(n.Key, out var m) || m != n.Value))
                Marke = neu;
        }
        #endregion

    }
}
