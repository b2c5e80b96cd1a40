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
