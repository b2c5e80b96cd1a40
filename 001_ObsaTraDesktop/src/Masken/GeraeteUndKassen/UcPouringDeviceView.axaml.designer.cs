#pragma warning disable 1591

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    using Avalonia.Media;
    using Avalonia.Styling;
    
    
    public partial class UcPouringDeviceView : ObsaTra.Desktop.Masken.MaskeView
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.Border grbProtokollParameter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblDescription;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox edtDescription;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblProtocol;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpProtocol;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblDisplaysAndMainLocks;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpDisplaysAndMainLocks;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblSerialInterface;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpSerialInterface;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblBaudrate;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpBaudrate;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblParity;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpParity;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblDatenbits;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpDatenbits;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblStopBits;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.ComboBox drpStopBits;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.Border grbGeräteparameter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblDeviceParams;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblStartDelayMs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox nmStartDelayMs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblPauseMs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox nmPauseMs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblAeration;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.CheckBox chkAeration;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblHeelCorrectionMs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox nmHeelCorrectionMs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.Border grbPortioniervorgaben;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblPortioniervorgabeDescription;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblPouringDefault20;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox nmPouringDefault20;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblPouringDefault40;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox nmPouringDefault40;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBlock lblPouringDefault100;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        internal global::Avalonia.Controls.TextBox nmPouringDefault100;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            global::Avalonia.Controls.INameScope? nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope(this);
            grbProtokollParameter = nameScope?.Find<global::Avalonia.Controls.Border>("grbProtokollParameter");
            lblDescription = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDescription");
            edtDescription = nameScope?.Find<global::Avalonia.Controls.TextBox>("edtDescription");
            lblProtocol = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblProtocol");
            drpProtocol = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpProtocol");
            lblDisplaysAndMainLocks = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDisplaysAndMainLocks");
            drpDisplaysAndMainLocks = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpDisplaysAndMainLocks");
            cmdAddKellnerschloss = nameScope?.Find<global::Avalonia.Controls.Button>("cmdAddKellnerschloss");
            lblSerialInterface = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSerialInterface");
            drpSerialInterface = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpSerialInterface");
            lblBaudrate = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblBaudrate");
            drpBaudrate = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpBaudrate");
            lblParity = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblParity");
            drpParity = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpParity");
            lblDatenbits = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDatenbits");
            drpDatenbits = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpDatenbits");
            lblStopBits = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblStopBits");
            drpStopBits = nameScope?.Find<global::Avalonia.Controls.ComboBox>("drpStopBits");
            grbGeräteparameter = nameScope?.Find<global::Avalonia.Controls.Border>("grbGeräteparameter");
            lblDeviceParams = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDeviceParams");
            lblStartDelayMs = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblStartDelayMs");
            nmStartDelayMs = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmStartDelayMs");
            lblPauseMs = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPauseMs");
            nmPauseMs = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmPauseMs");
            lblAeration = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblAeration");
            chkAeration = nameScope?.Find<global::Avalonia.Controls.CheckBox>("chkAeration");
            lblHeelCorrectionMs = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblHeelCorrectionMs");
            nmHeelCorrectionMs = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmHeelCorrectionMs");
            grbPortioniervorgaben = nameScope?.Find<global::Avalonia.Controls.Border>("grbPortioniervorgaben");
            lblPortioniervorgabeDescription = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPortioniervorgabeDescription");
            lblPouringDefault20 = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPouringDefault20");
            nmPouringDefault20 = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmPouringDefault20");
            lblPouringDefault40 = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPouringDefault40");
            nmPouringDefault40 = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmPouringDefault40");
            lblPouringDefault100 = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPouringDefault100");
            nmPouringDefault100 = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmPouringDefault100");
        }
    }
}

#pragma warning restore 1591
