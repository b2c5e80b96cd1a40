namespace ObsaTra.Desktop.Masken.Stammdaten;

using Avalonia.Media.Imaging;

/// <summary>
/// Repräsentiert ein Bild mit einer Datenbank-Id zum Anzeigen in der Galerie.
/// </summary>
public record GalerieBild(int Id, Bitmap Bild);
