/*
 * Shows a modal dialog that builds beverage lines from a chosen dispenser template for the active
 * module, lets the user edit names and CAN assignments, and then validates and saves the lines.
 * The constructor builds the whole UI in code and wires events. Picking a type fills the
 * description list. Picking a description generates the lines, assigns free CAN addresses, applies
 * the valve group and rebuilds the grid. The generated lines and the per-row combo boxes are
 * shared state. Every number choice refreshes all number combos, so each one offers only addresses
 * that the lines in the dialog have not yet taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Template;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// TapLayout-Vorlage ausfuehren.
/// </summary>
public sealed partial class UcTemplatePlayTapLayout
{
    /// <summary>
    /// Start column of each product block. A block uses label, name box, CAN node combo and number
    /// combo, so blocks start at 0, 5, 10 and 15, with spacer columns 4, 9 and 14 between them; the
    /// tap pool block needs only columns 15 and 16.
    /// </summary>
    private const int ColLblValve = 0;
    private const int ColLblFlowCounter = 5;
    private const int ColLblEmptyIndicator = 10;
    private const int ColLblPool = 15;
    /// <summary>
    /// Fill for the spacer borders drawn in columns 4, 9 and 14 of every row.
    /// </summary>
    private static readonly IBrush SpaceColor = new SolidColorBrush(Color.FromRgb(169, 169, 169));

    private readonly TextBlock lblDescription2;
    private readonly TextBlock lblRepeat;
    private readonly Grid tlpBeverageEntrys;
    private readonly CircuitBoardCtl circuitBoardCtl;
    private readonly TemplateDispencerCtl templateDispencerCtl;
    private readonly TemplateDispencerDataCtl templateDispencerDataCtl;
    private readonly BeverageLinesCtl beverageLinesCtl;
    private readonly BeverageLineValidator beverageLineValidator;
    /// <summary>
    /// Lines currently shown. LoadBeverageLines replaces the list, and the address lookups pass it
    /// along so numbers already used in the dialog are taken into account.
    /// </summary>
    private List<BeverageLine> actBeverageLines;
    /// <summary>
    /// One tuple per product row that has CAN combos, tap pools excluded; cleared and refilled with
    /// every grid rebuild.
    /// </summary>
    private readonly List<(SmartProduct Produkt, ComboBox DrpCanNode, ComboBox DrpNummer)> canNodeEntries;
    /// <summary>
    /// Set while all number combos are refilled, so the SelectionChanged events raised by that
    /// refill do not start another refill.
    /// </summary>
    private bool isUpdatingComboBoxes;

    /// <summary>
    /// Debug/Test: einmaliges Automatik-Skript fuer das erste Öffnen des Dialogs.
    /// </summary>
    public static Func<UcTemplatePlayTapLayout, Task>? Automatik { get; set; }
    /// <summary>
    /// Assigned in the constructor from the local buttons that carry the Click handlers.
    /// </summary>
    public Button BtnAddCanNode01, BtnExecuteTemplate, BtnCancel;

    /// <summary>
    /// Fenster.
    /// </summary>
    public Window Fenster { get; }

    /// <summary>Dropdown Typ (Test).</summary>
    public ComboBox CmbxTemplatesType { get; }

    /// <summary>Dropdown Vorlage (Test).</summary>
    public ComboBox CmbxTemplatesDescription { get; }

    /// <summary>Eingabe Wiederholung (Test).</summary>
    public NumericUpDown EdtRepeat { get; }

    /// <summary>Eingabe Ventilgruppe (Test).</summary>
    public NumericUpDown EdtValveGroup { get; }

    /// <summary>True wenn Vorlage erfolgreich ausgeführt wurde.</summary>
    public bool Ausgefuehrt { get; private set; }

    /// <summary>
    /// Öffnet den Dialog.
    /// </summary>
    public static async Task<bool> ZeigeAsync()
    {
        var dlg = new UcTemplatePlayTapLayout();
        // The script is taken once and cleared before the window opens, so only the first dialog
        // opened after setting it runs the script, and it runs on the window's Opened event.
        if (Automatik != null)
        {
            var skript = Automatik;
            Automatik = null;
            dlg.Fenster.Opened += (_, _) => skript(dlg);
        }
        // Ausgefuehrt is read only after this awaited call returns; it is true only if
        // AusfuehrenAsync set it before closing.
        await ImportTabelle.ZeigenAsync(dlg.Fenster);
        return dlg.Ausgefuehrt;
    }

    /// <summary>
    /// Private, so instances are only created through ZeigeAsync.
    /// </summary>
    private UcTemplatePlayTapLayout()
    {
        // Start value for both numeric inputs.
        int cx = 1;
        beverageLinesCtl = new BeverageLinesCtl();
        beverageLineValidator = new BeverageLineValidator();
        actBeverageLines = new List<BeverageLine>();
        canNodeEntries =[];
        circuitBoardCtl = DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl();
        templateDispencerCtl = ObsaTraConfig.Instance.TemplateDispencerCtl;
        templateDispencerDataCtl = ObsaTraConfig.Instance.TemplateDispencerDataCtl;
        Fenster = ImportTabelle.Fenster("", 794, 567, true);
        FensterPosition.Anbinden(Fenster, FormConnectorEnum.TEMPLATE_DISPENCER_PLAY, true);
        Fenster.Background = new SolidColorBrush(Color.FromRgb(225, 225, 225));

        var hilfslinien = new Border { Height = 40, Background = new SolidColorBrush(Color.FromRgb(197, 197, 197)), Padding = new Thickness(6, 0) };
        hilfslinien.Child = new TextBlock { Text = Ausgabetexte.PlayTemplate, FontSize = 20, VerticalAlignment = VerticalAlignment.Center };

        CmbxTemplatesType = Auswahl(197, nameof(TemplateDispencer.Type));
        CmbxTemplatesDescription = Auswahl(188, nameof(TemplateDispencer.Description));
        // Hidden until SetRepeatVisible finds a template that supports repetition; allowed range
        // is 1 to 100.
        EdtRepeat = new NumericUpDown { Width = 66, Height = 20, Classes = { "taltanor" }, MinHeight = 0, FormatString = "0", Minimum = 1, Maximum = 100, Value = cx, IsVisible = false };
        EdtValveGroup = new NumericUpDown { Width = 66, Height = 20, Classes = { "taltanor" }, MinHeight = 0, FormatString = "0", Minimum = 1, Maximum = 100, Value = cx };
        lblRepeat = new TextBlock { Text = Ausgabetexte.Repeat, IsVisible = false };
        // Placeholder text, overwritten by Description2 once a template is selected.
        lblDescription2 = new TextBlock { Text = "lblDescription2", MaxWidth = 470, TextWrapping = TextWrapping.NoWrap };
        var btnAddCanNode01 = new Button { Content = Ausgabetexte.Add + " " + Ausgabetexte.CanAddress, MinWidth = 216, Height = 24, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
        BtnAddCanNode01 = btnAddCanNode01;
        var layout = new Canvas { Height = 170 };
        AddToCanvas(layout, new TextBlock { Text = Ausgabetexte.Description }, 17, 20);
        AddToCanvas(layout, CmbxTemplatesType, 93, 17);
        AddToCanvas(layout, CmbxTemplatesDescription, 296, 17);
        AddToCanvas(layout, lblRepeat, 490, 20);
        AddToCanvas(layout, EdtRepeat, 548, 15);
        AddToCanvas(layout, lblDescription2, 17, 50);
        AddToCanvas(layout, new TextBlock { Text = Ausgabetexte.ValveGroup }, 17, 83);
        AddToCanvas(layout, EdtValveGroup, 99, 80);
        AddToCanvas(layout, btnAddCanNode01, 208, 77);
        AddToCanvas(layout, new TextBlock { Text = Ausgabetexte.Typ }, 35, 118);
        AddToCanvas(layout, new TextBlock { Text = Ausgabetexte.Description }, 96, 118);
        AddToCanvas(layout, new TextBlock { Text = Ausgabetexte.CanAddress }, 331, 118);

        tlpBeverageEntrys = new Grid { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
        var border = new Border
        {
            Margin = new Thickness(19, 0, 16, 0),
            BorderBrush = new SolidColorBrush(Color.FromRgb(100, 100, 100)),
            BorderThickness = new Thickness(1),
            Child = new ScrollViewer { Content = tlpBeverageEntrys, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
        };

        var btnExecuteTemplate = new Button { Content = Ausgabetexte.PlayTemplate, Width = 183, Height = 34, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
        var btnCancel = new Button { Content = Ausgabetexte.Cancel, Width = 103, Height = 34, Classes = { "taltanorKnopf" }, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };

        BtnExecuteTemplate = btnExecuteTemplate;
        BtnCancel = btnCancel;
        var btnLayout = new Canvas { Height = 65 };
        Canvas.SetLeft(btnExecuteTemplate, 20);
        Canvas.SetTop(btnExecuteTemplate, 19);
        Canvas.SetLeft(btnCancel, 217);
        Canvas.SetTop(btnCancel, 19);
        btnLayout.Children.Add(btnExecuteTemplate);
        btnLayout.Children.Add(btnCancel);

        // DockPanel fills the remaining space with the last child, so the scrollable grid border
        // is added after the top and bottom parts.
        var dock = new DockPanel();
        DockPanel.SetDock(hilfslinien, Dock.Top);
        DockPanel.SetDock(layout, Dock.Top);
        DockPanel.SetDock(btnLayout, Dock.Bottom);
        dock.Children.Add(hilfslinien);
        dock.Children.Add(layout);
        dock.Children.Add(btnLayout);
        dock.Children.Add(border);

        Fenster.Content = new UserControl { Classes = { "maske" }, Content = dock };
        CmbxTemplatesType.SelectionChanged += (_, _) =>
        {
            // The type list holds one representative template per type. Selecting it loads all
            // templates of that type sorted by description, then selects that same object, which
            // raises the description handler.
            if (CmbxTemplatesType.SelectedItem is TemplateDispencer typ)
            {
                CmbxTemplatesDescription.ItemsSource = templateDispencerCtl.GetReservoir().GetSmartProducts()
                    .Where(s => typ.Type.Equals(s.Type)).OrderBy(y => y.Description).ToList();
                CmbxTemplatesDescription.SelectedItem = typ;
            }
        };
        CmbxTemplatesDescription.SelectionChanged += (_, _) =>
        {
            // LoadBeverageLines runs before SetRepeatVisible; if that then resets a hidden repeat
            // value to 1, the ValueChanged handler loads the lines once more.
            if (CmbxTemplatesDescription.SelectedItem is TemplateDispencer t)
            {
                lblDescription2.Text = t.Description2;
                LoadBeverageLines();
                SetRepeatVisible(t);
            }
        };
        EdtRepeat.ValueChanged += (_, _) => LoadBeverageLines();
        // A valve group change only updates the existing lines and does not rebuild the grid.
        EdtValveGroup.ValueChanged += (_, _) => VentilgruppeUebernehmen();
        btnAddCanNode01.Click += async (_, _) => await CanNodeHinzufuegenAsync();
        btnExecuteTemplate.Click += async (_, _) => await AusfuehrenAsync();
        btnCancel.Click += (_, _) => Fenster.Close();

        // GroupBy keeps the first template of each distinct Type in reservoir order as that type's
        // representative.
        var templates = templateDispencerCtl.GetReservoir().GetSmartProducts()
            .GroupBy(p => p.Type).Select(g => g.First()).ToList();
        CmbxTemplatesType.ItemsSource = templates;
        // With no templates nothing is selected, no lines are loaded and the execute button stays
        // hidden.
        if (templates.Count > 0)
        {
            CmbxTemplatesType.SelectedIndex = 0;
            btnExecuteTemplate.IsVisible = true;
        }
        else
        {
            btnExecuteTemplate.IsVisible = false;
        }
    }

    /// <summary>
    /// Read fresh on every call instead of being cached for the dialog's lifetime.
    /// </summary>
    private short ModulNr()
    {
        return DataLoaderFactory.Instance.GetActiveModuleNr();
    }

    /// <summary>
    /// Recreates all lines from the template, so names and CAN choices typed earlier are discarded.
    /// Example: a repeat of 3 passes cx = 3 to CrtTapLayouts. Each result is wrapped in a
    /// BeverageLine and put in new-entry mode, free CAN addresses are assigned with the flag false,
    /// the valve group is applied and the grid is rebuilt.
    /// </summary>
    private void LoadBeverageLines()
    {
        if (CmbxTemplatesDescription.SelectedItem is not TemplateDispencer t)
        {
            return;
        }
        // An empty repeat field counts as 1.
        int cx = Convert.ToInt32(EdtRepeat.Value ?? 1);
        actBeverageLines = templateDispencerDataCtl.CrtTapLayouts(ModulNr(), t, cx).Select(tl => new BeverageLine(tl)).ToList();
        foreach (var b in actBeverageLines)
        {
            b.SetNewEntryMode(ModulNr());
        }
        circuitBoardCtl.AssignFreeCanAddresses(actBeverageLines, ModulNr(), false);
        VentilgruppeUebernehmen();
        FillBeverageLine();
    }

    private void VentilgruppeUebernehmen()
    {
        if (actBeverageLines == null)
        {
            return;
        }
        // Only lines with a valve get the group; an empty field again counts as 1.
        foreach (var b in actBeverageLines.Where(b => b.Valve != null))
        {
            b.MixValveGroupId = Convert.ToInt32(EdtValveGroup.Value ?? 1);
        }
    }

    private void SetRepeatVisible(TemplateDispencer t)
    {
        int cx = 1;
        bool visible = templateDispencerDataCtl.SupportsRepeat(t);
        // A hidden repeat field is forced back to 1 so it cannot multiply the generated lines
        // unseen.
        if (!visible)
        {
            EdtRepeat.Value = cx;
        }
        lblRepeat.IsVisible = visible;
        EdtRepeat.IsVisible = visible;
    }

    /// <summary>
    /// Full rebuild. It clears children, rows, columns and the combo registry, then creates 17
    /// columns (6-pixel spacers at 4, 9 and 14, auto width elsewhere), one 25-pixel row per line
    /// and a 20-pixel row at the end.
    /// </summary>
    private void FillBeverageLine()
    {
        tlpBeverageEntrys.Children.Clear();
        tlpBeverageEntrys.RowDefinitions.Clear();
        tlpBeverageEntrys.ColumnDefinitions.Clear();
        canNodeEntries.Clear();

        for (int c = 0; c < 17; c++)
        {
            bool space = c is 4 or 9 or 14;
            tlpBeverageEntrys.ColumnDefinitions.Add(new ColumnDefinition(space ? new GridLength(6) : new GridLength(1, GridUnitType.Auto)));
        }

        int row = 0;
        foreach (var b in actBeverageLines)
        {
            tlpBeverageEntrys.RowDefinitions.Add(new RowDefinition(new GridLength(25)));
            AddEntry(b.Valve, ColLblValve, row);
            AddEntry(b.FlowCounter, ColLblFlowCounter, row);
            AddEntry(b.EmptyIndicator, ColLblEmptyIndicator, row);
            AddEntry(b.TapPool, ColLblPool, row);

            foreach (int cs in new[] { 4, 9, 14 })
            {
                var line = new Border { Background = SpaceColor };
                Grid.SetColumn(line, cs);
                Grid.SetRow(line, row);
                tlpBeverageEntrys.Children.Add(line);
            }
            row++;
        }
        tlpBeverageEntrys.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
    }

    /// <summary>
    /// A null product leaves its block empty. Otherwise the block gets a type label and a name box
    /// that writes back on every keystroke, plus node and number combos for everything except tap
    /// pools.
    /// </summary>
    private void AddEntry(SmartProduct? produkt, int spalte, int row)
    {
        if (produkt == null)
        {
            return;
        }

        var lblTxt = new TextBlock { Text = GetText(produkt), VerticalAlignment = VerticalAlignment.Center };
        void AddPos(Control c, int s)
        {
            c.Margin = new Thickness(3, 2);
            Grid.SetColumn(c, s);
            Grid.SetRow(c, row);
            tlpBeverageEntrys.Children.Add(c);
        }
        AddPos(lblTxt, spalte);

        var txt = new TextBox { Width = 100, Classes = { "taltanor" }, Text = GetName(produkt) };
        txt.TextChanged += (_, _) => SetName(produkt, txt.Text);
        AddPos(txt, spalte + 1);

        if (produkt is TapPool tp)
        {
            // A tap pool gets no CAN controls; its display lock is reset and its billable key
            // cleared each time the grid is built.
            tp.SetLockDisplayLock(ModulNr(), LockTypeEnum.LOCK_TYPE_UNKNOWN, 0);
            tp.SetBillableKey(null);
        }
        else
        {
            var drpCanNode = new ComboBox { Width = 121, Height = 21, Classes = { "taltanor", "schmal" }, MinHeight = 0, DisplayMemberBinding = new Avalonia.Data.Binding("DisplayMember") };
            var drpNummer = new ComboBox { Width = 40, Height = 21, Classes = { "taltanor", "schmal" }, MinHeight = 0, DisplayMemberBinding = new Avalonia.Data.Binding("Text") };
            // Both combos are filled before their handlers are attached, so the initial selections
            // do not write CanNode or Number.
            FillDrpCanNode(drpCanNode, produkt);
            FillDrpCanNodeNumber(drpCanNode, drpNummer, produkt);
            drpCanNode.SelectionChanged += (_, _) =>
            {
                // A node change stores the board's CanNode on the matching product type and resets
                // Number to int.MinValue, which TestZustand shows as "-". The refill then finds no
                // matching item and falls back to the first free number, whose SelectionChanged
                // stores it.
                if (drpCanNode.SelectedItem is not CircuitBoard cb)
                {
                    return;
                }
                if (produkt is Valve valve)
                {
                    valve.SetCanNode(cb.CanNode);
                }
                else if (produkt is FlowCounter flow)
                {
                    flow.SetCanNode(cb.CanNode);
                }
                else if (produkt is EmptyIndicator ind)
                {
                    ind.SetCanNode(cb.CanNode);
                }
                ((SmartCanAddress)produkt).Number = int.MinValue;
                FillDrpCanNodeNumber(drpCanNode, drpNummer, produkt);
            };
            drpNummer.SelectionChanged += (_, _) =>
            {
                // Stores the chosen number, then refills every registered number combo so that
                // number is no longer offered on the other rows. The flag stops the selection
                // events fired during that loop from nesting further refills.
                if (drpNummer.SelectedItem is not SelectorItem item)
                {
                    return;
                }
                ((SmartCanAddress)produkt).Number = item.Id;
                if (!isUpdatingComboBoxes)
                {
                    isUpdatingComboBoxes = true;
                    foreach (var entry in canNodeEntries)
                    {
                        FillDrpCanNodeNumber(entry.DrpCanNode, entry.DrpNummer, entry.Produkt);
                    }
                    isUpdatingComboBoxes = false;
                }
            };
            AddPos(drpCanNode, spalte + 2);
            AddPos(drpNummer, spalte + 3);
            canNodeEntries.Add((produkt, drpCanNode, drpNummer));
        }
    }

    /// <summary>
    /// Valves get boards from GetDomainValveCircuitBoards, while flow counters and empty indicators
    /// get the boards of the active module. Empty indicators skip boards for which IsHolzfass is
    /// true and get an extra "not assigned" entry whose node number is int.MinValue. Any other
    /// product leaves the combo unfilled.
    /// </summary>
    private void FillDrpCanNode(ComboBox combo, SmartProduct produkt)
    {
        List<CircuitBoard> cbs;
        CanNode? canNode;
        if (produkt is Valve valve)
        {
            cbs = circuitBoardCtl.GetDomainValveCircuitBoards(valve);
            canNode = valve.CanNode;
        }
        else if (produkt is FlowCounter flow)
        {
            cbs = circuitBoardCtl.GetFlowCounterCircuitBoards(ModulNr());
            canNode = flow.CanNode;
        }
        else if (produkt is EmptyIndicator ind)
        {
            cbs = circuitBoardCtl.GetEmptyIndicatorsCircuitBoards(ModulNr())
                .Where(x => !MuxCanNode.IsHolzfass(x.CircuitBoardEnum)).ToList();
            var nz = new CanNode(ModulNr(), int.MinValue) { Description = Ausgabetexte.NotAssigned };
            cbs.Add(new CircuitBoard(nz, CircuitBoardEnum.UNKNOWN));
            canNode = ind.CanNode;
        }
        else
        {
            return;
        }

        combo.ItemsSource = cbs;
        // Prefers the board of the product's current CanNode, otherwise the first board that still
        // has free numbers.
        combo.SelectedItem = circuitBoardCtl.GetCircuitBoard(canNode, true) ?? GetNextAvailableCircuitBoard(combo, produkt);
    }

    /// <summary>
    /// Has a side effect: if nothing is selected but items exist, the first item gets selected.
    /// </summary>
    private CircuitBoard? GetSelectedCircuitBoard(ComboBox combo)
    {
        if (combo.SelectedItem is CircuitBoard cb)
        {
            return cb;
        }
        if (combo.ItemCount > 0)
        {
            combo.SelectedIndex = 0;
            return combo.SelectedItem as CircuitBoard;
        }
        return null;
    }

    /// <summary>
    /// Returns the current board if it still has a free number, otherwise the first board in the
    /// list that has one, or null if none has.
    /// </summary>
    private CircuitBoard? GetNextAvailableCircuitBoard(ComboBox combo, SmartProduct produkt)
    {
        var current = GetSelectedCircuitBoard(combo);
        if (current != null && Freie(current, produkt).Count > 0)
        {
            return current;
        }
        return combo.Items.OfType<CircuitBoard>().FirstOrDefault(c => Freie(c, produkt).Count > 0);
    }

    private List<int> Freie(CircuitBoard cb, SmartProduct produkt)
    {
        // Non-address products are passed as null through the as cast.
        return circuitBoardCtl.GetAvailableCanNodeNumbers(cb, produkt as SmartCanAddress, actBeverageLines);
    }

    /// <summary>
    /// Rebuilds the number list from the numbers still free on the selected board and keeps the
    /// product's current Number if it is still listed. Otherwise it selects the first entry, or
    /// nothing if the list is empty. It returns without change when no board is selected or the
    /// product has no CAN address.
    /// </summary>
    private void FillDrpCanNodeNumber(ComboBox drpCanNode, ComboBox drpNummer, SmartProduct produkt)
    {
        var cb = GetSelectedCircuitBoard(drpCanNode);
        if (cb == null || produkt is not SmartCanAddress sca)
        {
            return;
        }
        int nummer = sca.Number;
        var selector = new Selector(circuitBoardCtl.GetAvailableCanNodeNumbers(cb, sca, actBeverageLines));
        var items = selector.GetSelectors().ToList();
        drpNummer.ItemsSource = items;
        drpNummer.SelectedItem = items.FirstOrDefault(e => e.Id == nummer);
        if (drpNummer.SelectedItem == null && items.Count > 0)
        {
            drpNummer.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Label text for the type column; valves show their translated valve type, and unknown types
    /// show the error text.
    /// </summary>
    private static string GetText(SmartProduct p) => p switch
    {
        Valve v => Util.EnumTranslate(v.Type),
        FlowCounter => Ausgabetexte.FlowCounter,
        EmptyIndicator => Ausgabetexte.EmptyIndicator,
        TapPool => Ausgabetexte.TapPool,
        _ => Ausgabetexte.Error
    };

    private static string GetName(SmartProduct p) => p switch
    {
        Valve v => v.Name, FlowCounter f => f.Name, EmptyIndicator e => e.Name, TapPool t => t.Name, _ => Ausgabetexte.Error
    };

    /// <summary>
    /// Products of any other type are left unchanged.
    /// </summary>
    private static void SetName(SmartProduct p, string text)
    {
        switch (p)
        {
            case Valve v:
                v.Name = text;
                break;
            case FlowCounter f:
                f.Name = text;
                break;
            case EmptyIndicator ind:
                ind.Name = text;
                break;
            case TapPool t:
                t.Name = text;
                break;
        }
    }

    /// <summary>
    /// CAN-Teilnehmer anlegen.
    /// </summary>
    public async Task CanNodeHinzufuegenAsync()
    {
        // Opens the CAN node popup with the valve-quantity choices. Only after confirmation are
        // free addresses assigned again, with the flag true, and the grid rebuilt; the existing
        // line objects are kept, so edited names survive.
        var vm = await UcCanNodeViewModel.PopupAsync((circuitBoardCtl.GetFactory() as CircuitBoardFactory)!.GetEnumsValvesQuantity());
        if (vm != null && await TaltanorPopupFenster.ZeigeAsync(vm, Ausgabetexte.CanNode))
        {
            circuitBoardCtl.AssignFreeCanAddresses(actBeverageLines, ModulNr(), true);
            FillBeverageLine();
        }
    }

    /// <summary>
    /// Vorlage ausführen und Leitungen speichern.
    /// </summary>
    public async Task AusfuehrenAsync()
    {
        // Validation stops at the first line with an error, shows its messages and leaves the
        // dialog open without saving.
        foreach (var b in actBeverageLines)
        {
            b.Validate(beverageLineValidator);
            if (b.TaltanorMessageContainer.HasError())
            {
                await Dialog.ZeigeAsync(b.TaltanorMessageContainer.GetMessageErrorWarning(false, 5), "", DialogKnoepfe.Ok);
                return;
            }
        }
        // If saving reports failure an error dialog is shown, and execution then continues to set
        // Ausgefuehrt and close the window.
        if (!beverageLinesCtl.SaveBeverageLines(actBeverageLines))
        {
            await Dialog.ZeigeAsync(V2Texte.DL_LeitungFehler, Ausgabetexte.ErrorInput, DialogKnoepfe.Ok);
        }
        Ausgefuehrt = true;
        Fenster.Close();
    }

    /// <summary>
    /// Zustand als Text (Test).
    /// </summary>
    public string TestZustand()
    {
        // Each line becomes its non-null products joined by " | ". Each part shows label and
        // quoted name, and CAN products add node text, a slash and the number, or "-" when it is
        // int.MinValue.
        var leitungen = actBeverageLines.Select(b => string.Join(" | ", new SmartProduct?[] { b.Valve, b.FlowCounter, b.EmptyIndicator, b.TapPool }
            .Where(p => p != null).Select(p => GetText(p!) + " '" + GetName(p!) + "'" + (p is SmartCanAddress sca
                ? " " + Util.ToTechStringOrEmpty((p as Valve)?.CanNode ?? (p as FlowCounter)?.CanNode ?? (p as EmptyIndicator)?.CanNode) + "/" + (sca.Number == int.MinValue ? "-" : sca.Number.ToString())
                : ""))));
        // Adds combo item counts, the selected type and description, Description2, the repeat
        // state and the line count ahead of the per-line text.
        return $"Typen {CmbxTemplatesType.ItemCount} '{(CmbxTemplatesType.SelectedItem as TemplateDispencer)?.Type}', Vorlagen {CmbxTemplatesDescription.ItemCount} " +
               $"'{(CmbxTemplatesDescription.SelectedItem as TemplateDispencer)?.Description}' / '{lblDescription2.Text}', Wiederholung sichtbar={EdtRepeat.IsVisible} {EdtRepeat.Value}, " +
               $"Leitungen {actBeverageLines.Count}:\n      " + string.Join("\n      ", leitungen);
    }

    /// <summary>
    /// The display binding uses the given property name, as with Type and Description for the two
    /// template combos.
    /// </summary>
    internal static ComboBox Auswahl(double breite, string anzeige)
    {
        return new ComboBox { Width = breite, Height = 21, Classes = { "taltanor" }, MinHeight = 0, DisplayMemberBinding = new Avalonia.Data.Binding(anzeige) };
    }

    /// <summary>
    /// Places the control at absolute coordinates before adding it to the canvas.
    /// </summary>
    private static void AddToCanvas(Canvas oben, Control c, double x, double y)
    {
        Canvas.SetLeft(c, x);
        Canvas.SetTop(c, y);
        oben.Children.Add(c);
    }
}
