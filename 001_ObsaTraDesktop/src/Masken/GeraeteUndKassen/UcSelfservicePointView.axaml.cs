/*
 * Code-behind for a view derived from MaskeView whose constructor just loads its matching XAML
 * markup.
 */
using Avalonia.Markup.Xaml;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public partial class UcSelfservicePointView : MaskeView
{
    /// <summary>
    /// Constructor for the SelfservicePointMask
    /// </summary>
    public UcSelfservicePointView()
    {
        // Builds this view's controls from its paired .axaml file; skipping this call would leave
        // the view empty.
        AvaloniaXamlLoader.Load(this);
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
