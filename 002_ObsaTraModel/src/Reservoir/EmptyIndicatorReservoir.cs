/*
 * Keeps EmptyIndicator entries grouped by module number in the base SmartReservoir's
 * myListDictionary. A module's indicators can be listed with or without barrel switch lines, found
 * by bus address (bus id and number), or found by DBKey. A failed DBKey lookup is logged with a
 * stack trace when logError is true. Update writes the incoming indicator's data, CAN node and
 * delete flag into the stored object in place.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ObsaTra.Model.Mux;



namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// The constructor passes the module numbers to the base InitDictionary, and lookups index
    /// myListDictionary by them.
    /// </summary>
    [Serializable]
    public class EmptyIndicatorReservoir : SmartReservoir
    {
        public EmptyIndicatorReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="EmptyIndicator"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<EmptyIndicator> GetSmartProducts(short moduleNr, bool incBarrelSwitchLine)
        {
            List<EmptyIndicator> emptyIndicators = new List<EmptyIndicator>();

            // With incBarrelSwitchLine true, every stored indicator of the module is returned.
            // With false, those that MuxEmptyIndicator.IsBarrelSwitchLine reports as barrel switch
            // lines are left out. Either way the list is new on each call.
            if (incBarrelSwitchLine)
            {
                emptyIndicators.AddRange(base.GetSmartProducts<EmptyIndicator>(moduleNr));
            }
            else
            {
                emptyIndicators.AddRange(base.GetSmartProducts<EmptyIndicator>(moduleNr).Where(x => !MuxEmptyIndicator.IsBarrelSwitchLine(x)));
            }

            return emptyIndicators;
        }

        /// <summary>
        /// Returns a EmptyIndicator or null, found by moduleNr, busId, and number.
        /// </summary>
        internal EmptyIndicator GetEmptyIndicatorByModulAndBus(short moduleNr, int busId, int number)
        {
            // Barrel switch lines are included in this search. HasBusAddress is checked before
            // BusId, so an indicator without a bus address never matches, whatever its BusId
            // holds; the first full match is returned, or null when none matches.
            foreach (EmptyIndicator emptyIndicator in GetSmartProducts(moduleNr, true))
            {
                if (emptyIndicator.ModuleNr == moduleNr &&
                    emptyIndicator.HasBusAddress &&
                    emptyIndicator.BusId == busId &&
                    emptyIndicator.Number == number)
                {
                    return emptyIndicator;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public EmptyIndicator GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // A null or empty key returns null without logging.
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            List<SmartProduct> emptyIndicatorList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in emptyIndicatorList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    return sp as EmptyIndicator;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "EmptyIndicator mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }

            // After the general Update, the CAN node data is copied with CopyCanNode and the
            // delete flag is taken over.
            EmptyIndicator target = GetSmartProduct(dbKey);
            EmptyIndicator source = smartProduct as EmptyIndicator;
            target.Update(source);
            target.CopyCanNode(source);

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }
        }
    }

}
