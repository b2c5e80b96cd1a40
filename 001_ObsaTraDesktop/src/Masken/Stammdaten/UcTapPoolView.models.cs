namespace ObsaTra.Desktop.Masken.Stammdaten;

/// <summary>Eine Zeile der Geräteliste: Name, Typ und CAN-Adresse.</summary>
public record TapPoolGeraetZeile(string Name, string Typ, string CanAdresse);

/// <summary>Eine Zeile der Tastenliste: Produktschlüssel, KeyCodes, Menge, Stückzahl sowie Mindest- und Höchstwert.</summary>
public record TapPoolTasteZeile(string ProductKey, string KeyCodes, string Amount, string Pieces, string Min, string Max);
