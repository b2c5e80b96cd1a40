/*
 * View models for the key list filter panels: a checkbox item, a shared base with change and close
 * events, and two panels that filter by CAN node and by key type. Each checkbox writes its state
 * straight into the shared KeyFilter through a callback, and the panel then raises FilterGeaendert
 * so listeners can reapply the filter. The all/none commands set every checkbox silently, update
 * the KeyFilter per entry and raise the event once at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    /// <summary>
    /// A checkbox entry. Wert holds the filtered object (a CanNode or a KeyTypeEnum), which the
    /// owning panel casts back in its callback.
    /// </summary>
    public class FilterHaken : ObservableObject
    {
        private readonly Action<FilterHaken> geaendert;
        private bool _checked;

        public string Text { get; }
        public object Wert { get; }
        public bool Checked
        {
            get => _checked;
            set
            {
                // Setting the current value again returns here, so the callback only runs on a
                // real change.
                if (_checked == value)
                    return;

                OnPropertyChanging(nameof(Checked)); 
                _checked = value;
                // The callback runs after the field is updated and before PropertyChanged, so the
                // handler already reads the new Checked value.
                geaendert?.Invoke(this);
                OnPropertyChanged(nameof(Checked));
            }
        }
        public FilterHaken(string text, object wert, bool an, Action<FilterHaken> geaendert)
        {
            this.Text = text; 
            this.Wert = wert;
            this._checked = an;
            this.geaendert = geaendert;
        }

        /// <summary>
        /// Changes the state without calling the callback or raising PropertyChanging. The caller
        /// is then responsible for updating the filter.
        /// </summary>
        public void Stumm(bool an)
        {
            _checked = an;
            OnPropertyChanged(nameof(Checked));
        }
    }

    public abstract partial class TastenFilterBasis: ViewModelBase
    {
        public KeyFilter KeyFilter { get;  }
        public bool SchliessenSichtbar { get; }

        public event EventHandler? FilterGeaendert;
        public event EventHandler? SchliessenGewuenscht;

        protected TastenFilterBasis(KeyFilter keyFilter, bool showClose)
        {
            this.KeyFilter = keyFilter;
            this.SchliessenSichtbar = showClose;
        }

        protected void Melden()
        {
            FilterGeaendert?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The toolkit generates a SchliessenCommand from this method, which only raises
        /// SchliessenGewuenscht.
        /// </summary>
        [RelayCommand]
        private void Schliessen()
        {
            SchliessenGewuenscht?.Invoke(this, EventArgs.Empty);
        }
        
    }

    public partial class UcKeyFilterCanNodeViewModel: TastenFilterBasis
    {
        private bool init = false;

        public string GrbxText { get => V2Texte.MK_FilterModule; }

        public ObservableCollection<FilterHaken> Eintraege { get; } = new ObservableCollection<FilterHaken>();

        public UcKeyFilterCanNodeViewModel(KeyFilter keyFilter, bool showClose = true): base(keyFilter, showClose)
        {
        }

        /// <summary>
        /// Rebuilds the entries from canNodes, each checked when KeyFilter.FilterCanNode already
        /// contains that node. init stays true during the rebuild, so any Geaendert call in that
        /// window updates the filter without raising FilterGeaendert.
        /// </summary>
        public void SetCanNodes(List<CanNode> canNodes)
        {
            init = true;

            Eintraege.Clear();
            foreach (CanNode cn in canNodes)
                Eintraege.Add(new FilterHaken(GetModuleSelectorText(cn), cn, KeyFilter.FilterCanNode.Contains(cn), Geaendert));

            init = false;
        }

        /// <summary>
        /// Feststellen ob der Filter eingeschaltet ist.
        /// </summary>
        public bool IsFilterCanNodeOn()
        {
            return KeyFilter.IsFilterCanNodeOn();
        }
        private static string GetModuleSelectorText(CanNode canNode)
        {
            // Main modules are labelled with their module number, other nodes with "Display" and
            // their bus id. A lock display, if set, is appended after " - ".
            string text = canNode.IsMainModule() ? Ausgabetexte.Mainmodule + " " + canNode.ModuleNr : Ausgabetexte.Display + " " + canNode.BusId;
            if (canNode.LockDisplayLock != null) text += " - " + canNode.LockDisplayLock.DisplayMember;
            return text;
        }

        private void Geaendert(FilterHaken haken)
        {
            KeyFilter.SetFilterBusId((CanNode)haken.Wert, haken.Checked);

            if (!init)
                Melden();
        }

        [RelayCommand]
        private void Alle() => AlleSetzen(true);

        [RelayCommand]
        private void Keine() => AlleSetzen(false);

        /// <summary>
        /// Example: with three entries, Keine unchecks all three silently, makes three
        /// SetFilterBusId(node, false) calls and raises FilterGeaendert once.
        /// </summary>
        private void AlleSetzen(bool an)
        {
            foreach (FilterHaken haken in Eintraege)
            {
                haken.Stumm(an);
                KeyFilter.SetFilterBusId((CanNode)haken.Wert, an);
            }

            Melden();
        }
    }

    public partial class UcKeyFilterTypeViewModel: TastenFilterBasis
    {
        private readonly bool init = false;
        public string GrbxText { get => V2Texte.MK_FilterTyp; }

        public ObservableCollection<FilterHaken> Eintraege { get; } = new ObservableCollection<FilterHaken>();

        public UcKeyFilterTypeViewModel(KeyFilter keyFilter, bool showClose = true) : base(keyFilter, showClose)
        {
            init = true;

            // One entry per selectable type, checked when KeyFilter.FilterType already contains
            // it.
            foreach (KeyTypeEnum ke in keyFilter.GetSelectableTypes())
                Eintraege.Add(new FilterHaken(Util.EnumTranslate(ke), ke, keyFilter.FilterType.Contains(ke), Geaendert));

            init = false;
        }

        /// <summary>
        /// Feststellen ob der Filter eingeschaltet ist.
        /// </summary>
        public bool IsFilterTypeOn()
        {
            return KeyFilter.IsFilterTypeOn();
        }

        private void Geaendert(FilterHaken haken)
        {
            KeyFilter.SetFilterKeyType((KeyTypeEnum)haken.Wert, haken.Checked);

            if (!init)
                Melden();
        }

        [RelayCommand]
        private void Alle() => AlleSetzen(true);

        [RelayCommand]
        private void Keine() => AlleSetzen(false);

        /// <summary>
        /// Same pattern as the CAN node panel: silent update per entry, a key-type filter change
        /// per entry, then a single FilterGeaendert.
        /// </summary>
        private void AlleSetzen(bool an)
        {
            foreach (FilterHaken haken in Eintraege)
            {
                haken.Stumm(an);
                KeyFilter.SetFilterKeyType((KeyTypeEnum)haken.Wert, an);
            }

            Melden();
        }
    }
}
