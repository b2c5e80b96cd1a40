/*
 * Stores named lower and upper bounds, either taken from system parameter ranges or set directly,
 * and clamps values into them. Each update raises change notifications for both dictionaries,
 * because changing a dictionary entry alone notifies no binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public class BereichsGrenzen : ObservableObject
{
    public Dictionary<string, decimal> Min { get; } = new ();
    public Dictionary<string, decimal> Max { get; } = new ();

    public void Setze(params string[] rangeNames)
    {
        foreach (var name in rangeNames)
        {
            var range = SysParams.GetRange<ObsaTra.Model.Range>(name);
            SetzeWerte(name, range.Min, range.Max);
        }
    }

    public void SetzeWerte(string name, decimal min, decimal max)
    {
        Min[name] = min;
        Max[name] = max;

        OnPropertyChanged(nameof(Min));
        OnPropertyChanged(nameof(Max));
    }

    /// <summary>
    /// Clamps a value into the stored bounds. For min 0 and max 10, a value of 12 gives 10 and -3
    /// gives 0. A name that was never set throws KeyNotFoundException.
    /// </summary>
    public decimal Klemme(string name, decimal value)
    {
        if (value < Min[name]) return Min[name];
        if (value > Max[name]) return Max[name];
        return value;
    }
}
