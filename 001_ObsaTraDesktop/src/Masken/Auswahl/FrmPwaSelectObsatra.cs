/*
 * Builds an Avalonia dialog in code that lets the user drill down from operators to locations to
 * devices of a PwaConnection, and returns the chosen PwaDevice, or null on cancel. ZeigeAsync
 * creates the form and awaits the window. The constructor lays out the controls, wires the events,
 * starts a 10 ms timer and calls InitForm. While the shared static PwaFilter has no data, the
 * timer animates a progress block, feeds the connection's operators into the filter and polls
 * CheckLoading until data arrives. RdbtnOpDeLo_CheckedChanged is the central refresh: it sets the
 * filter mode from the radio buttons, rebuilds the columns with InitGrid and fills the rows with
 * FillGrid. Selecting a row either narrows the filter one level or, for a device row, closes the
 * dialog with that device.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.PWA;

namespace ObsaTra.Desktop.Masken.Auswahl;

public sealed partial class FrmPwaSelectObsatra
{
    /// <summary>
    /// Name of the wiki page opened by the Wiki shortcut in the KeyDown handler.
    /// </summary>
    private const string WikiPage = "WebAPP Anlage Auswählen";
    /// <summary>
    /// One-shot hook for the next dialog only. ZeigeAsync clears it before use, so later dialogs
    /// open without it.
    /// </summary>
    public static Func<FrmPwaSelectObsatra, Task>? Automatik { get; set; }
    public Button BtnSelect, BtnRefresh, BtnCancel;

    /// <summary>
    /// Static, so filter mode, text and drill-down state are shared by every instance and survive
    /// between openings. InitForm discards it when the connection reports new data or is still
    /// loading, and BtnRefresh replaces it.
    /// </summary>
    private static PwaFilter? PwaFilter { get; set; }
    public Window Fenster { get; }

    //  controls
    public RadioButton RdbtnOperator { get; }
    public RadioButton RdbtnLocation { get; }
    public RadioButton RdbtnDevice { get; }
    public CheckBox ChkbxOperator { get; }
    public CheckBox ChkbxLocation { get; }
    public CheckBox ChkbxOnline { get; }
    public TextBlock LblActPwaJob { get; }
    public Border PnlPleaseWait { get; }
    public Border PnlPleaseWaitPos { get; }
    public Image PbxSerach { get; }
    public TextBox TxtFilter { get; }
    public DataGrid DtgrdDevices { get; }
    public Border GrbOpDeLo { get; }

    /// <summary>
    /// Set while RdbtnOpDeLo_CheckedChanged rewrites TxtFilter.Text, so that TxtFilter_TextChanged
    /// does not refill the grid halfway through a mode switch.
    /// </summary>
    private bool _noUpdateForm;
    /// <summary>
    /// Direction of the bouncing progress block; true moves it right, toward counter 100.
    /// </summary>
    private bool _pleaseWaitToRight;
    /// <summary>
    /// Position of the progress block as a step from 0 to 100.
    /// </summary>
    private int _pleaseWaitCounter;
    /// <summary>
    /// Polls the loading state and animates the progress block; stopped once data is present or
    /// when the window closes.
    /// </summary>
    private readonly DispatcherTimer _pleaseWaitTimer;

    // Properties
    public bool Ok { get; private set; }

    /// <summary>
    /// Device picked in BtnSelect_Click; ZeigeAsync returns it only when Ok is true.
    /// </summary>
    private PwaDevice? _returnValue;
    /// <summary>
    /// Returns null whenever the window closes without Ok, for example through cancel or the
    /// window's own close.
    /// </summary>
    public static async Task<PwaDevice?> ZeigeAsync(PwaConnection pwaConnection)
    {
        FrmPwaSelectObsatra frmPwaSelectObsatra = new(pwaConnection);

        if (Automatik != null)
        {
            // The hook is copied into a local and the static property cleared before the window
            // opens, so it runs once and only for this dialog.
            var automatik = Automatik;
            Automatik = null;
            frmPwaSelectObsatra.Fenster.Opened += (_, _) =>
                automatik(frmPwaSelectObsatra);
        }

        // Returns only once the window is done, so Ok and _returnValue are read after the user has
        // chosen.
        await ImportTabelle.ZeigenAsync(frmPwaSelectObsatra.Fenster);
        return frmPwaSelectObsatra.Ok ?
            frmPwaSelectObsatra._returnValue :
            null;
    }

    private FrmPwaSelectObsatra(PwaConnection pwaConnection)
    {
        _pleaseWaitToRight = true;
        _pwaConnection = pwaConnection;
        Fenster = ImportTabelle.Fenster("", 1502, 539);
        Fenster.Background = Uebertragung.MaskenFlaeche;

        // Reacts only to a button becoming checked and passes that button on. The mode switch then
        // goes by the new button instead of reading the IsChecked state of the whole group.
        void Radio(
            RadioButton r) => r.IsCheckedChanged += (_, _) =>
        {
            if (r.IsChecked is true)
            {
                RdbtnOpDeLo_CheckedChanged(r);
            }
        };

        RdbtnOperator = new RadioButton { GroupName = "OpDeLo", MinHeight = 0 };
        RdbtnLocation = new RadioButton { GroupName = "OpDeLo", MinHeight = 0 };
        RdbtnDevice = new RadioButton { GroupName = "OpDeLo", MinHeight = 0 };

        var cnvOpDeLo = new Canvas { Width = 400, Height = 50 };
        Uebertragung.Setze(cnvOpDeLo, new Border
        {
            Width = 400,
            Height = 44,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            BorderBrush = new SolidColorBrush(Color.FromRgb(220, 220, 220))
        }, 0, 6);
        Uebertragung.Setze(cnvOpDeLo, RdbtnOperator, 17, 14);
        Uebertragung.Setze(cnvOpDeLo, RdbtnLocation, 152, 14);
        Uebertragung.Setze(cnvOpDeLo, RdbtnDevice, 311, 14);

        // Hidden while data loads (see CheckLoading) so the view cannot be switched before the
        // filter has data.
        GrbOpDeLo = new Border { Child = cnvOpDeLo, Margin = new Thickness(3) };

        ChkbxOperator = new CheckBox { MinHeight = 0, Margin = new Thickness(3, 3, 3, 0), VerticalAlignment = VerticalAlignment.Top };
        ChkbxLocation = new CheckBox { MinHeight = 0, Margin = new Thickness(3, 0, 3, 3), VerticalAlignment = VerticalAlignment.Bottom };
        ChkbxOnline = new CheckBox { MinHeight = 0, Margin = new Thickness(3), VerticalAlignment = VerticalAlignment.Center };
        LblActPwaJob = new TextBlock { Margin = new Thickness(3, 0) };

        // Progress-Bereich (PleaseWait bewegt sich von links nach rechts)
        PnlPleaseWaitPos = new Border { Width = 23, Height = 16, Background = Brushes.Blue };
        // ClipToBounds keeps the moving progress block inside the gray bar.
        var cnvPleaseWait = new Canvas { Height = 18, ClipToBounds = true };
        Canvas.SetTop(PnlPleaseWaitPos, 1);
        Canvas.SetLeft(PnlPleaseWaitPos, 30);
        cnvPleaseWait.Children.Add(PnlPleaseWaitPos);

        PnlPleaseWait = new Border
        {
            Height = 18,
            Margin = new Thickness(3, 0, 23, 3),
            Background = new SolidColorBrush(Color.FromRgb(105, 105, 105)),
            Child = cnvPleaseWait,
            VerticalAlignment = VerticalAlignment.Bottom
        };

        // Two rows: the loading text on top and the progress bar below it. CheckLoading shows both
        // only while loading.
        var grdO = new Grid
        {
            RowDefinitions = new RowDefinitions("*,*"),
            Margin = new Thickness(3)
        };
        grdO.Children.Add(LblActPwaJob);
        Grid.SetRow(PnlPleaseWait, 1);
        grdO.Children.Add(PnlPleaseWait);
        BtnRefresh = new Button
        {
            Width = 32,
            Height = 22,
            MinHeight = 0,
            Padding = new Thickness(0),
            Margin = new Thickness(3),
            VerticalAlignment = VerticalAlignment.Top,
            Classes = { "taltanorKnopf" },
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Content = new Image { Width = 16, Height = 16, Source = TaltanorBilder.Hole("Refresh_16px") }
        };

        // Header row with five columns: radio group, the stacked operator and location checkboxes,
        // the online checkbox, the loading area (which takes the remaining width) and the refresh
        // button.
        var grdOL = new Grid { Height = 56, ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*,Auto"), };
        Kopf(GrbOpDeLo, 0);
        void Kopf(Control control, int spalte)
        {
            Grid.SetColumn(control, spalte);
            grdOL.Children.Add(control);
        }
        // The operator and location checkboxes share one cell, one above the other.
        var grdOpDeLo = new Grid { RowDefinitions = new RowDefinitions("*,*") };
        grdOpDeLo.Children.Add(ChkbxOperator);
        Grid.SetRow(ChkbxLocation, 1);
        grdOpDeLo.Children.Add(ChkbxLocation);
        Kopf(grdOpDeLo, 1);
        Kopf(ChkbxOnline, 2);
        Kopf(grdO, 3);
        Kopf(BtnRefresh, 4);

        // rechts: Lupe + Filtertext
        PbxSerach = new Image
        {
            Width = 16,
            Height = 16,
            Source = TaltanorBilder.Hole("Search_16px"),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        var pnlSearch = new Border { Width = 24, Height = 20, Child = PbxSerach, Background = Brushes.Transparent };

        TxtFilter = new TextBox { Height = 20, MinHeight = 0, Padding = new Thickness(2, 1) };

        // unten: DataGrid
        DtgrdDevices = ImportTabelle.Neu(false);
        DtgrdDevices.CanUserSortColumns = true;
        DtgrdDevices.SelectionMode = DataGridSelectionMode.Single;
        DtgrdDevices.HeadersVisibility = DataGridHeadersVisibility.All;

        // Zusammenbau Kopfbereich
        var grdt = new Grid
        {
            RowDefinitions = new RowDefinitions("56,6,20,6,*,8"),
            Children =
                {
                    grdOL,
                    new Grid
                    {
                        ColumnDefinitions =  new ColumnDefinitions("16,24,3,*,12"),
                        Children =
                        {
                            pnlSearch,
                            TxtFilter // Column 3
                        }
                    }
                }
        };
        // Relies on the search grid being the last child at this point. pnlDevices is added later,
        // so moving that Add above this line would put the wrong element into row 2.
        Grid.SetRow(grdt.Children.Last(), 2);
        Grid.SetColumn(pnlSearch, 1);   // Lupe in Spalte 1
        Grid.SetColumn(TxtFilter, 3);   // TxtFilter in Spalte 3

        var pnlDevices = new Border
        {
            Margin = new Thickness(12, 0, 11, 0),
            Child = DtgrdDevices
        };
        Grid.SetRow(pnlDevices, 4);
        grdt.Children.Add(pnlDevices);

        BtnSelect = Uebertragung.Knopf("", "Save_On_32px", 110, 38);

        BtnCancel = Uebertragung.Knopf("", "Cancel_On_32px", 114, 36);

        // unten
        BtnCancel.HorizontalAlignment = HorizontalAlignment.Right;
        BtnSelect.HorizontalAlignment = HorizontalAlignment.Left;
        BtnSelect.Margin = new Thickness(3, 0, 0, 0);
        BtnCancel.Margin = new Thickness(0, 0, 3, 0);
        var grdU = new Grid { Height = 52, Background = Uebertragung.FussFlaeche };
        grdU.Children.Add(BtnSelect);
        grdU.Children.Add(BtnCancel);

        // The footer is docked bottom and added first, because DockPanel lets its last child,
        // grdt, fill the rest of the space.
        DockPanel dock = new DockPanel();
        DockPanel.SetDock(grdU, Dock.Bottom);
        dock.Children.Add(grdU);
        dock.Children.Add(grdt);

        Fenster.Content = dock;

        Radio(RdbtnOperator);
        Radio(RdbtnLocation);
        Radio(RdbtnDevice);
        ChkbxOperator.IsCheckedChanged += (_, _) => ChkbxOperator_CheckedChanged();
        ChkbxLocation.IsCheckedChanged += (_, _) => ChkbxLocation_CheckedChanged();
        // Click fires on user input rather than on IsChecked assignments. This matters because
        // RdbtnOpDeLo_CheckedChanged, CheckLoadingDone and BtnRefresh_Click set
        // ChkbxOnline.IsChecked themselves; IsCheckedChanged would call back into
        // RdbtnOpDeLo_CheckedChanged from inside it.
        ChkbxOnline.Click += (_, _) => ChkbxOnline_CheckedChanged();
        TxtFilter.TextChanged += (_, _) => TxtFilter_TextChanged();
        BtnSelect.Click += (_, _) => BtnSelect_Click();
        BtnCancel.Click += (_, _) => BtnCancel_Click();
        BtnRefresh.Click += (_, _) => BtnRefresh_Click();
        // Double-tapping a row works like the select button: it drills down one level or returns
        // the device.
        DtgrdDevices.DoubleTapped += (_, _) => BtnSelect_Click();
        pnlSearch.PointerPressed += (_, _) => PbxSerach_Click();

        Fenster.KeyDown += (_, e) =>
        {
            // Only the four listed actions are looked up; matched keys are marked handled so they
            // do not reach other handlers.
            if (Tastenkuerzel.Finde(e, TastenAktion.Wiki, TastenAktion.Aktualisieren, TastenAktion.Abbrechen,
                TastenAktion.Uebernehmen) is { } aktion)
            {
                switch (aktion)
                {
                    // Has no effect; it is not among the actions passed to Finde.
                    case TastenAktion.BaumFokus:
                        break;
                    case TastenAktion.Wiki:
                        Tastatur.WikiSeiteOeffnen(WikiPage);
                        e.Handled = true;
                        break;

                    case TastenAktion.Aktualisieren:
                        BtnRefresh_Click();
                        e.Handled = true;
                        break;

                    case TastenAktion.Abbrechen:
                        BtnCancel_Click();
                        e.Handled = true;
                        break;

                    case TastenAktion.Uebernehmen:
                        BtnSelect_Click();
                        e.Handled = true;
                        break;

                    default:
                        break;
                }
            }
        };

        // Timer für ProgressBar
        _pleaseWaitTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };

        _pleaseWaitTimer.Tick += (_, _) => PleaseWaitTimer_Tick();

        // Stops the timer so it no longer ticks and polls the connection after the window is gone.
        Fenster.Closed += (_, _) => _pleaseWaitTimer.Stop();

        // Started before InitForm; CheckLoading inside InitForm stops it again if the filter
        // already has data.
        _pleaseWaitTimer.Start();

        // Initialisierung
        InitForm();
    }

    // ---------------- Initialisierung ----------------

    private void InitForm()
    {
        TranslateComponent();

        // New or still-loading data makes a remembered filter stale, so it is dropped and rebuilt
        // below.
        if (_pwaConnection.HasNewDataForFilter || _pwaConnection.IsOnLoading)
        {
            PwaFilter = null;
        }
        // Fresh filter: CheckLoading may already refresh the view. Checking the Location radio
        // then starts in the location view, and its handler does nothing while data is still
        // loading.
        if (PwaFilter is null)
        {
            PwaFilter = new PwaFilter(true);
            CheckLoading();
            RdbtnLocation.IsChecked = true;
        }
        else
        {
            CheckLoading();
            // Reapplies the text box content to the reused filter; on a freshly built form this is
            // the empty text.
            PwaFilter.SetFilter(TxtFilter.Text ?? "");
            // A remembered location filter reopens in the device view of that location; otherwise
            // the dialog starts in the location view.
            if (PwaFilter.FilterLocation is not null)
            {
                RdbtnDevice.IsChecked = true;
            }
            else
            {
                RdbtnLocation.IsChecked = true;
            }
        }
    }

    /// <summary>
    /// Loading counts as finished as soon as the shared filter has data.
    /// </summary>
    private bool IsStillLoading() =>
        !PwaFilter.HasData();

    // ---------------- Methoden ----------------
    private readonly PwaConnection _pwaConnection;
    /// <summary>
    /// Switches the header between the loading display and the view controls. When data is present
    /// it also runs CheckLoadingDone and clears the connection's new-data flag. It is called from
    /// every timer tick, so the first tick that finds data stops the timer and refreshes the view
    /// once.
    /// </summary>
    private void CheckLoading()
    {
        var loading = IsStillLoading();
        PnlPleaseWait.IsVisible = loading;
        if (loading)
        {
            _pleaseWaitTimer.Start();
        }
        else
        {
            _pleaseWaitTimer.Stop();
        }
        GrbOpDeLo.IsVisible = !loading;
        LblActPwaJob.IsVisible = loading;


        if (!loading)
        {
            CheckLoadingDone(Ausgabetexte.Ok);
            _pwaConnection.HasNewDataForFilter = false;
        }
        else
        {
            // Checkboxes stay hidden during loading; InitChkBoxen and RdbtnOpDeLo_CheckedChanged
            // show them again afterwards.
            ChkbxLocation.IsVisible = false;
            ChkbxOperator.IsVisible = false;
            ChkbxOnline.IsVisible = false;
        }
    }

    private void TranslateComponent()
    {
        Fenster.Title = $"ObsaTraConfigurator - Administration";
        SetzeText(BtnSelect, Ausgabetexte.Select);
        SetzeText(BtnCancel, Ausgabetexte.Cancel);
        RdbtnOperator.Content = Ausgabetexte.API_Operator;
        RdbtnLocation.Content = Ausgabetexte.API_Location;
        RdbtnDevice.Content = Ausgabetexte.API_Device;
        LblActPwaJob.Text = Ausgabetexte.DataLoading;
        ChkbxOnline.Content = Ausgabetexte.ShowOnlyOnline;
    }

    /// <summary>
    /// Button besteht aus [0] Bild [1] TextBlock
    /// </summary>
    private static void SetzeText(Button knopf, string text)
    {
        // Does nothing unless the button content is a Grid whose second child is a TextBlock.
        if (knopf.Content is Grid grid && grid.Children.Count > 1
          && grid.Children[1] is TextBlock tb)
        {
            tb.Text = text;
        }
    }

    /// <summary>
    /// Rebuilds all eleven columns on every mode switch, since the header texts come from the
    /// filter's current mode. Column i binds to property DataNN with two digits, so i = 0 binds
    /// Data01 and i = 10 binds Data11. A null header shows as an empty string. ItemsSource is
    /// cleared first, so the rows are not shown against the old columns.
    /// </summary>
    private void InitGrid()
    {
        DtgrdDevices.ItemsSource = null;
        DtgrdDevices.Columns.Clear();

        string[] headers =
        {
            PwaFilter.DataHeader01, PwaFilter.DataHeader02, PwaFilter.DataHeader03,
            PwaFilter.DataHeader04, PwaFilter.DataHeader05, PwaFilter.DataHeader06,
            PwaFilter.DataHeader07, PwaFilter.DataHeader08, PwaFilter.DataHeader09,
            PwaFilter.DataHeader10, PwaFilter.DataHeader11
        };

        for (int i = 0; i < headers.Length; i++)
        {
            DtgrdDevices.Columns.Add(new DataGridTextColumn
            {
                Header = headers[i] ?? "",
                Binding = new Avalonia.Data.Binding("Data" + (i + 1).ToString("00")),
                Width = DataGridLength.Auto,
                CanUserSort = true
            });
        }
    }

    private RadioButton? _neuerKnopf;
    /// <summary>
    /// Stores the newly checked radio button for InitChkBoxen, then shows the filter's current
    /// rows. In only-online mode a row stays only if Data10 renders as the string "True".
    /// </summary>
    private void FillGrid(RadioButton? neu = null)
    {
        _neuerKnopf = neu;

        var items = PwaFilter.GetFilterdData()
            .Where(item => !ShowOnlyOnline() || (item.Data10?.ToString() == "True"))
            .ToList();

        DtgrdDevices.ItemsSource = items;
        InitChkBoxen();
    }

    /// <summary>
    /// Number of rows shown; 0 when no list is bound.
    /// </summary>
    public int Zeilen => (DtgrdDevices.ItemsSource as System.Collections.IList)?.Count ?? 0;

    /// <summary>
    /// Shows each drill-down checkbox only when its filter is set, labelled with the name of the
    /// selected operator or location. Checking them here does not start a refresh, because their
    /// handlers act only on unchecking.
    /// </summary>
    private void InitChkBoxen()
    {
        if (PwaFilter.FilterOperator is not null)
        {
            ChkbxOperator.Content = Ausgabetexte.API_Operator + " " + PwaFilter.FilterOperator.Name;
            ChkbxOperator.IsChecked = true;
        }
        if (PwaFilter.FilterLocation is not null)
        {
            ChkbxLocation.IsChecked = true;
            ChkbxLocation.Content = Ausgabetexte.API_Location + " " + PwaFilter.FilterLocation.Name;
        }
        ChkbxOperator.IsVisible = PwaFilter.FilterOperator is not null;
        ChkbxLocation.IsVisible = PwaFilter.FilterLocation is not null;
        // Prefers the button passed in from the radio handler and falls back to reading
        // RdbtnDevice.
        ChkbxOnline.IsVisible = _neuerKnopf is null
            ? RdbtnDevice.IsChecked == true
            : _neuerKnopf == RdbtnDevice;
    }
    /// <summary>
    /// Only-online filtering applies only in device mode, when the filter is neither in operator
    /// nor in location mode.
    /// </summary>
    private bool ShowOnlyOnline() => !PwaFilter.Operator && !PwaFilter.Location && PwaFilter.PwaFilterOnlyOnline;

    /// <summary>
    /// Reads operator, location and device from the selected row. With no row selected all three
    /// stay null, so the filter is reset to (null, null) and the view does not change.
    /// </summary>
    public void BtnSelect_Click()
    {
        PwaOperator? o = null;
        PwaLocation? l = null;
        PwaDevice? d = null;

        if (DtgrdDevices.SelectedItem is PwaFilterData item)
        {
            o = item.PwaOperator;
            l = item.PwaLocation;
            d = item.PwaDevice;
        }

        // A row with a device ends the dialog and hands that device to ZeigeAsync.
        if (d is not null)
        {
            _returnValue = d;
            Ok = true;
            Fenster.Close();
            return;
        }

        // Otherwise the filter narrows to the row's operator and location. A row with a location
        // moves on to the device view; a row with only an operator moves on to the location view.
        PwaFilter.SetFilter(o, l);

        if (l is not null)
        {
            Waehle(RdbtnDevice);
        }
        else
        {
            if (o is not null)
            {
                Waehle(RdbtnLocation);
            }
        }
    }

    /// <summary>
    /// Checking the radio button raises its IsCheckedChanged, which runs the full refresh through
    /// RdbtnOpDeLo_CheckedChanged.
    /// </summary>
    private static void Waehle(RadioButton r) => r.IsChecked = true;

    public void BtnCancel_Click()
    {
        Ok = false;
        Fenster.Close();
    }

    /// <summary>
    /// The text always reaches the filter. The grid is refilled only outside a mode switch, after
    /// loading and once InitGrid has created columns.
    /// </summary>
    private void TxtFilter_TextChanged()
    {
        PwaFilter.SetFilter(TxtFilter.Text ?? "");
        if (_noUpdateForm || IsStillLoading() || DtgrdDevices.Columns.Count <= 0)
        {
            return;
        }
        FillGrid();
        SetSearchImage();
    }

    /// <summary>
    /// Does nothing while loading. Otherwise it puts the filter into the mode of the checked
    /// button, trims the filter text (" abc " becomes "abc"), sets the online checkbox and rebuilds
    /// the columns and rows. If no radio button is checked, location mode is used.
    /// </summary>
    private void RdbtnOpDeLo_CheckedChanged(RadioButton? neu = null)
    {
        if (IsStillLoading())
        {
            return;
        }
        // Suppresses the refill that writing TxtFilter.Text would trigger, since InitGrid and
        // FillGrid run once at the end.
        _noUpdateForm = true;
        string text = TxtFilter.Text?.Trim() ?? "";

        // When a button is passed in, the mode follows it alone; without one, the current
        // IsChecked states decide.
        bool Ist(RadioButton r) => neu is not null
            ? neu == r
            : r.IsChecked == true;

        if (Ist(RdbtnOperator))
        {
            PwaFilter.SetOperatorOn();
            TxtFilter.Text = text;
            ChkbxOnline.IsVisible = false;
        }
        else if (Ist(RdbtnLocation))
        {
            PwaFilter.SetLocationOn();
            ChkbxOnline.IsVisible = false;
            TxtFilter.Text = text;
        }
        else if (Ist(RdbtnDevice))
        {
            PwaFilter.SetDeviceOn();
            TxtFilter.Text = text;
            ChkbxOnline.IsVisible = true;
            // The online checkbox shows the filter's stored only-online setting when entering the
            // device view.
            ChkbxOnline.IsChecked = PwaFilter.PwaFilterOnlyOnline;
        }
        else
        {
            PwaFilter.SetLocationOn();
            TxtFilter.Text = text;
            ChkbxOnline.IsVisible = false;
        }
        _noUpdateForm = false;
        InitGrid();
        FillGrid(neu);
        SetSearchImage();
    }

    private void SetSearchImage()
    {
        PbxSerach.Source = TaltanorBilder.Hole(string.IsNullOrEmpty(TxtFilter.Text) ? "Search_16px" : "Search_Cancel_16px");
    }

    /// <summary>
    /// Unchecking removes both the operator and location filters. If Operator is already checked,
    /// checking it again would raise no change event, so the refresh is called directly; otherwise
    /// checking the radio button refreshes through its handler.
    /// </summary>
    private void ChkbxOperator_CheckedChanged()
    {
        if (ChkbxOperator.IsChecked is not true)
        {

            PwaFilter.SetFilter(null, null);
            if (RdbtnOperator.IsChecked is true)
            {
                RdbtnOpDeLo_CheckedChanged();
            }
            else
            {
                Waehle(RdbtnOperator);
            }
        }
    }

    /// <summary>
    /// Unchecking removes only the location filter and keeps the operator. It then refreshes the
    /// location view in the same way as the operator checkbox.
    /// </summary>
    private void ChkbxLocation_CheckedChanged()
    {
        if (ChkbxLocation.IsChecked is not true)
        {
            PwaFilter.SetFilter(PwaFilter.FilterOperator, null);
            if (RdbtnLocation.IsChecked is true)
            {
                RdbtnOpDeLo_CheckedChanged();
            }
            else
            {
                Waehle(RdbtnLocation);
            }
        }
    }

    /// <summary>
    /// Stores the user's choice in the shared filter and redraws the current view with it.
    /// </summary>
    private void ChkbxOnline_CheckedChanged()
    {
        PwaFilter.PwaFilterOnlyOnline = ChkbxOnline.IsChecked is true;
        RdbtnOpDeLo_CheckedChanged();
    }

    /// <summary>
    /// Replaces the shared filter, clears the drill-down checkboxes and the connection's operator
    /// list, and starts a new load without awaiting it. The test run only writes to the console.
    /// CheckLoading then shows the progress display and restarts polling.
    /// </summary>
    public void BtnRefresh_Click()
    {
        PwaFilter = new PwaFilter(true);
        ChkbxLocation.IsChecked = false;
        ChkbxOperator.IsChecked = false;
        ChkbxOnline.IsChecked = PwaFilter.PwaFilterOnlyOnline;
        _pwaConnection.PwaOperators.Clear();
        if (StartArgumente.TestLauf)
        {
            Console.WriteLine("Aktualisieren (Testlauf): LoadDataAsync am Server gesperrt");
        }
        else
        {
            _ = _pwaConnection.LoadDataAsync();
        }
        CheckLoading();
    }

    /// <summary>
    /// Redraws the view after loading ends and shows an error unless the result equals the Ok text.
    /// </summary>
    private void CheckLoadingDone(string result)
    {
        RdbtnOpDeLo_CheckedChanged();
        ChkbxOnline.IsChecked = PwaFilter.PwaFilterOnlyOnline;
        if (Ausgabetexte.Ok != result)
        {
            _ = FormUtils.ShowErrorAsync(result);
        }
    }

    /// <summary>
    /// The search icon works two ways: with an empty filter it focuses the text box; otherwise it
    /// clears the text, which refills the grid through TxtFilter_TextChanged.
    /// </summary>
    private void PbxSerach_Click()
    {
        if (string.IsNullOrEmpty(TxtFilter.Text))
        {
            TxtFilter.Focus();
        }
        else
        {
            PbxSerach.Source = TaltanorBilder.Hole("Search_16px");
            TxtFilter.Text = "";
        }
    }
    /// <summary>
    /// Moves the progress block one step per tick and reverses at 0 and 100. For a 423-wide bar and
    /// counter 50, the block's left edge is (423 − 23) / 100 × 50 = 200. Each tick also passes the
    /// connection's current operators to the filter before checking whether loading has finished.
    /// </summary>
    private void PleaseWaitTimer_Tick()
    {
        _pleaseWaitCounter += _pleaseWaitToRight ? 1 : -1;
        var w = PnlPleaseWait.Bounds.Width;
        Canvas.SetLeft(PnlPleaseWaitPos, (w - PnlPleaseWaitPos.Width) / 100 * _pleaseWaitCounter);
        if (_pleaseWaitCounter >= 100)
        {
            _pleaseWaitToRight = false;
        }
        if (_pleaseWaitCounter <= 0)
        {
            _pleaseWaitToRight = true;
        }
        PwaFilter.SetOperators(_pwaConnection.PwaOperators);
        CheckLoading();
    }

    /// <summary>
    /// Selects row i of the bound list; an index out of range, or no list, leaves the selection
    /// unchanged.
    /// </summary>
    public void WaehleZeile(int i)
    {
        if (DtgrdDevices.ItemsSource is System.Collections.IList items && i >= 0 && i < items.Count)
        {
            DtgrdDevices.SelectedItem = items[i];
        }
    }

    /// <summary>
    /// Builds a one-string summary of the dialog: title, loading state, active view, row count,
    /// checkbox states ("-" for hidden ones), non-empty column headers, and one line per row with
    /// Data01 to Data06 and Data10.
    /// </summary>
    public string Zustand()
    {
        string StrFilter()
        {
            return RdbtnOperator.IsChecked is true
                ? "Betreiber"
                : RdbtnLocation.IsChecked is true
                ? "Standort"
                : RdbtnDevice.IsChecked is true
                ? "Anlage"
                : "-";
        }

        string ansicht = StrFilter();
        var s = new System.Text.StringBuilder();
        s.Append($"Titel '{Fenster.Title}', lädt {IsStillLoading()}, Ansicht {ansicht}, Zeilen {Zeilen}");
        s.Append($" | Haken: {(!ChkbxOperator.IsVisible ? "-" : "'" + ChkbxOperator.Content + "' " + ChkbxOperator.IsChecked)}, {(!ChkbxLocation.IsVisible ? "-" : "'" + ChkbxLocation.Content + "' " + ChkbxLocation.IsChecked)}, Online {(!ChkbxOnline.IsVisible ? "-" : ChkbxOnline.IsChecked.ToString())}");
        s.Append(" | Spalten: " + string.Join(", ",
            DtgrdDevices.Columns.Select(c => c.Header?.ToString()).Where(h => !string.IsNullOrEmpty(h))));

        // Each bound item is cast to PwaFilterData, the type FillGrid binds.
        if (DtgrdDevices.ItemsSource is { } items)
        {
            foreach (var obj in items)
            {
                var item = (PwaFilterData)obj;
                s.Append($"\n      {item.Data01} | {item.Data02} | {item.Data03} | {item.Data04} | {item.Data05} | {item.Data06} | {item.Data10}");
            }
        }
        return s.ToString();
    }
}
