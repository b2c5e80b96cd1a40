/*
 * Forwards a button click to the view model's CmdNewCanTeilnehmerAsync command, doing nothing when
 * no view model is set.
 */
using Avalonia.Controls.ApplicationLifetimes;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcEmptyIndicatorView : MaskeView
    {
        private async void CmdNewCanTeilnehmer_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (this.Vm != null)
            {
                // Only clicks raised by a Button run the command; any other sender is ignored.
                if (sender is Avalonia.Controls.Button b)
                {
                    await this.Vm.CmdNewCanTeilnehmerAsync();
                }
            }
        }
    }
}
