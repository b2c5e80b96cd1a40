/*
 * Version 61 loader that sets "61.0.0"; its Update changes nothing.
 */
namespace ObsaTra.DataManager
{
    public class DataLoader61 : DataLoader60
    {
        public DataLoader61() : base()
        {
            SetDbVersion("61.0.0");
        }

        public override void Update()
        {

        }
    }
}
