/*
 * Code-behind for the product key list mask. The constructor makes the view model the DataContext
 * and selects the CanNode filter sender. It then starts three loads without awaiting any of them:
 * the localized text, the touch keys and panels through DcrManager, and the full product and drink
 * article lists from the database. The localized-text step also copies the profit key and line
 * values from the TLP object into DcrManager's static fields before it reads the field names.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model.Data;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Desktop.Steuerung;
using ObsaTra.Desktop.Start;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcProductKeyList : UcBasis
    {
        public UcProductKeyList() : this(null!)
        {
            // This constructor is for design-time only
        }

        private UcProductKeyListViewModel? _viewModel;

        internal UcProductKeyList(FrmBasis? frmBasis) : base(frmBasis)
        {
            InitializeComponent();

            DataContext = _viewModel = new UcProductKeyListViewModel();

            SetFilterSender(UcKeyFilterCanCashSender.CanNode);

            // None of these three loads is awaited, so the control is returned while they are
            // still running.
            LoadingLocalizedText();
            LoadingTabletkeyAndPanels();
            LoadingProductAndDrink();
        }

        public Control? ActiveControl
        {
            get { return null; }
        }

        #region Tasten, Panel und Artikel laden
        /// <summary>
        /// Keys load before panels, each on a thread-pool thread; because the method is async void,
        /// the constructor has no task to wait on.
        /// </summary>
        private async void LoadingTabletkeyAndPanels()
        {
            await Task.Run(() => DcrManager.LoadKeys());
            await Task.Run(() => DcrManager.LoadPanels());
        }

        /// <summary>
        /// Products are fetched and copied into AlleArikels before drink articles are fetched, so
        /// the two collections fill one after the other.
        /// </summary>
        private async Task<bool> LoadingProductAndDrink()
        {
            //Task.Run erstellt ein eigenes Datencontext
            var alleArikel1 = await Task.Run(() => Globals.app!.DB!.ProductsGetAll()!);
            Globals.lib.AddAllToObserverCollection(_viewModel!.AlleArikels, alleArikel1);

            var alleEinAusgaenge = await Task.Run(() => Globals.app!.DB!.DrinkArticlesGetAll()!);
            Globals.lib.AddAllToObserverCollection(_viewModel!.AlleDrinkArticles, alleEinAusgaenge);
            return true;
        }
        #endregion

        #region LoadLocalizedText
        private async Task<bool> LoadingLocalizedText()
        {
            Benutzer.ReportNutzungPlusBen(1);

            try
            {
                // The TLP profit values are stored in DcrManager before the awaited field-name
                // load starts.
                DcrManager.profitKeyValues = Globals.app!.TLP!.ProfitKeyValues;
                DcrManager.profitLineValues = Globals.app!.TLP!.ProfitLineValues;

                await Globals.lib.LadeErfassungFeldnamen(_viewModel!.Props,
                    "PRODUCTKEYS");

                // ChkShowAllText is read as a width; if it does not parse as a number, MinWidth
                // keeps its previous value.
                if (double.TryParse(_viewModel!.ChkShowAllText, out double chkShowAll_Width))
                {
                    ChkShowAll.MinWidth = chkShowAll_Width;
                }

                // TbFilterKeysWM first holds an index into Props: for example, "12" parses to 12
                // and the text at Props[12] replaces it as the watermark. A non-numeric value or a
                // null entry leaves the value unchanged.
                if (int.TryParse(_viewModel!.TbFilterKeysWM, out int holenWasserzeichenText))
                {
                    string? WasserzeichenText = (string?)_viewModel.Props[holenWasserzeichenText];

                    if (WasserzeichenText != null)
                    {
                        _viewModel.TbFilterKeysWM = WasserzeichenText;
                    }
                }
            }
            catch (Exception ex) { SelrebexManager.MessageBoxShow(ex.ToString()); }

            // Returns true even after an exception, which is only shown in a message box.
            return true;
        }
        #endregion
    }
}
