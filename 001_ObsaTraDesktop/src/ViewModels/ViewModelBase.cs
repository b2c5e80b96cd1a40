using CommunityToolkit.Mvvm.ComponentModel;

namespace ObsaTra.Desktop.ViewModels;

/// <summary>
/// Basis aller View-Models: meldet Eigenschaftsänderungen an die Oberfläche.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
