/*
 * Forwards the view's article button clicks to its view model, which does the actual work. Each
 * handler fetches the view model through Vm and does nothing when there is none; async handlers
 * await the view model's methods inside async void event handlers.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using ObsaTra.Model.Data;
using System;

namespace ObsaTra.Desktop.Masken.Stammdaten.Scales
{
    public partial class UcScaleGeneralCargoView : MaskeView
    {
        public UcScaleGeneralCargoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read from DataContext on every access, so a swapped DataContext is picked up, and a
        /// DataContext of another type gives null.
        /// </summary>
        private UcScaleGeneralCargoViewModel? Vm => DataContext as UcScaleGeneralCargoViewModel;

        private async void Artikel_Click(
            object? sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            if(Vm != null)
            {
                await Vm.CmdSelectDrinkArticleAsync();
            }
        }

        private async void ArtikelEdit_Click(
            object? sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (Vm != null)
            {
                await Vm.BtnEditArtikelAsync();
            }
        }

        private void ArtikelWeg_Click(
            object? sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            Vm?.BtnRemoveArtikel();
        }

        private async void Weitere_Click(
            object? sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            if(Vm != null)
            {
                await Vm.CmdAddAdditionalArticleAsync();
            }
        }

        private void ArtikelLoeschen_Click(
            object? sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The clicked control's DataContext is used as the row to delete; anything other than
            // a GridAdditionalValidArticle is passed on as null.
            Vm?.DeleteAdditionalArticle(
                (sender as Avalonia.Controls.Control)?.DataContext
                as GridAdditionalValidArticle);
        }
    }
}
