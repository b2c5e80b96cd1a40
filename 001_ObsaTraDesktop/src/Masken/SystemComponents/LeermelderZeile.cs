/*
 * Carries three strings as one row, compared by value.
 */
namespace ObsaTra.Desktop.Masken.SystemComponents;

/// <summary>
/// Each parameter becomes an init-only property; equality compares all three.
/// </summary>
public record LeermelderZeile(string Typ, string Ventil, string Durchflusszaehler);
