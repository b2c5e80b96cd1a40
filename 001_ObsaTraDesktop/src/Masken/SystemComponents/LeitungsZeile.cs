/*
 * Holds the display state of one beverage line row in a grid: text for twelve columns, taken once
 * from the line in the constructor, plus per-column background brushes, font brushes and read-only
 * flags for fourteen columns. Formatieren fills those arrays from the view model's validation and
 * read-only rules, so they stay null or false until it runs.
 */
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    // ReSharper disable once InconsistentNaming
    public class LeitungsZeile
    {
        private readonly UcBeverageLinesViewModel _vm;
        private static IBrush Zebra => Farbschemata.Zebra;
        /// <summary>
        /// Background for odd rows; even rows use Zebra.
        /// </summary>
        private static readonly IBrush Steuerfarbe = new SolidColorBrush(Color.FromRgb(240, 240, 240));
        /// <summary>
        /// Grey background for rows whose tap layout belongs to a module other than the active one.
        /// </summary>
        private static readonly IBrush Fremd = new SolidColorBrush(Color.FromRgb(160, 160, 160));
        private static readonly IBrush Fehler = Brushes.Red;
        private static readonly IBrush Warnung = Brushes.Yellow;
        private readonly bool[] _readOnly = new bool[14];

        public IBrush[] Hintergrund { get; } = new IBrush[14];
        public IBrush[] Schrift { get; } = new IBrush[14];
        public BeverageLine Leitung { get; }
        public string[] Text { get; }

        /// <summary>
        /// Keeps the message of the last column with an error or shown warning, and is never
        /// cleared when every cell passes.
        /// </summary>
        public string Fehlertext { get; private set; }

        public LeitungsZeile(BeverageLine leitung, UcBeverageLinesViewModel vm)
        {
            Leitung = leitung;
            _vm = vm;
            Text = new[]
            {
                leitung.ModulNrDescription,
                leitung.Name,
                leitung.TypeDescription,
                leitung.ValveGroupDescription,
                leitung.ValveDescription,
                leitung.FlowCounterDescription,
                leitung.EmptyIndicatorDescription,
                leitung.TapPoolDescription,
                leitung.DrinkArticleGroup,
                leitung.LineLengthDescription,
                leitung.LineDiameterMm10Description,
                leitung.VolumeLiterDescription
            };
            // Icon name is set only for multiuse lines from a module other than the active one.
            DuplikatBild = leitung.IsMultiuse() && leitung.ModuleNr != DataLoaderFactory.Instance.GetActiveModuleNr()
                ? "Add_On_16px"
                : null;
        }

        public bool ReadOnly(int ci)
        {
            // An out-of-range index gives false instead of throwing.
            return ci >= 0 && ci < _readOnly.Length && _readOnly[ci];
        }

        internal void Formatieren(int rowIndex)
        {
            var active = Leitung.TapLayout.ModuleNr == DataLoaderFactory.Instance.GetActiveModuleNr();
            // For example, row 3 gets Steuerfarbe and row 4 gets Zebra.
            var background = rowIndex % 2 == 0 ? Zebra : Steuerfarbe;

            // für alle spalten
            for (var ci = 0; ci < 14; ci++)
            {
                _readOnly[ci] = _vm.IsColumnReadOnly(ci, Leitung);

                var msg = _vm.ValidateCell(ci, Leitung);
                if (msg.HasError())
                {
                    Hintergrund[ci] = Fehler;
                    Fehlertext = msg.GetMessageStringAllType();
                }
                else
                {
                    // Errors win over warnings, and warnings show only on active-module rows.
                    if (active && msg.HasWarning())
                    {
                        Hintergrund[ci] = Warnung;
                        Fehlertext = msg.GetMessageStringAllType();
                    }
                    else
                    {
                        Hintergrund[ci] = active ? background : Fremd;
                    }
                }
                Schrift[ci] = Brushes.Black;
            }
        }

        public string DuplikatBild { get; }

        /// <summary>
        /// The texts are joined without a separator, so "A" and "B" give "AB" and a search can
        /// match across column borders.
        /// </summary>
        public string SuchText => string.Concat(Text);
    }
}
