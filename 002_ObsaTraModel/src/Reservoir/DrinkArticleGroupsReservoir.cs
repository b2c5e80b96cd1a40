/*
 * Keeps DrinkArticleGroup objects for module id 0 and answers several kinds of lookup: by database
 * key, by group type with or without the not-assigned group, and by type combined with a number or
 * a name. Update refreshes a stored group in place from an incoming one. Sort orders the groups by
 * type and then by number, in place.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ObsaTra.Model.Reservoir
{
    [System.Serializable]
    public class DrinkArticleGroupsReservoir : SmartReservoir
    {
        public DrinkArticleGroupsReservoir()
        {
            InitDictionary(new List<short> { 0 });
        }
        internal override void Update(SmartProduct? smartProduct, DBKey? dbKey)
        {
            if (smartProduct != null)
            {
                DrinkArticleGroup? daG = GetSmartProduct(dbKey, true);
                DrinkArticleGroup? source = smartProduct as DrinkArticleGroup;
                daG.Update(source);
                // Assigned after Update, so the stored group ends with the source's DeleteMeFlag.
                daG.DeleteMeFlag = source.DeleteMeFlag;
                if (testNachUpdate)
                    Util.TestNachUpdate(daG, smartProduct);
            }
        }
        public List<DrinkArticleGroup> GetSmartProducts()
        {
            List<DrinkArticleGroup> retValue = [];
            retValue.AddRange(GetSmartProducts<DrinkArticleGroup>());
            return retValue;
        }
        public List<DrinkArticleGroup> GetSmartProducts(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, bool incNoSelect)
        {
            // The not-assigned group for this type comes from the data loader on every call, even
            // when incNoSelect makes it unnecessary.
            DrinkArticleGroup solAG = DataLoaderFactory.Instance.GetDataLoader().GetDrinkArticleGroupsCtl().NotAssigned(drinkArticleGroupEnum);
            List<DrinkArticleGroup> sourceSP = GetSmartProducts();
            List<DrinkArticleGroup> retValue = [];
            foreach (DrinkArticleGroup aG in sourceSP)
            {
                if (aG.Type == drinkArticleGroupEnum)
                {
                    // Example: three groups of the requested type, one of them equal to the
                    // not-assigned group, give two results with incNoSelect false and three with
                    // true.
                    if (incNoSelect || !aG.Equals(solAG))
                        retValue.Add(aG);
                }
            }

            return retValue;
        }
        public DrinkArticleGroup? GetSmartProduct(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, int number)
        {
            // All matches are collected; when type and number occur more than once, the one
            // earliest in list order is returned, and null when there are none.
            List<DrinkArticleGroup> sourceSP = [.. GetSmartProducts().Where(x => x.Type == drinkArticleGroupEnum && x.Number == number)];
            if (sourceSP.Count == 0)
                return null;
            return sourceSP[0];
        }
        public DrinkArticleGroup? GetSmartProduct(DrinkArticleGroupTypeEnum drinkArticleGroupEnum, string name)
        {
            // String == compares names ordinally and case-sensitively, so a name that differs only
            // in case finds nothing.
            List<DrinkArticleGroup> sourceSP = [.. GetSmartProducts().Where(x => x.Type == drinkArticleGroupEnum && x.Name == name)];
            if (sourceSP.Count == 0)
                return null;
            return sourceSP[0];
        }
        public DrinkArticleGroup? GetSmartProduct(DBKey? dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<DrinkArticleGroup> sourceSP = GetSmartProducts();
            foreach (DrinkArticleGroup sp in sourceSP)
            {
                if (sp.DBKey.Equals(dBKey))
                    return sp;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "DrinkArticleGroups mit dem Key " + dBKey?.ToString() + " konnte nicht eingelesen werden!");
                StackTrace stackTrace = new ();
                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
            return null;
        }

        internal override void Sort()
        {
            // Sorts the list returned by the generic GetSmartProducts in place, so the call must
            // hand back the stored list, not a copy, for the order to last.
            GetSmartProducts<DrinkArticleGroup>().Sort((group1, group2) =>
            {
                // A null on either side counts as equal, so it is left where the sort puts it.
                if (group1 is null || group2 is null)
                    return 0;
                // Type decides first and Number breaks ties: (1,5), (0,7), (1,2) become (0,7),
                // (1,2), (1,5). List.Sort is unstable, so groups with the same type and number may
                // swap places.
                int retValue = group1!.Type.CompareTo(group2.Type);
                if (retValue != 0)
                    return retValue;
                return group1.Number.CompareTo(group2.Number);
            });
        }
    }
}
