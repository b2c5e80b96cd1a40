/*
 * Code-behind for the mail recipient mask, built like the mail account mask. The view model
 * becomes the DataContext, field names load under MAILRECIPIENT, the LbtGlobal background is bound
 * two-way to Verbunden, and taps on that button are forwarded to the view model.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using ObsaTra.Desktop.Start;

namespace ObsaTra.Desktop.Masken.Stammdaten
{
    public partial class UcMailRecipient : UcBasis
    {
        public UcMailRecipient() : this(null!)
        {
            // This constructor is for design-time only
        }

        private UcMailRecipientViewModel? _viewModel;

        public UcMailRecipient(FrmBasis frmBasis) : base(frmBasis)
        {
            InitializeComponent();

            DataContext = _viewModel = new UcMailRecipientViewModel();

            // This is fire-and-forget: the binding below is set up before the field names have
            // finished loading.
            LoadLocalizedText();

            Binding verbunden = new("Verbunden", BindingMode.TwoWay);
            LbtGlobal.Bind(Button.BackgroundProperty, verbunden);

        }

        public Control? ActiveControl
        {
            get { return null; }
        }


        /// <summary>
        /// Logs one minute of use, then fills Props with the field names stored under
        /// MAILRECIPIENT.
        /// </summary>
        private async Task<bool> LoadLocalizedText()
        {
            Benutzer.ReportNutzungPlusBen(1);

            await Globals.lib.LadeErfassungFeldnamen(_viewModel!.Props,
                "MAILRECIPIENT");

            return true;
        }

        private async Task<bool> Laden()
        {
            // This calls the view model's Laden, while the mail account mask calls OnLaden; a null
            // view model skips the call.
            _viewModel?.Laden();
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

        private void LbtGlobal_Tapped(object? sender, RoutedEventArgs e)
        {
            // Only a Button sender is forwarded; any other sender is ignored.
            if (sender is Button button)
            {
                _viewModel?.LbtGlobal_Tapped(button);
            }
        }
    }
}
