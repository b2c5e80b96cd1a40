using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken;

// Basisklasse aller Masken: steuert die Sichtbarkeit der benannten Felder nach der
// Konfiguration, leitet den Adminklick auf ein Feld weiter und sperrt die Maske,
// solange eine Mehrfachbedienung gesperrt ist.
public class MaskeView : UserControl
{
    /// <summary>
    /// Masken werden wie ein gewöhnliches UserControl gestaltet.
    /// </summary>
    protected override System.Type StyleKeyOverride => typeof(UserControl);

    /// <summary>Zuletzt angezeigte Maske.</summary>
    public static MaskeView? Aktuelle { get; private set; }

    protected override void OnAttachedToLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        base.OnAttachedToLogicalTree(e);
        // Feldsichtbarkeit beim Einhängen anwenden.
        SetComponentVisible(false);
        // Masken in Popup-Fenstern zählen nicht als aktuell angezeigte Maske.
        if (DataContext is MaskeViewModel mk && TopLevel.GetTopLevel(this) is not TaltanorPopupFenster)
        {
            // Set only for masks outside popup windows, so a popup mask never replaces the main
            // mask as current.
            Aktuelle = this;
            FrmAdminFields.MaskeAngezeigt(mk, this);
        }
    }

    protected override void OnDetachedFromLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromLogicalTree(e);
        // Cleared only if this mask is still the current one; a newer mask that attached in the
        // meantime keeps its place.
        if (ReferenceEquals(Aktuelle, this)) Aktuelle = null;
    }

    public MaskeView()
    {
        Classes.Add("maske");
        // Adminklick auf ein Feld: im Tunnel und auch für schon behandelte Klicks, damit auch
        // Steuerelemente getroffen werden, die den Klick selbst verarbeiten.
        AddHandler(InputElement.PointerPressedEvent,
            (_, e) =>
            {
                // Clicks are intercepted only while the admin field window is open.
                if (!FrmAdminFields.Offen || DataContext is not MaskeViewModel mk) return;
                var quelle = e.Source as Control;
                while (quelle is not null && !ReferenceEquals(quelle, this))
                {
                    // Vorlagenteile (Namen mit PART_) zählen nicht als Klickziel.
                    if (!string.IsNullOrEmpty(quelle.Name) && !quelle.Name.StartsWith("PART_"))
                    {
                        // The first named ancestor counts as the clicked field, and the click is
                        // not marked handled, so the control still receives it.
                        FrmAdminFields.FeldGeklickt(mk, this, quelle.Name);
                        return;
                    }
                    // Falls back to TemplatedParent so clicks inside a control template climb out
                    // to the templated control.
                    quelle = (quelle.Parent as Control) ?? (quelle.TemplatedParent as Control);
                }
            },
            Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);

        // Solange MehrfachGesperrt gesetzt ist, ist die Maske nicht bedienbar.
        MaskeViewModel? gebunden = null;
        void GesperrtGeaendert(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MaskeViewModel.MehrfachGesperrt))
                IsEnabled = !gebunden!.MehrfachGesperrt;
        }
        // Unsubscribes from the previous view model first; otherwise the old one would keep
        // toggling IsEnabled and remain referenced.
        DataContextChanged += delegate
        {
            if (gebunden is not null) gebunden.PropertyChanged -= GesperrtGeaendert;
            gebunden = DataContext as MaskeViewModel;
            if (gebunden is not null)
            {
                gebunden.PropertyChanged += GesperrtGeaendert;
                // Applies the current lock state at once instead of waiting for the next change
                // notification.
                IsEnabled = !gebunden.MehrfachGesperrt;
            }
        };
    }

    /// <summary>
    /// Setzt die Sichtbarkeit aller benannten Steuerelemente der Maske nach der
    /// Feldkonfiguration der Maske.
    /// </summary>
    public void SetComponentVisible(bool extendetVisible = false)
    {
        // Without a FormConnector there is no configuration to look up, so visibility stays
        // unchanged.
        if (DataContext is not MaskeViewModel vm || vm.FormConnector is null) return;
        foreach (var element in this.GetLogicalDescendants().OfType<Control>()
                     .Where(c => !string.IsNullOrEmpty(c.Name)))
        {
            // The current visibility is passed in as the default. A null result leaves the element
            // unchanged.
            var sichtbar = ObsaTraConfig.Instance.GetFieldVisible(
                vm.FormConnector.FormConnectorEnum, element.Name!, element.IsVisible,
                extendetVisible);
            if (sichtbar.HasValue)
                element.IsVisible = sichtbar.Value;
        }
    }
}
