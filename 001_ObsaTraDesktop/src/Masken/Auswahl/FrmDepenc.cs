/*
 * Shows a construction dependency structure as a read-only tree in a fixed-size window that has
 * only an Exit button. ZeigeAsync places the given dependencies under a new root, then Kinder and
 * Geschwister call each other recursively to turn the root's nodes into expanded TreeViewItems.
 * Both a node's children and its siblings are nested under that node's item. The window is handed
 * to ImportTabelle.ZeigenAsync for display.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Model.Components;

namespace ObsaTra.Desktop.Masken.Auswahl;

public static class FrmDepenc
{
    public static async Task ZeigeAsync(ConstructionDependencies dependencies)
    {
        var tree = new TreeView
        {
            Margin = new Thickness(12, 12, 12, 0)
        };

        if (dependencies != null)
        {
            // The passed dependencies become a child of a new root built on an empty SmartProduct,
            // and the walk starts from that root's nodes.
            var baum = new ConstructionDependencies(new SmartProduct());
            baum.AddChild(dependencies);
            Kinder(baum.Root, tree.Items);
            // The root's siblings are added at top level next to its children.
            Geschwister(baum.Root, tree.Items);
        }

        var btnExit = new Button
        {
            Content = Ausgabetexte.Exit,
            Width = 113,
            Height = 35,
            IsCancel = true,
            Classes = { "taltanorKnopf" },
            HorizontalAlignment = HorizontalAlignment.Right,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(12, 8)
        };

        var fenster = new Window
        {
            Title = "FrmSelect",
            Width = 590,
            Height = 314,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            FontSize = Farbschemata.HauptGroesse,
            Background = new SolidColorBrush(Color.Parse("#E1E1E1")),
            Content = new DockPanel
            {
                Children =
                {
                    btnExit,
                    tree
                }
            }
        };

        btnExit.Click += (_, _) => fenster.Close();
        // Only the button is docked. DockPanel fills its last child by default, so the tree,
        // listed after the button, takes the remaining space.
        DockPanel.SetDock(btnExit, Dock.Bottom);

        // ShowDialog throws without an owner window: ZeigenAsync shows it modal over a visible
        // owner and on its own otherwise, as the other dialogs here do.
        await ImportTabelle.ZeigenAsync(fenster);
    }

    private static TreeViewItem Knoten(SmartProduct p)
    {
        return new TreeViewItem
        {
            Header = p.GetType().Name + ": " + p.GetTopInfo() + ", " + p.GetMiddleInfo() + ", " + p.GetButtonInfo(),
            IsExpanded = true
        };
    }

    private static void Kinder(TaltanorNode node, ItemCollection ziel)
    {
        foreach (var kind in node.ChildNodes)
        {
            var prod = kind.GetProduct();
            // A child without a product is skipped, and its whole subtree is skipped with it.
            if (prod == null) continue;

            var item = Knoten(prod);
            ziel.Add(item);

            Kinder(kind, item.Items);
            Geschwister(kind, item.Items);
        }
    }

    private static void Geschwister(TaltanorNode node, ItemCollection ziel)
    {
        // Siblings become sub-items of the current node's item, not its peers, so each sibling
        // chain shows as deeper nesting.
        foreach (var geschw in node.SiblingNodes)
        {
            var prod = geschw.GetProduct();
            var item = Knoten(prod);
            ziel.Add(item);

            Kinder(geschw, item.Items);
            Geschwister(geschw, item.Items);
        }
    }
}
