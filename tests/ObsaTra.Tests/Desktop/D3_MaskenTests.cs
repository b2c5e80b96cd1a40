using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken;
using ObsaTra.Desktop.Masken.Stammdaten;
using ObsaTra.Desktop.Masken.Stammdaten.Scales;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// Opens module files and master-data masks the way the main window does: the file is loaded
    /// and checked (DBCheck.DoFix), the mask comes from MaskenFabrik and starts on the tree node,
    /// or on a tile of the node's tile menu, whose selection restarts the mask.
    /// </summary>
    internal static class D3_Masken
    {
        internal static DataLoader Laden(string datei)
        {
            DataLoader loader = TestModuleFile.Open(datei);
            Assert.NotNull(loader);
            new DBCheck(loader).DoFix();
            return loader;
        }

        /// <summary>
        /// Writes the open file, closes it and opens it again.
        /// </summary>
        internal static DataLoader NeuLaden(string datei)
        {
            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            DataLoaderFactory.Instance.ShutDown(false);
            return Laden(datei);
        }

        internal static T Oeffnen<T>(FormConnectorEnum fce, Func<SmartProduct, bool> kachel = null) where T : MaskeViewModel
        {
            MenueBaum baum = new MenueBaum(DataLoaderFactory.Instance.GetActiveModuleNr());
            baum.CrtFormConnectorTree(TaltanorUserLevel.DEVELOPMENT);
            MenueKnoten knoten = baum.FindKnoten(fce);
            T vm = (T)MaskenFabrik.Erzeuge(fce);
            MenueKnoten start = knoten;
            if (ButtonMenue.Benoetigt(fce))
            {
                ButtonMenue menue = new ButtonMenue(knoten, ShowTreeNodeState.ALL);
                menue.AuswahlGeaendert += k => { if (k != null) vm.Starten(k.Knoten); };
                start = (kachel == null ? menue.Sichtbare.FirstOrDefault() : menue.AlleKacheln.FirstOrDefault(k => kachel(k.Produkt)))?.Knoten ?? knoten;
            }
            vm.Starten(start);
            return vm;
        }
    }

    /// <summary>
    /// Master-data masks through their view models on a module file the test creates: new and
    /// changed records reach the file and are read back after it is reopened; the checks the
    /// masks make before saving refuse bad input.
    /// </summary>
    public class D3_MaskenTests
    {
        [Fact]
        public async Task User_NewWithKeyCode_IsSavedChangedAndDeleted()
        {
            string datei = TestModuleFile.Create("d3benutzer");
            D3_Masken.Laden(datei);
            UcUserViewModel vm = D3_Masken.Oeffnen<UcUserViewModel>(FormConnectorEnum.USER);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.NmId = 321;
            vm.NmTeam = "12";
            vm.CodeSetzen(vm.AccessCodes.Count - 1, "4455");
            Assert.True(await vm.SpeichernAsync());

            DataLoader loader = D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcUserViewModel>(FormConnectorEnum.USER, p => (p as User)?.Id == 321);
            Assert.Equal("12", vm.NmTeam);
            Assert.Equal("4455", vm.CodesText);
            Assert.False(vm.DataChanged());
            vm.NmTeam = "13";
            Assert.True(await vm.SpeichernAsync());
            Assert.Equal(13, loader.GetUserCtl().GetUser(321).Team);

            Dialog.FesteAntwort = DialogErgebnis.Ja;
            try
            {
                await vm.LoeschenCommand.ExecuteAsync(null);
            }
            finally
            {
                Dialog.FesteAntwort = null;
            }
            Assert.Null(loader.GetUserCtl().GetUser(321));
        }

        [Fact]
        public async Task User_TakenOrReservedNumber_IsNotSaved()
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d3benutzernr"));
            int anzahl = loader.GetUserCtl().GetReservoir().GetSmartProducts().Count;
            UcUserViewModel vm = D3_Masken.Oeffnen<UcUserViewModel>(FormConnectorEnum.USER);
            await vm.NeuCommand.ExecuteAsync(null);

            // A number another user holds, and a reserved number that the new file already holds.
            vm.NmId = loader.GetUserCtl().GetReservoir().GetSmartProducts().First(u => u.Id > 0 && u.Id < 980).Id;
            Assert.False(await vm.SpeichernAsync());
            vm.NmId = 990;
            Assert.False(await vm.SpeichernAsync());

            Assert.Equal(anzahl, loader.GetUserCtl().GetReservoir().GetSmartProducts().Count);
        }

        [Fact]
        public async Task UserGroup_TimesAndPriceGroupTimes_AreSaved_AnInvalidTimeIsNot()
        {
            string datei = TestModuleFile.Create("d3gruppezeit");
            D3_Masken.Laden(datei);
            UcUserGroupViewModel vm = D3_Masken.Oeffnen<UcUserGroupViewModel>(FormConnectorEnum.USER_GROUPS);
            string gruppe = vm.LblUserGroup;
            vm.DtpkTimeEnabled = "06:30:00";
            vm.BtnAddEntry();
            vm.HappyHourSetzen(0, 2, "17:00");
            Assert.True(await vm.SpeichernAsync());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcUserGroupViewModel>(FormConnectorEnum.USER_GROUPS);
            Assert.Equal(gruppe, vm.LblUserGroup);
            Assert.Equal("06:30:00", vm.DtpkTimeEnabled);
            Assert.Equal("2@17:00", vm.HappyHourText);

            vm.BtnAddEntry();
            vm.HappyHourSetzen(vm.HappyHourZeilen.Count - 1, 1, "25:00");
            Assert.False(await vm.SpeichernAsync());
        }

        [Fact]
        public void GlobalSettingsMasks_ChangedFields_AreReadBackFromTheFile()
        {
            string datei = TestModuleFile.Create("d3global");
            D3_Masken.Laden(datei);
            UcCurrencyViewModel waehrung = D3_Masken.Oeffnen<UcCurrencyViewModel>(FormConnectorEnum.CURRENCY);
            waehrung.DrpCurrencyText = waehrung.CurrencyItems.First(x => x.IdString == "GBP");
            Assert.True(waehrung.SaveDataAndNotify());
            UcGlobalSettingsCreditViewModel kredit = D3_Masken.Oeffnen<UcGlobalSettingsCreditViewModel>(FormConnectorEnum.TIME_LIMITS);
            kredit.NmCreditDeleteMinutes = "45";
            kredit.ChkMinusCreditDeleteMinutes = true;
            kredit.NmMinusCreditDeleteMinutes = "49";
            Assert.True(kredit.SaveDataAndNotify());
            UcUserSettingsViewModel benutzer = D3_Masken.Oeffnen<UcUserSettingsViewModel>(FormConnectorEnum.USER_SETTINGS);
            benutzer.EdtDayChangeTime = "05:30";
            Assert.True(benutzer.SaveDataAndNotify());

            D3_Masken.NeuLaden(datei);
            waehrung = D3_Masken.Oeffnen<UcCurrencyViewModel>(FormConnectorEnum.CURRENCY);
            Assert.Equal(("GBP", "£"), (waehrung.EdtCurrencyText, waehrung.EdtSymbol));
            kredit = D3_Masken.Oeffnen<UcGlobalSettingsCreditViewModel>(FormConnectorEnum.TIME_LIMITS);
            Assert.Equal(("45", "49"), (kredit.NmCreditDeleteMinutes, kredit.NmMinusCreditDeleteMinutes));
            benutzer = D3_Masken.Oeffnen<UcUserSettingsViewModel>(FormConnectorEnum.USER_SETTINGS);
            Assert.Equal("05:30:00", benutzer.EdtDayChangeTime);
            Assert.False(waehrung.DataChanged() || kredit.DataChanged() || benutzer.DataChanged());
        }

        [Fact]
        public void BillingSettings_ChangedFields_AreReadBack_ATransitionOutOfRangeIsNotSaved()
        {
            string datei = TestModuleFile.Create("d3abrechnung");
            D3_Masken.Laden(datei);
            UcBillingSettingsViewModel vm = D3_Masken.Oeffnen<UcBillingSettingsViewModel>(FormConnectorEnum.BILLING_SETTINGS);
            vm.ChkAutoBilling = !vm.ChkAutoBilling;
            bool automatisch = vm.ChkAutoBilling;
            vm.DrpListModeUnauthTapActivities = vm.UnauthTapActivitiesItems.First(x => x.Id != vm.DrpListModeUnauthTapActivities?.Id);
            int zapfaktivitaeten = vm.DrpListModeUnauthTapActivities.Id;
            vm.SchichtzeitSetzen(vm.ShiftDayTimes.Count - 1, "06:00");
            vm.SchichtzeitSetzen(vm.ShiftDayTimes.Count - 1, "14:00");
            vm.ChkShiftTransitionMinutes = true;
            vm.NmShiftTransitionMinutes = "7";
            Assert.True(vm.SaveDataAndNotify());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcBillingSettingsViewModel>(FormConnectorEnum.BILLING_SETTINGS);
            Assert.Equal(automatisch, vm.ChkAutoBilling);
            Assert.Equal(zapfaktivitaeten, vm.DrpListModeUnauthTapActivities.Id);
            Assert.Equal("6:00, 14:00", vm.ShiftDayTimesText);
            Assert.Equal("7", vm.NmShiftTransitionMinutes);

            vm.NmShiftTransitionMinutes = "100000";
            Assert.False(vm.SaveDataAndNotify());
        }

        [Fact]
        public void BillingSettings_AClearedShiftTime_KeepsTheTimesAfterIt()
        {
            string datei = TestModuleFile.Create("d3schichtluecke");
            D3_Masken.Laden(datei);
            UcBillingSettingsViewModel vm = D3_Masken.Oeffnen<UcBillingSettingsViewModel>(FormConnectorEnum.BILLING_SETTINGS);
            vm.SchichtzeitSetzen(vm.ShiftDayTimes.Count - 1, "06:00");
            vm.SchichtzeitSetzen(vm.ShiftDayTimes.Count - 1, "14:00");
            vm.SchichtzeitSetzen(0, "");
            Assert.True(vm.SaveDataAndNotify());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcBillingSettingsViewModel>(FormConnectorEnum.BILLING_SETTINGS);
            Assert.Equal("14:00", vm.ShiftDayTimesText);
        }

        [Fact]
        public async Task MailRecipient_WithoutAddress_IsNotSaved_WithOneItIs()
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d3empfaenger"));
            UcMailAccountsViewModel konto = D3_Masken.Oeffnen<UcMailAccountsViewModel>(FormConnectorEnum.MAIL_ACCOUNT);
            await konto.NeuCommand.ExecuteAsync(null);
            konto.EdtHost = "smtp.example.org";
            konto.EdtSender = "kasse@example.org";
            konto.EdtUser = "kasse";
            konto.EdtPassword = "geheim";
            Assert.True(konto.SaveDataAndNotify());

            UcMailRecipientViewModel vm = D3_Masken.Oeffnen<UcMailRecipientViewModel>(FormConnectorEnum.MAIL_RECIPIENT);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtEmail = "";
            Assert.False(vm.SaveDataAndNotify());
            Assert.Empty(loader.GetEmailRecipientCtl().GetReservoir().GetSmartProducts());

            vm.EdtEmail = "chef@example.org";
            Assert.True(vm.SaveDataAndNotify());
            EmailRecipient gespeichert = Assert.Single(loader.GetEmailRecipientCtl().GetReservoir().GetSmartProducts());
            Assert.Equal(("chef@example.org", "smtp.example.org"), (gespeichert.Email, gespeichert.EmailAccount.Host));
        }

        [Fact]
        public async Task OpenCargo_NewPool_IsReadBack_AToleranceOutOfRangeIsNotSaved()
        {
            string datei = TestModuleFile.Create("d3offen");
            D3_Masken.Laden(datei);
            UcScaleOpenCargoViewModel vm = D3_Masken.Oeffnen<UcScaleOpenCargoViewModel>(FormConnectorEnum.OPEN_CARGO);
            await vm.NeuCommand.ExecuteAsync(null);
            vm.EdtDescription = "Offene Ware";
            vm.NmOverToleranceMl = "12";
            vm.ChkbxUseGlobalSettings = false;
            vm.NmPoolSettleMinutes = "5";
            Assert.True(await vm.SpeichernAsync());

            D3_Masken.NeuLaden(datei);
            vm = D3_Masken.Oeffnen<UcScaleOpenCargoViewModel>(FormConnectorEnum.OPEN_CARGO);
            Assert.Equal(("Offene Ware", "12", "5"), (vm.EdtDescription, vm.NmOverToleranceMl, vm.NmPoolSettleMinutes));

            vm.NmOverToleranceMl = "999999";
            Assert.False(await vm.SpeichernAsync());
        }

        [Fact]
        public void ArticleTable_EditedCell_ReachesTheFile()
        {
            string datei = TestModuleFile.Create("d3tabelle");
            DataLoader loader = D3_Masken.Laden(datei);
            DrinkArticle pils = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
            pils.SetType(DrinkArticleTypeEnum.KNOWN);
            Assert.True(loader.GetDrinkArticleCtl().Insert(pils));
            UcArticleTableViewModel vm = D3_Masken.Oeffnen<UcArticleTableViewModel>(FormConnectorEnum.ARTICLE_TABLE);
            int zeile = vm.Zeilen.ToList().FindIndex(z => z.Name == "Pils");

            vm.ZelleSetzen(zeile, nameof(ArtikelTabellenZeile.ShortName2), "vom Fass");
            Assert.True(vm.SaveDataAndNotify());

            loader = D3_Masken.NeuLaden(datei);
            Assert.Equal("vom Fass", loader.GetDrinkArticleCtl().GetReservoir().GetSmartProducts().Single(a => a.Plu == 4801).ShortName2);
        }

        [Fact]
        public void ArticleTable_EditedCell_StaysChangedAfterSorting()
        {
            DataLoader loader = D3_Masken.Laden(TestModuleFile.Create("d3tabellesort"));
            DrinkArticle pils = new DrinkArticle { Plu = 4801, Name = "Pils", ShortName1 = "Pils" };
            pils.SetType(DrinkArticleTypeEnum.KNOWN);
            Assert.True(loader.GetDrinkArticleCtl().Insert(pils));
            UcArticleTableViewModel vm = D3_Masken.Oeffnen<UcArticleTableViewModel>(FormConnectorEnum.ARTICLE_TABLE);
            Assert.False(vm.DataChanged());

            vm.ZelleSetzen(vm.Zeilen.ToList().FindIndex(z => z.Name == "Pils"), nameof(ArtikelTabellenZeile.ShortName2), "vom Fass");
            vm.Sortieren(1);
            Assert.True(vm.DataChanged());
        }
    }
}
