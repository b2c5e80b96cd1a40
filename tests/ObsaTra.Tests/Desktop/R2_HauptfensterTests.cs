using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.VisualTree;
using ObsaTra.Desktop;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Desktop.Views;
using ObsaTra.Model;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The main window over a module file the test creates, clicked with the mouse: the device
    /// buttons, the mask footer, the colour scheme's areas and the tree's quality filter.
    /// </summary>
    public class R2_HauptfensterTests
    {
        private static readonly HeadlessUnitTestSession Sitzung = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(R2_HauptfensterTests).Assembly);

        /// <summary>Opens the file in the main window as the start does with --datei.</summary>
        private static async Task<(HauptfensterViewModel, Hauptfenster)> Oeffnen(string datei)
        {
            HauptfensterViewModel vm = new HauptfensterViewModel();
            Hauptfenster fenster = new Hauptfenster { DataContext = vm };
            StartArgumente.Anwenden(new[] { "--testlauf", "--datei", datei }, fenster, vm, null);
            fenster.Show();
            for (int i = 0; i < 200 && (vm.Laedt || !vm.DatenGeladen); i++)
                await Task.Delay(50);
            return (vm, fenster);
        }

        private static Button Knopf(Window fenster, string name) =>
            fenster.GetVisualDescendants().OfType<Button>().Single(b => b.Name == name);

        /// <summary>A left click of the mouse in the middle of the button.</summary>
        private static async Task Klicken(Window fenster, Button knopf)
        {
            Point mitte = knopf.TranslatePoint(new Point(knopf.Bounds.Width / 2, knopf.Bounds.Height / 2), fenster)!.Value;
            fenster.MouseDown(mitte, MouseButton.Left);
            fenster.MouseUp(mitte, MouseButton.Left);
            await Task.Delay(100);
        }

        [Fact]
        public async Task DeviceButtons_AreBoundToTheDeviceCommands_AndRebootAsksFirst()
        {
            string datei = TestModuleFile.Create("r2geraet");

            string frage = await Sitzung.Dispatch(async () =>
            {
                (HauptfensterViewModel vm, Hauptfenster fenster) = await Oeffnen(datei);
                Assert.Same(vm.GeraetRebootCommand, Knopf(fenster, "btnReboot").Command);
                Assert.Same(vm.GeraetRestartCommand, Knopf(fenster, "btnRestart").Command);
                Assert.Same(vm.VncCommand, Knopf(fenster, "btnVnc").Command);
                Assert.Same(vm.AnlageAuswaehlenCommand, Knopf(fenster, "btnAnlage").Command);
                Assert.True(Knopf(fenster, "btnRestart").IsEffectivelyVisible);

                Dialog.FesteAntwort = DialogErgebnis.Nein;
                await Klicken(fenster, Knopf(fenster, "btnReboot"));
                Dialog.FesteAntwort = null;
                fenster.Close();
                return Dialog.LetzterText;
            }, System.Threading.CancellationToken.None);

            Assert.Equal(Ausgabetexte.RestartObsatra.Replace("{0}", ObsaTra.DataManager.DataLoaderFactory.Instance.IpAddress), frage);
        }
    }
}
