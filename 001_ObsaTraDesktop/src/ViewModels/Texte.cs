namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Texte der Oberfläche, die die Views über <c>x:Static</c> und die Kontextmenüs des Ribbons lesen.
/// </summary>
public static class Texte
{
    public static string MoveLeft => "Nach links";
    public static string MoveRight => "Nach rechts";
    public static string AddToRibbon => "Zum Ribbon hinzufügen";
    public static string RemoveFromRibbon => "Aus dem Ribbon entfernen";
    public static string CreateFreeArea => "Freien Bereich anlegen";
    public static string DissolveFreeArea => "Freien Bereich auflösen";

    public static string Save => Ausgabetexte.Save;
    public static string Cancel => Ausgabetexte.Cancel;
    public static string New => Ausgabetexte.New;
    public static string PinSystemAdmin => V2Texte.MK_AdminPin;
    public static string MkModule => Ausgabetexte.Modul;
    public static string MkTyp => Ausgabetexte.Typ;
    public static string MkAlle => Ausgabetexte.All;
    public static string MkKeine => Ausgabetexte.None;
}
