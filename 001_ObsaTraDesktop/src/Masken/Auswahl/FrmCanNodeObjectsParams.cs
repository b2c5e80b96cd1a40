/*
 * Shows a window that lists a circuit board's CAN node objects as rows, each with a checkbox, a
 * text box or dropdown for the value, and labels for index, subindex and range. A row that is not
 * checked carries the value -1. The constructor builds the window and calls LoadData, which adds
 * rows for InitCanNodeObjects first and then for any GetAdditionalCanNodeObjects whose index and
 * subindex are not already shown. Each row edits a clone held in myCanNodeObjects, and Speichern
 * passes every held object to AlterOrDeleteCanNodeObject. ZeigeAsync creates the form, may show an
 * info message, runs the one-shot test hook, waits for the window and returns whether Speichern
 * ran.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

using System.Linq;
using ObsaTra.DataManager;

namespace ObsaTra.Desktop.Masken.Auswahl;

public sealed class FrmCanNodeObjectsParams
{
    /// <summary>
    /// Page name passed to Tastatur.WikiOeffnen when the wiki shortcut is pressed in this window.
    /// </summary>
    private const string WikiPage = "Administration - CanNodeObjcts";

    private readonly CircuitBoard circuitBoard;
    /// <summary>
    /// When this is null, LoadData adds no rows, so Speichern's loop has nothing to pass to it.
    /// </summary>
    private readonly CanNodeObjectCtl? canNodeObjectCtl;
    private readonly CanNodeObjectInitHelper canNodeObjectInitHelper;
    /// <summary>
    /// Text box entries are converted through this range; its lower bound -1 is also the value the
    /// checkbox handler writes for a disabled row.
    /// </summary>
    private readonly RangeValue rangeCanNodeObjectsParams;
    /// <summary>
    /// One entry per row, in row order; these clones, not the loaded objects, are what Speichern
    /// hands on.
    /// </summary>
    private readonly List<CanNodeObject> myCanNodeObjects;
    private readonly Grid tableLayoutPanel1;
    /// <summary>
    /// Incremented once per row before its controls are built, so all controls of a row get the
    /// same name suffix, e.g. nmParam3, chkParam3 and lblParam3.
    /// </summary>
    private int countObjects;
    /// <summary>
    /// Set only by Speichern; closing by button, shortcut or the test hook leaves it false.
    /// </summary>
    private bool ok;
    /// <summary>
    /// Per-row record of label text, checkbox and value control, used only by the Test methods
    /// below; the list index is the row number.
    /// </summary>
    private readonly List<(string text, CheckBox haken, Control wert)> zeilen;

    // Hook für den Systemtest: füllt das geöffnete Fenster automatisch aus.
    public static Func<FrmCanNodeObjectsParams,Task>? Automatik { get; set; }

    // Zugriff auf das erzeugte Fenster (für den Automatik-Hook)
    public Window Fenster { get; }

    private FrmCanNodeObjectsParams(CircuitBoard circuitBoard)
    {
        canNodeObjectInitHelper = new CanNodeObjectInitHelper();
        rangeCanNodeObjectsParams = new RangeValue(new ObsaTra.Model.Range(-1, int.MaxValue));
        myCanNodeObjects = new List<CanNodeObject>();
        // Seven columns: text, checkbox, value control, hex index, subindex, min and max.
        tableLayoutPanel1 = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto"), Margin = new Avalonia.Thickness(0) };
        zeilen = new List<(string text, CheckBox haken, Control wert)>();

        {
        this.circuitBoard = circuitBoard;
        canNodeObjectCtl = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeObjectCtl();

        Fenster = ImportTabelle.Fenster("ObsaTraConfigurator - Administration", 903, 575, true);
        Fenster.Background = new SolidColorBrush(Color.Parse("#E1E1E1"));

        Button btnAdd = Knopf(Ausgabetexte.Add, "Add_On_32px", 110, 38);
        btnAdd.Click += async ( _, _) => await BtnAddAsync();
        Button btnSave = Knopf(Ausgabetexte.Save, "Save_On_32px", 110, 38);
        btnSave.Click += (_, _) => Speichern();
        Button btnCancel = Knopf(Ausgabetexte.Cancel, "Cancel_On_32px", 114, 36);
        btnCancel.Click += (_, _) => Fenster.Close();

        Grid gridContent = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
        ScrollViewer scrollViewer1 = new ScrollViewer { Content = tableLayoutPanel1, Margin = new Avalonia.Thickness(0, 0, 12, 0), HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto };
        gridContent.Children.Add(scrollViewer1);

        btnAdd.HorizontalAlignment = HorizontalAlignment.Right;
        btnAdd.Margin = new Avalonia.Thickness(0, 6, 3, 6);
        Grid.SetRow(btnAdd, 1);
        gridContent.Children.Add(btnAdd);

        Border btnPanel = new Border { Height = 52, Background = new SolidColorBrush(Color.Parse("#C5C5C5")) };
        Grid btnGrid = new Grid();
        btnSave.HorizontalAlignment = HorizontalAlignment.Left;
        btnSave.Margin = new Avalonia.Thickness(3, 7, 0, 0);
        btnSave.VerticalAlignment = VerticalAlignment.Top;
        btnCancel.HorizontalAlignment = HorizontalAlignment.Right;
        btnCancel.Margin = new Avalonia.Thickness(0, 7, 3, 0);
        btnCancel.VerticalAlignment = VerticalAlignment.Top;
        btnGrid.Children.Add(btnSave);
        btnGrid.Children.Add(btnCancel);
        btnPanel.Child = btnGrid;

        DockPanel dock = new DockPanel();
        // The button bar is docked first, so gridContent, as the last child, fills the remaining
        // space.
        DockPanel.SetDock(btnPanel, Dock.Bottom);
        dock.Children.Add(btnPanel);
        dock.Children.Add(gridContent);

        Fenster.Content = new UserControl { Classes = { "maske" }, Content = dock };

        // The cancel shortcut closes without saving, so ZeigeAsync returns false; the wiki
        // shortcut opens WikiPage for the control that has focus.
        Fenster.KeyDown += (_, e) => {
            if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) {
                e.Handled = true;
                Fenster.Close();
                return;
            }
            if (Tastenkuerzel.Passt(e, TastenAktion.Wiki)) {
                e.Handled = true;
                Tastatur.WikiOeffnen(WikiPage, Tastatur.AktivesSteuerelement(dock, Fenster));
            }
        };
        }

        // Runs last because rows are added to tableLayoutPanel1, which must already exist.
        LoadData();
    }

    /// <summary>
    /// Builds a fixed-size button with a 32x32 image in the left column and the text centred in the
    /// rest.
    /// </summary>
    private static Button Knopf(string text, string bild, double breite, double hoehe) {
        Button btn = new Button { Width = breite, Height = hoehe, Padding = new Avalonia.Thickness(4, 0), Background = new SolidColorBrush(Color.FromRgb(227, 227, 227)), HorizontalContentAlignment = HorizontalAlignment.Stretch };
        Grid grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        grid.Children.Add(new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole(bild) });
        grid.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, [Grid.ColumnProperty] = 1 });
        btn.Content = grid;
        return btn;
    }

    /// <summary>Öffnet den Dialog und liefert, ob gespeichert wurde.</summary>
    public static async Task<bool> ZeigeAsync(CircuitBoard circuitBoard) {
        FrmCanNodeObjectsParams mskCanNodeObjectsParams = new FrmCanNodeObjectsParams(circuitBoard);
        // The info message appears before the window opens, and only if the board has manually
        // added objects.
        if (mskCanNodeObjectsParams.canNodeObjectCtl != null &&
            mskCanNodeObjectsParams.canNodeObjectCtl.GetManualCanNodeObjects(circuitBoard).Count > 0)
        {
            await Dialog.ZeigeAsync(Ausgabetexte.AdditionalCanNodeObjectsFound, Ausgabetexte.Info, DialogKnoepfe.Ok);
        }
        // Systemtest-Automatik: füllt das Fenster aus und schließt es.
        var _auto = Automatik; Automatik = null;
        // Automatik was read and cleared on the line above, so a hook serves exactly one dialog;
        // it runs once the window has opened and closes the window if the hook left it visible.
        if (_auto != null) {
            mskCanNodeObjectsParams.Fenster.Opened += async (_, _) => { await _auto(mskCanNodeObjectsParams); if (mskCanNodeObjectsParams.Fenster.IsVisible) mskCanNodeObjectsParams.Fenster.Close(); };
        }
        await ImportTabelle.ZeigenAsync(mskCanNodeObjectsParams.Fenster);
        return mskCanNodeObjectsParams.ok;
    }

    /// <summary>Lädt die vorhandenen Can-Objekte.</summary>
    private void LoadData() {
        if (canNodeObjectCtl == null) {
            return;
        }

        AddCanNodeObjects();
        AddAdditionalCanNodeObjects();
    }

    private void AddCanNodeObjects() {
        foreach (CanNodeObject canNodeObject in canNodeObjectCtl!.InitCanNodeObjects(circuitBoard)) {
            // For these two indices the loaded object does not get a row of its own; a dropdown
            // row is built from the list CrtCanNodeObjects creates instead.
            if (canNodeObject.ObjectIndex == (int)ObjectIndexEnum.FUNCTION_CO2_PRESSURE_SHOCK_CLEANING) {
                List<CanNodeObject> canNodeObjects = canNodeObjectInitHelper.CrtCanNodeObjects(circuitBoard.CanNode, ObjectIndexEnum.FUNCTION_CO2_PRESSURE_SHOCK_CLEANING, 1);
                // GetAktuellEingestellterWert picks the current setting out of that list; when it
                // returns null the dropdown row starts unchecked.
                AddCanNodeObjectParam_DropDown(canNodeObjects, canNodeObjectCtl.GetAktuellEingestellterWert(canNodeObjects), Ausgabetexte.Co2SurgeCleaningFunction);
            }
            else if (canNodeObject.ObjectIndex == (int)ObjectIndexEnum.FUNCTION_LYE_CLEANING) {
                List<CanNodeObject> canNodeObjects = canNodeObjectInitHelper.CrtCanNodeObjects(circuitBoard.CanNode, ObjectIndexEnum.FUNCTION_LYE_CLEANING, 2);
                AddCanNodeObjectParam_DropDown(canNodeObjects, canNodeObjectCtl.GetAktuellEingestellterWert(canNodeObjects), Ausgabetexte.LyeCleaningFunction);
            }
            else {
                AddCanNodeObjectParam(canNodeObject);
            }
        }
    }

    private void AddAdditionalCanNodeObjects() {
        foreach (CanNodeObject canNodeObject in canNodeObjectCtl!.GetAdditionalCanNodeObjects(circuitBoard)) {
            // Two filters: Contains uses CanNodeObject's equality, and the index check also skips
            // an object whose ObjectIndexHex and SubIndex already have a row.
            if (!myCanNodeObjects.Contains(canNodeObject)) {
                if (!CheckContainsObjectIndex(canNodeObject.ObjectIndexHex, canNodeObject.SubIndex)) {
                    AddCanNodeObjectParam(canNodeObject);
                }
            }
        }
    }

    private bool CheckContainsObjectIndex(string objectIndexHex, int subIndex) {
        // string.Equals is ordinal and case-sensitive, so "2a00" and "2A00" count as different
        // indices.
        return myCanNodeObjects.Any(x => x.ObjectIndexHex.Equals(objectIndexHex) && x.SubIndex.Equals(subIndex));
    }

    private void AddCanNodeObjectParam(CanNodeObject canNodeObject) {
        // A clone of the stored object is edited, so a cancelled dialog leaves the stored value.
        canNodeObject = CanNodeObject.Clone(canNodeObject);
        countObjects++;
        myCanNodeObjects.Add(canNodeObject);
        TextBox nmParam = new TextBox { Width = 94, Height = 20, MinHeight = 0, Padding = new Avalonia.Thickness(2, 1), FontSize = Schema.Farbschemata.HauptGroesse, Margin = new Avalonia.Thickness(3), Name = "nmParam" + countObjects };
        nmParam.Classes.Add("taltanor");
        // A value of -1 is shown as the text "-1" and leaves the box disabled.
        nmParam.Text = canNodeObject.Value.ToString();
        nmParam.IsEnabled = (canNodeObject.Value != -1);
        // Each text change writes into the clone right away; Speichern reads Value and never the
        // text.
        nmParam.TextChanged += (_, _) => { canNodeObject.Value = rangeCanNodeObjectsParams.SetValue(nmParam.Text); };

        CheckBox chkParam = Haken(nmParam, canNodeObject, null);
        // When Value is not -1, this change fires the handler from Haken, which reads the text
        // into Value again; for -1 the checkbox stays false, no event fires, and the disabling
        // above remains.
        chkParam.IsChecked = (canNodeObject.Value != -1);

        Zeile(canNodeObject.Comment, chkParam, nmParam, canNodeObject.ObjectIndexHex, canNodeObject.SubIndex.ToString(), canNodeObject.MinValue, canNodeObject.MaxValue);
    }

    private void AddCanNodeObjectParam_DropDown(List<CanNodeObject> canNodeObjects, CanNodeObject? canNodeObjectSelected, string text) {
        countObjects++;
        // A clone of the current setting, or without one of the first option, is held, so changing the dropdown
        // never writes into an item shown in the list; the list items themselves stay unchanged.
        CanNodeObject referenz = CanNodeObject.Clone(canNodeObjectSelected ?? canNodeObjects[0]);
        // Starts out with the selected option's value, or the first option's when nothing is
        // selected.
        myCanNodeObjects.Add(referenz);

        ComboBox drp = new ComboBox { ItemsSource = canNodeObjects, MinWidth = 199, Height = 21, MinHeight = 0, FontSize = Schema.Farbschemata.HauptGroesse, Margin = new Avalonia.Thickness(3), HorizontalAlignment = HorizontalAlignment.Stretch, Name = "drpValue" + countObjects,
            ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<CanNodeObject>((o, _) => new TextBlock { Text = o?.Comment }, false) };
        CheckBox chkParam = Haken(drp, referenz, drp);

        drp.SelectedItem = canNodeObjectSelected;
        // This branch applies when no current setting was found: the first option is shown but the
        // row is off.
        if (drp.SelectedItem == null) {
            drp.SelectedIndex = 0;
            chkParam.IsChecked = false;
            drp.IsEnabled = false;
            // The reference keeps the first option's fields but is marked off by -1.
            referenz.Value = -1;
        }
        else {
            // Setting true fires the Haken handler, which enables the dropdown and copies the
            // selected option's value into referenz.
            chkParam.IsChecked = true;
            drp.IsEnabled = true;
        }

        // Subscribed after the initial selection, so setting it above does not run
        // UpdateDrpReference.
        drp.SelectionChanged += (_, _) => {
            UpdateDrpReference(drp, referenz);
        };

        // Index and subindex come from the first option; min and max are null, so columns 5 and 6
        // stay empty.
        Zeile(text, chkParam, drp, canNodeObjects[0].ObjectIndexHex, canNodeObjects[0].SubIndex.ToString(), null, null);
    }

    private static void UpdateDrpReference(ComboBox drp, CanNodeObject referenz) {
        // A disabled dropdown writes nothing, so a selection made while unchecked cannot overwrite
        // -1; re-checking calls this again through Haken and takes over the current selection.
        if (drp.SelectedItem is CanNodeObject selected && drp.IsEnabled) {
            referenz.Value = selected.Value;
        }
    }

    /// <summary>
    /// The handler writes -1 when unchecked, re-reads the text when a text row is checked, and
    /// copies the selected option's value for a dropdown row; e.g. unchecking a row showing "25"
    /// stores -1 but keeps "25" in the box, so re-checking restores 25.
    /// </summary>
    private CheckBox Haken(Control wert , CanNodeObject objekt, ComboBox? drp) {
        CheckBox chk = new CheckBox { Name = "chkParam" + countObjects, Margin = new Avalonia.Thickness(3, 0), VerticalAlignment = VerticalAlignment.Center, MinHeight = 0 };

        chk.IsCheckedChanged += (_, _) => {
            wert.IsEnabled = (chk.IsChecked == true);
            if (!wert.IsEnabled) {
                objekt.Value = -1;
            }
            else {
                if (wert is TextBox textBox) {
                    objekt.Value = rangeCanNodeObjectsParams.SetValue(textBox.Text);
                }
            }
            // Text rows pass null here; only dropdown rows need their value refreshed.
            if (drp != null)
            {
                UpdateDrpReference(drp, objekt);
            }
        };

        return chk;
    }

     private void Zeile(string text, CheckBox haken, Control wert, string hex, string sub, string? min, string? max)
    {
        // Each call appends one auto-height row and places the controls in it, so the row index is
        // the new row count minus one.
        tableLayoutPanel1.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        int row = tableLayoutPanel1.RowDefinitions.Count - 1;

        void Setze(Control c, int spalte) { Grid.SetRow(c, row); Grid.SetColumn(c, spalte); tableLayoutPanel1.Children.Add(c); }

        TextBlock Lbl(string? t, string name) => new TextBlock { Text = t ?? "", Name = name + countObjects, Margin = new Avalonia.Thickness(3, 0), VerticalAlignment = VerticalAlignment.Center };

        Setze(Lbl(text, "lblParamText"), 0);
        Setze(haken, 1);
        Setze(wert, 2);
        Setze(Lbl(hex, "lblParam"), 3);
        Setze(Lbl(sub, "lblSubIndex"), 4);
        // Dropdown rows pass null here, which leaves the min and max columns empty.
        if (min != null)
        {
            Setze(Lbl(min, "lblMinValue"), 5);
            Setze(Lbl(max, "lblMaxValue"), 6);
        }
        // Recorded so TestZustand, TestHaken and TestWert can reach the controls by row number.
        zeilen.Add((text, haken, wert));
    }

    public void Speichern()
    {
        // Every held object is passed, including unchanged ones and unchecked ones carrying -1.
        foreach (CanNodeObject canNodeObject in myCanNodeObjects)
        {
            canNodeObjectCtl!.AlterOrDeleteCanNodeObject(canNodeObject, canNodeObject.SubIndex, canNodeObject.Value);
        }
        // Set only after the loop, so if a call throws, ok stays false and the window stays open.
        ok = true;
        Fenster.Close();
    }

    private async Task BtnAddAsync()
    {
        // Five prompts in a row; cancelling any of them returns without adding a row.
        string title = V2Texte.DL_CanObjErstellen;

        string objectIndexHex = "";
        while (true) {
            // After an error message the prompt reopens with the rejected text filled in.
            string? result = await Dialog.EingabeAsync(title, V2Texte.DL_CanObjHex, objectIndexHex, false);
            if (result == null) return;
            // Uppercasing happens before validation, so the stored index is upper case; a "0x"
            // prefix becomes "0X", which still matches IsHexValue and is cut off before storing.
            objectIndexHex = result.ToUpper();
            if (IsHexValue(objectIndexHex)) break;
            await Dialog.ZeigeAsync(string.Format(V2Texte.DL_CanObjHexUngueltig, Environment.NewLine), Ausgabetexte.Error, DialogKnoepfe.Ok);
        }

        string subIndex = "";
        while (true) {
            string? result = await Dialog.EingabeAsync(title, V2Texte.DL_CanObjSubindex, subIndex, false);
            if (result == null) return;
            subIndex = result;
            // The subindex may be empty or an integer from 1 to 15.
            if (IsValidInteger(subIndex, 1, 15, true)) break;
            await Dialog.ZeigeAsync(string.Format(V2Texte.DL_CanObjSubindexUngueltig, Environment.NewLine), Ausgabetexte.Error, DialogKnoepfe.Ok);
        }

        string length = "";
        while (true) {
            string? result = await Dialog.EingabeAsync(title, V2Texte.DL_CanObjBytes, length, false);
            if (result == null) return;
            length = result;
            // The length is required and must be 1 or 2.
            if (IsValidInteger(length, 1, 2, false)) break;
            await Dialog.ZeigeAsync(string.Format(V2Texte.DL_CanObjBytesUngueltig, Environment.NewLine), Ausgabetexte.Error, DialogKnoepfe.Ok);
        }

        // The comment is not validated and may be empty.
        string? comment = await Dialog.EingabeAsync(title, V2Texte.DL_CanObjKommentar, "", false);
        if (comment == null) return;

        string value = "";
        while (true) {
            string? result = await Dialog.EingabeAsync(title, V2Texte.DL_CanObjWert, value, false);
            if (result == null) return;
            value = result;
            // Any integer is accepted, including -1, which makes the new row start unchecked and
            // disabled.
            if (int.TryParse(value, out _)) break;
            await Dialog.ZeigeAsync(V2Texte.DL_CanObjWertUngueltig, Ausgabetexte.Error, DialogKnoepfe.Ok);
        }

        // An empty subindex entry is stored as -1.
        if (String.IsNullOrEmpty(subIndex)) {
            subIndex = "-1";
        }

        // The new object gets the active module number and the board's CAN node id.
        CanNodeObject canNodeObject = new CanNodeObject(DataLoaderFactory.Instance.GetActiveModuleNr()) {
            CanNodeId = circuitBoard.CanNode.Id,
            // The index is stored without its "0X" or "#" prefix, which the hex parse of
            // ObjectIndexHex does not accept.
            ObjectIndexHex = System.Text.RegularExpressions.Regex.Replace(objectIndexHex, "^(0X|#)", ""),
            SubIndex = Convert.ToInt32(subIndex),
            Comment = comment!,
            Length = Convert.ToInt32(length),
            Value = Convert.ToInt32(value)
        };
        // Goes through the same path as loaded objects, so a clone is held and a row appended;
        // unlike the additional objects, there is no check for an existing index and subindex.
        AddCanNodeObjectParam(canNodeObject);
    }

    /// <summary>
    /// Examples: ("", 1, 15, true) is true, ("0", 1, 15, true) and ("16", 1, 15, true) are false,
    /// and ("", 1, 2, false) is false.
    /// </summary>
    public static bool IsValidInteger(string? input, int minValue, int maxValue, bool emptyIsOK) {
        if (emptyIsOK && string.IsNullOrEmpty(input)) {
            return true;
        }
        return int.TryParse(input, out int value) && value >= minValue && value <= maxValue;
    }

    public static bool IsHexValue(string? input) {
        // Accepts an optional "0x", "0X" or "#" prefix followed by at least one hex digit; "0x" alone or
        // an empty string is rejected.
        return System.Text.RegularExpressions.Regex.IsMatch(input, @"^(0[xX]|#)?[0-9A-Fa-f]+$");
    }

    // ---- Hook für den Systemtest (öffentlich gehalten; in der Produktion ungenutzt) ----

    /// <summary>Kompakte Übersicht: Zeile:Text [x] Wert.</summary>
    public string TestZustand() => $"Zeilen {zeilen.Count}: " + string.Join(" | ",
        zeilen.Select((z, i) => $"{i}:{z.text} [{(z.haken.IsChecked == true ? "x" : " ")}] " + (z.wert is TextBox tb ? tb.Text : (z.wert as ComboBox)?.SelectedItem is CanNodeObject o ? o.Comment : "")));

    /// <summary>Setzt den Haken einer Zeile direkt (löst IsCheckedChanged aus).</summary>
    public void TestHaken(int zeile, bool an) => zeilen[zeile].haken.IsChecked = an;

    /// <summary>Setzt den Wert einer Zeile (Textbox-Text bzw. Combobox-Index) – löst die Events aus.</summary>
    public void TestWert(int zeile, string wert) {
        // Text rows get the string, dropdown rows the index parsed from it; the same change
        // handlers run as for user input.
        if (zeilen[zeile].wert is TextBox tb) tb.Text = wert;
        else if (zeilen[zeile].wert is ComboBox drp) drp.SelectedIndex = int.Parse(wert);
    }

    /// <summary>Startet das Hinzufügen eines Can-Objekts (wie der Add-Button) – Systemtest.</summary>
    public Task TestHinzufuegenAsync() => BtnAddAsync();

    /// <summary>Die in myCanNodeObjects gehaltenen Objekte – Systemtest.</summary>
    public string TestObjekte() => string.Join(" ", myCanNodeObjects.Select(o => $"{o.ObjectIndexHex}/{o.SubIndex}={o.Value}"));
}
