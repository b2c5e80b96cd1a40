using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The module settings masks that offer "apply to other modules" (they open the duplicate
    /// window), through their view models on a module file the test creates.
    /// </summary>
    public class D5_ModuleinstellungenMaskenTests
    {
        private static T Maske<T>(T vm, MenueKnoten knoten) where T : MaskeViewModel
        {
            vm.Starten(knoten);
            return vm;
        }

        private static MenueKnoten Modulknoten(FormConnectorEnum fce, DataLoader loader) =>
            new MenueKnoten(fce, new DBKey(DataLoaderFactory.Instance.GetActiveModuleNr(),
                DataLoaderFactory.Instance.GetActiveModuleNr()), new ModuleValidator(), loader.GetModuleCtl());

        [Fact]
        public void Illumination_PercentAboveHundred_IsNotSaved_AValidOneReachesTheModuleFile()
        {
            string file = TestModuleFile.Create("d5licht");
            DataLoader loader = TestModuleFile.Open(file);
            UcIlluminationViewModel vm = Maske(new UcIlluminationViewModel(), Modulknoten(FormConnectorEnum.ILLUMINATION, loader));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            int bisher = loader.GetModuleCtl().GetModule(modul).IlluminationHighPercent;

            vm.NmIlluminationHighPercent = "150";
            Assert.False(vm.SaveData());
            Assert.Equal(bisher, loader.GetModuleCtl().GetModule(modul).IlluminationHighPercent);

            int neu = bisher == 77 ? 78 : 77;
            vm.NmIlluminationHighPercent = neu.ToString();
            Assert.True(vm.SaveData());

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            loader = TestModuleFile.Open(file);
            Assert.Equal(neu, loader.GetModuleCtl().GetModule(modul).IlluminationHighPercent);
        }

        [Fact]
        public void BonPrint_CutSwitchedOn_IsSavedIntoTheModuleFlags()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5bon"));
            UcBonPrintViewModel vm = Maske(new UcBonPrintViewModel(), Modulknoten(FormConnectorEnum.BON_PRINT, loader));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();

            vm.ChkbxBonPrintEnabled = true;
            vm.ChkbxBonPrintCut = !vm.ChkbxBonPrintCut;
            bool cut = vm.ChkbxBonPrintCut;
            Assert.True(vm.UnterOptionenAktiv);
            Assert.True(vm.DataChanged());
            Assert.False(vm.BtnApplyToModulsEnabled);

            Assert.True(vm.SaveData());
            Module gespeichert = loader.GetModuleCtl().GetModule(modul);
            Assert.True(gespeichert.ModuleBonPrint.Enabled);
            Assert.Equal(cut, gespeichert.ModuleBonPrint.Cut);
            Assert.False(vm.DataChanged());
        }

        [Fact]
        public void TableSettings_NewRangeTypedIntoTheEmptyRow_IsSaved()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("d5tisch"));
            short modul = DataLoaderFactory.Instance.GetActiveModuleNr();
            MenueKnoten knoten = new MenueKnoten(FormConnectorEnum.TABLE_SETTINGS, new DBKey(modul, modul),
                new AllowedTableRangeValidator(), loader.GetAllowedTableRangeCtl());
            UcTableSettingsViewModel vm = Maske(new UcTableSettingsViewModel(), knoten);
            int vorher = loader.GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(modul).Count;
            BereichZeile leer = vm.Bereiche[^1];
            Assert.True(leer.IstNeuzeile);

            Dialog.FesteAntwort = DialogErgebnis.Ok;
            try
            {
                leer.Start = "10";
                leer.End = "20";
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            Assert.True(vm.Bereiche[^1].IstNeuzeile);
            Assert.True(vm.DataChanged());

            Assert.True(vm.SaveData());
            List<AllowedTableRange> bereiche = loader.GetAllowedTableRangeCtl().GetReservoir().GetSmartProducts(modul);
            Assert.Equal(vorher + 1, bereiche.Count);
            Assert.Contains(bereiche, b => b.Start == 10 && b.End == 20);
        }
    }
}
