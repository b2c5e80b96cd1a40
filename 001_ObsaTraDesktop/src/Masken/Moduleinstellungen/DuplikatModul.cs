/*
 * Pairs a module value with an observable checked flag and display text for data binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class DuplikatModul : ObservableObject
    {
        public ObsaTraModule Modul { get; init; }

        public string Text => Modul.ToString();

        /// <summary>
        /// The toolkit generates a public Checked property from this field that raises change
        /// notifications.
        /// </summary>
        [ObservableProperty]
        private bool _checked;

    }
}
