/*
 * Builds a list of switchable filter rows from the attribute filters of a KeyFilter and writes the
 * rows' state back into those filters. Each row reports every change of its check box or selection
 * to SetAllFilter, which re-applies all rows and then calls Melden. The shared initActive flag
 * suppresses that write-back while rows are being filled or switched in bulk, so each batch of
 * changes is applied once at the end. TestSetze drives single rows by name and display text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    /// <summary>
    /// Eine einzelne Zeile des dynamischen Filters: Feldname plus Anhaken und
    /// gewaehlter Wert. Der eigentliche Filter-Wert lebt im Filter selbst; die
    /// Zeile schreibt ihn ueber die Setz-/Geaendert-Delegaten.
    /// </summary>
    public partial class ZusatzFilterZeile : ObservableObject
    {
        /// <summary>
        /// Callback run after every change to Checked or Gewaehlt; the view model passes
        /// SetAllFilter here.
        /// </summary>
        private readonly Action geaendert;

        [ObservableProperty]
        private bool _checked;

        [ObservableProperty]
        private SelectorItem _gewaehlt;

        public string Name { get; }
        public string Text { get; }
        public List<SelectorItem> Auswahl { get; }
        public Action<SelectorItem> Setzen { get; }

        public ZusatzFilterZeile(string name, string text, List<SelectorItem> auswahl,
                                 Action<SelectorItem> setzen, Action geaendert)
        {
            Name = name;
            Text = text;
            Auswahl = auswahl;
            Setzen = setzen;
            this.geaendert = geaendert;
        }

        /// <summary>
        /// An unchecked row passes null, which the setter delegates turn into filter.Clear(). A
        /// checked row whose Gewaehlt is still null also clears its filter.
        /// </summary>
        public void Anwenden() => Setzen(Checked ? Gewaehlt : null);

        /// <summary>
        /// Both generated change hooks fire only when the value actually changes, so assigning the
        /// same value again triggers no write-back.
        /// </summary>
        partial void OnCheckedChanged(bool value) => geaendert();
        partial void OnGewaehltChanged(SelectorItem value) => geaendert();
    }

    /// <summary>
    /// Dynamischer Zusatzfilter: alle Zusatzfilter-Werte als schaltbare Zeilen.
    /// Angehakte Zeilen schreiben ihre Auswahl ueber die Setz-Delegaten in den
    /// Filter; nicht angehakte setzen ihren Filter zurueck.
    /// </summary>
    public partial class UcKeyFilterAdditionalViewModel : TastenFilterBasis
    {
        /// <summary>
        /// While true, SetAllFilter returns at once. It is set only around loading and bulk
        /// changes, and reset right afterwards.
        /// </summary>
        private bool initActive;

        public List<ZusatzFilterZeile> Zeilen { get; } = new List<ZusatzFilterZeile>();

        public UcKeyFilterAdditionalViewModel(KeyFilter keyFilter, bool showClose = true) : base(keyFilter, showClose)
        {
            KeyAttributeFilters attrFilter = keyFilter.AttributeFilters;
            // The major version decides which CreditAutomode and DebitPermanent values are offered
            // as choices.
            int majorVersion = DataLoaderFactory.Instance.GetDataLoader().GetMajorVersion();

            Zeile("StartStopBehaviour", Ausgabetexte.StartStopBehaviour,
                new SelectorStartStopBehaviour().GetSelectors().ToList(), attrFilter.StartStopBehaviour);
            Zeile("Restriction", Ausgabetexte.Restrictions,
                new Selector(typeof(TastenfreigabeEnum)).GetSelectors().ToList(), attrFilter.Restriction);
            Zeile("CreditAutomode", Ausgabetexte.CreditAutomode,
                Model.Mux.MuxKey.GetAvailableCreditAutomodeValues(majorVersion).Select(
                    v => new SelectorItem(Util.EnumTranslate(v), (int)v)).ToList(),
                attrFilter.CreditAutomode);
            JaNein("StaffAllowed", Ausgabetexte.StaffAllowed, attrFilter.StaffAllowed);
            JaNein("BreakfastAllowed", Ausgabetexte.BreakfastAllowed, attrFilter.BreakfastAllowed);
            JaNein("BreakfastMode", Ausgabetexte.BreakfastMode, attrFilter.BreakfastMode);
            Zeile("DebitPermanent", Ausgabetexte.DebitPermanent,
                Model.Mux.MuxKey.GetAvailableDebitPermanentValues(majorVersion).Select(
                    v => new SelectorItem(Util.EnumTranslate(v), (int)v)).ToList(),
                attrFilter.DebitPermanent);
            JaNein("UserDisallowed", Ausgabetexte.UserDisallowed, attrFilter.UserDisallowed);
            JaNein("ManagerDisallowed", Ausgabetexte.ManagerDisallowed, attrFilter.ManagerDisallowed);
            JaNein("CleaningDisallowed", Ausgabetexte.CleaningDisallowed, attrFilter.CleaningDisallowed);
            JaNein("PredrawWaiterDisallowed", Ausgabetexte.PredrawWaiterDisallowed, attrFilter.PredrawWaiterDisallowed);
            JaNein("DebitWaiterDisallowed", Ausgabetexte.DebitWaiterDisallowed, attrFilter.DebitWaiterDisallowed);
            JaNein("SelfServiceDefaultDisallowed", Ausgabetexte.SelfServiceDefaultDisallowed, attrFilter.SelfServiceDefaultDisallowed);
            JaNein("SelfServiceNotDefaultDisallowed", Ausgabetexte.SelfServiceNotDefaultDisallowed, attrFilter.SelfServiceNotDefaultDisallowed);
        }

        /// <summary>Zeile fuer ein Enum-Auswahl-Feld.</summary>
        private void Zeile<T>(string name, string text, List<SelectorItem> auswahl, OptionalValueFilter<T> filter)
            where T : struct, Enum
        {
            // The setter converts the selected item's Id back to the enum T, so each Id in auswahl
            // must match an enum value's integer.
            ZusatzFilterZeile zeile = new ZusatzFilterZeile(name, text, auswahl, s =>
            {
                if (s == null) filter.Clear();
                else filter.Set((T)Enum.ToObject(typeof(T), s.Id));
            }, SetAllFilter);
            // Loading must not write back: setting Checked before Gewaehlt would otherwise run
            // Anwenden with a null selection and clear the very filter being read.
            initActive = true;
            if (filter.IsActive)
            {
                zeile.Checked = true;
                // If no item has the filter's current value, Gewaehlt stays null, and the next
                // write-back clears this filter.
                zeile.Gewaehlt = auswahl.FirstOrDefault(s => s.Id == Convert.ToInt32(filter.Value.Value));
            }
            initActive = false;
            Zeilen.Add(zeile);
        }

        /// <summary>Zeile fuer ein bool-Feld als Ja(1)/Nein(0).</summary>
        private void JaNein(string name, string text, OptionalValueFilter<bool> filter)
        {
            // Yes carries Id 1 and No carries Id 0. The setter stores true only for Id 1.
            SelectorItem[] items = { new SelectorItem(Ausgabetexte.Yes, 1), new SelectorItem(Ausgabetexte.No, 0) };
            ZusatzFilterZeile zeile = new ZusatzFilterZeile(name, text, new List<SelectorItem>(items), s =>
            {
                if (s == null) filter.Clear();
                else filter.Set(s.Id == 1);
            }, SetAllFilter);
            initActive = true;
            if (filter.IsActive)
            {
                zeile.Checked = true;
                // items[0] is Yes and items[1] is No.
                zeile.Gewaehlt = filter.Value == true ? items[0] : items[1];
            }
            initActive = false;
            Zeilen.Add(zeile);
        }

        [RelayCommand]
        private void Alle()
        {
            Zuruecksetzen(true);
        }

        [RelayCommand]
        private void Keine()
        {
            Zuruecksetzen(false);
        }

        /// <summary>
        /// Used by the Alle and Keine commands to check or uncheck every row. Rows checked this way
        /// without a selection still clear their filter.
        /// </summary>
        private void Zuruecksetzen(bool an)
        {
            // Changing each row one by one would run SetAllFilter once per row. Suppressing it
            // here lets the single call below apply the whole batch.
            initActive = true;
            foreach (ZusatzFilterZeile z in Zeilen)
            {
                z.Checked = an;
            }
            initActive = false;
            SetAllFilter();
        }

        /// <summary>
        /// Rewrites every filter from its row rather than only the changed one, so all filters
        /// always match all rows.
        /// </summary>
        private void SetAllFilter()
        {
            if (initActive)
            {
                return;
            }
            foreach (ZusatzFilterZeile z in Zeilen)
            {
                z.Anwenden();
            }
            // Runs only after all rows have been applied.
            Melden();
        }

        /// <summary>Testadapter: setzt eine Zeile per Name und Anzeigetext.</summary>
        public string TestSetze(string name, bool an, string text)
        {
            // Row names are the first argument of the Zeile and JaNein calls in the constructor,
            // for example "StaffAllowed".
            ZusatzFilterZeile zeile = Zeilen.FirstOrDefault(x => x.Name == name);
            if (zeile == null)
            {
                return $"Zeile unbekannt, gültig: {string.Join(", ", Zeilen.Select(x => x.Name))}";
            }
            // Empty or null text means the selection is left as it is; other text must match an
            // item's display text exactly.
            SelectorItem wert = string.IsNullOrEmpty(text) ? null : zeile.Auswahl.FirstOrDefault(s => s.Text == text);
            if (!string.IsNullOrEmpty(text) && wert == null)
            {
                return $"Wert unbekannt, gültig: {string.Join(", ", zeile.Auswahl.Select(s => s.Text))}";
            }
            // Checked is set before Gewaehlt, and each assignment applies the filters. Checking a
            // row with no selection yet therefore first clears its filter, and the new value is
            // then written by the second assignment.
            zeile.Checked = an;
            if (wert != null)
            {
                zeile.Gewaehlt = wert;
            }
            return "ok";
        }
    }
}
