/*
 * Prepares Key objects for creation. FirstInit fills defaults and then derives type, sequence
 * number, extended settings and credit auto mode. NextInit copies a remembered template key but
 * restores the new key's own identity fields. Sequence numbers are chosen using the last inserted
 * key from InitDataManager and the KeyCtl of the current data loader. The credit mode of module
 * and device keys also depends on the data loader's major version.
 */
using System;
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;

namespace ObsaTra.Model.InitData
{
    internal class InitializerKey : RememberingInitializer
    {
        internal override Type TargetType
        {
            get
            {
                return typeof(Data.Key);
            }
        }

        /// <summary>
        /// The subtype key of a Key is its Type value.
        /// </summary>
        internal override object GetSubtypeKey(SmartProduct smartProduct)
        {
            return (smartProduct as Data.Key).Type;
        }

        internal override void FirstInit(SmartProduct smartProduct)
        {
            Data.Key key = smartProduct as Data.Key;
            key.Pieces = 1;
            key.Price_Obsolte = 0;
            key.PriceGroup = 1;
            key.Amount = 0;
            // This early choice is provisional; ForecastCreditAutomode and the SELF_INFO block
            // below can replace it once the type is final.
            if (key.Type == KeyTypeEnum.MODULE)
            {
                key.CreditAutomode = CreditAutomodeEnum.IMMEDIATELY;
            }
            else
            {
                key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            }
            key.ResetTimeLimitationWindow();
            key.DebitPermPauseMs = 1500;// warum hier? => siehe C++
            key.ColorScheme = 0;
            key.PermanentDebitAllowed = true;

            // The order matters: ForecastType first turns a NEW_EMPTY key into a concrete type,
            // and the sequence number, extended settings and credit mode all depend on that type.
            ForecastType(key);
            ForecastSequenceNr(key);
            InitExtendesSettings(key);
            ForecastCreditAutomode(key);

            // For SELF_INFO keys this overrides ForecastCreditAutomode, which had set NOT_ACTIVE,
            // so they end with CreditAutomode ACTIVE and ExtendedSettings 0.
            if (key.Type == KeyTypeEnum.SELF_INFO)
            {
                key.ExtendedSettings = 0;
                key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            }
        }

        internal override void NextInit(SmartProduct smartProduct, SmartProduct initData)
        {
            // Passing -1 as the sequence number makes ForecastSequenceNr compute a fresh one
            // instead of keeping the template's.
            NextInit(smartProduct as Data.Key, initData as Data.Key, -1);
        }

        internal void NextInit(Data.Key key, Data.Key initKey, int sequenceNumber)
        {
            // The clone is taken before Update so that description, drink article, price group,
            // price and parent id can be restored after the template is copied. The sequence
            // number comes from the argument, and -1 there triggers a new one.
            Data.Key cloneKey = Data.Key.Clone(key);
            key.Update(initKey);
            key.SequenceNumber = sequenceNumber;
            key.Description = cloneKey.Description;
            key.SetDrinkArticle(cloneKey.DrinkArticle);
            key.PriceGroup = cloneKey.PriceGroup;
            key.Price_Obsolte = cloneKey.GetPrice();
            key.SetParentId(cloneKey.ParentId);
            ForecastSequenceNr(key);
            key.ResetDebitPermanentIfUnsupported(); // muss ganz am Schluß gerufen werden, da auf alle Werten zugegriffen wird
        }

        /// <param name="key">Achtung key.Id kann man in diesem Falle nicht abfragen.</param>
        private void InitExtendesSettings(Data.Key key)
        {
            // DEVICE and TOUCH_AND_POUR keys allow breakfast and staff use with breakfast mode
            // off. NAVIGATION, VNC_CASH and SELF_INFO keys get UseTilitiongStation,
            // DuplicateToCredit, variable amounts, breakfast, staff and time limitation switched
            // off. Other types are left unchanged.
            switch (key.Type)
            {
                case KeyTypeEnum.DEVICE:
                case KeyTypeEnum.TOUCH_AND_POUR:
                    key.BreakfastAllowed = true;
                    key.BreakfastMode = false;
                    key.StaffAllowed = true;
                    break;
                case KeyTypeEnum.NAVIGATION:
                case KeyTypeEnum.VNC_CASH:
                case KeyTypeEnum.SELF_INFO:                    
                    key.UseTilitiongStation = false;
                    key.DuplicateToCredit = false;
                    key.VariableAmountAllowed = false;
                    key.BreakfastMode = false;
                    key.StaffAllowed = false;
                    key.BreakfastAllowed = false;
                    key.TimeLimitationActive = false;
                    key.Restrictions = TastenfreigabeEnum.STANDARD; // siehe hier auch C++-code
                    key.CreditAutomode = CreditAutomodeEnum.NOT_ACTIVE;
                    break;
                case KeyTypeEnum.NEW_EMPTY:
                    break;
                case KeyTypeEnum.INVALID:
                    break;
                default:
                    break;
            }
            key.ResetDebitPermanentIfUnsupported(); // muss ganz am Schluß gerufen werden, da auf alle Werten zugegriffen wird
        }

        internal override void InitUpdate(SmartProduct oldInit, SmartProduct newInit)
        {
            Data.Key oldKey = oldInit as Data.Key;
            Data.Key newKey = newInit as Data.Key;
            oldKey.Update(newKey);
        }

        /// <summary>
        /// Types are checked in a fixed order. TAP, TAPPOOL and CONTAINER get ACTIVE; NAVIGATION,
        /// VNC_CASH and SELF_INFO get NOT_ACTIVE. DEVICE or TOUCH_AND_POUR keys with a device get
        /// the MuxKey default for that device's protocol and the major version. Any other case
        /// keeps the current CreditAutomode.
        /// </summary>
        internal void ForecastCreditAutomode(Data.Key key)
        {
            if (key.Type == KeyTypeEnum.TAP)
            {
                key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            }
            else if (key.Type == KeyTypeEnum.MODULE)
            {
                // For example, major version 49 or higher gives IMMEDIATELY, while 48 gives
                // ACTIVE.
                if (DataLoaderFactory.Instance.GetMajorVersion() >= 49)
                {
                    key.CreditAutomode = CreditAutomodeEnum.IMMEDIATELY;
                }
                else
                {
                    key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
                }
            }
            else if (key.Type == KeyTypeEnum.TAPPOOL)
            {
                key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            }
            else if (key.Type == KeyTypeEnum.CONTAINER)
            {
                key.CreditAutomode = CreditAutomodeEnum.ACTIVE;
            }
            else if (key.Type == KeyTypeEnum.NAVIGATION)
            {
                key.CreditAutomode = CreditAutomodeEnum.NOT_ACTIVE;
            }
            else if (key.Type == KeyTypeEnum.VNC_CASH)
            {
                key.CreditAutomode = CreditAutomodeEnum.NOT_ACTIVE;
            }
            else if (key.Type == KeyTypeEnum.SELF_INFO)
            {
                key.CreditAutomode = CreditAutomodeEnum.NOT_ACTIVE;
            }
            else if (key.Device != null)                
            {
                if ((key.Type == KeyTypeEnum.DEVICE) || (key.Type == KeyTypeEnum.TOUCH_AND_POUR))
                {
                    key.CreditAutomode = MuxKey.GetDefaultCreditAutomode(key.Device.Protocol, DataLoaderFactory.Instance.GetMajorVersion());
                }
            }
        }

        internal void ForecastSequenceNr(Data.Key argKey)
        {
            // Only -1 or Int32.MinValue count as unset; any other sequence number is kept
            // untouched.
            if ((argKey.SequenceNumber == -1) || (argKey.SequenceNumber == Int32.MinValue))
            {
                // The start hint stays -1 unless the last inserted key is on the same bus; for
                // example, a last key with SequenceNumber 4 on the same bus gives a hint of 5.
                int lastSequenceNr = -1;
                Data.Key key = InitDataManager.Instance.LastInsertKey;
                if (key != null)
                {
                    if (key.GetBusId().Equals(argKey.GetBusId()))
                    {
                        lastSequenceNr = key.SequenceNumber + 1;
                    }
                }
                argKey.SequenceNumber = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetNextAvailableSequenceNumber(argKey.ModuleNr, argKey.CanNode, MuxKey.GetValidKeyTypeEnums(), lastSequenceNr);
                // If the hinted result exceeds the maximum for this key, the search is repeated
                // with -1 as the hint. If even that result is too high, an error is logged and the
                // too-high number stays set.
                if (argKey.SequenceNumber > DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetMaxSequence(argKey))
                {
                    LogWriter.Instance.Log(MessageType.INFO, "Sequencenummer wurde zu hoch. Es wurde geprüft, ob noch eine andere Sequencenummer frei ist.");
                    argKey.SequenceNumber = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetNextAvailableSequenceNumber(argKey.ModuleNr, argKey.CanNode, MuxKey.GetValidKeyTypeEnums(), -1);
                    if (argKey.SequenceNumber > DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().GetMaxSequence(argKey))
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, "Keine Sequencenummer mehr frei.");
                    }
                }
            }
        }

        internal void ForecastType(Data.Key argKey)
        {
            // Only NEW_EMPTY keys get a type forecast from KeyCtl; keys that already have a type
            // keep it.
            if (argKey.Type == KeyTypeEnum.NEW_EMPTY)
            {
                argKey.Type = DataLoaderFactory.Instance.GetDataLoader().GetKeyCtl().ForecastCloneKeyType(argKey, argKey.ModuleNr);
            }
        }

        internal override SmartProduct Clone(SmartProduct smartProduct)
        {
            return Data.Key.Clone(smartProduct as Data.Key);
        }
    }
}
