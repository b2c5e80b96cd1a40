/*
 * Keeps the derived HatButtonMenue flag current by notifying bindings whenever the ButtonMenue
 * property is replaced.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.ViewModels
{
    partial class HauptfensterViewModel
    {
        partial void OnButtonMenueChanged(ButtonMenue value)
        {
            OnPropertyChanged(nameof(HatButtonMenue));
        }

    }
}
