using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
    public class UcModuleDomainRelationView : MaskeView
    {
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal Avalonia.Controls.DataGrid dtgrdDomains;
        public UcModuleDomainRelationView()
        {
            AvaloniaXamlLoader.Load(this);
        }
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            global::Avalonia.Controls.INameScope nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope((global::Avalonia.LogicalTree.ILogical)this);
            this.dtgrdDomains = ((nameScope != null) ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.DataGrid>(nameScope, "dtgrdDomains") : null);
        }
    }
}
