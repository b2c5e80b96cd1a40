using System;

namespace ObsaTra.Desktop.Masken.Stammdaten;

/// <summary>
/// Bildschirmzoom einer Seite, begrenzt auf MinZoom bis MaxZoom; ein ungültiger Wert (NaN) wird zu 1.
/// </summary>
public readonly struct PageZoomWert
{
    public const double MinZoom = 0.2;
    public const double MaxZoom = 5.0;

    public double Zoom { get; }

    public PageZoomWert(double zoom)
    {
        // Math.Clamp passes NaN through unchanged, so it is replaced first; infinities clamp to
        // 0.2 or 5.0.
        Zoom = Math.Clamp(double.IsNaN(zoom) ? 1.0 : zoom, MinZoom, MaxZoom);
    }
}
