/*
 * Code-behind for the mail account mask. It creates its view model and makes it the DataContext,
 * starts loading the localized field names under MAILACCOUNTS, and binds the LbtVerbunden
 * background to the view model's Verbunden value. Button taps and edits to the port field are
 * forwarded to the view model.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Start;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcMailAccounts : UcBasis
    {
        public UcMailAccounts() : this(null!)
        {
            // This constructor is for design-time only
        }

        private UcMailAccountsViewModel? _viewModel;

        public UcMailAccounts(FrmBasis frmBasis) : base(frmBasis)
        {
            InitializeComponent();

            // This must come before LoadLocalizedText, which dereferences _viewModel with the
            // null-forgiving operator.
            DataContext = _viewModel = new UcMailAccountsViewModel();

            // The call is not awaited, so the constructor goes on to set up the binding while the
            // field names are still loading.
            LoadLocalizedText();

            // The path resolves against the DataContext set above; two-way mode also pushes
            // changes to the button background back into Verbunden.
            Binding verbunden = new("Verbunden", BindingMode.TwoWay);
            LbtVerbunden.Bind(Button.BackgroundProperty, verbunden);

        }

        public Control? ActiveControl
        {
            get { return null; }
        }


        /// <summary>
        /// Logs one minute of use first, then fills the view model's Props with the field names
        /// stored under MAILACCOUNTS.
        /// </summary>
        private async Task<bool> LoadLocalizedText()
        {
            Benutzer.ReportNutzungPlusBen(1);

            await Globals.lib.LadeErfassungFeldnamen(_viewModel!.Props,
                "MAILACCOUNTS");

            return true;
        }

        private async Task<bool> Laden()
        {
            // A null view model simply skips the call.
            _viewModel?.OnLaden();
            return true;
        }

        private async Task<bool> Fokus()
        {

            return true;
        }

        private async Task<bool> LostFocus()
        {

            return true;
        }

        /// <summary>
        /// Taps from anything other than a Button are ignored.
        /// </summary>
        private void LbtVerbunden_Tapped(object? sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                _viewModel?.LbtVerbunden_Tapped(button);
            }
        }

        private void EdtPort_LostFocus(object? sender, RoutedEventArgs e)
        {
            // Speichern runs every time the port field loses focus, whether or not its value
            // changed.
            _viewModel?.Speichern();
        }
    }
}
