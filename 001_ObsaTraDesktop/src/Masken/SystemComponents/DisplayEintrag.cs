/*
 * Holds one entry with fixed text and id, plus observable flags for a check mark and whether it is
 * first or last.
 */
namespace ObsaTra.Desktop.Masken.SystemComponents
{
    using CommunityToolkit.Mvvm.ComponentModel;

    public partial class DisplayEintrag : ObservableObject
    {
        [ObservableProperty]
        private bool _haken;

        [ObservableProperty]
        private bool _istErster;

        [ObservableProperty]
        private bool _istLetzter;

        public DisplayEintrag(string text, int id, bool haken)
        {
            Text = text;
            Id = id;
            // Writing the field bypasses the generated Haken setter, so construction raises no
            // change notification.
            _haken = haken;
        }

        public string Text { get; }

        public int Id { get; }
    }
}
