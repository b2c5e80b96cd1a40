namespace ObsaTra.Desktop.Masken.SystemComponents;

using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Data;

/// <summary>
/// Ein Eintrag mit Text und Ventil, dessen Haken-Änderungen gemeldet werden.
/// </summary>
public partial class HakenEintrag(string text, Valve valve, bool haken, Action<HakenEintrag> geaendert) : ObservableObject
{
  public string Text { get; } = text;
  public Valve Valve { get; } = valve;

  /// <summary>
  /// The generated Haken property raises PropertyChanged before this hook calls the callback.
  /// </summary>
  [ObservableProperty]
  private bool _haken = haken;

  /// <summary>
  /// Fires only when the generated setter sees a changed value, so assigning the same state or the
  /// constructor's initial value never notifies the owning screen.
  /// </summary>
  partial void OnHakenChanged(bool wert) => geaendert?.Invoke(this);
}
