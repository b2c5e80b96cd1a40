/*
 * Supplies the localized texts for the article image mask. Three label strings are looked up in
 * App.svLanguage.Translations by their Texts_de keys when the view model is created, and are kept
 * in plain properties.
 */
namespace ObsaTra.Desktop.Masken.Stammdaten
{
    using System.Net.Http;
    using System.Text.Json;

    using Avalonia.Controls;
    using Avalonia.Platform;
    using Avalonia.Threading;

    using ObsaTra.Model;
    using ObsaTra.Model.Data;
    using ObsaTra.Model.Portal;
    using ObsaTra.Model.Settings;

    using ObsaTra.Library;

    using ApiImageClient;
    using SkiaSharp;
    using PdfSharp.Pdf;
    using PdfSharp.Drawing;
    using Svg.Skia;
    using Avalonia.Controls.Primitives;

    using Model.Portal.ArticleImage;

    using Avalonia.Data;
    using Avalonia.Media.Imaging;

    public class UcArticleImagesViewModel : UcMaskViewModel
    {
        #region Properties

        /// <summary>
        /// The text is fixed at construction. These setters raise no change notification, so a
        /// later assignment does not refresh a view that is already bound.
        /// </summary>
        public string TxtDeleteImage { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleImages_txtDeleteImage];
        public string TxtDeleteUnusedImages { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleImages_txtDeleteUnusedImages];
        public string BtnSwitch { get; set; } = App.svLanguage.Translations[Texts_de.UcArticleImages_btnSwitch];

        #endregion
    }
}
