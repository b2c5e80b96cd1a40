/*
 * Copies product images from an images configuration database in a temporary folder into the
 * application's own image store. ZeigeAsync loads that database once to list the product-image
 * ids. It takes the choice either from preset positions or from a thumbnail dialog. It then loads
 * the database a second time and saves each chosen image's Base64 data through the loader's
 * SmartImageCtl.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl;
public static class FrmSelectImages {
    /// <summary>
    /// Preset positions into the id list, used once: ZeigeAsync clears it before applying it, so
    /// the next call shows the dialog again.
    /// </summary>
    public static int[] FesteAuswahl { get; set; }
    /// <summary>
    /// Builds a fresh control and reservoir and fills them from the database file in tmpFolder. It
    /// hands back the still-open connection, which the caller must close.
    /// </summary>
    static SmartImageCtl Lesen(string tmpFolder, out SQLiteTaltanorConnection verbindung) {
        var factory = new ImageFactory();
        var tmpCtl = new SmartImageCtl(factory, new SmartImageReservoir());
        verbindung = new SQLiteTaltanorConnection(DBUtilities.CrtConnectionString(DbId.CONFIG_IMAGES, tmpFolder));
        verbindung.Open();
        new DataLoader52().DatenEinlesen(factory, tmpCtl, verbindung);
        return tmpCtl;
    }
    public static async Task ZeigeAsync(string tmpFolder) {
        var tmpCtl = Lesen(tmpFolder, out SQLiteTaltanorConnection verbindung);
        // The first load's connection is closed before the choice is made; the dialog works from
        // tmpCtl alone.
        verbindung.Close();
        var ids = tmpCtl.GetReservoir().GetSmartProducts(ImageType.PRODUCT_IMAGE).Select(i => i.Id).ToList();
        List<int> uebernahme;
        var transf = FesteAuswahl;
        if (transf != null) {
            FesteAuswahl = null;
            // Positions outside the id list are skipped: with ids [14, 20, 31] and preset {2, -1,
            // 7}, only id 31 is taken.
            uebernahme = transf.Where(i => i >= 0 && i < ids.Count).Select(i => ids[i]).ToList();
            Console.WriteLine($"sscbilder: {ids.Count} Bilder, übernommen {uebernahme.Count}");
        } else {
            uebernahme = await DialogAsync(tmpCtl, ids);
        }
        // An empty choice means no second database read and nothing saved.
        if (uebernahme.Count == 0) return;

        // A separate second load supplies the image data, and its connection stays open until
        // every chosen image is saved.
        var quelle = Lesen(tmpFolder, out SQLiteTaltanorConnection quelleVerbind);
        var destCtl = DataLoaderFactory.Instance.GetDataLoader().GetSmartImageCtl();
        foreach (var i in uebernahme) {
            destCtl.SaveImage(quelle.GetImageBase64(i), int.MinValue, ImageType.PRODUCT_IMAGE);
        }
        quelleVerbind.Close();
    }
    private static async Task<List<int>> DialogAsync(SmartImageCtl tmpCtl, List<int> ids) {
        var owner = DialogBesitzer.Fenster();

        var gewaehlt = new List<int>();

        var liste = new ListBox {
            SelectionMode = SelectionMode.Multiple,
            Height = 299,
            Margin = new Thickness(2, 12, 2, 0),
            Background = Brushes.White,
            ItemsPanel = new FuncTemplate<Panel>(() => new WrapPanel())
        };
        // Each item carries its image id in Tag, which the select button reads back.
        foreach (int i in ids)
            liste.Items.Add(new ListBoxItem {
                Tag = i,
                Width = 70,
                Height = 70,
                Padding = new Thickness(5),
                Content = new Image {
                    Width = 60,
                    Height = 60,
                    Source = ArtikelBilder.AusBase64(tmpCtl.GetImageBase64(i))
                },
            });

        var fenster = new Window {
            Title = "FrmSelectImages",
            Width = 542,
            Height = 367,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            FontSize = Farbschemata.HauptGroesse
        };

        var button = new Button {
            Height = 48,
            Margin = new Thickness(2, 6, 2, 2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children = {
                        new Image { Width = 32, Height = 32, Source = TaltanorBilder.Hole("Folder_32px") },
                        new TextBlock { Text = Ausgabetexte.Select, VerticalAlignment = VerticalAlignment.Center }
                }
            }
        };
        button.Classes.Add("taltanorKnopf");
        // Only this button fills gewaehlt; closing the window any other way returns an empty list.
        button.Click += (a, b) => {
            gewaehlt.AddRange(liste.SelectedItems
                 .OfType<ListBoxItem>()
                 .Select(i => (int)i.Tag));
            fenster.Close();
        };

        var control = new UserControl {
            Content = new DockPanel {
                Children = { button, liste },
            },
        };
        // With the button docked at the bottom, the list, as the last child, fills the remaining
        // space.
        DockPanel.SetDock(button, Avalonia.Controls.Dock.Bottom);
        control.Classes.Add("maske");

        fenster.Content = control;
        // Without an owner no dialog appears and the empty list comes back, so nothing is saved.
        if (owner != null) await fenster.ShowDialog(owner);
        return gewaehlt;
    }
}
