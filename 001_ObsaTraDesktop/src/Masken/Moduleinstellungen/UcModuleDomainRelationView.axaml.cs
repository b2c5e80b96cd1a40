/*
 * MaskeView-derived Avalonia view whose contents come entirely from its XAML markup.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public partial class UcModuleDomainRelationView : MaskeView
    {
        public UcModuleDomainRelationView()
        {
            // Builds the controls from the XAML at construction; without this call the view stays
            // empty.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
