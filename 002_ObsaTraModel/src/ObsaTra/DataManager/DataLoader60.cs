/*
 * Version 60 loader that sets "60.0.0"; its Update changes nothing.
 */
namespace ObsaTra.DataManager
{
    public class DataLoader60 : DataLoader52
    {
        public DataLoader60() : base()
        {
            SetDbVersion("60.0.0");
        }

        public override void Update()
        {

        }
    }
}
