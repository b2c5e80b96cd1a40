/*
 * Loader for database version 46, which only sets the version "46.0.0".
 */
namespace ObsaTra.DataManager
{
    public class DataLoader46 : DataLoader
    {
        public DataLoader46() : base()
        {
            SetDbVersion("46.0.0");
        }
    }
}
