using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Tests;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// A new module file passes the program's check (DBCheck) after it is opened as the program
    /// opens it.
    /// </summary>
    public class M1_ModuleFileCheckTests
    {
        [Fact]
        public void NewModuleFile_PassesTheCheck()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("geprueft"));
            Assert.NotNull(loader);

            // As the program opens a file: the connections are opened and DBCheck repairs, then checks.
            DataLoaderFactory.Instance.OpenKonfigConnections();
            new DBCheck(loader).DoFix();
            DBCheckMessageContainer check = new DBCheckMessageContainer();
            new DBCheck(loader).DoCheck(check, false);
            Assert.False(check.HasErrorMessages(), string.Join(Environment.NewLine, check.ReportStringList()));
        }
    }
}
