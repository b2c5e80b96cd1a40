/*
 * Builds and shows a modal dialog for editing the default-user schedule of one lock, where each
 * row pairs a selectable user with a time of day. FrmDefaultUsersDaten loads the user list and the
 * stored entries when it is constructed, and ZeigeAsync binds its Zeilen collection to an
 * ItemsControl whose rows come from ZeileBauen. Edits flow back into StandardbenutzerZeile through
 * two-way bindings, and a time box turns red when its text is not a valid HH:MM time. Saving
 * checks every row, deletes the lock's stored entries, inserts the rows anew and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Auswahl;

/// <summary>
/// Datenzeile eines Zeitplaneintrags.
/// </summary>
public partial class StandardbenutzerZeile : ObservableObject
{
    /// <summary>
    /// ZeileAnfuegen sets this to an element of FrmDefaultUsersDaten.Benutzer, so the combo box
    /// finds it among its items.
    /// </summary>
    [ObservableProperty] private User _benutzer;
    /// <summary>
    /// Time text in HH:MM form; Speichern converts it to seconds with Util.TimeStampToSeconds.
    /// </summary>
    [ObservableProperty] private string _zeit;
    /// <summary>
    /// Set on focus loss of the time box and by Speichern; when true, the box background is red.
    /// </summary>
    [ObservableProperty] private bool _zeitUngueltig;
}

public static class FrmDefaultUsers
{
    /// <summary>
    /// Automatik-Aktion nach dem Öffnen des Dialogs. Wird im Testprogramm verwendet.
    /// </summary>
    public static Func<Window, FrmDefaultUsersDaten, Task>? Automatik { get; set; }

    /// <summary>
    /// Returns at once without showing anything when DialogBesitzer.Fenster() yields no owner
    /// window; otherwise it completes when the dialog closes.
    /// </summary>
    public static async Task ZeigeAsync(Lock actLock)
    {
        FrmDefaultUsersDaten daten = new(actLock);

        var fenster = DialogBesitzer.Fenster();
        Window formular = new()
        {
            Title = $"{nameof(FrmDefaultUsers)}",
            Width = 481,
            Height = 346,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FontSize = Farbschemata.HauptGroesse,
            ShowInTaskbar = false,
        };
        // Lets Speichern close the dialog after a successful save.
        daten.Fenster = formular;

        // Zeilen is observable, so rows added by Hinzufuegen or removed by a delete button appear
        // or vanish here without rebuilding the list.
        ItemsControl aufzaehlung = new()
        {
            ItemsSource = daten.Zeilen,
            ItemTemplate = new FuncDataTemplate<StandardbenutzerZeile>((zeile, _) => ZeileBauen(daten, zeile)),
        };

        Button speichernKnopf = KnopfBauen(Ausgabetexte.Save, "Save_On_32px", 124);
        Button hinzufuegenKnopf = KnopfBauen(Ausgabetexte.Add, "Add_On_32px", 121);

        // The bool result of Speichern is ignored; on invalid times it returns false and the
        // window simply stays open with the bad boxes red.
        speichernKnopf.Click += (_, _) => daten.Speichern();
        hinzufuegenKnopf.Click += (_, _) => daten.Hinzufuegen();

        Canvas hauptbereich = new();

        // 481 - 2 * 14 = 453, the window width less 14 px per side.
        ScrollViewer aufzaehlungScroll = new()
        {
            Width = 481 - 2 * 14,
            Height = 250,
            Content = aufzaehlung,
        };
        Canvas.SetLeft(aufzaehlungScroll, 15);
        Canvas.SetTop(aufzaehlungScroll, 25);

        // Buttons sit at top 292, below the list area, which ends at 25 + 250 = 275.
        Canvas.SetLeft(speichernKnopf, 12);
        Canvas.SetTop(speichernKnopf, 292);

        Canvas.SetLeft(hinzufuegenKnopf, 347);
        Canvas.SetTop(hinzufuegenKnopf, 292);

        hauptbereich.Children.Add(aufzaehlungScroll);
        hauptbereich.Children.Add(speichernKnopf);
        hauptbereich.Children.Add(hinzufuegenKnopf);

        formular.Content = hauptbereich;

        formular.KeyDown += (_, e) =>
        {
            // The cancel shortcut closes without saving, so unsaved row changes are dropped.
            if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen))
            {
                formular.Close();
            }
        };

        // Automatik runs at most once: it is copied and cleared, so only this dialog runs it,
        // after the window has opened.
        if (Automatik != null)
        {
            Func<Window, FrmDefaultUsersDaten, Task> automatik = Automatik;
            Automatik = null;
            formular.Opened += async (_, _) => await automatik(formular, daten);
        }

        // Dialog anzeigen.
        if (fenster != null)
        {
            await formular.ShowDialog(fenster);
        }
    }

    /// <summary>
    /// Erstellt einen Knopf der auch Text enthalten kann.
    /// </summary>
    private static Button KnopfBauen(string text, string bild, int breite)
    {
        // Image in the auto-sized first column, text centered in the remaining width.
        Grid knopfInhalt = new()
        {
            ColumnDefinitions = new("Auto,*"),
            Children =
            {
                new Image
                {
                    Width = 32,
                    Height = 32,
                    Source = TaltanorBildConverter.Instanz.Convert(bild, typeof(IImage), null, null) as IImage,
                },
                new TextBlock
                {
                    Text = text,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                }.Mitspalte(1),
            }
        };

        return new()
        {
            Width = breite,
            Height = 46,
            Classes = { "taltanorKnopf" },
            Padding = new(4, 0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Content = knopfInhalt,
        };
    }

    /// <summary>
    /// Erstellt die Zeilen für die ItemsControl-Aufzählung.
    /// </summary>
    private static Control ZeileBauen(FrmDefaultUsersDaten daten, StandardbenutzerZeile zeile)
    {
        // Each row's DataContext is its StandardbenutzerZeile, so the relative bindings below
        // resolve against that row.
        ComboBox benutzerCombo = new ComboBox()
        {
            Width = 223,
            Height = 23,
            MinHeight = 0,
            Padding = new(4, 0),
            Margin = new(3),
            Classes = { "taltanor" },
            ItemsSource = daten.Benutzer,
            DisplayMemberBinding = new Binding("DisplayMember"),
        }.Mit(c => c.Bind(SelectingItemsControl.SelectedItemProperty,
                new Binding("Benutzer") { Mode = BindingMode.TwoWay }));

        TextBox zeitBox = new TextBox()
        {
            Width = 100,
            Height = 23,
            MinHeight = 0,
            Padding = new(4, 2),
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new(3),
            Classes = { "taltanor" },
        }.Mit(b =>
        {
            // Both bindings read the row; the background converter maps ZeitUngueltig true to red
            // and false to white.
            b.Bind(TextBox.TextProperty, new Binding("Zeit") { Mode = BindingMode.TwoWay });
            b.Bind(TemplatedControl.BackgroundProperty,
                new Binding("ZeitUngueltig")
                {
                    Converter = new FuncValueConverter<bool, IBrush>(rot => rot ? Brushes.Red : Brushes.White),
                });
            // Validation happens only when the box loses focus, so partial input while typing is
            // not flagged.
            b.LostFocus += (_, _) => zeile.ZeitUngueltig = !FrmDefaultUsersDaten.IsValidTime(zeile.Zeit);
        });

        Button loeschenKnopf = new()
        {
            Width = 75,
            Height = 23,
            Margin = new(3),
            Classes = { "taltanorKnopf" },
            Padding = new(2, 0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Content = new Grid
            {
                ColumnDefinitions = new("Auto,*"),
                Children =
                {
                    new Image
                    {
                        Width = 16,
                        Height = 16,
                        Source = TaltanorBildConverter.Instanz.Convert("Delete_On_16px", typeof(IImage), null, null) as IImage,
                    },
                    new TextBlock
                    {
                        Text = Ausgabetexte.Delete,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                    }.Mitspalte(1),
                }
            }
        };
        // Removes the row only from the collection; stored entries change only when Speichern
        // runs.
        loeschenKnopf.Click += (_, _) => daten.Zeilen.Remove(zeile);

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { benutzerCombo, zeitBox, loeschenKnopf }
        };
    }
}

/// <summary>
/// Holds the dialog's rows and user list and writes the schedule back for the lock given to the
/// constructor.
/// </summary>
public class FrmDefaultUsersDaten
{
    public ObservableCollection<StandardbenutzerZeile> Zeilen { get; } = new();

    /// <summary>
    /// Element 0 is the "no user" entry; ZeileAnfuegen falls back to it.
    /// </summary>
    public List<User> Benutzer { get; } = new();

    public Window? Fenster { get; set; }

    /// <summary>
    /// Null when the loader supplies no control; then Hinzufuegen and Speichern do nothing.
    /// </summary>
    private readonly DefaultUserCtl? defaultUserCtl = null;
    private readonly Lock actLock;

    public FrmDefaultUsersDaten(Lock actLock)
    {
        DataLoader loader = DataLoaderFactory.Instance.GetDataLoader();
        this.defaultUserCtl = loader.GetDefaultUserCtl();
        this.actLock = actLock;
        // Leaving early keeps Benutzer empty, which is why Hinzufuegen must not reach
        // ZeileAnfuegen in this case, since it reads Benutzer[0].
        if (defaultUserCtl == null)
        {
            return;
        }

        Benutzer.Add(loader.GetUserCtl().GetNoUserUsed());
        Benutzer.AddRange(loader.GetUserGroupCtl().GetUserAvailableForLock());

        // Only entries for the active module number and this lock are loaded.
        foreach (DefaultUser d in defaultUserCtl.GetDefaultUsers(DataLoaderFactory.Instance.GetActiveModuleNr(), actLock))
        {
            ZeileAnfuegen(d);
        }
    }

    /// <summary>
    /// Erzeugt und fügt eine Zeile zur Tabelle hinzu.
    /// </summary>
    private void ZeileAnfuegen(DefaultUser d)
    {
        // Maps the stored user to the matching instance in Benutzer by Equals; a null or unknown
        // user becomes Benutzer[0].
        User benutzer = d.User != null
            ? Benutzer.FirstOrDefault(u => u.Equals(d.User)) ?? Benutzer[0]
            : Benutzer[0];

        // TimeEnabled is stored in seconds and shown as a time stamp text.
        Zeilen.Add(new()
        {
            Benutzer = benutzer,
            Zeit = Util.SecondsToTimeStamp(d.TimeEnabled),
        });
    }

    /// <summary>
    /// Fügt eine leere Zeile zum Plan hinzu.
    /// </summary>
    public void Hinzufuegen()
    {
        if (defaultUserCtl == null)
        {
            return;
        }
        // Type and LockIndex do not matter here: a row keeps only user and time, and Speichern
        // builds fresh entries from actLock.
        DefaultUser d = new(DataLoaderFactory.Instance.GetActiveModuleNr())
        {
            TimeEnabled = 0,
            Type = LockTypeEnum.LOCK_TYPE_UNKNOWN,
            LockIndex = 0,
        };
        d.SetDefaultUser(null);
        ZeileAnfuegen(d);
    }

    /// <summary>
    /// Prüft, ob die Eingabe eine gültige Uhrzeit im Format HH:MM ist.
    /// </summary>
    public static bool IsValidTime(string input)
    {
        // Hour 0 to 23 with an optional leading zero, minutes exactly two digits 00 to 59.
        // Example: "7:05" and "23:59" pass; "24:00", "07:5" and null fail.
        return input != null
               && Regex.IsMatch(input, @"^([01]?[0-9]|2[0-3]):[0-5][0-9]$");
    }

    /// <summary>
    /// Prüft die Zeiten und steigt bei Fehlern aus.
    /// </summary>
    public bool Speichern()
    {
        // Every row is marked before the check, so all invalid boxes turn red at once rather than
        // only the first.
        foreach (StandardbenutzerZeile zeile in Zeilen)
        {
            zeile.ZeitUngueltig = !IsValidTime(zeile.Zeit);
        }

        // With any invalid time nothing is deleted or written and the window stays open.
        if (defaultUserCtl == null || Zeilen.Any(z => z.ZeitUngueltig))
        {
            return false;
        }

        // Alte Daten löschen.
        short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
        // The new plan is built before deleting, taking type and lock index from actLock and the
        // user and seconds from each row.
        List<DefaultUser> plan =
            Zeilen.Select(z =>
                {
                    DefaultUser d = new(modul)
                    {
                        Type = actLock.Type,
                        LockIndex = actLock.LockIndex,
                        TimeEnabled = Util.TimeStampToSeconds(z.Zeit),
                    };
                    d.SetDefaultUser(z.Benutzer);
                    return d;
                }
            ).ToList();

        // The stored schedule is replaced completely: every entry for this module and lock is
        // deleted, then each row is inserted, with no duplicate check.
        foreach (var d in defaultUserCtl.GetDefaultUsers(modul, actLock))
        {
            defaultUserCtl.Delete(d, null);
        }

        // Neue Daten hinzufügen.
        foreach (DefaultUser d in plan)
        {
            defaultUserCtl.Insert(d);
        }

        // Reached only after a successful write, so the dialog closes only then.
        Fenster?.Close();
        return true;
    }

    /// <summary>
    /// Nur für Unit-Test.
    /// </summary>
    public string TestZustand()
    {
        // Format: the row count, then "DisplayMember Zeit" per row joined by " | ", with " (rot)"
        // appended when the time is invalid.
        return $"{Zeilen.Count} Zeilen: " + string.Join(" | ", Zeilen.Select(z =>
            $"{z.Benutzer?.DisplayMember} {z.Zeit}{(z.ZeitUngueltig ? " (rot)" : "")}"));
    }
}
