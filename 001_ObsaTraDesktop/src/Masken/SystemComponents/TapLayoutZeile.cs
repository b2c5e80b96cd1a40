namespace ObsaTra.Desktop.Masken.SystemComponents;

/// <summary>
/// One line of the tap layout info of a flow counter: what it is and its value.
/// </summary>
public record TapLayoutZeile(string Bezeichnung, string Wert);
