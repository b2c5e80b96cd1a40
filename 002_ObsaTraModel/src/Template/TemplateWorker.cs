/*
 * Turns a stored template into a stepwise list of model objects and writes them to the database.
 * LoadTemplate fetches the template's data steps, deserializes each step's JSON into its model
 * type and clears the database keys so the objects carry no keys from the template. The result
 * fills mySmartProducts, which GetFirst, GetLast, Next and Prev walk with the ActStep cursor.
 * SaveData later writes the list through the data loader's controllers, inserting or updating
 * depending on what a lookup finds. LoadTemplate must run before Count, GetAct or SaveData,
 * because the list is only created there.
 */
using ExcelDataReader;
using Newtonsoft.Json;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace ObsaTra.Model.Template
{
    public class TemplateWorker
    {
        protected List<Tuple<SmartProduct, SmartProduct>> templateTupleList;
        protected List<SmartProduct> mySmartProducts;
        public int ActStep { get; private set; }
        public int Count { get => this.mySmartProducts.Count; }
        /// <summary>
        /// When true, Next past the last step wraps to the first and Prev before the first wraps to
        /// the last; when false they stay at the end reached.
        /// </summary>
        public bool LoopSteps { get; set; } = true;

        public TemplateWorker()
        {
            this.templateTupleList = new List<Tuple<SmartProduct, SmartProduct>>();
            this.ActStep = 0;
        }

        public void LoadTemplate(TaltanorTemplate taltanorTemplate)
        {
            // The list is replaced, not appended to, so a second call drops the previous steps;
            // ActStep is not reset here.
            this.mySmartProducts = new List<SmartProduct>();
            List<TaltanorTemplateData> taltanorTemplateDatas = ObsaTraConfig.Instance.TaltanorTemplateDataCtl.GetTemplateDataSteps(taltanorTemplate);
            foreach (TaltanorTemplateData taltanorTemplateData in taltanorTemplateDatas)
                this.mySmartProducts.Add(this.GetTemplateSmartProduct(taltanorTemplateData));
        }

        public SmartProduct GetFirst()
        {
            if (this.mySmartProducts != null && this.mySmartProducts.Count > 0)
            {
                this.ActStep = 0;
                return this.mySmartProducts[this.ActStep];
            }
            // With no loaded steps an empty SmartProduct is returned and ActStep is left
            // unchanged.
            return new SmartProduct();
        }

        public SmartProduct GetLast()
        {
            if (this.mySmartProducts != null && this.mySmartProducts.Count > 0)
            {
                this.ActStep = this.mySmartProducts.Count - 1;
                return this.mySmartProducts[this.ActStep];
            }
            return new SmartProduct();
        }

        internal SmartProduct GetAct()
        {
            // No bounds check: this needs a loaded, non-empty list and ActStep in range.
            return this.mySmartProducts[this.ActStep];
        }

        public SmartProduct Next()
        {
            // Example with three steps at ActStep 2: ActStep becomes 3, which fails Count > 3, so
            // with LoopSteps true GetFirst returns step 0, and with false GetLast returns step 2.
            this.ActStep++;
            if (this.mySmartProducts != null && this.mySmartProducts.Count > this.ActStep)
            {
                return mySmartProducts[this.ActStep];
            }
            if (this.LoopSteps)
                return GetFirst();

            return GetLast();

        }

        public SmartProduct Prev()
        {
            // From ActStep 0 the cursor becomes -1 and fails the range check, so the call lands on
            // the last step with LoopSteps and on the first without it.
            this.ActStep--;
            if (this.mySmartProducts != null && this.ActStep >= 0 && this.mySmartProducts.Count > this.ActStep)
            {
                return mySmartProducts[this.ActStep];
            }
            if (this.LoopSteps)
                return GetLast();

            return GetFirst();
        }

        internal SmartProduct GetTemplateSmartProduct(TaltanorTemplateData taltanorTemplateData)
        {
            SmartProduct? smartProduct = null;
            // TapLayout and Cash hold parts whose keys are cleared here as well; CanNode and
            // CanDisplay only get their own key cleared below.
            switch (taltanorTemplateData.TemplateType)
            {
                case TemplateDataType.TAPLAYOUT:
                case TemplateDataType.TAPLAYOUT_VALVE:
                case TemplateDataType.TAPLAYOUT_FLOWCOUNTER:
                case TemplateDataType.TAPLAYOUT_EMPTYINDICATOR:
                    smartProduct = JsonConvert.DeserializeObject<TapLayout>(taltanorTemplateData.JsonStr);
                    this.SetDBKeysEmpty(smartProduct as TapLayout);
                    break;
                case TemplateDataType.CAN_NODE:
                    smartProduct = JsonConvert.DeserializeObject<CanNode>(taltanorTemplateData.JsonStr);
                    break;
                case TemplateDataType.CAN_DISPLAY:
                    smartProduct = JsonConvert.DeserializeObject<CanDisplay>(taltanorTemplateData.JsonStr);
                    break;
                case TemplateDataType.CASH:
                    smartProduct = JsonConvert.DeserializeObject<Cash>(taltanorTemplateData.JsonStr);
                    this.SetDBKeysEmpty(smartProduct as Cash);
                    break;
                // An unknown type leaves smartProduct null, so an empty SmartProduct is returned
                // in its place and the step count still equals the number of data steps.
                default:
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"{taltanorTemplateData.TemplateType} ist noch nicht im TemplateWorker implementiert!");
                    break;
            }
            if (smartProduct != null)
            {
                // Clears the object's own three key elements after any part keys were cleared.
                this.SetDBKeysEmpty(smartProduct);
                return smartProduct;
            }
            return new SmartProduct();
        }

        private void SetDBKeysEmpty(TapLayout? tapLayout)
        {
            if (tapLayout == null)
                return;
            this.SetDBKeysEmpty(tapLayout.Valve);
            this.SetDBKeysEmpty(tapLayout.FlowCounter);
            this.SetDBKeysEmpty(tapLayout.EmptyIndicator);
            this.SetDBKeysEmpty(tapLayout.TapPool);
        }

        private void SetDBKeysEmpty(Cash? cash)
        {
            if (cash == null)
                return;
            this.SetDBKeysEmpty(cash.NetworkInterface);
            this.SetDBKeysEmpty(cash.SerialInterface);
        }

        private void SetDBKeysEmpty(SmartProduct? smartProduct)
        {
            if (smartProduct == null)
                return;
            // Replaces each key element with a fresh KeyElement; DBKey itself must not be null.
            smartProduct.DBKey.Key1 = new KeyElement();
            smartProduct.DBKey.Key2 = new KeyElement();
            smartProduct.DBKey.Key3 = new KeyElement();
        }

        internal void SaveData()
        {
            bool result = true;
            // Every item is tried even after a failure, and &= only accumulates the outcome; only
            // CanDisplay and Cash items are written, and any other type counts as a failed save.
            foreach (SmartProduct smartProduct in this.mySmartProducts)
            {
                bool insert = this.SaveData(smartProduct);
                result &= insert;
            }
            if (!result)
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Beim Speichern der Daten kam es zu einen Fehler");
        }

        internal bool SaveData(SmartProduct item)
        {
            if (item is CanDisplay)
                return this.SaveDataDisplay(item as CanDisplay);
            if (item is Cash)
                return this.SaveCash(item as Cash);
            return false;
        }

        private bool SaveCash(Cash? cash)
        {
            // Id is set to int.MinValue before the insert, as is done for a new CanNode in
            // SaveDataDisplay.
            cash.Id = int.MinValue;
            return DataLoaderFactory.Instance.GetDataLoader().GetCasheCtl().Insert(cash);
        }

        private bool SaveDataDisplay(CanDisplay? canDisplay)
        {
            // Without a CanNode nothing is written and the display counts as failed.
            if (canDisplay.CanNode == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "Vorlage Display: kein CanNode vorhanden. " + canDisplay?.ToString());
                return false;
            }
            //CanNode
            bool save = true;
            // The CanNode is matched by module number and bus id; an existing row lends its Id and
            // key, so the node is updated instead of inserted a second time.
            CanNode? canNodeDb = DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(canDisplay.ModuleNr, canDisplay.CanNode.BusId);
            if (canNodeDb == null)
            {
                canDisplay.CanNode.Id = int.MinValue;
                save &= DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().Insert(canDisplay.CanNode);
            }
            else
            {
                canDisplay.CanNode.Id = canNodeDb.Id;
                save &= DataLoaderFactory.Instance.GetDataLoader().GetCanNodeCtl().Update(canDisplay.CanNode, canNodeDb.DBKey);
            }

            //Lock
            LockDisplayLock? lockDisplay = canDisplay.CanNode.LockDisplayLock;
            // A lock is only created for a non-main lock, and only if none exists yet for the same
            // module, type and index.
            if (lockDisplay != null && !lockDisplay.IsMainLock())
            {
                Lock? lockDb = DataLoaderFactory.Instance.GetDataLoader().GetLockCtl().GetLock(canDisplay.ModuleNr, lockDisplay.Type, lockDisplay.Index);
                if (lockDb == null)
                    save &= DataLoaderFactory.Instance.GetDataLoader().GetLockCtl().Insert(new Lock(canDisplay.ModuleNr, lockDisplay.Type, lockDisplay.Index));
            }

            //CanDisplay
            CanDisplay? canDisplayDb = DataLoaderFactory.Instance.GetDataLoader().GetCanDisplayCtl().GetCanDisplay(canDisplay.CanNode);
            // The display is looked up through its CanNode, which was written just above, then
            // inserted or updated.
            if (canDisplayDb == null)
            {
                save &= DataLoaderFactory.Instance.GetDataLoader().GetCanDisplayCtl().Insert(canDisplay);
            }
            else
            {
                save &= DataLoaderFactory.Instance.GetDataLoader().GetCanDisplayCtl().Update(canDisplay, canDisplayDb.DBKey);
            }


            // Circuit Boards aufaktualisieren
            DataLoaderFactory.Instance.GetDataLoader().GetCircuitBoardCtl().RebuildCircuitBoards();

            // Circuit boards are rebuilt whether or not the writes succeeded; the returned flag is
            // false if any insert or update failed.
            return save;
        }
    }//Ende class
}
