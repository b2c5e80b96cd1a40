/*
 * Version 50 loader that reads drink article groups only from the global configuration connection;
 * its Update does nothing.
 */
using ObsaTra.Model;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.DataManager
{
    public class DataLoader50 : DataLoader49
    {
        public DataLoader50() : base()
        {
            SetDbVersion("50.0.0");
        }

        /// <summary>
        /// This empty override does not call base.Update, so the column changes of DataLoader49 do
        /// not run when Update is called on this loader.
        /// </summary>
        public override void Update()
        {

        }

        public override DrinkArticleGroupsCtl GetDrinkArticleGroupsCtl()
        {
            if (drinkArticleGroupsCtl == null)
            {
                DrinkArticleGroupsFactory factory = dataFactory.CrtDrinkArticleGroupsFactory();
                drinkArticleGroupsCtl = new DrinkArticleGroupsCtl(factory, new DrinkArticleGroupsReservoir());
                DatenEinlesen(factory, drinkArticleGroupsCtl, GetGlobalConnection(DbId.CONFIG_GLOBAL));
            }
            return drinkArticleGroupsCtl;
        }
    }
}
