/*
 * Turns a menu node into an observable tile for data binding. It derives up to three text lines, a
 * sort key and an error or warning status from the node's button product. It recomputes all of
 * these whenever the node raises ButtonGeaendert. The generated observable properties notify the
 * view, and the HatZeile flags are raised by hand from the Zeile1 and Zeile3 change hooks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Menue
{
    public partial class ButtonKachel : ObservableObject
    {
        public MenueKnoten Knoten { get; }
        public SmartProduct? Produkt => Knoten.ButtonProdukt;
        public DBKey? DbKey => Produkt?.DBKey;
        public DBKey SortDbKey { get; private set; }

        public bool Anzeigen { get; set; } = true;

        public ButtonKachel(MenueKnoten knoten)
        {
            Knoten = knoten;
            // The lambda captures this tile, so the node keeps the tile alive while subscribed;
            // the event argument is ignored and every change triggers a full refresh.
            Knoten.ButtonGeaendert += _ => Aktualisieren();
            Aktualisieren();
        }

        public void Aktualisieren()
        {
            // Without a product, the node text fills the middle line and also serves as the sort
            // key, with null text becoming an empty key.
            if (Produkt == null)
            {
                Zeile1 = Zeile3 = string.Empty;
                Zeile2 = Knoten.Text;
                SortDbKey = new DBKey(Knoten.Text ?? "");
            }
            else
            {
                var zeile1 = Produkt.GetTopInfo();
                var zeile2 = Produkt.GetMiddleInfo();
                var zeile3 = Produkt.GetButtonInfo();
                // The three parts are concatenated without separators into the middle line, so the
                // tile shows a single centered line.
                if (MuxTaltanorButtonText.UseSingleCenterLine(zeile1, zeile2, zeile3))
                {
                    Zeile1 = string.Empty;
                    Zeile2 = zeile1 + zeile2 + zeile3;
                    Zeile3 = string.Empty;
                }
                else
                {
                    Zeile1 = zeile1;
                    Zeile2 = zeile2;
                    Zeile3 = zeile3;
                }
                SortDbKey = Produkt.GetSortKey();
            }

            var m = Knoten.GetMessageContainer();
            if (m != null && m.HasErrorOrWarning()) // is null if error-state is still being calculated
            {
                // An error takes precedence over a warning when choosing the icon name.
                StatusBild = m.HasError() ? "Error_On_16px" : "Warning_On_16px";
                StatusTooltip = m.GetMessageErrorWarning(false, 5);
            }
            else
            {
                StatusBild = null;
                StatusTooltip = null;
            }
        }

        /// <summary>
        /// Für Suchfeld
        /// </summary>
        public string Text
        {
            get
            {
                // Lines are joined with single spaces even when empty, so Zeile1 "" and Zeile2
                // "Abc" and Zeile3 "" give " Abc ".
                return Zeile1 + " " + Zeile2 + " " + Zeile3;
            }
        }

        public bool HatZeile1 => !string.IsNullOrEmpty(Zeile1);
        public bool HatZeile3 => !string.IsNullOrEmpty(Zeile3);

        [ObservableProperty]
        private string _zeile1;
        /// <summary>
        /// HatZeile1 is computed, so bindings only learn of its change through this hook; HatZeile3
        /// is handled the same way below.
        /// </summary>
        partial void OnZeile1Changed( string value ) => OnPropertyChanged(nameof(HatZeile1));

        [ObservableProperty]
        private string _zeile2;

        [ObservableProperty]
        private string _zeile3;
        partial void OnZeile3Changed( string value ) => OnPropertyChanged(nameof(HatZeile3));

        [ObservableProperty]
        private string _statusBild;

        [ObservableProperty]
        private string _statusTooltip;

        [ObservableProperty]
        private string _layoutInfoBild;

        [ObservableProperty]
        private bool _istAktiv;

        [ObservableProperty]
        private bool _istMarkiert;
    }
}
