/*
 * Product editor control that lays out a product's touch keys as RcdZeile rows in tlpTasten.
 * Without a touchpanel it runs in design mode: a blank key, a visible header with description and
 * beverage group, and one sample row. With a touchpanel it hides the header and adds one row per
 * key, wiring each row's pointer and pool events back to this control. The first press on a row
 * switches designEditTasten on, and from then on every release redraws the rows. Localized text
 * and product details load afterwards without being awaited.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrebex.Touch;
using ObsaTra.Desktop.Masken.Stammdaten.Tasten;
using ObsaTra.Desktop.Steuerung;
using ObsaTra.Desktop.Views;
using ObsaTra.Model.Data;
using ObsaTra.Model.DTOs;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcRcdProduct : UserControl
    {
        public UcRcdProduct() : this(null!)
        {
            // This constructor is for design-time only
        }

        private UcRcdProductViewModel? _viewModel;
        private bool _imDesignModus;
        private bool designEditTouch;
        /// <summary>
        /// Stays false until the first press on a row; nothing in this class resets it.
        /// </summary>
        private bool designEditTasten;
        /// <summary>
        /// The key being edited: a new blank key in design mode, otherwise the panel's first key.
        /// It is never assigned when the panel has no keys.
        /// </summary>
        private TK_TLP currentKey;

        internal UcRcdProduct(Touchpanel? touchpanel)
        {
            InitializeComponent();

            DataContext = _viewModel = new UcRcdProductViewModel();

            // Runs the zoom-out command twice before any rows are built, so the control starts two
            // zoom steps out.
            InitializingViewModel();

            if (touchpanel == null)
            {
                _viewModel!.ProductID = -1;

                currentKey = new TK_TLP(DcrManager.DcrVwKey.Keys, 0, 0, 0, 0, 0, 0, 0);
                designEditTouch = true;
                _imDesignModus = true;

                //DcrHeader
                _viewModel.PnlGlobalVisible = true;
                _viewModel.EdtDescription = "";

                // The groups are read synchronously; the first group becomes the selection, and an
                // empty result leaves DrpBeverageGroup unset.
                var alleDrinkArticleGroups = Globals.app!.DB!.DrinkArticleGroupsGetAll();
                foreach (var alleDrinkArticleGroup in alleDrinkArticleGroups)
                {
                    _viewModel.BeverageGroups.Add(alleDrinkArticleGroup);
                }
                if (_viewModel.BeverageGroups.Count > 0)
                {
                    _viewModel.DrpBeverageGroup = _viewModel.BeverageGroups[0];
                }

                //DcrList
                new RcdZeile(tlpTasten, null, 1, 1, 1, 1, 1, 1, 1, "pnkTestKey");
            }
            else
            {
                //DcrHeader
                _viewModel!.PnlGlobalVisible = false;
                // These are cleared directly on the controls, not through the view model.
                LblDescription.Content = string.Empty;
                EdtDescription.Text = string.Empty;

                //DcrList
                if (touchpanel != null && touchpanel.Keys != null && touchpanel.Keys.Count > 0)
                {
                    currentKey = touchpanel.Keys[0];

                    List<TK_TLP> TL_Touchkeys = touchpanel.Keys;
                    for (int intT = 0; intT < TL_Touchkeys.Count; intT++)
                    {
                        RcdZeile tstTasten = new(tlpTasten, TL_Touchkeys[intT], 1, 1, 1, 1, 1, 1, 1, "Product D");

                        tstTasten.ChangingPool += UcRcdProduct_ChangingPool;
                        tstTasten.MouseDown += UcRcdProduct_MouseDown;
                        tstTasten.MouseMove += UcRcdProduct_MouseMove;
                        tstTasten.MouseUp += UcRcdProduct_MouseUp;
                        tstTasten.TouchKeyChange += UcRcdProduct_TouchKeyChange;

                        // designEditTasten is always false during construction, so only the row at
                        // intT 0 starts with its gradient shown and its edit part hidden; the
                        // other rows keep the RcdZeile defaults.
                        if (!designEditTasten && intT == 0)
                        {
                            tstTasten.Gradient.IsVisible = true;
                            tstTasten.GradientZahl.IsVisible = true;
                            tstTasten.Edit.IsVisible = false;
                        }
                    }
                }
            }
            // Not awaited: the field names and the product's description and beverage group arrive
            // after the constructor returns.
            LoadingLocalizedTextAsync(touchpanel);
        }

        public Control? ActiveControl
        {
            get { return null; }
        }

        #region AvaloniaCode MouseEvents

        /// <summary>
        /// Once any row has been pressed, each release resets every RcdZeile under tlpTasten to the
        /// edit view: edit part shown, both gradient parts hidden.
        /// </summary>
        private void UcRcdProduct_MouseUp(object? sender, PointerReleasedEventArgs e)
        {
            if (designEditTasten)
            {
                foreach (var child in tlpTasten.GetVisualDescendants())
                {
                    if (child is RcdZeile rcdZeile)
                    {
                        rcdZeile.Edit.IsVisible = true;
                        rcdZeile.GradientZahl.IsVisible = false;
                        rcdZeile.Gradient.IsVisible = false; //muss immer false sein
                    }
                }
            }
        }

        private void UcRcdProduct_MouseMove(object? sender, PointerEventArgs e)
        {

        }

        /// <summary>
        /// Sets designEditTasten for good and hides all three parts of the pressed row; the next
        /// release shows its edit part again through MouseUp.
        /// </summary>
        private void UcRcdProduct_MouseDown(object? sender, PointerPressedEventArgs e)
        {
            designEditTasten = true;
            if (sender is RcdZeile rcdZeile)
            {
                rcdZeile.Edit.IsVisible = false;
                rcdZeile.GradientZahl.IsVisible = false;
                rcdZeile.Gradient.IsVisible = false;
            }
        }

        /// <summary>
        /// Checks the row's key for a choosable pack range; a row without a key passes a null panel
        /// and gets false.
        /// </summary>
        private void UcRcdProduct_ChangingPool(object? sender, EventArgs e)
        {
            if (sender is RcdZeile zeile)
            {
                PackBereichExists(zeile.Key?.Panel, zeile.Key?.Bottle);
            }
        }

        private void UcRcdProduct_TouchKeyChange(object? sender, EventArgs e)
        {
        }
        #endregion

        #region LoadLocalizedText
        /// <summary>
        /// Loads the field names under PRODUCTKEYS. If the panel has a product, it then copies the
        /// product's description and selects the group that Search returns from the current
        /// selection, BeverageGroups and the product's DrinkArticleGroup.
        /// </summary>
        private async Task<bool> LoadingLocalizedTextAsync(Touchpanel? touchpanel)
        {
            Benutzer.ReportNutzungPlusBen(1);
            if (_viewModel != null)
            {
                await Globals.lib.LadeErfassungFeldnamen(_viewModel.Props,
                    "PRODUCTKEYS");

                if (touchpanel != null && touchpanel.Product != null)
                {
                    _viewModel!.EdtDescription = touchpanel!.Product!.Description;
                    _viewModel!.DrpBeverageGroup = (DrinkArticleGroup)Globals.lib.Search(_viewModel.DrpBeverageGroup,
                                                                    _viewModel.BeverageGroups,
                                                                    touchpanel!.Product.DrinkArticleGroup)!;
                }
            }
            return true;
        }
        #endregion

        #region PackSize
        /// <summary>
        /// Returns true only when more than one pack size can be chosen. A null panel returns false
        /// before any lookup, and a deposit-only panel or a missing bottle keeps both sizes at 1
        /// and returns false. A bottle with min 6 and max 24 for the configured pack type returns
        /// true, while min 6 and max 6 returns false.
        /// </summary>
        private bool PackBereichExists(Panel? panel, Bottle? bottle)
        {
            if (panel == null)
            {
                return false;
            }

            bool isOnlyDeposit = DcrManager.CheckOnlyDepositPanel(panel.ID);
            int minPackSize = 1;
            int maxPackSize = 1;
            if (!isOnlyDeposit)
            {
                minPackSize = bottle?.GetMinPackSize(Globals.app!.Settings!.PackType)     ?? 1;
                maxPackSize = bottle?.GetMaxPackSize(Globals.app!.Settings!.PackType)     ?? 1;
            }

            return maxPackSize > minPackSize;
        }
        #endregion

        #region Init FrmBasis Dcr VM
        private void InitializingViewModel()
        {
            if (_viewModel != null)
            {
                _viewModel.ZoomMinusCommand.Execute(null);
                _viewModel.ZoomMinusCommand.Execute(null);
            }
        }
        #endregion
    }
}
