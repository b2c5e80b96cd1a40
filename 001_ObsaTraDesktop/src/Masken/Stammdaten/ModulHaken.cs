using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaTra.Desktop.Masken.Stammdaten;
/// <summary>
/// Klasse zur Darstellung von Modulthaken
/// </summary>
/// <param name="an">wurde das Modul im Code überdeckt?</param>
public partial class ModulHaken(short nr, bool? an, UcCodeCapKeyViewModel vm) : ObservableObject
{
    private readonly UcCodeCapKeyViewModel vm = vm;

    public short Nr { get; } = nr;
    public string Text => $"{Ausgabetexte.Modul} {Nr}";

    [ObservableProperty]
    private bool? _isChecked = an;

    /// <summary>
    /// Fires only when the value actually changes, so the constructor's initial value never
    /// notifies the screen; every user toggle calls ModulGeaendert.
    /// </summary>
    partial void OnIsCheckedChanged(bool? value)
    {
        vm.ModulGeaendert();
    }
}
