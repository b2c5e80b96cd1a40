/*
 * Keeps the cash records of each module in a reservoir and ties each cash to its serial and
 * network interfaces, its Infor cash and its bon parser entries. After loading, the Set* methods
 * replace each cash's placeholder references with the instances held in the other reservoirs.
 * Insert and Update first alter the interfaces, then store the cash, then store the Infor cash and
 * bon parsers according to whether the protocol changed. Delete removes these dependents first and
 * then deletes the cash through the base class.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{


    public class CashCtl : SmartProductCtl
    {


        /// <summary>
        /// The reservoir given here must be a CashReservoir, because GetReservoir casts it with as
        /// and would return null otherwise.
        /// </summary>
        public CashCtl(CashFactory smartFactory, CashReservoir smartReservoir)
        {
            SetReservoir(smartReservoir);
            SetFactory(smartFactory);
        }

        internal CashReservoir GetReservoir()
        {
            return smartReservoir as CashReservoir;
        }

        /// <summary>
        /// A cash that has a serial interface gets the module's onboard serial interface at the
        /// fixed port for cash users; it is not looked up by the cash's own reference. Cashes
        /// without a serial interface are skipped.
        /// </summary>
        internal void SetSerialInterfaces(SerialInterfaceReservoir serialInterfaceReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.Cash cash in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (cash.SerialInterface != null)
                    {
                        cash.SetSerialInterface(serialInterfaceReservoir.GetSmartProduct(cash.ModuleNr, InterfaceBaseTypeEnum.SERIAL_ONBOARD, (int)MuxInterface.GetFixedSerialPort(InterfaceBaseUserTypeEnum.CASH)));
                        // The check runs on the value returned by the lookup, so a module that
                        // lacks that onboard port is logged as an error.
                        if (cash.SerialInterface == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR, "Das Interface konnte nicht geladen werden!");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Replaces the placeholder with the reservoir instance whose key is the cash's module plus
        /// the placeholder's Id; a cash without a network interface keeps null.
        /// </summary>
        internal void SetNetworkInterfaces(NetworkInterfaceReservoir networkInterfaceReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.Cash cash in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (cash.NetworkInterface != null)
                    {
                        cash.SetNetworkInterface(networkInterfaceReservoir.GetSmartProduct(new DBKey(cash.ModuleNr, cash.NetworkInterface.Id)));
                    }
                }
            }
        }


        /// <summary>
        /// Only INFOR cashes are handled; the lookup key is the cash's own module and Id, so an
        /// Infor cash is stored under the same key as its cash, and whatever the lookup returns is
        /// assigned.
        /// </summary>
        internal void SetInforCashes(InforCashReservoir inforCashReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.Cash cash in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (cash.Protocol == CashEntryProtocolEnum.INFOR)
                    {
                        cash.InforCash = inforCashReservoir.GetSmartProduct(new DBKey(cash.ModuleNr, cash.Id));
                    }
                }
            }
        }


        /// <summary>
        /// Each bon-parser cash gets a new list holding the module's parsers whose CashId equals
        /// the cash's Id, which means scanning the module's whole parser list once per cash; cashes
        /// of other protocols keep their list as it is.
        /// </summary>
        internal void SetBonParserCashes(BonParserCashReservoir bonParserCashReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (Data.Cash cash in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (MuxCash.UsesBonParser(cash.Protocol))
                    {
                        cash.BonParser = new List<BonParserCash>();
                        foreach (BonParserCash bonParser in bonParserCashReservoir.GetSmartProducts(cash.ModuleNr))
                        {
                            if (bonParser.CashId == cash.Id)
                            {
                                cash.BonParser.Add(bonParser);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Liefert die Kassen der Infor Kasse</summary>
        /// <param name="inforCash">Infor Kasse</param>
        /// <returns>Kassen, die unter der InforCashs arbeiten</returns>
        internal List<Data.Cash> GetCashs(Data.InforCash inforCash)
        {
            // Only the Infor cash's own module is searched, and matching is by DBKey; a null
            // argument gives an empty list.
            if (inforCash == null) { return new List<Data.Cash>(); }
            return GetReservoir().GetSmartProducts(inforCash.ModuleNr).FindAll(delegate (Data.Cash x) {
                return x.InforCash != null && x.InforCash.DBKey.Equals(inforCash.DBKey);
            });
        }


        /// <summary>
        /// Dependents go first, in order: serial interface, network interface, Infor cash, then
        /// every bon parser of the cash. The same preReporting queue is passed to each delete and
        /// to the base delete.
        /// </summary>
        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Cash ", smartProduct);
            Data.Cash cash = (Data.Cash)smartProduct;

            if (cash.SerialInterface != null)
            {
                GetDataLoader().GetSerialInterfaceCtl().Delete(cash.SerialInterface, preReporting);
            }
            if (cash.NetworkInterface != null)
            {
                GetDataLoader().GetNetworkInterfaceCtl().Delete(cash.NetworkInterface, preReporting);
            }

            if (cash.InforCash != null)
            {
                GetDataLoader().GetInforCashCtl().Delete(cash.InforCash, preReporting);
            }
            if (MuxCash.UsesBonParser(cash.Protocol))
            {
                // ToList copies the matching parsers first, so the loop doesn't enumerate the
                // reservoir's list while entries are deleted from it.
                foreach (Data.BonParserCash bonParserCash in GetDataLoader().GetBonParserCashCtl().GetReservoir().GetSmartProducts(cash.ModuleNr).Where(x => x.CashId == cash.Id).ToList())
                {
                    GetDataLoader().GetBonParserCashCtl().Delete(bonParserCash, preReporting);
                }
            }

            return base.Delete(cash, preReporting);
        }


        /// <summary>
        /// Only the result of the base insert is returned, so failures while storing interfaces,
        /// the Infor cash or parsers don't change it. Passing null as old data makes
        /// PersistInforAndBonParser treat the insert as a protocol change, which inserts whatever
        /// the new protocol needs.
        /// </summary>
        internal override bool Insert(SmartProduct smartProduct)
        {
            Data.Cash castedSmartProduct = (smartProduct as Data.Cash);
            GetDataLoader().GetSerialInterfaceCtl().Alter(castedSmartProduct.SerialInterface);
            GetDataLoader().GetNetworkInterfaceCtl().AlterNetworkInterface(castedSmartProduct.NetworkInterface, null);
            bool result = base.Insert(castedSmartProduct);
            PersistInforAndBonParser(castedSmartProduct, null);
            return result;
        }


        internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            Data.Cash castedSmartProduct = smartProduct as Data.Cash;

            // The stored cash is found by the dbKey argument and cloned before anything is
            // altered, so later steps compare against the protocol and Infor cash as they were
            // before this update.
            Data.Cash oldSmartProduct = GetReservoir().GetSmartProduct(dbKey);
            Data.Cash oldDataCopy = Data.Cash.Clone(oldSmartProduct);

            GetDataLoader().GetSerialInterfaceCtl().Alter(castedSmartProduct.SerialInterface);
            GetDataLoader().GetNetworkInterfaceCtl().AlterNetworkInterface(castedSmartProduct.NetworkInterface, oldSmartProduct?.NetworkInterface);
            // The base update is keyed by the cash's own DBKey, not by the dbKey argument.
            bool result = base.Update(castedSmartProduct, castedSmartProduct.DBKey);
            PersistInforAndBonParser(castedSmartProduct, oldDataCopy);
            return result;
        }

    

        private void PersistInforAndBonParser(Data.Cash cash, Data.Cash oldData)
        {
            // Example: old protocol INFOR, new E_PROTOKOL gives true, so the old Infor cash is
            // deleted, no new one is inserted, and bon parsers follow each protocol's
            // UsesBonParser result.
            bool protocolChanged = oldData == null || oldData.Protocol != cash.Protocol;
            PersistInforCash(cash, oldData, protocolChanged);
            PersistBonParser(cash, oldData, protocolChanged);
        }


        /// <summary>
        /// When protocolChanged is false, oldData can't be null, because a null oldData forces
        /// protocolChanged to true. In that case the Infor cash is updated only if it differs by
        /// Equals from the old one.
        /// </summary>
        private void PersistInforCash(Data.Cash cash, Data.Cash oldData, bool protocolChanged)
        {
            InforCashCtl inforCashCtl = GetDataLoader().GetInforCashCtl();
            if (protocolChanged == false)
            {
                if (cash.Protocol == CashEntryProtocolEnum.INFOR && cash.InforCash != null && cash.InforCash.Equals(oldData.InforCash) == false)
                {
                    inforCashCtl.Update(cash.InforCash, cash.InforCash.DBKey);
                }
                return;
            }

            if (oldData != null && oldData.Protocol == CashEntryProtocolEnum.INFOR && oldData.InforCash != null)
            {
                inforCashCtl.Delete(oldData.InforCash);
            }
            if (cash.Protocol == CashEntryProtocolEnum.INFOR && cash.InforCash != null)
            {
                // CashId is set to the cash's Id before the insert, so the new Infor cash points
                // at its cash.
                cash.InforCash.CashId = cash.Id;
                inforCashCtl.Insert(cash.InforCash);
            }
        }


        private void PersistBonParser(Data.Cash cash, Data.Cash oldData, bool protocolChanged)
        {
            // bei einem Protokollwechsel werden die Parser vom alten Protokoll entfernt
            // der Folgeblock legt sie unten dann für das neue Protokoll an
            if (protocolChanged)
            {
                if (oldData != null && MuxCash.UsesBonParser(oldData.Protocol))
                {
                    DeleteBonParserCashes(oldData);
                }
            }
            else if (MuxCash.UsesBonParser(cash.Protocol))
            {
                // When the protocol is unchanged, all stored parsers are deleted and rebuilt from
                // cash.BonParser, replacing them all. If that list is null, the cash is left with
                // no parsers.
                DeleteBonParserCashes(cash);
            }

            if (MuxCash.UsesBonParser(cash.Protocol) && cash.BonParser != null)
            {
                GetDataLoader().GetBonParserCashCtl().Insert(cash.BonParser, cash);
            }
        }


        /// <summary>
        /// Parsers are chosen by the given cash's module and Id, so passing the old copy removes
        /// the parsers stored under the old state. No preReporting is passed to these deletes.
        /// </summary>
        private void DeleteBonParserCashes(Data.Cash cash)
        {
            BonParserCashCtl bonParserCashCtl = GetDataLoader().GetBonParserCashCtl();
            foreach (Data.BonParserCash bonParserCash in bonParserCashCtl.GetReservoir().GetSmartProducts(cash.ModuleNr).Where(x => x.CashId == cash.Id).ToList())
            {
                bonParserCashCtl.Delete(bonParserCash);
            }
        }


        /// <summary>
        /// Returns true at the first cash in the module using E_PROTOKOL; an empty module gives
        /// false.
        /// </summary>
        internal bool IsEProtokollUsed(short moduleNr)
        {
            foreach (Data.Cash cash in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (IsEProtokollUsed(cash))
                {
                    return true;
                }
            }
            return false;
        }


        internal bool IsEProtokollUsed(Data.Cash cash)
        {
            return cash.Protocol == CashEntryProtocolEnum.E_PROTOKOL;
        }
    }
}
