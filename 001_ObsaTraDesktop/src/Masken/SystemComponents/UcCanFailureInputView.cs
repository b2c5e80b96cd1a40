/*
 * Avalonia view code-behind that hands the add-valve button click to the view model's asynchronous
 * CmdAddValveAsync.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanFailureInputView : MaskeView
    {
        public UcCanFailureInputView()
        {
            InitializeComponent();
        }

        private async void CmdAddValve_Click(object sender, RoutedEventArgs e)
        {
            // If the DataContext is null or of another type, the click does nothing.
            if (this.DataContext is UcCanFailureInputViewModel vm)
            {
                await vm.CmdAddValveAsync();
            }
        }
    }
}
