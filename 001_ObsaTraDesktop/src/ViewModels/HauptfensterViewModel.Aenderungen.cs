/*
 * Reacts to property changes by raising change notifications for the values derived from them,
 * rebuilding the data menu, refreshing the user menu and hint, or starting a node switch. Each
 * partial hook runs when its property's value changes, so the derived properties stay consistent
 * with their sources.
 */
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Avalonia;

namespace ObsaTra.Desktop.ViewModels
{
    public partial class HauptfensterViewModel : ViewModelBase
    {
        private async Task DrawToPng(int breite, string vorsatzName)
        {
            await Task.CompletedTask;
        }


        partial void OnDatenGeladenChanged(bool value)
        {
            // Both header and greeting visibility depend on whether data is loaded, so bound views
            // must re-read them.
            OnPropertyChanged(nameof(KopfAnzeigen));
            OnPropertyChanged(nameof(BegruessungSichtbar));
            if (!value)
            {
                // With data unloaded, the greeting gets no content to show, so it is reset with
                // nulls.
                Begruessung.Aktualisieren(null, null);
            }
            SetUserMenue();
            HinweisPruefen();
        }

        partial void OnLaedtChanged(bool value)
        {
            OnPropertyChanged(nameof(BegruessungSichtbar));
        }

        partial void OnMeldungChanged(string value)
        {
            OnPropertyChanged(nameof(HatMeldung));
        }

        // Der Menüpunkt Synchronisieren folgt dem Stand der Synchronisationsprüfung.
        partial void OnSynchronisierenAktivChanged(bool value)
        {
            // The whole data menu is rebuilt rather than toggling one item, and the new instance
            // is then announced explicitly.
            DatenMenue = DatenMenueBauen();
            OnPropertyChanged(nameof(DatenMenue));
        }

        // MENÜ

        partial void OnAusgewaehlterKnotenChanged(MenueKnoten oldValue, MenueKnoten newValue)
        {
            // While the selection is being reset internally, no node switch is started.
            if(_auswahlZuruecksetzen) return;
            // The switch is started without awaiting it, and it receives both the previous and the
            // new node.
            KnotenWechselnAsync(oldValue, newValue);
        }


        /// <summary>
        /// Änderung der Bildschirminhaltsdaten
        /// </summary>
        partial void OnMaskeChanged(MaskeViewModel value)
        {
            OnPropertyChanged(nameof(HatMaske));
            OnPropertyChanged(nameof(KopfAnzeigen));
        }
    }
}
