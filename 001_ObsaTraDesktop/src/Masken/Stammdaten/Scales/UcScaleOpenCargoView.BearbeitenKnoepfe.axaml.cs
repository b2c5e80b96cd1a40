using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;

namespace ObsaTra.Desktop.Masken.Stammdaten.Scales;

public partial class UcScaleOpenCargoView : MaskeView
{
    /// <summary>
    /// Cell content of the scale column: edit button for the scale of the row.
    /// </summary>
    public Button CreateWaageBearbeitenButton()
    {
        return CreateBearbeitenButton(WaageBearbeiten_Click);
    }

    /// <summary>
    /// Cell content of the key column: edit button for the key of the row.
    /// </summary>
    public Button CreateTasteBearbeitenButton()
    {
        return CreateBearbeitenButton(TasteBearbeiten_Click);
    }

    /// <summary>
    /// Builds a new button on every call, because an Avalonia control can have only one parent, so
    /// each cell needs its own.
    /// </summary>
    private static Button CreateBearbeitenButton(EventHandler<RoutedEventArgs> click)
    {
        var image = new Image
        {
            Width = 16,
            Height = 16,
        };
        // With no Path, the binding hands the Source string itself to TaltanorBildConverter.
        image.Bind(Image.SourceProperty, new Binding
        {
            Source = "Edit_On_16px",
            Converter = TaltanorBildConverter.Instanz,
        });

        // No background, border or padding, so only the 16×16 icon shows.
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = image,
        };
        button.Click += click;

        return button;
    }
}
