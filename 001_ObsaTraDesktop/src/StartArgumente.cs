/*
 * Supports scripted start runs of the desktop UI. Helpers measure clipped texts, save window
 * screenshots, and read the state of menu items, buttons and check boxes. Small nested classes
 * hold a list of step strings and run them against a popup or a download form, writing what they
 * find to the console. Each step string is split at its first space into a command word and an
 * argument, as in "foto bild.png". Nebenlauf adds one completion source per wrapped step sequence
 * to the shared _nebenlauf list, and each source completes only once its sequence has run.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.TextFormatting;
using Avalonia.VisualTree;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Model;
using ObsaTra.Model.PWA;
using ObsaTra.Model.Tools;
using ObsaTra.Desktop.ViewModels;
using Avalonia.Threading;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Desktop.Menue;

namespace ObsaTra.Desktop;

internal static partial class StartArgumente
{
/// <summary>
/// Shared across all calls. Nebenlauf appends one source per wrapped sequence and nothing here
/// removes them, so the list keeps every source created during the run. It is a plain List with no
/// locking.
/// </summary>
static readonly System.Collections.Generic.List<TaskCompletionSource> _nebenlauf = new();

    /// <summary>
    /// Hängt die Schritte eines Fensters an den Nebenlauf: der Schritt, der das Fenster öffnet,
    /// wartet, bis die Schritte fertig sind.
    /// </summary>
    static Func<A, B, C, Task> Nebenlauf<A, B, C>(Func<A, B, C, Task> lauf)
    {
        // Created when the wrapper is built, not when it runs, so a waiter can find it in
        // _nebenlauf before the sequence starts. If the wrapper is never invoked, this source
        // never completes.
        var fertig = new TaskCompletionSource();
        _nebenlauf.Add(fertig);
        return async (a, b, c) =>
        {
            // The finally completes the source whether lauf finishes or throws, so a waiter is
            // released even after a failing step, while the exception still reaches the caller of
            // the wrapper. TrySetResult makes a second invocation of the same wrapper harmless.
            try { await lauf(a, b, c); }
            finally { fertig.TrySetResult(); }
        };
    }

    /// <summary>Ein Wert für die Ausgabe; null wird leer.</summary>
    static string Anzeige(object? wert) => wert?.ToString() ?? "";

    /// <summary>Ein Element für die Ausgabe: Typ und Name.</summary>
    static string Beschreibe(Interactive? element) =>
        element == null ? "-" : element.GetType().Name + (element is Control { Name.Length: > 0 } c ? " '" + c.Name + "'" : "");
    /// <summary>
    /// Zählt in einer Maske alle sichtbaren Texte, die nicht in ihren Platz passen,
    /// weil die Breite oder die Höhe nicht ausreicht.
    /// </summary>
    public static int TexteMessen(Control wurzel, string bezeichnung)
    {
        // n counts the texts found clipped and k counts the texts actually measured; both appear
        // in the summary line.
        int n = 0, k = 0;
        foreach (var tb in wurzel.GetVisualDescendants().OfType<TextBlock>())
        {
            // Hidden, empty or whitespace-only texts and blocks with no width yet are skipped and
            // do not count in k.
            if (!tb.IsEffectivelyVisible || string.IsNullOrWhiteSpace(tb.Text) || tb.Bounds.Width <= 0) continue;
            // Text mit bewusster Kürzung (…) ist gewollt.
            if (tb.TextTrimming != TextTrimming.None) continue;
            // Zeilenhöhe des tatsächlichen Schriftschnitts holen, kein Näherungsfaktor
            k++;
            // The measurement uses the block's own wrapping setting; a wrapping block is laid out
            // within its available width, a non-wrapping one with unbounded width, so the layout
            // reports the size the text would need.
            using var layout = new TextLayout(tb.Text, new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight), tb.FontSize, null, TextAlignment.Left, tb.TextWrapping, null, null, FlowDirection.LeftToRight, tb.TextWrapping == TextWrapping.NoWrap ? double.PositiveInfinity : Math.Max(0, tb.Bounds.Width - tb.Padding.Left - tb.Padding.Right), double.PositiveInfinity);
            var m = tb.Padding;
            double platzBreite = tb.Bounds.Width - m.Left - m.Right;
            double platzHoehe = tb.Bounds.Height - m.Top - m.Bottom;
            // Width is judged only for NoWrap blocks, because a wrapping block is laid out within
            // its width and its overflow shows as extra height. The 0.6 and 1.0 tolerances absorb
            // rounding. For example, Bounds 100×20 with padding 2 on every side leave a space of
            // 96×16, and a NoWrap text needing 97 wide exceeds 96.6 and is reported as BREITE.
            bool weitAb = tb.TextWrapping == TextWrapping.NoWrap && layout.Width > platzBreite + 0.6;
            bool hochAb = layout.Height > platzHoehe + 1.0;
            if (weitAb || hochAb)
            {
                n++;
                // Names the clipped text after its nearest named ancestor that does not come from
                // a control template, so the log points at a control declared in the mask; "?"
                // when there is none.
                string wer = tb.GetVisualAncestors().OfType<Control>().FirstOrDefault(a => !string.IsNullOrEmpty(a.Name) && a.TemplatedParent == null)?.Name ?? "?";
                System.Console.WriteLine($"  abgeschnitten {bezeichnung} [{wer}] '{tb.Text.Trim()}'" + $" Bedarf {layout.Width:0}×{layout.Height:0} Platz {platzBreite:0}×{platzHoehe:0}" + (weitAb ? " BREITE" : "") + (hochAb ? " HÖHE" : ""));
            }
        }
        // Printed even when nothing is clipped, e.g. "abgeschnitten Kunde: 0 von 42 Texten".
        System.Console.WriteLine($"abgeschnitten {bezeichnung}: {n} von {k} Texten");
        return n;
    }

    /// <summary>
    /// Renders the window into a bitmap sized from Bounds cast to int, so fractions are truncated:
    /// 800.6×600.4 gives 800×600 pixels. The step runners below reach it through
    /// Dispatcher.UIThread.InvokeAsync, because controls may only be rendered on the UI thread.
    /// </summary>
    private static void SpeichereFoto(Avalonia.Controls.Window fenster, string pfad)
    {
        using var bild = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize((int)fenster.Bounds.Width, (int)fenster.Bounds.Height));
        bild.Render(fenster);
        bild.Save(pfad);
        System.Console.WriteLine("Foto: " + pfad);
        System.Console.WriteLine("Titel: " + fenster.Title);
    }
    /// <summary>Text eines Menüeintrags aus seinem Kopf: ein Text selbst, bei einem Panel die Texte aller enthaltenen TextBlöcke.</summary>
    internal static string MenueKnopfText(MenuItem mi)
    {
        var kopf = mi.Header;
        // A Panel header yields the texts of its direct TextBlock children joined by spaces, e.g.
        // an icon plus "Neu" and "Kunde" gives "Neu Kunde". Other children are ignored and nested
        // panels are not searched.
        string text = kopf switch
        {
            string s => s,
            Panel p => string.Join(" ", p.Children.OfType<TextBlock>().Select(x => x.Text)),
            null => "",
            _ => kopf.ToString() ?? ""
        };
        return text;
    }

    internal static Avalonia.Media.Color FarbeAusHex(string x)
    {
        return Color.Parse(x);
    }

    internal static PwaDevice GeraeteTest(int id, string name, bool online, long sn, string hw)
    {
        // LastOnlineTimestamp is 1 when online and null otherwise, so it agrees with
        // DeviceIsOnline. The software version fields are the same for every device built here.
        PwaDevice dev = new PwaDevice { Id = id, Name = name, DeviceIsOnline = online, LastOnlineTimestamp = online ? 1 : null,
                    SerialNumber = sn, HwPlattform = hw, SoftwareVersionMajor = 11, SoftwareVersionVariant = 66, SoftwareVersionMinor = 0 };
        return dev;
    }

    /// <summary>
    /// Small selectors and filters over menu items, buttons, check boxes, windows, tiles and tree
    /// nodes, each reducing one element to a text or a yes/no answer.
    /// </summary>
    private sealed class af
    {
        internal string boy(QualitaetsEintrag q)
        {
            return q.Text;
        }
        internal bool boz(MenueKnoten a)
        {
            var result11 = true;
            return result11;
        }
        internal System.Collections.Generic.IEnumerable<MenuItem> bpb(Menu m)
        {
            var result9 = m.GetLogicalChildren().OfType<MenuItem>();
            return result9;
        }
        internal string bpc(MenuItem u)
        {
            string result7;
            // Items disabled directly or through a parent get " (grau)" appended, e.g. "Speichern
            // (grau)".
            result7 = StartArgumente.MenueKnopfText(u) + (u.IsEffectivelyEnabled ? "" : " (grau)");
            return result7;
        }
        internal bool bpd(MenuItem x)
        {
            var result5 = x.IsSubMenuOpen;
            return result5;
        }
        internal string bpe(SelectorItem x)
        {
            string result3;
            result3 = x.Text;
            return result3;
        }
        internal short bpf(ObsaTraModule x)
        {
            short result1;
            result1 = x.Number;
            return result1;
        }
        internal bool bpg(System.Collections.Generic.KeyValuePair<string, CheckBox> h)
        {
            // Compared with true, so an unset (null) IsChecked counts as unchecked.
            var result = (h.Value.IsChecked == true);
            return result;
        }
        internal string bph(System.Collections.Generic.KeyValuePair<string, CheckBox> h)
        {
            string result;
            result = h.Key;
            return result;
        }
        internal string bpi(Button b)
        {
            // The first TextBlock is read only when the content is a Grid; otherwise the null text
            // concatenates as empty. An enabled Grid button showing "Speichern" gives
            // "Speichern:an", and a disabled button with other content gives ":grau".
            return (b.Content is Grid gg ? gg.Children.OfType<TextBlock>().FirstOrDefault()?.Text : null) + ":" + (b.IsEnabled ? "an" : "grau");
        }
        internal bool bpj(Control c)
        {
            // Matches named controls, and also templated controls and TextBlocks whose Background
            // is the Brushes.Red instance itself. The comparison is by reference, so another brush
            // of the same red does not match.
            var result9 = ((!string.IsNullOrEmpty(c.Name) || (c is TemplatedControl t && t.Background == Brushes.Red)) || (c is TextBlock tb && tb.Background == Brushes.Red));
            return result9;
        }
        internal string bpk(Control c)
        {
            string result7;
            result7 = c.Name;
            return result7;
        }
        internal void bpl()
        {
        }
        internal void bpm()
        {
        }
        internal bool bpn(Control c)
        {
            var result1 = c.Name == "maskenPlatz";
            return result1;
        }
        internal bool bpo(Control a)
        {
            // Same rule as the ancestor lookup in TexteMessen: named and not created by a control
            // template.
            var result = (!string.IsNullOrEmpty(a.Name) && a.TemplatedParent == null);
            return result;
        }

        internal bool bpp(Window w)
        {
            var result = (w.IsActive);
            return result;
        }
        internal bool bpq(Window w)
        {
            var result = (w.IsActive);
            return result;
        }
        internal bool bpr(Window w)
        {
            var result = (w.IsActive);
            return result;
        }
        internal bool bps(FormPossition x)
        {
            var result = (x.Id == -4711);
            return result;
        }
        internal bool bpt(Window w)
        {
            var result = w.IsActive;
            return result;
        }
        internal bool bpu(Button x)
        {
            var result = ((x).DataContext is ButtonKachel k && k.IstAktiv);
            return result;
        }
        internal bool bpv(TreeViewItem x)
        {
            var result = x.IsSelected;
            return result;
        }
        internal string bpw(SmartProduct p)
        {
            string result;
            result = p.ToString();
            return result;
        }
        internal bool bpx(string x)
        {
            // The prefix includes the trailing space, so a bare "wartefoto" without an argument
            // does not match.
            var result = (x.StartsWith("wartefoto "));
            return result;
        }
        internal async Task bpy(PleaseWaitForm f)
        {
            // The state is read once, 200 ms after the call, whatever the form is doing at that
            // moment.
            await Task.Delay(200);
            Console.WriteLine("  [bitte-warten] vor Start: " + f.TestZustand());
        }
        internal object bpz(DataGridColumn c)
        {
            object result;
            result = c.Header;
            return result;
        }
        internal string bqa(CheckBox h)
        {
            // A null Tag gives an empty prefix. A checked box with Tag "Filter" gives "Filter ✓",
            // and an unchecked box with no Tag gives "".
            string s = (h.Tag?.ToString()) + (h.IsChecked == true ? " ✓" : "");
            return s;
        }
        internal bool bqb(UserControl u)
        {
            // Compares the runtime type name, so a subclass with a different name does not match
            // even if it derives from a matching type.
            var result = (u.GetType().Name.StartsWith("UcList") || u.GetType().Name.StartsWith("ZusatzArtikel"));
            return result;
        }
        internal string bqc(System.Reflection.PropertyInfo x)
        {
            string result;
            // Drops the first five characters of the property name, e.g. "FarbeRot" becomes "Rot".
            // A name shorter than five characters makes Substring throw.
            result = x.Name.Substring(5);
            return result;
        }
        internal System.Collections.Generic.IEnumerable<ObsaTra.Desktop.Masken.Stammdaten.ProductKey.BaumKnoten> bqd(
            ObsaTra.Desktop.Masken.Stammdaten.ProductKey.BaumKnoten k)
        {
            // Yields the node followed by its direct Kinder only; deeper descendants appear only
            // if the caller applies this again.
            var result = new[] { k }.Concat(k.Kinder);
            return result;
        }
        internal (ButtonKachel k, int i) bqe(ButtonKachel k, int i)
        {
            (ButtonKachel k, int i) t = (k, i);
            return t;
        }
        internal bool bqf((ButtonKachel k, int i) x)
        {
            var result = x.k.IstMarkiert;
            return result;
        }
        internal string bqg((ButtonKachel k, int i) x)
        {
            string result;
            // Index and trimmed tile text, e.g. a tile " Start " at index 2 gives "2:Start". bqh
            // builds the same text from separate arguments.
            result = x.i + ":" + x.k.Text.Trim();
            return result;
        }
        internal string bqh(ButtonKachel k, int i)
        {
            string result;
            result = i + ":" + k.Text.Trim();
            return result;
        }
    }

    private sealed class aj
    {
        public HauptfensterViewModel vm;
        public string wert;
        internal Task<string> bqn(string a, string b)
        {
            // Both arguments are ignored. The result is wert made absolute against the process's
            // current directory, returned as an already completed task.
            var result = Task.FromResult(Path.GetFullPath(wert));
            return result;
        }
        internal bool bqo(Control c)
        {
            var result = c.Name == wert;
            return result;
        }
    }

    private sealed class ak
    {
        public string[] popupSchritte;
        public StartArgumente.aj bqp;
        internal async Task bqq(TaltanorPopupFenster fenster, MaskeViewModel m)
        {
            TaltanorPopupFenster.Automatik = null;
            Console.WriteLine($"popup: '{fenster.Title}' Maske {m.GetType().Name}, Kopf '{(fenster.DataContext as TaltanorPopupFensterViewModel)?.KopfText}', NeuAnlageModus={m.NeuAnlageModus}, DatenGeaendert={m.DatenGeaendert}");
            foreach (string s in this.popupSchritte)
            {
                // Split at the first space only, so "foto a b.png" keeps "a b.png" whole as the
                // path. A non-foto step without a space gets "" as its argument.
                string[] t = s.Split(' ', 2);
                // The 500 ms wait and Background priority let pending layout and rendering run
                // before the screenshot is taken.
                if (t[0] == "foto") { await Task.Delay(500); await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(fenster, t[1]), DispatcherPriority.Background); }
                else { Console.Write("  [popup] "); await StartArgumente.StarteEinzelneAsync(this.bqp.vm, m, t[0], t.Length > 1 ? t[1] : ""); }
            }
            // Reports whether the popup is still visible after all steps and the DBKey of
            // PopupErgebnis, or "-" when there is none.
            Console.WriteLine($"popup Ende: offen={fenster.IsVisible}, Ergebnis {m.PopupErgebnis?.DBKey?.ToString() ?? "-"}");
        }
    }

    private sealed class am
    {
        public Window fenster;
    }

    private sealed class ao
    {
        public FrmPwaCrtTaskDeleteAndReset f;
    }

    private sealed class ap
    {
        public string[] t;
        public StartArgumente.ao bqz;
        /// <summary>
        /// Saves a screenshot of the held form's window to the path in t[1], where t is a step
        /// split at its first space.
        /// </summary>
        internal void bra()
        {
            SpeichereFoto(this.bqz.f.Fenster, t[1]);
        }
    }

    private sealed class aq
    {
        public string[] bw;

        internal async Task brb(FrmPwaDownload f)
        {
            await Task.Delay(300);

            // Steps run in order, each one awaited; unknown command words are skipped without
            // output.
            foreach (string s in bw)
            {
                string[] t = s.Split(' ', 2);
                switch (t[0])
                {
                    case "zustand":
                        Console.WriteLine("  [backupwahl] " + f.Zustand());
                        break;
                    case "foto":
                        // Same delay-then-Background-priority pattern as the popup steps, with a
                        // 400 ms wait.
                        await Task.Delay(400);
                        await Dispatcher.UIThread.InvokeAsync(() => SpeichereFoto(f.Fenster, t[1]),
                            DispatcherPriority.Background);
                        break;
                    case "zeile":
                        // The argument must be an integer. int.Parse throws on anything else,
                        // which ends the remaining steps.
                        f.WaehleZeile(int.Parse(t[1]));
                        break;
                    case "uebernehmen":
                        // Raising ClickEvent directly runs the handlers attached to the button's
                        // Click event without any pointer input; "abbrechen" does the same for
                        // BtnCancel.
                        f.BtnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "abbrechen":
                        f.BtnCancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }
        }
    }

    private sealed class au
    {
        public FrmPwaDownload f;
    }

    private sealed class av
    {
        public string[] t;
        public StartArgumente.au brk;
        internal void brl()
        {
            // Same as ap.bra, for a FrmPwaDownload window.
            SpeichereFoto(this.brk.f.Fenster, t[1]);
        }
    }

    private sealed partial class ax
    {
        public string[] ag;
    }

    private sealed class az
    {
        public FrmPwaCrtTask f;
    }

    private sealed class ba
    {
        public string[] t;
        public StartArgumente.az brq;
        internal void brr()
        {
            // Same as ap.bra, for a FrmPwaCrtTask window.
            SpeichereFoto(this.brq.f.Fenster, t[1]);
        }
    }
}
