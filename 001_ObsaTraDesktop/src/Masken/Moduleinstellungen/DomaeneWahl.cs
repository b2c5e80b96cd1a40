namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

/// <summary>Eine Wahl im Auswahlfeld aller Domänen eines Moduls.</summary>
/// <param name="Id">Identifikation der CAN-Domäne</param>
/// <param name="Text">Darzustellender Text im Auswahlfeld</param>
public record DomaeneWahl(int Id, string Text);
