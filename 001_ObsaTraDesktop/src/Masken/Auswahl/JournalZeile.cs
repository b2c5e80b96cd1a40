namespace ObsaTra.Desktop.Masken.Auswahl
{
  /// <summary>
  /// Eine Gruppe von Systemjournal-Eintraegen mit Anzeigetext und Anzahl
  /// der Eintraege; angezeigt wird der Text.
  /// </summary>
  public sealed record JournalGruppe(
    string Text, int Anzahl,
    System.Collections.Generic.List<ObsaTra.Model.Data.SystemJournalLog> Eintraege)
  {
    /// <summary>
    /// Lets list controls that fall back to ToString show the group text.
    /// </summary>
    public override string ToString() => Text;
  }

  /// <summary>
  /// Eine Journalzeile mit Nummer, Datum, Modul, Text und Behoben-Kennzeichen.
  /// </summary>
  public sealed record JournalZeile(int Nummer, string Datum, int Modul, string Text, string Behoben);
}
