/*
 * Handles deleting a module from the main window view model. The module is looked up by number,
 * and the active module is refused. Any open form may veto the deletion over unsaved data. The
 * user confirms once, or twice if the module has a domain assigned. Then its data and module file
 * are cleared and its entries are removed from the key-value store, drink articles and images.
 * Finally the active module is reloaded. Small static helpers normalize spaces, build module image
 * names and describe menu entries as text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Mux;
using Svg.Skia;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace ObsaTra.Desktop.ViewModels
{
    public partial class HauptfensterViewModel : ViewModelBase
    {
        /// <summary>
        /// Modules shown in the installation selection.
        /// </summary>
        private List<ObsaTraModule> _modules = [];
        /// <summary>
        /// Form connectors that are shown as folder nodes.
        /// </summary>
        private static readonly HashSet<FormConnectorEnum> OrdnerKnoten =
        [
            FormConnectorEnum.MODULE_SETTINGS,
            FormConnectorEnum.DEVICES_AND_CASHES,
            FormConnectorEnum.SELFSERVICE,
            FormConnectorEnum.SYSTEM_COMPONENTS,
            FormConnectorEnum.AUTOCLEANING,
            FormConnectorEnum.WEIGHING_EQUIPMENT,
            FormConnectorEnum.BASIC_DATA,
            FormConnectorEnum.GLOBAL_SETTINGS,
            FormConnectorEnum.MAIL_SETTING,
            FormConnectorEnum.KEYS_AND_USER,
            FormConnectorEnum.DRINK_ARTICLE_GROUP,
            FormConnectorEnum.SCALES_CARGO,
        ];
        /// <summary>
        /// Static, settable path to the support executable, built below the application's base
        /// directory.
        /// </summary>
        public static string QSupportPfad { get; set; } =
            Path.Combine(AppContext.BaseDirectory, "DALRETIA-QSupport", "DALRETIA-QSupport.exe");

        /// <summary>
        /// Fully opaque brushes, shared by all instances as static fields.
        /// </summary>
        private static readonly IBrush PwaOnline = new SolidColorBrush(Colors.GreenYellow, 1d);
        private static readonly IBrush PwaOffline = new SolidColorBrush(Colors.Red, 1d);

        /// <summary>
        /// Deletes the module with the given number after confirmation and reloads the active module.
        /// </summary>
        /// <param name="nr">The <see cref="ObsaTraModule"/> nr to be deleted</param>
        [RelayCommand]
        public async Task ModulLoeschenAsync(short nr)
        {
            var factory = DataLoaderFactory.Instance;
            // Find yields null when no module has this number, and the command then ends without
            // any message.
            var modul = factory.GetModuls().Find(x => x.Number == nr);
            if (modul == null)
                return;

            // Deleting the currently active module is refused with a message, and nothing is
            // changed.
            if (modul.Number == factory.GetActiveModuleNr())
            {
                await Dialog.ZeigeAsync(Ausgabetexte.DeleteNotAllowedOnActualModule, "Confirmation",
                    DialogKnoepfe.Ok);
                return;
            }

            // With a form open, a true result from its unsaved-data check abandons the deletion
            // before any confirmation is shown.
            if (Maske != null)
            {
                //Abbruch auf grund von ungespeicherten Daten
                bool nichtGespeichert = await Maske.AbbruchWegenUngespeicherterDatenAsync();
                if (nichtGespeichert)
                    return;
            }

            // The "{0}" placeholder is replaced by the module description, and any result other
            // than Ok ends the command.
            var result = await Dialog.ZeigeAsync(
                Ausgabetexte.DeleteModule.Replace("{0}", modul.Description),
                "Confirmation",
                DialogKnoepfe.OkAbbrechen);

            if (result != DialogErgebnis.Ok)
                return;

            DataLoader loader = factory.GetDataLoader();

            // A second confirmation is needed only when the domain name controller exists and
            // GetDomain returns something other than int.MinValue, which is treated as no domain.
            if (loader.GetCanDomainNameCtl() != null &&
                loader.GetCanDomainCtl().GetDomain(modul.Number) != int.MinValue)
            {
                var result1 = await Dialog.ZeigeAsync(
                    Ausgabetexte.DeleteModuleOnDomain.Replace("{0}", modul.Description),
                    "Confirmation",
                    DialogKnoepfe.OkAbbrechen);

                if (result1 != DialogErgebnis.Ok)
                    return;
            }

            // An exception from any cleanup step is kept and shown afterwards, and the steps after
            // the failing one are skipped, but the reload below still runs.
            Exception? ex = null;
            try
            {
                // The config connection is opened before the module data is cleared, and the
                // module file is deleted only after that connection is closed.
                var con = factory.GetConnection(DbId.CONFIG_MODULE, modul.Number);
                factory.ClearClearModuleData(modul.Number);
                factory.CloseConnection(con);
                File.Delete(Path.Combine(modul.FilePath, modul.FileName));
                loader.GetKeyValueStoreCtl().RemoveModule(modul);
                loader.GetDrinkArticlesInUseCtl(false).DeleteModule(modul);
                // The null-conditional call skips image cleanup when no smart image controller
                // exists.
                loader.GetSmartImageCtl()?.DeleteModuleImages(modul.Number);
            }
            catch (Exception e)
            {
                ex = e;
            }
            if (ex != null)
            {
                // The exception message follows the error text after a single space.
                await Dialog.ZeigeAsync(Ausgabetexte.Error + " " + ex.Message, "", DialogKnoepfe.Ok);
            }

            this.PrepareDataLoaderSwap();
            // The active module number is unchanged by this command, because deleting the active
            // module is refused above.
            await this.ModulNeuLadenAsync(factory.GetActiveModuleNr());
        }

        /// <summary>
        /// Removes leading, trailing and duplicated spaces from a string
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static string NormalisiereWhitespace(string t) =>
    string.Join(" ", (t ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries));
        /// <summary>
        /// Builds the image name for the network state and number of the given module.
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string BuildeModulImagePath(ObsaTraModule m) =>
    MuxTaltanorModule.GetModuleNrImageName(
    DataLoaderFactory.Instance.TaltanorComposite
        .GetTaltanorModule((short)m.Number)?.NetworkState ?? TaltanorCompositeNetworkState.UNKNOWN,
    m.Number);

        /// <summary>
        /// Describes a menu entry with its state and its children as text.
        /// </summary>
        private static string BeschreibeMenueEintrag(object o)
        {
            // Any object that is not a menu entry is described as an em dash.
            if (o is not MenueEintrag eintrag)
                return "—";

            // Children are described recursively and comma-separated in brackets; null children
            // add nothing, while an empty list adds " []".
            string kinder = eintrag.Kinder == null
                ? ""
                : " [" + string.Join(", ", eintrag.Kinder.Select(BeschreibeMenueEintrag)) + "]";
            // For example, an active entry "File" with one inactive, childless child "Save" gives
            // "File [Save (grau)]".
            return eintrag.Text + (eintrag.Aktiv ? "" : " (grau)") + kinder;
        }
    }
}
