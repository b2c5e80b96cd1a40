/*
 * Holds a saved state's path, time folder and timestamp, shown as short date and time.
 */
namespace ObsaTra.Desktop.Masken.Auswahl
{
  public record Zwischenstand(string Pfad, string Zeitordner, DateTime Zeit)
  {
    public string Konfiguration => Path.GetFileName(Pfad);

    public override string ToString()
    {
      return $"{Zeit.ToShortDateString()} {Zeit.ToShortTimeString()}";
    }
  }
}
