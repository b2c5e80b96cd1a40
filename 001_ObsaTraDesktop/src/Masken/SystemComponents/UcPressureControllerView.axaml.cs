using Avalonia;
using Avalonia.Controls;
using ObsaTra.ClassLib;
using ObsaTra.ClassLib.Droid;
using ObsaTra.Desktop.Common;
using ObsaTra.Desktop.Helper;
using ObsaTra.Desktop.Masken.Config.SystemComponents;
using ObsaTra.Desktop.Properties;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcPressureControllerView : MaskeView
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.Grid tlpGlobal;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblDescription;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox edtDescription;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureControllerType;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxPressureControllerType;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureSensor;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxPressureSensor;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureSensorOperation;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxPressureSensorOperation;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureValve;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureValveInfo;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureValve2;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblPressureValveInfo2;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblTemperatureSensor;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxTemperatureSensor;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblEmptyIndicatorKeg;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxEmptyIndicatorKeg;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblEmptyIndicatorTap;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxEmptyIndicatorTap;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblCo2;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.ComboBox cmbxCO2;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress1Degrees;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmSaturationPress1Degrees;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress1DegreesMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress1Mbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmSaturationPress1Mbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress1MbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress2Degrees;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmSaturationPress2Degrees;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress2DegreesMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress2Mbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmSaturationPress2Mbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblSaturationPress2MbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressStandbyMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmOverPressStandbyMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressStandbyMbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressIdleMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmOverPressIdleMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressIdleMbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressLowMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmOverPressLowMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressLowMbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressHighMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmOverPressHighMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblOverPressHighMbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblStartFlowMl;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmStartFlowMl;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblStartFlowMlMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblHighFlowMl;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmHighFlowMl;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblHighFlowMlMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblRunTimePressIncrMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmRunTimePressIncrMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblRunTimePressIncrMbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblRunTimePressMaxMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmRunTimePressMaxMbar;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblRunTimePressMaxMbarMe;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblDrinkTemperatureDegrees;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox nmDrinkTemperatureDegrees;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock lblDrinkTemperatureDegreesMe;

    public UcPressureControllerView()
    {
        this.InitializeComponent();
    }

    private async void Knopf_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent([global::System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2026:RequiresUnreferencedCode")][global::System.Diagnostics.CodeAnalysis.SuppressMessage("AOT", "IL3050:RequiresDynamicCode")]bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
        global::Avalonia.Controls.INameScope nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope(this);
        tlpGlobal = nameScope?.Find<global::Avalonia.Controls.Grid>("tlpGlobal");
        lblDescription = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDescription");
        edtDescription = nameScope?.Find<global::Avalonia.Controls.TextBox>("edtDescription");
        lblPressureControllerType = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureControllerType");
        cmbxPressureControllerType = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxPressureControllerType");
        lblPressureSensor = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureSensor");
        cmbxPressureSensor = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxPressureSensor");
        btnEditPressureSensor = nameScope?.Find<global::Avalonia.Controls.Button>("btnEditPressureSensor");
        btnAddPressureSensor = nameScope?.Find<global::Avalonia.Controls.Button>("btnAddPressureSensor");
        lblPressureSensorOperation = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureSensorOperation");
        cmbxPressureSensorOperation = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxPressureSensorOperation");
        btnEditPressureSensorOperation = nameScope?.Find<global::Avalonia.Controls.Button>("btnEditPressureSensorOperation");
        btnAddPressureSensorOperation = nameScope?.Find<global::Avalonia.Controls.Button>("btnAddPressureSensorOperation");
        lblPressureValve = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureValve");
        lblPressureValveInfo = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureValveInfo");
        lblPressureValve2 = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureValve2");
        lblPressureValveInfo2 = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblPressureValveInfo2");
        lblTemperatureSensor = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblTemperatureSensor");
        cmbxTemperatureSensor = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxTemperatureSensor");
        btnEditTemperatureSensor = nameScope?.Find<global::Avalonia.Controls.Button>("btnEditTemperatureSensor");
        btnAddTemperatureSensor = nameScope?.Find<global::Avalonia.Controls.Button>("btnAddTemperatureSensor");
        lblEmptyIndicatorKeg = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblEmptyIndicatorKeg");
        cmbxEmptyIndicatorKeg = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxEmptyIndicatorKeg");
        btnEditEmptyIndicatorKeg = nameScope?.Find<global::Avalonia.Controls.Button>("btnEditEmptyIndicatorKeg");
        btnAddEmptyIndicatorKeg = nameScope?.Find<global::Avalonia.Controls.Button>("btnAddEmptyIndicatorKeg");
        lblEmptyIndicatorTap = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblEmptyIndicatorTap");
        cmbxEmptyIndicatorTap = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxEmptyIndicatorTap");
        btnEditEmptyIndicatorTap = nameScope?.Find<global::Avalonia.Controls.Button>("btnEditEmptyIndicatorTap");
        btnAddEmptyIndicatorTap = nameScope?.Find<global::Avalonia.Controls.Button>("btnAddEmptyIndicatorTap");
        lblCo2 = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblCo2");
        cmbxCO2 = nameScope?.Find<global::Avalonia.Controls.ComboBox>("cmbxCO2");
        lblSaturationPress1Degrees = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress1Degrees");
        nmSaturationPress1Degrees = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmSaturationPress1Degrees");
        lblSaturationPress1DegreesMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress1DegreesMe");
        lblSaturationPress1Mbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress1Mbar");
        nmSaturationPress1Mbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmSaturationPress1Mbar");
        lblSaturationPress1MbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress1MbarMe");
        lblSaturationPress2Degrees = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress2Degrees");
        nmSaturationPress2Degrees = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmSaturationPress2Degrees");
        lblSaturationPress2DegreesMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress2DegreesMe");
        lblSaturationPress2Mbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress2Mbar");
        nmSaturationPress2Mbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmSaturationPress2Mbar");
        lblSaturationPress2MbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblSaturationPress2MbarMe");
        lblOverPressStandbyMbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressStandbyMbar");
        nmOverPressStandbyMbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmOverPressStandbyMbar");
        lblOverPressStandbyMbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressStandbyMbarMe");
        lblOverPressIdleMbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressIdleMbar");
        nmOverPressIdleMbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmOverPressIdleMbar");
        lblOverPressIdleMbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressIdleMbarMe");
        lblOverPressLowMbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressLowMbar");
        nmOverPressLowMbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmOverPressLowMbar");
        lblOverPressLowMbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressLowMbarMe");
        lblOverPressHighMbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressHighMbar");
        nmOverPressHighMbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmOverPressHighMbar");
        lblOverPressHighMbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblOverPressHighMbarMe");
        lblStartFlowMl = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblStartFlowMl");
        nmStartFlowMl = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmStartFlowMl");
        lblStartFlowMlMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblStartFlowMlMe");
        lblHighFlowMl = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblHighFlowMl");
        nmHighFlowMl = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmHighFlowMl");
        lblHighFlowMlMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblHighFlowMlMe");
        lblRunTimePressIncrMbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblRunTimePressIncrMbar");
        nmRunTimePressIncrMbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmRunTimePressIncrMbar");
        lblRunTimePressIncrMbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblRunTimePressIncrMbarMe");
        lblRunTimePressMaxMbar = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblRunTimePressMaxMbar");
        nmRunTimePressMaxMbar = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmRunTimePressMaxMbar");
        lblRunTimePressMaxMbarMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblRunTimePressMaxMbarMe");
        lblDrinkTemperatureDegrees = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDrinkTemperatureDegrees");
        nmDrinkTemperatureDegrees = nameScope?.Find<global::Avalonia.Controls.TextBox>("nmDrinkTemperatureDegrees");
        lblDrinkTemperatureDegreesMe = nameScope?.Find<global::Avalonia.Controls.TextBlock>("lblDrinkTemperatureDegreesMe");
    }
}
