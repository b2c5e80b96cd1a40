/*
 * Shared helpers for the transfer dialogs: placing controls on a canvas, listing the modules that
 * can be transferred, turning a module's network state into an icon name and a label, and building
 * image buttons. The small generic extensions return the control they change, so they can be
 * chained inside object initialisers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Menue;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Mux;
using System;
using System.Collections.Generic;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Hilfen zum Platzieren von Steuerelementen, zur Geräteauswahl,
/// zum Netzwerkzustand eines Moduls und für Bildknöpfe.
/// </summary>
internal static class Uebertragung
{
    internal static readonly IBrush MaskenFlaeche = new SolidColorBrush(Color.FromRgb(225, 225, 225));
    internal static readonly IBrush FussFlaeche = new SolidColorBrush(Color.FromRgb(197, 197, 197));

    /// <summary>
    /// Returns the same control, so that a new control can be created, placed and kept in one
    /// expression.
    /// </summary>
    internal static T Setze<T>(this Canvas canvas, T c, double x, double y) where T : Control
    {
        Canvas.SetLeft(c, x);
        Canvas.SetTop(c, y);
        canvas.Children.Add(c);
        return c;
    }

    /// <summary>
    /// Any error while finding modules is logged as a warning and gives an empty list, so callers
    /// get no exception from here.
    /// </summary>
    internal static List<TaltanorModule> WaehlbareGeraete()
    {
        try
        {
            return new TaltanorModuleDiscoveryCtl().GetTransferableModules();
        }
        catch (Exception ex)
        {
            LogWriter.Instance.Log(MessageType.WARNING, "GetTransferableModules: " + ex.Message);
            return new List<TaltanorModule>();
        }
    }

    /// <summary>
    /// Returns a pair of image key and display text. A null module gets the error pair, and any
    /// state other than online, no response or offline gets the warning pair.
    /// </summary>
    internal static (string bild, string text) Zustand(TaltanorModule m)
    {
        if (m == null)
            return ("Error_On_16px", Ausgabetexte.Error);
        switch (MuxTaltanorModule.GetNetworkState(m))
        {
            case TaltanorModuleNetworkState.ONLINE:
                return ("ModuleOnline_16px", Ausgabetexte.Online);
            case TaltanorModuleNetworkState.NO_RESPONSE:
                return ("ModuleNoResponse_16px", Ausgabetexte.NoResponce);
            case TaltanorModuleNetworkState.OFFLINE:
                return ("ModuleOffline_16px", Ausgabetexte.Offline);
            default:
                return ("Warning_On_16px", Ausgabetexte.Unknown);
        }
    }

    /// <summary>
    /// NaN width or height leaves the button sized by its content. The image sits in an auto-width
    /// first column and the wrapping text fills the second.
    /// </summary>
    internal static Button Knopf(string text, string bild, double breite = double.NaN, double hoehe = double.NaN, int bildGroesse = 32, bool textMitte = false)
    {
        Grid inhalt = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
        };
        inhalt.Children.Add(new Image
        {
            Width = bildGroesse,
            Height = bildGroesse,
            Source = TaltanorBilder.Hole(bild),
        });
        TextBlock tb = new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            HorizontalAlignment = textMitte ? HorizontalAlignment.Center : HorizontalAlignment.Left,
        };
        Grid.SetColumn(tb, 1);
        inhalt.Children.Add(tb);

        Button knopf = new Button
        {
            Width = breite,
            Height = hoehe,
            Padding = new Thickness(3, 0),
            Content = inhalt,
        };
        knopf.Classes.Add("taltanorKnopf");
        knopf.HorizontalContentAlignment = HorizontalAlignment.Left;
        knopf.VerticalContentAlignment = VerticalAlignment.Top;
        return knopf;
    }

    /// <summary>Puts the control into the given grid column and returns it, for object initialisers.</summary>
    internal static T Mitspalte<T>(this T c, int spalte) where T : Control
    {
        Grid.SetColumn(c, spalte);
        return c;
    }

    /// <summary>Runs the action on the control and returns it, for object initialisers.</summary>
    internal static T Mit<T>(this T c, Action<T> aktion)
    {
        aktion(c);
        return c;
    }

    /// <summary>Runs the action on every element.</summary>
    internal static void Each<T>(this IEnumerable<T> liste, Action<T> aktion)
    {
        foreach (var e in liste)
            aktion(e);
    }
}
