using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ObsaTra.Desktop.Masken;

namespace ObsaTra.Desktop;

/// <summary>
/// Findet zu einem Masken-ViewModel seine Ansicht: zu "UcXyzViewModel" gehört "UcXyzView" im
/// selben Namensraum. App.axaml meldet ihn als Datenvorlage an, so zeigen Hauptfenster und
/// Popup-Fenster jede Maske, die in ihren Platz kommt.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public bool Match(object? data) => data is MaskeViewModel;

    public Control? Build(object? param)
    {
        if (param is null)
            return null;
        string name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        Type? typ = typeof(ViewLocator).Assembly.GetType(name);
        return typ != null && typeof(Control).IsAssignableFrom(typ)
            ? (Control)Activator.CreateInstance(typ)!
            : new TextBlock { Text = "Keine Ansicht: " + name };
    }
}
