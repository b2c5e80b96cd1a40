using ObsaTra.Tests;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The error paths of opening a module file that need no valid file: a missing and a broken one.
    /// </summary>
    public class M1_ModuleFileErrorTests
    {
        [Fact]
        public void MissingOrBrokenFile_IsNotOpened()
        {
            string folder = Path.Combine(TestModuleFile.Folder, "errors");
            Directory.CreateDirectory(folder);
            Assert.Null(TestModuleFile.Open(Path.Combine(folder, "fehlt.66.taltanor")));

            string broken = Path.Combine(folder, "kaputt.66.taltanor");
            File.WriteAllBytes(broken, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            Assert.Null(TestModuleFile.Open(broken));
        }
    }
}
