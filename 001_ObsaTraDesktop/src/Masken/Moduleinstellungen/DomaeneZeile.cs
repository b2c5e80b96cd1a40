using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

/// <summary>Modellzeile für die Tabelle aller Module zum Auswahlfeld der zugewiesenen Domäne.</summary>
/// <param name="canDomain">Zuweisung eines Moduls zu einer Domäne</param>
/// <param name="maske">Zugewiesene Auswahlmaske, um eine änderung dort bekanntzugeben</param>
public class DomaeneZeile(CanDomain canDomain, UcModuleDomainRelationViewModel maske) : ObservableObject
{
    /// <summary>Modul mit der Domäne</summary>
    public CanDomain Domaene { get; } = canDomain;

    /// <summary>Nummer des Moduls, das in der Zeile dargestellt wird.</summary>
    public short Modul => Domaene.ModuleId;

    /// <summary>ausgewählte Domäne</summary>
    public DomaeneWahl? Wahl
    {
        // Looked up by id on every read, so after the domain list is rebuilt the row resolves to
        // the new DomaeneWahl object; an id missing from Domaenen yields null.
        get => maske.Wahl(Domaene.BusDomain);
        set
        {
            // The dropdown sets null when its items are replaced; ignoring it keeps the stored
            // assignment instead of marking the row changed.
            if (value == null)
                return;
            Domaene.BusDomain = value.Id;
            maske.ZellGeaendert();
        }
    }

    // Brauchen wir für Trockentests ohne die Oberfläche.
    /// <inheritdoc cref="ObservableObject.OnPropertyChanged(string?)"/>
    public void Neu() => OnPropertyChanged(string.Empty);
}
