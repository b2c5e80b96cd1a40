/*
 * Modal Avalonia dialog that edits one TemplateDispencerData row; ZeigeAsync creates it, shows the
 * window and reports whether it was saved. Edits go into a clone, and for an existing row a second
 * copy reloaded from the reservoir serves as the comparison. Every checkbox, combo or text change
 * runs Pruefen, which copies all control values into the clone through UpdateData and enables Save
 * and Cancel only when the clone differs from that comparison. Speichern writes the clone back,
 * inserting a new row or updating an existing one by its DBKey. An int.MinValue id means the
 * valve, flow counter, empty indicator or tap pool is not used.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Template;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    /// <summary>
    /// Bearbeitung der Stammdaten einer TemplateDispencer-Vorlage.
    /// </summary>
    public sealed partial class UcTemplateDispencerData
    {
        /// <summary>
        /// Decides between InsertWithSelfReferences and Update in Speichern.
        /// </summary>
        private readonly bool neu;
        private readonly TemplateDispencerData vergleich;
        private readonly TemplateDispencerData clone;
        /// <summary>
        /// Set only by Speichern; ZeigeAsync returns it after the window has been shown.
        /// </summary>
        private bool gespeichert;
        private readonly TemplateDispencerDataCtl ctl;

        /// <summary>
        /// Nur für die Automatik: wird einmalig aufgerufen, sobald der Dialog geöffnet ist.
        /// </summary>
        public static Func<UcTemplateDispencerData, Task>? Automatik { get; set; }
        /// <summary>
        /// Both buttons are assigned from VorlagenPopup.Bauen in the constructor and are null
        /// before that call.
        /// </summary>
        public Button BtnSave, BtnCancel;

        public Window Fenster { get; }
        public TextBox EdtDescription { get; }
        public CheckBox ChkUseValve { get; }
        public CheckBox ChkUseFlowCounter { get; }
        public CheckBox ChkUseEmptyIndicator { get; }
        public CheckBox ChkUseTapPool { get; }
        public ComboBox CmbxValveType { get; }
        public ComboBox CmbxTapLayoutTypeEnum { get; }
        public ComboBox CmbxMixPartner { get; }
        public ComboBox CmbxFlowCounterTyp { get; }
        public ComboBox CmbxEmptyIndicatorTyp { get; }
        public ComboBox CmbxEmptyIndicatorModus { get; }
        /// <summary>
        /// Automatik is read and cleared before the window opens, so the hook runs for this dialog
        /// only and not for later ones. It is attached to Opened alongside the focus handler.
        /// </summary>
        public static async Task<bool> ZeigeAsync(TemplateDispencer vorlage,
            TemplateDispencerData d, bool neu)
        {
            var dlg = new UcTemplateDispencerData(vorlage, d, neu);
            if (Automatik != null)
            {
                var a = Automatik;
                Automatik = null;
                dlg.Fenster.Opened += (_, _) => a(dlg);
            }
            // The result is read after this await and is true only if Speichern ran on this
            // dialog.
            await ImportTabelle.ZeigenAsync(dlg.Fenster);
            return dlg.gespeichert;
        }

        private UcTemplateDispencerData(TemplateDispencer vorlage, TemplateDispencerData d, bool neu)
        {
            this.neu = neu;
            ctl = ObsaTraConfig.Instance.TemplateDispencerDataCtl;
            // For a new row vergleich stays null, so the row always counts as changed; an existing
            // row is reloaded from the reservoir and edited in a clone.
            if (neu)
            {
                clone = TemplateDispencerData.Clone(d);
            }
            else
            {
                // The passed row is not edited directly. The stored state is fetched again by
                // DBKey and cloned, so the comparison copy and the working copy both start from
                // the reservoir.
                vergleich = ctl.GetReservoir().GetSmartProduct(d.DBKey, true);
                clone = TemplateDispencerData.Clone(vergleich);
            }

            // Two columns, 150 px for labels and auto-sized for editors, and eleven fixed 26 px
            // rows, one for each of the rows 0 to 10 placed below.
            var k = new LayoutKontext
            {
                Dialog = this,
                tlp = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("150,Auto"),
                    RowDefinitions = new RowDefinitions("26,26,26,26,26,26,26,26,26,26,26"),
                    Margin = new Thickness(3, 2, 0, 0)
                },
                lblValveTyp = NeuerText(Ausgabetexte.ValveType),
                lblTapLayout = NeuerText(Ausgabetexte.Typ),
                lblMixPartner = NeuerText(Ausgabetexte.MixPartner),
                lblFcTyp = NeuerText(Ausgabetexte.Typ),
                lblEiTyp = NeuerText(Ausgabetexte.Typ),
                lblEiModus = NeuerText(Ausgabetexte.Mode),
            };

            EdtDescription = new TextBox { Width = 250, Text = clone.Description, Classes = { "taltanor" }, HorizontalAlignment = HorizontalAlignment.Left };
            // A checkbox starts checked when the matching id is not the int.MinValue sentinel.
            ChkUseValve = new CheckBox { Content = Ausgabetexte.Valve, IsChecked = clone.ValveId != int.MinValue };
            ChkUseFlowCounter = new CheckBox { Content = Ausgabetexte.FlowCounter, IsChecked = clone.FlowCounterId != int.MinValue };
            ChkUseEmptyIndicator = new CheckBox { Content = Ausgabetexte.EmptyIndicator, IsChecked = clone.EmptyIndicatorId != int.MinValue };
            ChkUseTapPool = new CheckBox { Content = Ausgabetexte.TapPool, IsChecked = clone.TapPoolId != int.MinValue };

            CmbxValveType = NeueComboBox();
            CmbxValveType.ItemsSource = new Selector(typeof(ValveTypeEnum)).GetSelectors();
            // Waehle selects by numeric enum value; a value without a matching SelectorItem leaves
            // the combo empty.
            Waehle(CmbxValveType, (int)clone.ValveTypeEnum);
            CmbxTapLayoutTypeEnum = NeueComboBox();
            CmbxTapLayoutTypeEnum.ItemsSource = new Selector(typeof(TapLayoutTypeEnum)).GetSelectors();
            Waehle(CmbxTapLayoutTypeEnum, (int)clone.TapLayoutTypeEnum);
            // Mix partners are the other rows of the same template.
            CmbxMixPartner = NeueComboBox("Description");
            // The edited row is excluded by Id so that it cannot be its own mix partner.
            var partner = ctl.GetReservoir().GetSmartProducts().Where(x => x.TemplateDispencerId == vorlage.Id && x.Id != clone.Id).ToList();
            CmbxMixPartner.ItemsSource = partner;
            // No partner is selected when ValveMixPartnerId matches none of these rows, for
            // example when it is int.MinValue.
            CmbxMixPartner.SelectedItem = partner.FirstOrDefault(x => x.Id == clone.ValveMixPartnerId);
            CmbxFlowCounterTyp = NeueComboBox("Name");
            var zaehler = ObsaTra.DataManager.DataLoaderFactory.Instance.GetDataLoader().GetFlowCounterTemplateCtl().GetReservoir().GetSmartProducts();
            CmbxFlowCounterTyp.ItemsSource = zaehler;
            // Also matched by Id; an unmatched FlowCounterTemplateID leaves the combo empty.
            CmbxFlowCounterTyp.SelectedItem = zaehler.FirstOrDefault(x => x.Id == clone.FlowCounterTemplateID);
            CmbxEmptyIndicatorTyp = NeueComboBox();
            CmbxEmptyIndicatorTyp.ItemsSource = new Selector(typeof(EmptyIndicatorType)).GetSelectors();
            Waehle(CmbxEmptyIndicatorTyp, (int)clone.EmptyIndicatorType);
            CmbxEmptyIndicatorModus = NeueComboBox();
            CmbxEmptyIndicatorModus.ItemsSource = new Selector(typeof(EmptyIndicatorMode)).GetSelectors();
            Waehle(CmbxEmptyIndicatorModus, (int)clone.EmptyIndicatorMode);

            k.Platziere(NeuerText(Ausgabetexte.Description), 0, 0);
            k.Platziere(EdtDescription, 1, 0);
            // Checkboxes span both columns, and each is followed by the label and combo rows that
            // depend on it.
            k.Platziere(ChkUseValve, 0, 1, 2);
            k.Platziere(k.lblValveTyp, 0, 2);
            k.Platziere(CmbxValveType, 1, 2);
            k.Platziere(k.lblTapLayout, 0, 3);
            k.Platziere(CmbxTapLayoutTypeEnum, 1, 3);
            k.Platziere(k.lblMixPartner, 0, 4);
            k.Platziere(CmbxMixPartner, 1, 4);
            k.Platziere(ChkUseFlowCounter, 0, 5, 2);
            k.Platziere(k.lblFcTyp, 0, 6);
            k.Platziere(CmbxFlowCounterTyp, 1, 6);
            k.Platziere(ChkUseEmptyIndicator, 0, 7, 2);
            k.Platziere(k.lblEiTyp, 0, 8);
            k.Platziere(CmbxEmptyIndicatorTyp, 1, 8);
            k.Platziere(k.lblEiModus, 0, 9);
            k.Platziere(CmbxEmptyIndicatorModus, 1, 9);
            k.Platziere(ChkUseTapPool, 0, 10, 2);

            (Fenster, BtnSave, BtnCancel) = VorlagenPopup.Bauen(k.tlp, 420, 290);
            // Hides the dependent rows to match the initial checkbox states.
            k.SichtbarkeitAktualisieren();
            // For a new row the comparison copy is null, so both buttons start enabled. For an
            // existing row they start disabled unless UpdateData turns the clone into something
            // unequal.
            Pruefen();

            // Handlers are attached only after all initial values are set, so the SelectedItem
            // assignments above cannot trigger Pruefen before the buttons exist.
            foreach (var c in new[] { ChkUseValve, ChkUseFlowCounter, ChkUseEmptyIndicator, ChkUseTapPool })
                c.IsCheckedChanged += k.CheckGeaendert;
            foreach (var c in new[] { CmbxValveType, CmbxTapLayoutTypeEnum, CmbxMixPartner, CmbxFlowCounterTyp, CmbxEmptyIndicatorTyp, CmbxEmptyIndicatorModus })
                c.SelectionChanged += CmbxAuswahlGeaendert;
            EdtDescription.TextChanged += EdtTextGeaendert;
            BtnSave.Click += BtnSaveClick;
            BtnCancel.Click += BtnCancelClick;
            Fenster.Opened += FensterGeoeffnet;
        }

        /// <summary>
        /// Wählt den Eintrag mit der angegebenen Id aus (Vergleich nach Id).
        /// </summary>
        private static void Waehle(ComboBox c, int id) =>
            c.SelectedItem = c.Items.OfType<SelectorItem>().FirstOrDefault(s => s.Id == id);

        /// <summary>
        /// Returns the Id of the selected SelectorItem, or alt when nothing is selected; callers
        /// pass int.MinValue and cast the result to an enum.
        /// </summary>
        private static int Wert(ComboBox c, int alt) =>
            c.SelectedItem is SelectorItem s ? s.Id : alt;

        /// <summary>
        /// Überträgt die Eingaben in den Clone, inklusive Ventil-, Wasserzähler-,
        /// Leermelder- und TapPool-Zuordnung.
        /// </summary>
        private void UpdateData()
        {
            // Every field is rewritten from the controls on each call, so the method can run after
            // any single change.
            clone.Description = EdtDescription.Text;

            bool valve = ChkUseValve.IsChecked == true;
            bool tapPool = ChkUseTapPool.IsChecked == true;
            if (valve)
            {
                // A used valve, flow counter, empty indicator or tap pool is marked by storing the
                // row's own Id.
                clone.ValveId = clone.Id;
                clone.ValveTypeEnum = (ValveTypeEnum)Wert(CmbxValveType, int.MinValue);
                clone.ValveMixPartnerId = (CmbxMixPartner.SelectedItem as TemplateDispencerData)?.Id ?? int.MinValue;
            }
            else
            {
                // Only the id is reset here; ValveTypeEnum and ValveMixPartnerId keep their last
                // values, unlike the empty indicator branch below.
                clone.ValveId = int.MinValue;
            }
            // Computed from both checkboxes and the combo whether or not the valve is used.
            clone.TapLayoutTypeEnum = MuxTemplateDispencerData.ResolveTapLayoutType(valve, tapPool,
                (TapLayoutTypeEnum)Wert(CmbxTapLayoutTypeEnum, int.MinValue));

            if (ChkUseFlowCounter.IsChecked == true)
            {
                clone.FlowCounterId = clone.Id;

                // If the flow counter is checked but no template is selected, the previous
                // FlowCounterTemplateID is kept.
                if (CmbxFlowCounterTyp.SelectedItem is FlowCounterTemplate fct)
                    clone.FlowCounterTemplateID = fct.Id;
            }
            else
            {
                clone.FlowCounterId = int.MinValue;
                clone.FlowCounterTemplateID = int.MinValue;
            }

            if (ChkUseEmptyIndicator.IsChecked == true)
            {
                clone.EmptyIndicatorId = clone.Id;
                clone.EmptyIndicatorType = (EmptyIndicatorType)Wert(CmbxEmptyIndicatorTyp, int.MinValue);
                clone.EmptyIndicatorMode = (EmptyIndicatorMode)Wert(CmbxEmptyIndicatorModus, int.MinValue);
            }
            else
            {
                clone.EmptyIndicatorId = int.MinValue;
                // Type and mode go back to their enum defaults when the empty indicator is off.
                clone.EmptyIndicatorType = default;
                clone.EmptyIndicatorMode = default;
            }

            clone.TapPoolId = tapPool ? clone.Id : int.MinValue;
        }

        /// <summary>
        /// This check has a side effect: it writes the controls into the clone before comparing, so
        /// the clone is current after every check.
        /// </summary>
        private bool Geaendert()
        {
            UpdateData();
            return !clone.Equals(vergleich);
        }

        /// <summary>
        /// Save and Cancel are enabled only while Geaendert reports a difference.
        /// </summary>
        private void Pruefen()
        {
            var ok = Geaendert();
            BtnSave.IsEnabled = ok;
            BtnCancel.IsEnabled = ok;
        }

        private void CmbxAuswahlGeaendert(object? a, SelectionChangedEventArgs b) => Pruefen();
        private void EdtTextGeaendert(object? a, TextChangedEventArgs b) => Pruefen();

        /// <summary>
        /// Public so that the Automatik hook can save without a click. UpdateData runs again so the
        /// latest control values are written.
        /// </summary>
        public void Speichern()
        {
            UpdateData();
            if (neu)
            {
                // A new row is inserted together with the four checkbox states.
                ctl.InsertWithSelfReferences(clone,
                    ChkUseValve.IsChecked == true,
                    ChkUseFlowCounter.IsChecked == true,
                    ChkUseEmptyIndicator.IsChecked == true,
                    ChkUseTapPool.IsChecked == true);
            }
            else
            {
                ctl.Update(clone, clone.DBKey);
            }
            // Set before the window closes, so ZeigeAsync returns true.
            gespeichert = true;
            Fenster.Close();
        }

        private void BtnSaveClick(object? a, Avalonia.Interactivity.RoutedEventArgs b) => Speichern();
        /// <summary>
        /// An async void event handler; it passes the result of Geaendert, which also refreshes the
        /// clone.
        /// </summary>
        private async void BtnCancelClick(object? a, Avalonia.Interactivity.RoutedEventArgs b) =>
            await VorlagenPopup.AbbrechenAsync(Fenster, Geaendert());

        /// <summary>
        /// Zustand der Eingaben als Text, für die Automatik.
        /// </summary>
        public string TestZustand() =>
            $"'{EdtDescription.Text}' V={ChkUseValve.IsChecked} " +
            $"({(CmbxValveType.SelectedItem as SelectorItem)?.Text}/{(CmbxTapLayoutTypeEnum.SelectedItem as SelectorItem)?.Text}/MP '{(CmbxMixPartner.SelectedItem as TemplateDispencerData)?.Description}' von {CmbxMixPartner.ItemCount}) " +
            $"FC={ChkUseFlowCounter.IsChecked} '{(CmbxFlowCounterTyp.SelectedItem as FlowCounterTemplate)?.Name}' " +
            $"LM={ChkUseEmptyIndicator.IsChecked} ({(CmbxEmptyIndicatorTyp.SelectedItem as SelectorItem)?.Text}/{(CmbxEmptyIndicatorModus.SelectedItem as SelectorItem)?.Text}) " +
            $"TP={ChkUseTapPool.IsChecked} " +
            $"Speichern aktiv={BtnSave.IsEnabled}";

        /// <summary>
        /// Shared combo factory. anzeige is the property path shown for each item: Text for
        /// SelectorItem lists, Description for mix partners and Name for flow counter templates.
        /// </summary>
        internal static ComboBox NeueComboBox(string anzeige = "Text") => new()
        {
            Width = 121,
            Height = 21,
            MinHeight = 0,
            Classes = { "taltanor" },
            DisplayMemberBinding = new Avalonia.Data.Binding(anzeige),
        };

        internal static TextBlock NeuerText(string text) => new() { Text = text };

        /// <summary>
        /// Moves the keyboard focus into the description field once the window is open.
        /// </summary>
        private void FensterGeoeffnet(object? a, EventArgs b) => EdtDescription.Focus();

        /// <summary>
        /// Holds the grid, the labels whose visibility follows the checkboxes, and a back reference
        /// to the dialog for its controls.
        /// </summary>
        private sealed class LayoutKontext
        {
            public Grid tlp = null!;
            public TextBlock lblValveTyp = null!, lblTapLayout = null!, lblMixPartner = null!,
                lblFcTyp = null!, lblEiTyp = null!, lblEiModus = null!;
            public UcTemplateDispencerData Dialog = null!;

            /// <summary>
            /// s is the column and z the row; span lets a checkbox cover both columns.
            /// </summary>
            internal void Platziere(Control c, int s, int z, int span = 1)
            {
                Grid.SetColumn(c, s);
                Grid.SetRow(c, z);
                Grid.SetColumnSpan(c, span);
                c.Margin = new Thickness(3, 0);
                c.VerticalAlignment = VerticalAlignment.Center;
                tlp.Children.Add(c);
            }

            /// <summary>
            /// Tap layout and mix partner rows show only when the valve is used, and the tap pool
            /// has no dependent row. Because the rows have fixed heights, hidden controls leave
            /// their 26 px rows empty instead of collapsing the grid.
            /// </summary>
            internal void SichtbarkeitAktualisieren()
            {
                bool valve = (Dialog.ChkUseValve.IsChecked) == true;
                bool fc = (Dialog.ChkUseFlowCounter.IsChecked) == true;
                bool ei = (Dialog.ChkUseEmptyIndicator.IsChecked) == true;
                lblValveTyp.IsVisible = Dialog.CmbxValveType.IsVisible = valve;
                lblTapLayout.IsVisible = Dialog.CmbxTapLayoutTypeEnum.IsVisible = lblMixPartner.IsVisible = Dialog.CmbxMixPartner.IsVisible = valve;
                lblFcTyp.IsVisible = Dialog.CmbxFlowCounterTyp.IsVisible = fc;
                lblEiTyp.IsVisible = Dialog.CmbxEmptyIndicatorTyp.IsVisible = Dialog.CmbxEmptyIndicatorModus.IsVisible = lblEiModus.IsVisible = ei;
            }

            /// <summary>
            /// A checkbox change needs both steps: the dependent rows are shown or hidden, then the
            /// clone is refreshed and the buttons are re-evaluated.
            /// </summary>
            internal void CheckGeaendert(object? a, Avalonia.Interactivity.RoutedEventArgs b)
            {
                SichtbarkeitAktualisieren();
                Dialog.Pruefen();
            }
        }
    }
}
