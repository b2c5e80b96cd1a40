/*
 * Loader for database version 48, which only sets the version "48.0.0".
 */
using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    public class DataLoader48 : DataLoader47
    {
        public DataLoader48() : base()
        {
            SetDbVersion("48.0.0");
        }
    }
}
