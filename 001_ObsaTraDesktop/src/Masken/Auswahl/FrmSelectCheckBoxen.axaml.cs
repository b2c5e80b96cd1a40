/*
 * Asks for a subset of smart products and returns the chosen ones, or null when nothing is chosen.
 * The choice comes either from preset indices in FesteAuswahl, which skips the dialog, or from a
 * modal check-box dialog. In the dialog, the check-box handlers fill a shared list. The OK button
 * confirms that list, and any other way of closing discards it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl {

    public static class FrmSelectCheckBoxen {
        /// <summary>
        /// Preset indices into the product list; when non-null it replaces the dialog. An empty
        /// array or a negative first entry yields null, as if cancelled. It is read here but not
        /// cleared.
        /// </summary>
        public static int[] FesteAuswahl { get; set; }

        public static async Task<List<SmartProduct>> AuswaehlenAsync(List<SmartProduct> smartProducts) {
            List<SmartProduct> gewaehlt;
            int[] selected = FesteAuswahl;
            if (selected != null) {
                // Indices at or past the list length are dropped, so with three products {0, 5, 2}
                // yields products 0 and 2.
                gewaehlt = selected.Length == 0 || selected[0] < 0 ? null : selected.Where(i => i < smartProducts.Count).Select(i => smartProducts[i]).ToList();
            }
            else {
                var owner = DialogBesitzer.Fenster();
                gewaehlt = new();
                bool ok = false;

                var panel = new StackPanel { Margin = new Thickness(12, 12, 12, 0) };
                foreach (var sp in smartProducts) {
                    CheckBox cb = new CheckBox {
                        Content = sp.GetTopInfo(),
                        Margin = new Thickness(3, 2),
                        MinHeight = 0,
                    };
                    // The list follows click order, not display order: checking product 2 and then
                    // product 0 returns [2, 0]. Unchecking removes the entry again.
                    cb.IsCheckedChanged += (a, b) => {
                        if (cb.IsChecked == true) gewaehlt.Add(sp);
                        else gewaehlt.Remove(sp);
                    };
                    panel.Children.Add(cb);
                }

                Window fenster = new Window {
                    Width = 337,
                    Height = 456,
                    CanResize = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    FontSize = Farbschemata.HauptGroesse,
                    ShowInTaskbar = false
                };

                //  Button
                var ok_btn = new Button {
                    Content = Ausgabetexte.Ok,
                    Width = 75,
                    Height = 28,
                    IsDefault = true
                };
                ok_btn.Classes.Add("taltanorKnopf");

                var cancel_btn = new Button {
                    Content = Ausgabetexte.Cancel,
                    Width = 75,
                    Height = 28,
                    IsCancel = true
                };
                cancel_btn.Classes.Add("taltanorKnopf");

                ok_btn.Click += (a, b) => {
                    ok = true;
                    fenster.Close();
                };
                cancel_btn.Click += (a, b) => {
                    fenster.Close();
                };

                fenster.Content = new DockPanel {
                    Children = {
                        new StackPanel {
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Margin = new Thickness(12, 16),
                            [DockPanel.DockProperty] = Avalonia.Controls.Dock.Bottom,
                            Children ={
                                    ok_btn,cancel_btn
                                },
                        },
                     new ScrollViewer {
                      Content=   panel,
                     }
                    }
                };
                // Without an owner window no dialog appears, ok stays false and the result is
                // null.
                if (owner != null) await fenster.ShowDialog(owner);
                // Only the OK handler sets ok, so Cancel, Escape or closing the window all discard
                // the collected list.
                if (!ok) gewaehlt = null;
            }
            return gewaehlt;
        }
    }
}
