/*
 * Holds a popup window's header text, icon and tooltip for binding. SetHeaderInfo derives icon and
 * tooltip from a message container, and KopfUndFuss falls back to true when no Maske is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
namespace ObsaTra.Desktop.Masken;

/// <summary>
/// ViewModel eines Popup-Fensters mit Kopfzeile.
/// </summary>
public partial class TaltanorPopupFensterViewModel : ObservableObject
{
    [ObservableProperty]
    private string _kopfText;

    [ObservableProperty]
    private string _kopfBild;

    [ObservableProperty]
    private string _kopfTooltip;

    public MaskeViewModel Maske { get; init; }

    public bool KopfUndFuss => Maske?.PopupMitKopfUndFuss ?? true;

    internal void SetHeaderInfo(TaltanorMessageContainer c)
    {
        if (c == null)
        {
            KopfBild = null;
            KopfTooltip = null;
            return;
        }

        // The highest severity decides the icon: error before warning before info, otherwise the
        // OK icon.
        KopfBild = (c.HasError() ? "Error_On_32px" : (c.HasWarning() ? "Warning_On_32px" : (c.HasInfo() ? "Info_On_32px" : "Ok_On_32px")));
        KopfTooltip = (c.HasErrorOrWarning() ? c.GetMessageErrorWarning(false, 5) : (c.HasInfo() ? c.GetMessageInfo() : null));
    }
}
