using System.Data;
using System.Data.SQLite;
using ObsaTra.Model;
using ObsaTra.Tests;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The program's own settings store (ObsaTraConfig over Configurator.sqlite in the settings
    /// folder, which the tests point at their temp folder).
    /// </summary>
    public class M1_SettingsTests
    {
        private static string StoredValue(ObsaTraConfigEnum key)
        {
            using SQLiteConnection connection = new SQLiteConnection(DBUtilities.CrtConnectionString(DbId.CONFIGURATOR, Util.GetTaltanorAppDateFolder()));
            connection.Open();
            using SQLiteCommand command = new SQLiteCommand("SELECT valueStr FROM KeyValueStore WHERE id=:id", connection);
            command.Parameters.Add("id", DbType.Int32).Value = (int)key;
            return command.ExecuteScalar() as string;
        }

        [Fact]
        public void Settings_StartWithTheirDefaults_AndAChangeIsKeptInTheSettingsFile()
        {
            Assert.StartsWith(TestModuleFile.Folder, Util.GetTaltanorAppDateFolder());
            ObsaTraConfig config = ObsaTraConfig.Instance;
            Assert.Equal("de", config.GetConfigValueStr(ObsaTraConfigEnum.LANGUAGE));
            Assert.Equal(Path.Combine(Util.GetTaltanorPgmFolder(), "Scripts"), config.GetConfigValueStr(ObsaTraConfigEnum.SCRIPT_PATH));

            config.SetConfigValue(ObsaTraConfigEnum.LANGUAGE, "en");
            try
            {
                Assert.Equal("en", config.GetConfigValueStr(ObsaTraConfigEnum.LANGUAGE));
                Assert.Equal("en", StoredValue(ObsaTraConfigEnum.LANGUAGE));
            }
            finally
            {
                config.SetConfigValue(ObsaTraConfigEnum.LANGUAGE, "de");
            }
        }
    }
}
