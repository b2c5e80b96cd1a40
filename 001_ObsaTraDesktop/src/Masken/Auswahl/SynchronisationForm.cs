/*
 * Shows a dialog for synchronising configuration data between the PC and the device, and reports
 * which direction the user chose. The static ZeigeAsync builds the form, whose constructor lays
 * out the controls and fills them from DataLoaderFactory.Instance. It then awaits the window, and
 * afterwards runs any transfer that a button click queued in _danach. The upload and download
 * handlers only record Ergebnis and queue the work before closing the window. The actual transfer
 * with its wait form therefore runs after the dialog is gone. The device image starts as a default
 * and is replaced asynchronously once the hardware platform is known.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Desktop.Menue;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl
{
    public sealed partial class SynchronisationForm
    {
        /// <summary>
        /// Design size of the window, and the reference point that Anordnen measures growth from.
        /// </summary>
        private const double Breite0 = 655;
        private const double Hoehe0 = 389;
        private readonly Canvas _canvas = new();
        private readonly Border _rahmenObsatra;
        private readonly Border _rahmenConfig;
        /// <summary>
        /// Transfer work queued by a button click. ZeigeAsync runs it only after the window has
        /// closed, and it stays null when the user just exits.
        /// </summary>
        private Func<Task>? _danach;
        /// <summary>
        /// One-shot hook run when the next dialog window opens. ZeigeAsync clears it before use, so
        /// it fires for a single dialog only.
        /// </summary>
        public static Func<SynchronisationForm, Task>? Automatik { get; set; }
        public Button BtnSendToSSA, BtnSendToPC, BtnExit;

        public Window Fenster { get; }
        public TextBlock LblObsatraChanged { get; }
        public TextBlock LblConfigurationChanged { get; }
        public TextBlock LblIPAddress { get; }
        public TextBlock LblConfigurationName { get; }
        public TextBlock LblIPAddressLastDate { get; }
        public TextBlock LblConfigurationLasteDate { get; }
        public Image PnlObsatra { get; }
        public string GeraeteBild { get; private set; } = "SA21_Module";
        /// <summary>
        /// Stays at the enum's default unless an upload or download handler sets it before closing.
        /// </summary>
        public SynchronisationErgebnis Ergebnis { get; private set; }

        public static async Task<SynchronisationErgebnis> ZeigeAsync()
        {
            var dlg = new SynchronisationForm();
            if (Automatik != null)
            {
                // The hook is copied and cleared before the handler is attached, so a later
                // ZeigeAsync call cannot run it a second time.
                var a = Automatik; Automatik = null;
                dlg.Fenster.Opened += (_, _) => a(dlg);
            }
            // _danach is read only after this await returns, so any transfer starts once the
            // dialog has finished.
            await ImportTabelle.ZeigenAsync(dlg.Fenster);
            if (dlg._danach != null)
                await dlg._danach();
            return dlg.Ergebnis;
        }

        private SynchronisationForm()
        {
            Fenster = ImportTabelle.Fenster(Ausgabetexte.MN_mniSynchronice, Breite0, Hoehe0);
            FensterPosition.Anbinden(Fenster, FormConnectorEnum.SYNCHRONATION_FORM);

            LblObsatraChanged = Hinweis();
            LblConfigurationChanged = Hinweis();
            _rahmenObsatra = new Border
            {
                Width = 157, Height = 91, Background = Brushes.LightSalmon,
                Child = LblObsatraChanged
            };
            _rahmenConfig = new Border
            {
                Width = 158, Height = 91, Background = Brushes.LightSalmon,
                Child = LblConfigurationChanged
            };
            LblIPAddress = new TextBlock();
            LblConfigurationName = new TextBlock();
            LblIPAddressLastDate = new TextBlock();
            LblConfigurationLasteDate = new TextBlock();
            // The device image has no source here. TranslateComponent sets it through
            // SetzeGeraeteBild.
            PnlObsatra = new Image { Width = 150, Height = 150, Stretch = Stretch.Uniform };
            var imgPC = new Image { Width = 150, Height = 150, Stretch = Stretch.Fill,
                Source = TaltanorBilder.Hole("Laptop") };
            // The height argument differs per arrow button; the width of 280 is later widened by
            // Anordnen.
            BtnSendToSSA = PfeilKnopf(Ausgabetexte.SendDataToObsatra, 74);
            BtnSendToPC = PfeilKnopf(Ausgabetexte.SendDataToPC, 70);
            BtnExit = ImportTabelle.Knopf(Ausgabetexte.Exit, "Cancel_On_32px", 116, 41);
            BtnExit.Width = 116;

            _canvas.Children.AddRange(new Control[]
            {
                _rahmenConfig, _rahmenObsatra, LblIPAddress, LblConfigurationName,
                LblIPAddressLastDate, LblConfigurationLasteDate, BtnExit, imgPC,
                PnlObsatra, BtnSendToSSA, BtnSendToPC
            });
            // These elements sit on the left side and keep fixed positions. The right-side
            // elements are placed in Anordnen so they can follow the window width.
            Canvas.SetLeft(_rahmenConfig, 24); Canvas.SetTop(_rahmenConfig, 19);
            Canvas.SetLeft(LblConfigurationName, 24); Canvas.SetTop(LblConfigurationName, 267);
            Canvas.SetLeft(LblConfigurationLasteDate, 24); Canvas.SetTop(LblConfigurationLasteDate, 290);
            Canvas.SetLeft(imgPC, 27); Canvas.SetTop(imgPC, 113);
            Canvas.SetLeft(BtnSendToSSA, 188); Canvas.SetTop(BtnSendToSSA, 111);
            Canvas.SetLeft(BtnSendToPC, 188); Canvas.SetTop(BtnSendToPC, 191);
            Fenster.Content = _canvas;
            // The first call uses the design size, so dx and dy are 0 and the right side starts at
            // its base coordinates.
            Anordnen(Breite0, Hoehe0);
            Fenster.SizeChanged += (_, e) => Anordnen(e.NewSize.Width, e.NewSize.Height);

            // Both handlers may close the window and set _danach, which ZeigeAsync then runs.
            BtnSendToSSA.Click += async (_, _) => await UploadAsync();
            BtnSendToPC.Click += async (_, _) => await DownloadAsync();
            BtnExit.Click += (_, _) => Fenster.Close();
            Fenster.KeyDown += (_, e) =>
            {
                if (Tastenkuerzel.Passt(e, TastenAktion.Abbrechen)) Fenster.Close();
            };
            Tastatur.F1Anbinden(Fenster, "Synchronisation");
            // Must run after the buttons and banners exist, because it enables, hides and fills
            // them.
            TranslateComponent();
        }

        private static TextBlock Hinweis() => new()
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Thickness(2)
        };

        /// <summary>
        /// Builds a button whose content is a Panel holding an Image at index 0 with a TextBlock
        /// over it. SetzePfeil depends on that exact order.
        /// </summary>
        private static Button PfeilKnopf(string text, double hoehe)
        {
            var knopf = new Button { Height = hoehe, Width = 280, Padding = new Thickness(0) };
            knopf.Classes.Add("taltanorKnopf");
            knopf.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            knopf.VerticalContentAlignment = VerticalAlignment.Stretch;
            var bg = new Panel();
            bg.Children.Add(new Image { Stretch = Stretch.Fill });
            bg.Children.Add(new TextBlock
            {
                Text = text, FontWeight = FontWeight.Bold, FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            });
            knopf.Content = bg;
            return knopf;
        }

        /// <summary>
        /// Swaps the arrow picture by casting the content back to the Panel and Image that
        /// PfeilKnopf created. Any other content would make the cast throw.
        /// </summary>
        private static void SetzePfeil(Button knopf, string bild)
            => ((Image)((Panel)knopf.Content)!.Children[0]).Source = TaltanorBilder.Hole(bild);

        /// <summary>
        /// Shifts the right-side controls by how far the window exceeds the design size. For
        /// example, a width of 755 gives dx 100, which moves the device banner to 573 and widens
        /// both arrow buttons to 380. Sizes below 655 by 389 clamp to 0, so nothing moves left or
        /// up.
        /// </summary>
        private void Anordnen(double w, double h)
        {
            var dx = Math.Max(0, w - Breite0);
            var dy = Math.Max(0, h - Hoehe0);
            Canvas.SetLeft(_rahmenObsatra, 473 + dx); Canvas.SetTop(_rahmenObsatra, 8);
            Canvas.SetLeft(PnlObsatra, 476 + dx); Canvas.SetTop(PnlObsatra, 113);
            Canvas.SetLeft(LblIPAddress, 493 + dx); Canvas.SetTop(LblIPAddress, 267);
            Canvas.SetLeft(LblIPAddressLastDate, 493 + dx); Canvas.SetTop(LblIPAddressLastDate, 290);
            // The exit button is the only control that also follows the height, through dy, so it
            // stays near the bottom edge.
            Canvas.SetLeft(BtnExit, 514 + dx); Canvas.SetTop(BtnExit, 336 + dy);
            BtnSendToSSA.Width = 280 + dx;
            BtnSendToPC.Width = 280 + dx;
        }

        private void TranslateComponent()
        {
            var dl = DataLoaderFactory.Instance;
            var comp = dl.TaltanorComposite;
            // Both buttons start disabled and both banners hidden. Each is switched on below only
            // when its change flag is set.
            BtnSendToPC!.IsEnabled = BtnSendToSSA!.IsEnabled = false;
            LblIPAddress.Text = dl.IpAddress;
            LblConfigurationName.Text = Path.GetFileName(dl.FullPath);
            _rahmenConfig.IsVisible = _rahmenObsatra.IsVisible = false;
            LblIPAddressLastDate.Text = comp.ObsatraChangedDate.ToShortDateString()
                + " / " + comp.ObsatraChangedDate.ToShortTimeString();
            LblConfigurationLasteDate.Text = comp.ConfigChangedDate.ToShortDateString()
                + " / " + comp.ConfigChangedDate.ToShortTimeString();

            // Device-side changes enable the download to the PC and show its banner with an active
            // left arrow. Otherwise the arrow is shown greyed.
            if (comp.ObsatraChanged)
            {
                LblObsatraChanged.Text = Ausgabetexte.ObsatraDataChanged;
                _rahmenObsatra.IsVisible = true;
                BtnSendToPC!.IsEnabled = true;
                SetzePfeil(BtnSendToPC!, "ArrowToLeft");
            }
            else SetzePfeil(BtnSendToPC!, "ArrowToLeft_inactive");

            // PC-side configuration changes enable the upload to the device in the same way, with
            // a right arrow.
            if (comp.ConfigChanged)
            {
                LblConfigurationChanged.Text = Ausgabetexte.ConfigDataChanged;
                _rahmenConfig.IsVisible = true;
                BtnSendToSSA!.IsEnabled = true;
                SetzePfeil(BtnSendToSSA!, "ArrowToRight");
            }
            else SetzePfeil(BtnSendToSSA!, "ArrowToRight_inactive");

            // A default image is shown at once. SetObsaTraImageAsync runs without being awaited
            // and may replace it later.
            SetzeGeraeteBild("SA21_Module");
            _ = SetObsaTraImageAsync(comp);
        }

        private void SetzeGeraeteBild(string bild)
        {
            GeraeteBild = bild;
            PnlObsatra.Source = TaltanorBilder.Hole(bild);
        }

        /// <summary>Bestimmt das Gerätebild anhand der echten Geräteplattform/-ausstattung.</summary>
        private async Task SetObsaTraImageAsync(TaltanorComposite c)
        {
            // Without a master or standalone module there is no device to depict, so an error icon
            // is shown instead.
            var module = c.GetMasterOrAloneModule();
            if (module == null)
            {
                SetzeGeraeteBild("Error_On_32px");
                return;
            }
            var loader = DataLoaderFactory.Instance.GetDataLoader();
            Module? mod = loader.GetModuleCtl().GetModule(module.ModuleId);
            var plattform = (HwPlattformEnum)mod.HwPlattform;
            // The platform reported by the device overrides the stored one when it matches one of
            // the two names. With no ApiClient, the text is Unknown and the stored platform is
            // kept.
            string hw = ObsaTraClient.ApiClient == null ? Ausgabetexte.Unknown
                : await ObsaTraClientProzessor.GetHwPlattform(DataLoaderFactory.Instance.IpAddress);
            if (hw.Equals("SSA16U", StringComparison.OrdinalIgnoreCase)) plattform = HwPlattformEnum.SSA16;
            if (hw.Equals("SSA21U", StringComparison.OrdinalIgnoreCase)) plattform = HwPlattformEnum.SSA21;

            // An SSA16 with at least one CAN display gets the tower image. For other platforms,
            // the network state chooses the image. A state other than ALONE or MASTER leaves the
            // image that was already set.
            if (plattform == HwPlattformEnum.SSA16)
            {
                bool disp = loader.GetCanDisplayCtl().GetCanDisplays(module.ModuleId).Count > 0;
                SetzeGeraeteBild(disp ? "DispensingTower_SSA16" : "SA16_Module");
            }
            else if (module.NetworkState == TaltanorCompositeNetworkState.ALONE)
                SetzeGeraeteBild("SA21_Module");
            else if (module.NetworkState == TaltanorCompositeNetworkState.MASTER)
                SetzeGeraeteBild("DispensingTower_SSA21");
        }

        private async Task UploadAsync()
        {
            // The device address comes from the label that TranslateComponent filled. An empty
            // label is passed on as an empty string.
            var ip = LblIPAddress.Text ?? "";
            var version = await ObsaTraClientProzessor.GetMainVersion(ip);
            // A non-null result means the device version rules out a transfer. The message is
            // shown and the window stays open.
            var fehler = DataLoaderFactory.Instance.GetTransferError(version, ip);
            if (fehler != null)
            {
                await Dialog.ZeigeAsync(fehler, Ausgabetexte.Error, DialogKnoepfe.Ok);
                return;
            }
            // The configuration check may also stop the upload. In that case Ergebnis and _danach
            // are left unchanged.
            if (!await CheckErrorBevoreUploadAsync()) return;
            Ergebnis = SynchronisationErgebnis.Upload;
            _danach = async () =>
            {
                var pwf = new PleaseWaitForm(PleaseWaitJob.UPLOAD_DATA);
                pwf.SetUploadObsatraParm(DataLoaderFactory.Instance.IpAddress);
                // The composite is marked as synced only when the wait form reports Ok. A failed
                // or cancelled transfer leaves the change flags as they were.
                if (await pwf.ZeigeAsync() == BitteWartenErgebnis.Ok)
                    DataLoaderFactory.Instance.TaltanorComposite.MarkSyncedAfterUpload();
            };
            Fenster.Close();
        }

        private static async Task<bool> CheckErrorBevoreUploadAsync()
        {
            var meldungen = DataLoaderFactory.Instance.GetDataLoader().CheckErrorBevoreUpload();
            // With no errors the upload proceeds without any dialog.
            if (!meldungen.HasError()) return true;
            // Collects the text of both serious and ordinary errors, with no limit on the number
            // of messages.
            string nachricht = meldungen.GetMessageString(
                new[] { MessageType.ERROR_SERIOUS, MessageType.ERROR }, false, int.MaxValue);
            // A technician or higher may override ordinary errors by answering Ok. Serious errors
            // can never be overridden.
            if (ObsaTraConfig.Instance.GetLoginLevel() >= TaltanorUserLevel.TECHNICIAN
                && !meldungen.HasErrorSerious())
            {
                var ergebnis = await Dialog.ZeigeAsync(
                    Ausgabetexte.IgnoreUploadErrorInConfig + Environment.NewLine + Environment.NewLine + nachricht,
                    Ausgabetexte.Error, DialogKnoepfe.OkAbbrechen);
                return ergebnis == DialogErgebnis.Ok;
            }
            // The support hint is prepended only for serious errors. Either way, the upload is
            // refused.
            string praefix = meldungen.HasErrorSerious()
                ? Ausgabetexte.PleaseCallTheSupport + Environment.NewLine + Environment.NewLine : "";
            await Dialog.ZeigeAsync(praefix + Ausgabetexte.NoUploadErrorInConfig + Environment.NewLine + Environment.NewLine + nachricht,
                Ausgabetexte.Error, DialogKnoepfe.Ok);
            return false;
        }

        /// <summary>
        /// Unlike the upload, no version or configuration check runs here. Returning a completed
        /// task keeps the signature usable from the click handler.
        /// </summary>
        private Task DownloadAsync()
        {
            Ergebnis = SynchronisationErgebnis.Download;
            _danach = async () =>
            {
                var pwf = new PleaseWaitForm(PleaseWaitJob.DOWNLOAD_DATA);
                pwf.SetDownloadDataParm(DataLoaderFactory.Instance.IpAddress);
                if (await pwf.ZeigeAsync() == BitteWartenErgebnis.Ok)
                    DataLoaderFactory.Instance.TaltanorComposite.MarkSyncedAfterDownload();
            };
            Fenster.Close();
            return Task.CompletedTask;
        }

        /// <summary>Testzustand: Titel, Datei, IP, Knöpfe, Hinweise und Bild.</summary>
        public string TestZustand()
            => $"Titel '{Fenster.Title}' Datei '{LblConfigurationName.Text}' Ip '{LblIPAddress.Text}' "
               + $"Senden {(BtnSendToSSA!.IsEnabled ? "aktiv" : "grau")} Laden {(BtnSendToPC!.IsEnabled ? "aktiv" : "grau")} "
               + $"Hinweis PC {(_rahmenConfig.IsVisible ? "'" + LblConfigurationChanged.Text + "'" : "aus")} "
               + $"Hinweis Gerät {(_rahmenObsatra.IsVisible ? "'" + LblObsatraChanged.Text + "'" : "aus")} "
               + $"Bild {GeraeteBild} Datum PC '{LblConfigurationLasteDate.Text}'";
    }
}
