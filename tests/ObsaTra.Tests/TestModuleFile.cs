using System.Runtime.CompilerServices;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;

// The model keeps its state in singletons (ObsaTraConfig, DataLoaderFactory, LogWriter): the tests
// of this assembly run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObsaTra.Tests
{
    /// <summary>
    /// Makes module files for the tests in a temp folder through the program's own code: the new
    /// file assistant (AssistenceCtl) copies the empty templates, packs them and loads the file
    /// through DataLoaderFactory, as the desktop's "new file" does.
    /// </summary>
    internal static class TestModuleFile
    {
        /// <summary>
        /// Temp folder of this test run; the program's settings (Configurator.sqlite) live below it too.
        /// </summary>
        internal static string Folder { get; } = Path.Combine(Path.GetTempPath(), "obsatra-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points the program's settings folder (XDG_CONFIG_HOME, HOME) and its temp folder (TMPDIR) at the temp
        /// folder before any test touches ObsaTraConfig, so no test writes into the user's own settings.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTempSettingsFolder()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "home"));
            Directory.CreateDirectory(Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Folder, "home"));
            // The module files unpack below the temp folder: one of its own for each test run.
            Directory.CreateDirectory(Path.Combine(Folder, "tmp"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Folder, "tmp"));
        }

        /// <summary>
        /// Creates a new module file "name.&lt;version&gt;.taltanor" with the given number of modules
        /// (numbered from 1) in the temp folder, as the assistant makes it (first data included),
        /// and gives its path; the file is closed again (DataLoaderFactory shut down).
        /// </summary>
        internal static string Create(string name, int moduleCount = 1)
        {
            string folder = Path.Combine(Folder, "files");
            Directory.CreateDirectory(folder);
            AssistenceCtl assistant = new AssistenceCtl();
            assistant.FilePath.AssitenceQuestions[0].SetDefault(folder);
            assistant.FileName.AssitenceQuestions[0].SetDefault(name);
            foreach (AssitenceQuestionButton button in assistant.GetAssitenceQuestionsPage2().AssistenceQuestionButtons)
            {
                if (button.AssitenceQuestions[0].Question == Ausgabetexte.Count + " " + Ausgabetexte.Modul)
                {
                    button.AssitenceQuestions[0].SetDefault(moduleCount.ToString());
                }
            }
            AssitenceQuestionPage names = assistant.GetAssitenceQuestionsPage3();
            int moduleNr = 1;
            foreach (AssitenceQuestionButton button in names?.AssistenceQuestionButtons ?? new List<AssitenceQuestionButton>())
            {
                button.AssitenceQuestions[0].SetDefault("Modul " + moduleNr++);
            }
            assistant.GetAssitenceQuestionPage4();
            assistant.CreateConfigPart4();
            return assistant.GetFileName();
        }

        /// <summary>
        /// Opens a module file the way the program opens one (unpack into the temp folder, check,
        /// load); null where it could not be opened.
        /// </summary>
        internal static DataLoader Open(string file, short moduleNr = short.MinValue)
        {
            return DataLoaderFactory.Instance.LoadModule(file, true, moduleNr, null, false);
        }
    }
}
