/*
 * Routes clicks from this view's buttons to the matching command on the UcScalesViewModel,
 * choosing the command by each button's string Tag. A data template builds a small image-only
 * delete button for each row; it uses the same click handler and is tagged "ZeileWeg", so a click
 * removes the row object bound to that button.
 */
using Avalonia;
using Avalonia.Interactivity;
using System;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.SystemComponents;

public partial class UcScalesView : MaskeView
{
    private async void ArtikelLoeschen_Click(object? sender, RoutedEventArgs e)
    {
        // The click is ignored unless the view is bound to its view model and the sender is a
        // button.
        if (DataContext is not UcScalesViewModel vm || sender is not Button btn)
            return;

        switch (btn.Tag as string)
        {
            case "TuerNeu":
                await vm.CmdNewDoorAsync();
                break;
            case "TuerEdit":
                await vm.BtnEdtScaleDoorAsync();
                break;
            case "CanNode":
                await vm.CmdNewCanNodeAsync();
                break;
            case "PoolNeu":
                await vm.CmdNewContainerScalePoolAsync();
                break;
            case "PoolEdit":
                await vm.BtnEdtContainerScalePoolAsync();
                break;
            case "Artikel":
                await vm.CmdSelectDrinkArticleAsync();
                break;
            case "ArtikelEdit":
                await vm.BtnEditArtikelAsync();
                break;
            case "Weitere":
                await vm.CmdAddAdditionalArticleAsync();
                break;
            case "ZeileWeg":
                // The row object is read from the button's DataContext; if it is not a
                // GridAdditionalValidArticle, null is passed.
                vm.DeleteAdditionalArticle(btn.DataContext as GridAdditionalValidArticle);
                break;
            default:
                await Task.CompletedTask;
                break;
        }

        // "ArtikelWeg" matches no case above, so the switch reaches default and the removal runs
        // here, without awaiting.
        if (btn.Tag as string == "ArtikelWeg")
        {
           vm.BtnRemoveArtikel();
        }
    }

    private IDataTemplate CreateArtikelLoeschenTemplate()
    {
        // Both template parameters are ignored; each call builds a new button, so every row gets
        // its own button and DataContext.
        return new FuncDataTemplate<object>((_, _) => BuildArtikelLoeschenButton());
    }

    private Control BuildArtikelLoeschenButton()
    {
        // An alpha of 0x00 makes the background transparent, and zero border and padding leave
        // only the 16-pixel icon visible.
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Center,
            Tag = "ZeileWeg"
        };
        button.Click += ArtikelLoeschen_Click;

        var image = new Image
        {
            Width = 16,
            Height = 16
        };
        button.Content = image;
        // The converter turns the resource name string into the image source.
        image.Bind(Image.SourceProperty, new Binding
        {
            Source = "Delete_On_16px",
            Converter = TaltanorBildConverter.Instanz
        });

        return button;
    }
}
