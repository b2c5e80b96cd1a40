using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The checks behind the tree's warning and error marks, run on a module file the test makes.
    /// </summary>
    public class M5_ValidatorTests
    {
        [Fact]
        public void BrokenMailAccountIsReportedByItsValidator()
        {
            TestModuleFile.Open(TestModuleFile.Create("m5validator"));
            DataLoader dataLoader = DataLoaderFactory.Instance.GetDataLoader();
            var account = new EmailAccount(7) { Host = "", Sender = "kein-absender", User = "Schankwirt" };
            Assert.True(dataLoader.GetEmailAccountCtl().Insert(account));

            var validator = new EmailAccountValidator();
            TaltanorMessageContainer messages = validator.Validate(DataLoaderFactory.Instance.GetActiveModuleNr());

            Assert.True(messages.HasError());
            string text = messages.GetMessageStringAllType();
            Assert.Contains(Ausgabetexte.NoValidMailAddress + " kein-absender", text);
            Assert.Contains(Ausgabetexte.MissingInput.Replace("{0}", Ausgabetexte.SmtpServer), text);
            // A record of another kind is refused as such, and a valid account is valid.
            Assert.False(validator.IsValid(new EmailRecipient()));
            account.Host = "smtp.example.org";
            account.Sender = "bar@example.org";
            account.SetPassword("geheim", true);
            Assert.True(validator.IsValid(account));
        }

        [Fact]
        public void ModuleMessagesAreStampedWithTheirModuleUnlessTheDataIsGlobal()
        {
            // The test file's modules 1 and 2 are named "Modul 1" and "Modul 2".
            TestModuleFile.Open(TestModuleFile.Create("m5stamp", 2));

            TaltanorMessageContainer perModule = new OneMessageAModule(true).Validate();
            TaltanorMessageContainer global = new OneMessageAModule(false).Validate();

            Assert.Equal(new[] { 1, 2 }.Select(n => Ausgabetexte.Modul + " " + n + " (Modul " + n + "): Taste"),
                perModule.Messages.Select(m => m.MessageLocation));
            Assert.Equal(new[] { "Taste", "Taste" }, global.Messages.Select(m => m.MessageLocation));
        }

        /// <summary>
        /// A check that finds one fault in every module.
        /// </summary>
        private class OneMessageAModule : TaltanorValidator
        {
            private readonly bool moduleData;
            internal OneMessageAModule(bool moduleData) { this.moduleData = moduleData; }
            internal override bool IsModuleData => moduleData;
            internal override TaltanorMessageContainer Validate(short moduleNr)
            {
                var container = new TaltanorMessageContainer(Name);
                container.Add(MessageType.ERROR, "Taste", "defekt " + moduleNr);
                return container;
            }
            internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer = null)
            {
            }
        }

        [Fact]
        public void ScaleDoorsSharingADescriptionAreBothReported_AndADoorWithoutOneOnlyMissesIt()
        {
            DataLoader dataLoader = TestModuleFile.Open(TestModuleFile.Create("m5tueren"));
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            foreach (string description in new[] { "Tür", "Tür", null })
            {
                var scaleDoor = new ScaleDoor(moduleNr) { Description = description };
                scaleDoor.SetLockDisplayLock(new LockDisplayLock(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0));
                Assert.True(dataLoader.GetScaleDoorCtl().Insert(scaleDoor));
            }

            List<string> texts = new ScaleDoorValidator().Validate(moduleNr).Messages.Select(m => m.MessageText).ToList();

            Assert.Equal(2, texts.Count(t => t == Ausgabetexte.ScaleDoorDescriptionNotUnique + " Tür"));
            Assert.Single(texts, Ausgabetexte.NoDiscription);
        }

        [Fact]
        public void ADisplayCarryingTheAllowedNumberOfKeysPasses_AndANewKeyOnItIsReported()
        {
            DataLoader dataLoader = TestModuleFile.Open(TestModuleFile.Create("m5display"));
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            var display = new CanNode(moduleNr) { BusId = 5, Description = "M5 Display", Type = CanNodeTypeEnum.DISPLAY_MODULE };
            Assert.True(dataLoader.GetCanNodeCtl().Insert(display));
            var pils = new DrinkArticle { Plu = 4950, Name = "M5 Pils" };
            pils.SetType(DrinkArticleTypeEnum.KNOWN);
            Assert.True(dataLoader.GetDrinkArticleCtl().Insert(pils));
            // The allowance is the basic-settings maximum plus the key places of the display's board.
            int erlaubt = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxSpecialKeysOnDisplay
                + (dataLoader.GetCircuitBoardCtl().GetCircuitBoardByBusID(moduleNr, display.BusId)?.KeyQuantity ?? 0);
            for (int nr = 1; nr <= erlaubt; nr++)
            {
                var key = new Key(moduleNr) { Type = KeyTypeEnum.TAP, SequenceNumber = nr };
                key.SetCanNode(display);
                key.SetDrinkArticle(pils);
                Assert.True(dataLoader.GetKeyCtl().Insert(key));
            }
            var neu = new Key(moduleNr) { Type = KeyTypeEnum.CODECAP, SequenceNumber = 200 };
            neu.SetCanNode(display);
            neu.SetDrinkArticle(pils);
            var beimNeuen = new TaltanorMessageContainer("M5");

            TaltanorMessageContainer modul = new KeyValidator().Validate(moduleNr);
            new KeyValidator().Validate(neu, beimNeuen);

            Assert.DoesNotContain(modul.Messages, m => m.MessageText.StartsWith("Auf einem Display sollen maximal"));
            Assert.Contains(beimNeuen.Messages, m => m.MessageText.StartsWith("Auf einem Display sollen maximal"));
        }

        [Fact]
        public void SpecialUsersAreLookedUpByTheirFullNumber()
        {
            DataLoader dataLoader = TestModuleFile.Open(TestModuleFile.Create("m5users"));
            // Opened as the program opens a file: the check first repairs the special users.
            DataLoaderFactory.Instance.OpenKonfigConnections();
            new DBCheck(dataLoader).DoFix();
            var validator = new UserValidator();
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            Assert.Equal("", validator.Validate(moduleNr).GetMessageStringAllType());

            // The system user 99999 in a group other than AUTOMATIC is reported.
            User system = dataLoader.GetUserCtl().GetUser((int)SpecialUserEnum.SYSTEM);
            system.SetUserGroup(dataLoader.GetUserCtl().GetUser(9000).UserGroup);
            TaltanorMessageContainer messages = validator.Validate(moduleNr);
            Assert.EndsWith("--> Wrong UserGroup", Assert.Single(messages.Messages).MessageText);
        }
    }
}
