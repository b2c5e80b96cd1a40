using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Globalization;

namespace ObsaTra.Desktop.Masken.Auswahl
{
  /// <summary>
  /// Zweiteiliger Datum-Uhrzeit-Eingabebaustein: der Datumsteil ist ein
  /// <see cref="CalendarDatePicker"/>, der Zeitteil ein <see cref="TextBox"/>
  /// im Format <c>hh:mm:ss</c>.
  ///
  /// <see cref="Min"/> und <see cref="Max"/> schraenken den Wert ein: ein
  /// ausserhalb liegendes Datum wird beim Einsetzen durch <see cref="Setzen"/>
  /// auf die jeweils ueberschrittene Grenze gesetzt.
  /// </summary>
  internal sealed class DatumZeit
  {
    private bool _still;
    private TimeSpan _uhr;
    private DateTime? _datum;

    public CalendarDatePicker Datum { get; }
    public TextBox Zeit { get; }
    public DateTime Min { get; set; }
    public DateTime Max { get; set; }

    /// <summary>
    /// Feuert bei jeder nutzerseitig geaenderten Datums- oder Zeitaenderung
    /// (nicht beim internen Einsetzen durch <see cref="Setzen"/>).
    /// </summary>
    public event Action? Geaendert;

    /// <summary>
    /// Liefert das gewaehlte Datum ohne Uhrzeit, ohne Auswahl das heutige Datum.
    /// </summary>
    public DateTime Datumswert => Datum.SelectedDate?.Date ?? DateTime.Today;

    public TimeSpan Uhrzeit => _uhr;

    public DatumZeit()
    {
      // The date part sits left of the time part; callers place both on their canvas.
      Datum = new CalendarDatePicker { Width = 128, Height = 23, MinHeight = 0, Padding = new Avalonia.Thickness(4, 0) };
      Zeit = new TextBox { Width = 70, Height = 23, MinHeight = 0, Padding = new Avalonia.Thickness(4, 2),
        Text = _uhr.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) };
      Datum.SelectedDateChanged += AufDatumGeaendert;
      Zeit.LostFocus += AufZeitVerlassen;
      Zeit.KeyDown += AufZeitTaste;
    }

    /// <summary>
    /// Liefert den dargestellten Datum-Uhrzeit-Wert (Datum ohne Uhrzeit plus
    /// abgetrennter Uhrzeit).
    /// </summary>
    public DateTime Wert => Datumswert + _uhr;

    public void Setzen(DateTime datum, TimeSpan uhr)
    {
      // Suppresses Geaendert while the picker and text box are filled programmatically; the
      // selection handler runs synchronously and checks this flag.
      _still = true;
      // Clamps the full value, then keeps only the date, so a value just past Max on Max's day
      // still shows that day.
      var begrenzt = datum < Min ? Min : datum > Max ? Max : datum;
      Datum.DisplayDateStart = Min.Date;
      Datum.DisplayDateEnd = Max.Date;
      Datum.SelectedDate = begrenzt.Date;
      // Stored before the handler compares, so the programmatic selection raises no change.
      _datum = begrenzt.Date;
      _uhr = uhr;
      Zeit.Text = uhr.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
      _still = false;
    }

    private void AufDatumGeaendert(
      object? sender, SelectionChangedEventArgs e)
    {
      var neuesDatum = Datum.SelectedDate?.Date;
      // Reselecting the same day, or clearing an already empty picker, fires nothing.
      if (neuesDatum == _datum) return;
      _datum = neuesDatum;
      if (!_still) Geaendert?.Invoke();
    }

    private void ZeitUebernehmen()
    {
      // Accepts hours with one or two digits and optional seconds, e.g. "7:05" becomes 07:05:00;
      // unparsable or unchanged input keeps the old time.
      if (TimeSpan.TryParseExact(
        Zeit.Text ?? "", [@"hh\:mm\:ss", @"h\:mm\:ss", @"hh\:mm", @"h\:mm"],
        CultureInfo.InvariantCulture, out var uhr) && uhr != _uhr)
      {
        _uhr = uhr;
        if (!_still) Geaendert?.Invoke();
      }
      // Always rewrites the text, so invalid input reverts and valid input is normalised to
      // hh:mm:ss.
      Zeit.Text = _uhr.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
    }

    private void AufZeitVerlassen(object? sender, RoutedEventArgs e) => ZeitUebernehmen();

    private void AufZeitTaste(object? sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter) ZeitUebernehmen();
    }
  }
}
