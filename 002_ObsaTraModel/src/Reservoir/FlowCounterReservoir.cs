/*
 * Keeps FlowCounter entries grouped by module number in the base SmartReservoir's
 * myListDictionary. A module's counters can be listed, found by DBKey, or found by bus id and
 * number either as the first match or as all matches. Only the DBKey lookup logs failures. Update
 * writes the incoming counter's data, CAN node, template and delete flag into the stored object in
 * place.
 */
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;



namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// The constructor passes the module numbers to the base InitDictionary, and later lookups
    /// index myListDictionary by ModuleNr.
    /// </summary>
    [Serializable]
    public class FlowCounterReservoir : SmartReservoir
    {
        public FlowCounterReservoir(List<short> modules)
        {
            InitDictionary(modules);
        }

        /// <summary>
        /// Returns a List of <see cref="FlowCounter"/> of a Module or an empty List if <param name="moduleNr"/> doesn't exists
        /// </summary>
        public List<FlowCounter> GetSmartProducts(short moduleNr)
        {
            // The list is new on each call; the counters in it are the stored objects.
            List<FlowCounter> flowCounters = new List<FlowCounter>();
            flowCounters.AddRange(base.GetSmartProducts<FlowCounter>(moduleNr));

            return flowCounters;
        }

        /// <summary>
        /// Returns a SmartProduct of a Module or null if <param name="dBKey"/> doesn't exists
        /// </summary>
        /// <param name="dBKey">The key-object that identifies the SmartProduct in the List-Dictionary</param>
        public FlowCounter GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // A null or empty key returns null without logging.
            if (DBUtilities.IsNullOrEmpty(dBKey))
            {
                return null;
            }

            List<SmartProduct> flowCounterList = myListDictionary[dBKey.ModuleNr];
            foreach (SmartProduct sp in flowCounterList)
            {
                if (sp.DBKey.Equals(dBKey))
                {
                    return sp as FlowCounter;
                }
            }

            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "FlowCounter mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");
                StackTrace st = new StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, st.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns a FlowCounter or null, found by moduleNr, busId, and number.
        /// </summary>
        internal FlowCounter GetFlowCounterByModulAndBus(short moduleNr, int busId, int number)
        {
            // The first match is returned. Counters with a null CanNode are skipped, so only
            // counters attached to a CAN node can match busId and number.
            foreach (FlowCounter flowCounter in GetSmartProducts(moduleNr))
            {
                if (flowCounter.ModuleNr == moduleNr &&
                    flowCounter.CanNode != null &&
                    flowCounter.BusId == busId &&
                    flowCounter.Number == number)
                {
                    return flowCounter;
                }
            }
            return null;
        }

        internal List<FlowCounter> GetFlowCountersByBusAndNumber(short moduleNr, int busId, int number)
        {
            // This collects every counter with a non-null CanNode and the given busId and number,
            // and returns an empty list when none match. Unlike the single lookup, it does not
            // compare the entries' own ModuleNr.
            List<FlowCounter> results = new List<FlowCounter>();
            foreach (FlowCounter fc in GetSmartProducts(moduleNr))
            {
                if (fc.CanNode != null &&
                    fc.BusId == busId &&
                    fc.Number == number)
                {
                    results.Add(fc);
                }
            }
            return results;
        }

        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (null == smartProduct)
            {
                return;
            }

            // After the general Update, the CAN node and the FlowCounterTemplate are taken from
            // the source, together with the delete flag.
            FlowCounter target = GetSmartProduct(dbKey);
            FlowCounter source = smartProduct as FlowCounter;
            target.Update(source);
            target.SetCanNode(source.CanNode);

            target.FlowCounterTemplate = source.FlowCounterTemplate;

            target.DeleteMeFlag = source.DeleteMeFlag;

            if (testNachUpdate)
            {
                Util.TestNachUpdate(target, smartProduct);
            }
        }


    }
}
