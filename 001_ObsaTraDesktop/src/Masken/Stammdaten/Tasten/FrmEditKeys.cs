/*
 * Models one editable row with fixed labels and a choice list, exposing observable checked and
 * selection state that is read back as a yes flag or an id.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    public partial class FrmEditKeys : Window
    {
    }

    public partial class EditZeile(string name, string text, string info, int zeile, List<SelectorItem> auswahl) : ObservableObject
    {
        public string Name { get; } = name;
        public string Text { get; } = text;
        public string Info { get; } = info;
        public int Zeile { get; } = zeile;
        public List<SelectorItem> Auswahl { get; } = auswahl;

        [ObservableProperty]
        private bool _checked;
        [ObservableProperty]
        private SelectorItem _gewaehlt;

        /// <summary>
        /// True only when the first entry in Auswahl is the selected one; no selection gives false.
        /// </summary>
        public bool IstJa => Gewaehlt != null && Auswahl.IndexOf(Gewaehlt) == 0;
        /// <summary>
        /// Falls back to alt when nothing is selected.
        /// </summary>
        public int Wert(int alt) => Gewaehlt?.Id ?? alt;
        /// <summary>
        /// An id with no matching entry sets the selection to null.
        /// </summary>
        public void Waehle(int id) => Gewaehlt = Auswahl.FirstOrDefault(s => s.Id == id);
    }
}
