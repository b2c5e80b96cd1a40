/*
 * Avalonia view that binds to the selected value of its CanSensorView view model.
 */
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcCanSensorView : MaskeView
    {
        public UcCanSensorView()
        {
            InitializeComponent();
        }

        protected override void SetDataContext()
        {
            // A null view model leaves the data context null.
            this.DataContext = ((CanSensorView)ViewModelBase)?.SelectedValue;
        }

    }
}
