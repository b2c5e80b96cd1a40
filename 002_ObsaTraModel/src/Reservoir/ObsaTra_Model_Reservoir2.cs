using Newtonsoft.Json;
using ObsaTra.Model.Data;
using ObsaTra.Model.Template;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Reservoir
{
    /// <summary>
    /// Keeps TaltanorKeyValueStore records in memory and finds them by DBKey. Only record version 0 is
    /// registered.
    /// </summary>
    [Serializable()]
    public class TaltanorKeyValueStoreReservoir : SmartReservoir
    {
        public TaltanorKeyValueStoreReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }

        /// <summary>
        /// The record to update is found by dbKey, not by the key of smartProduct. The dbKey must
        /// already be stored and smartProduct must be an TaltanorKeyValueStore, because neither the
        /// lookup nor the cast result is null-checked.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {
                TaltanorKeyValueStore? taltanorKeyValueStore = GetSmartProduct(dbKey);
                TaltanorKeyValueStore? updateTaltanorKeyValueStore = smartProduct as TaltanorKeyValueStore;
                taltanorKeyValueStore.UpdateData(updateTaltanorKeyValueStore);
                // DeleteMeFlag is copied separately after UpdateData so a pending delete carries
                // over to the stored record.
                taltanorKeyValueStore.DeleteMeFlag = updateTaltanorKeyValueStore.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(taltanorKeyValueStore, smartProduct);
            }
        }

        /// <summary>
        /// Returns a new list each call, so adding to or removing from it does not change the
        /// reservoir.
        /// </summary>
        public List<TaltanorKeyValueStore> GetSmartProducts()
        {
            List<TaltanorKeyValueStore> tsd = new List<TaltanorKeyValueStore>();
            tsd.AddRange(GetSmartProducts<TaltanorKeyValueStore>(false));
            return tsd;
        }

        /// <summary>
        /// A null or empty key returns null without logging. A key that is not found returns null
        /// and, unless logError is false, logs the key together with the current call stack.
        /// </summary>
        public TaltanorKeyValueStore? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<TaltanorKeyValueStore> tss = GetSmartProducts();
            foreach (TaltanorKeyValueStore taltanorKeyValueStore in tss)
            {
                // Linear search over a fresh copy. The first record with an equal key wins, so
                // duplicates after it are never returned.
                if (taltanorKeyValueStore.DBKey.Equals(dBKey))
                    return taltanorKeyValueStore;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"TaltanorKeyValueStore mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps the entries of stored templates in memory by DBKey. Only record version 0 is
    /// registered.
    /// </summary>
    [Serializable()]
    public class TaltanorTemplateDataReservoir : SmartReservoir
    {
        public TaltanorTemplateDataReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }

        /// <summary>
        /// The stored entry must exist for dbKey and smartProduct must be an TaltanorTemplateData.
        /// Otherwise the dereference below throws.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {
                TaltanorTemplateData? taltanorTemplateData = GetSmartProduct(dbKey);
                TaltanorTemplateData? updateTaltanorTemplateData = smartProduct as TaltanorTemplateData;
                taltanorTemplateData.UpdateData(updateTaltanorTemplateData);
                taltanorTemplateData.DeleteMeFlag = updateTaltanorTemplateData.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(taltanorTemplateData, smartProduct);
            }
        }

        public List<TaltanorTemplateData> GetSmartProducts()
        {
            List<TaltanorTemplateData> tsd = new List<TaltanorTemplateData>();
            tsd.AddRange(GetSmartProducts<TaltanorTemplateData>(false));
            return tsd;
        }
        /// <summary>
        /// A null or empty key returns null without logging. If the key is not found, the key and
        /// call stack are logged unless logError is false.
        /// </summary>
        public TaltanorTemplateData? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<TaltanorTemplateData> tss = GetSmartProducts();
            foreach (TaltanorTemplateData taltanorTemplateData in tss)
            {
                if (taltanorTemplateData.DBKey.Equals(dBKey))
                    return taltanorTemplateData;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"TaltanorTemplateData mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps the stored templates themselves in memory by DBKey. Only record version 0 is
    /// registered.
    /// </summary>
    [Serializable()]
    public class TaltanorTemplateReservoir : SmartReservoir
    {
        public TaltanorTemplateReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }

        /// <summary>
        /// The template must exist under dbKey and smartProduct must be an TaltanorTemplate. Otherwise f
        /// or uf is null and the update throws.
        /// </summary>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            if (smartProduct != null)
            {
                TaltanorTemplate? f = GetSmartProduct(dbKey);
                TaltanorTemplate? uf = smartProduct as TaltanorTemplate;
                f.UpdateData(uf);
                f.DeleteMeFlag = uf.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(f, smartProduct);
            }
        }

        public List<TaltanorTemplate> GetSmartProducts()
        {
            List<TaltanorTemplate> tsd = new List<TaltanorTemplate>();
            tsd.AddRange(GetSmartProducts<TaltanorTemplate>(false));
            return tsd;
        }
        /// <summary>
        /// Same lookup rules as the other reservoirs: an empty key returns null silently, and a key
        /// that is not found is logged with the call stack.
        /// </summary>
        public TaltanorTemplate? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<TaltanorTemplate> tss = GetSmartProducts();
            foreach (TaltanorTemplate taltanorTemplate in tss)
            {
                if (taltanorTemplate.DBKey.Equals(dBKey))
                    return taltanorTemplate;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"TaltanorTemplate mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
    }

    #region Template
    /// <summary>
    /// Reservior für die TemplateDispencerData Daten
    /// </summary>
    [Serializable()]
    public class TemplateDispencerDataReservoir : SmartReservoir
    {
        #region Constructor
        /// <summary>
        /// Initialisiert TemplateDispencerDataReservoir
        /// </summary>
        public TemplateDispencerDataReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct"></param>
        /// <param name="dbKey"></param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The stored record must exist under dbKey and the argument must be a
            // TemplateDispencerData, since neither is null-checked before UpdateData.
            if (smartProduct != null)
            {
                TemplateDispencerData? templateTemplateDispencerData = GetSmartProduct(dbKey);
                TemplateDispencerData? updateTemplateDispencerData = smartProduct as TemplateDispencerData;
                templateTemplateDispencerData.UpdateData(updateTemplateDispencerData);
                templateTemplateDispencerData.DeleteMeFlag = updateTemplateDispencerData.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(templateTemplateDispencerData, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste TemplateDispencerData
        /// </summary>
        /// <returns>Liste TemplateDispencerData</returns>
        public List<TemplateDispencerData> GetSmartProducts()
        {                        
            List<TemplateDispencerData> tsd = new List<TemplateDispencerData>();
            tsd.AddRange(GetSmartProducts<TemplateDispencerData>(false));
            return tsd;
        }

        /// <summary>
        /// Liefert TemplateDispencerData Daten anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>TemplateDispencerData aus der Reservoir</returns>
        public TemplateDispencerData? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            
            List<TemplateDispencerData> tss = GetSmartProducts();
            
            foreach (TemplateDispencerData templateTemplateDispencerData in tss)
            {
                if (templateTemplateDispencerData.DBKey.Equals(dBKey))
                    return templateTemplateDispencerData;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"TemplateDispencerData mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                // mal nachverfolgen wo das herkommt 
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }

        #endregion Public
    }

    /// <summary>
    /// Reservior für die TemplateDispencer Daten
    /// </summary>
    [Serializable()]
    public class TemplateDispencerReservoir : SmartReservoir
    {
        #region Constructor
        /// <summary>
        /// Initialisiert TemplateDispencerReservoir
        /// </summary>
        public TemplateDispencerReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct"></param>
        /// <param name="dbKey"></param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The stored record must exist under dbKey and the argument must be a
            // TemplateDispencer, since neither is null-checked before UpdateData.
            if (smartProduct != null)
            {
                TemplateDispencer? templateTemplateDispencer = GetSmartProduct(dbKey);
                TemplateDispencer? updateTemplateDispencer = smartProduct as TemplateDispencer;
                templateTemplateDispencer.UpdateData(updateTemplateDispencer);
                templateTemplateDispencer.DeleteMeFlag = updateTemplateDispencer.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(templateTemplateDispencer, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste TemplateDispencer
        /// </summary>
        /// <returns>Liste TemplateDispencer</returns>
        public List<TemplateDispencer> GetSmartProducts()
        {
            List<TemplateDispencer> tsd = new List<TemplateDispencer>();
            tsd.AddRange(GetSmartProducts<TemplateDispencer>(false));
            return tsd;
        }

        /// <summary>
        /// Liefert TemplateDispencer Daten anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>TemplateDispencer aus der Reservoir</returns>
        public TemplateDispencer? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<TemplateDispencer> tss = GetSmartProducts();
            foreach (TemplateDispencer templateTemplateDispencer in tss)
            {
                if (templateTemplateDispencer.DBKey.Equals(dBKey))
                    return templateTemplateDispencer;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"TemplateDispencer mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
        #endregion Public
    }//Ende class
    #endregion Template

    #region Reservoir    
    /// <summary>
    /// Reservoir, welches die AccessCodes vorrätig hat
    /// </summary>
    [Serializable()]
    public class AccessCodeReservoir : SmartReservoir
    {
        #region Constructor
        public AccessCodeReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct">Änderungen von dem SmartProdukt</param>
        /// <param name="dbKey">der Schlüssel anhand dem die Änderungen übernommen werden sollen</param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The access code must exist under dbKey and the argument must be an AccessCode.
            // Otherwise the calls below throw.
            if (smartProduct != null)
            {
                AccessCode? accessCode = GetSmartProduct(dbKey);
                AccessCode? updateAccessCode = smartProduct as AccessCode;
                accessCode.Update(updateAccessCode);
                // The user is set with its own call after Update, so the stored code takes over
                // the user of the incoming one.
                accessCode.SetUser(updateAccessCode.User);
                accessCode.DeleteMeFlag = updateAccessCode.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(accessCode, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste AccessCode
        /// </summary>
        /// <returns>Liste AccessCode</returns>
        public List<AccessCode> GetSmartProducts()
        {
            List<AccessCode> accessCodes = new List<AccessCode>();
            accessCodes.AddRange(GetSmartProducts<AccessCode>(false));
            return accessCodes;
        }

        /// <summary>
        /// Liefert AccessCode Daten anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>AccessCode aus der Reservoir</returns>
        public AccessCode? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // An empty key returns null here without writing an error to the log.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<AccessCode> accessCodes = GetSmartProducts();
            foreach (AccessCode ac in accessCodes)
            {
                if (ac.DBKey.Equals(dBKey))
                    return ac;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"AccessCode mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                // mal nachverfolgen wo das herkommt 
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }

        #endregion Public
    }//ende class

    /// <summary>
    /// Reservoir, welches die AutoCleaningPrograms vorrätig hat
    /// </summary>
    [Serializable()]
    public class AutoCleaningProgramReservoir : SmartReservoir
    {
        #region Constructor
        public AutoCleaningProgramReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct">Änderungen von dem SmartProdukt</param>
        /// <param name="dbKey">der Schlüssel anhand dem die Änderungen übernommen werden sollen</param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The program must exist under dbKey and the argument must be an AutoCleaningProgram.
            // Otherwise the calls below throw.
            if (smartProduct != null)
            {
                AutoCleaningProgram? autoCleaningProgram = GetSmartProduct(dbKey);
                AutoCleaningProgram? updateAutoCleaningProgram = smartProduct as AutoCleaningProgram;
                autoCleaningProgram.Update(updateAutoCleaningProgram);
                // The Id is copied separately from Update, so the stored program ends up with the
                // Id of the incoming one.
                autoCleaningProgram.Id = updateAutoCleaningProgram.Id;
                autoCleaningProgram.DeleteMeFlag = updateAutoCleaningProgram.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(autoCleaningProgram, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste AutoCleaningProgram
        /// </summary>
        /// <returns>Liste AutoCleaningProgram</returns>
        public List<AutoCleaningProgram> GetSmartProducts()
        {
            List<AutoCleaningProgram> AutoCleaningPrograms = new List<AutoCleaningProgram>();
            AutoCleaningPrograms.AddRange(GetSmartProducts<AutoCleaningProgram>(false));
            return AutoCleaningPrograms;
        }

        /// <summary>
        /// Liefert AutoCleaningProgram Daten anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>AutoCleaningProgram aus der Reservoir</returns>
        public AutoCleaningProgram? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            List<AutoCleaningProgram> acProgs = GetSmartProducts();
            foreach (AutoCleaningProgram acProg in acProgs)
            {
                if (acProg.DBKey.Equals(dBKey))
                    return acProg;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"AutoCleaningProgram mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                // mal nachverfolgen wo das herkommt 
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }

        #endregion Public
    }//ende class

    /// <summary>
    /// Reservoir, welches die BillingSetting vorrätig hat
    /// Diese BillingSetting gelten für die ganze Anlage!
    /// </summary>
    [Serializable()]
    public class BillingSettingReservoir : SmartReservoir
    {
        #region Constructor
        public BillingSettingReservoir()
        {
            List<short> templateVersions = new List<short>() { 0 };
            this.InitDictionary(templateVersions);
        }
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct">Änderungen von dem SmartProdukt</param>
        /// <param name="dbKey">der Schlüssel anhand dem die Änderungen übernommen werden sollen</param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The setting must exist under dbKey and the argument must be a BillingSetting.
            // Otherwise the calls below throw.
            if (smartProduct != null)
            {
                BillingSetting? billingSetting = GetSmartProduct(dbKey);
                BillingSetting? updateBillingSetting = smartProduct as BillingSetting;
                billingSetting.Update(updateBillingSetting);
                billingSetting.DeleteMeFlag = updateBillingSetting.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(billingSetting, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste BillingSetting
        /// </summary>
        /// <returns>Liste BillingSetting</returns>
        public List<BillingSetting> GetSmartProducts()
        {
            List<BillingSetting> billingSettings = new List<BillingSetting>();
            billingSettings.AddRange(GetSmartProducts<BillingSetting>(false));
            return billingSettings;
        }

        /// <summary>
        /// Liefert BillingSetting Daten anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>BillingSetting aus der Reservoir</returns>
        public BillingSetting? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // Unlike the other reservoirs there is no empty-key check, so a null or empty key goes
            // through the full search and, if nothing matches, is logged as an error.
            List<BillingSetting> baSettings = GetSmartProducts();
            foreach (BillingSetting ba in baSettings)
            {
                if (ba.DBKey.Equals(dBKey))
                    return ba;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"BillingSetting mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                // mal nachverfolgen wo das herkommt 
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
        #endregion Public
    }//ende class

    /// <summary>
    /// Reservoir zum vortehalten der EBUS Netze
    /// </summary>
    [Serializable()]
    public class CanDomainNameReservoir : SmartReservoir
    {
        #region Constructor
        public CanDomainNameReservoir()
        {
            //Welche Versionen es für Datensätze gibt
            List<short> versionNr = new List<short>() { 0 };
            this.InitDictionary(versionNr);
        }
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct">Änderungen von dem SmartProdukt</param>
        /// <param name="dbKey">der Schlüssel anhand dem die Änderungen übernommen werden sollen</param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The record must exist under dbKey and the argument must be a CanDomainName.
            // Otherwise the calls below throw.
            if (smartProduct != null)
            {
                CanDomainName? m = GetSmartProduct(dbKey);
                CanDomainName? um = smartProduct as CanDomainName;
                m.Update(um);
                m.DeleteMeFlag = um.DeleteMeFlag;
                // Name and Description are copied separately after Update, so they always follow
                // the incoming record.
                m.Name = um.Name;
                m.Description = um.Description;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(m, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste der EBUS Netze 
        /// </summary>
        /// <returns>Liste  EBUS Netze</returns>
        public List<CanDomainName> GetSmartProducts()
        {
            List<CanDomainName> canDomainNames = new List<CanDomainName>();
            canDomainNames.AddRange(GetSmartProducts<CanDomainName>(false));
            return canDomainNames;
        }

        /// <summary>
        /// Liefert die EBUS Netze anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>EBUS Netz aus der Reservoir</returns>
        public CanDomainName? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            
            List<CanDomainName> m = GetSmartProducts();
            
            foreach (CanDomainName md in m)
            {
                if (md.DBKey.Equals(dBKey))
                    return md;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"CanDomainName mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                // mal nachverfolgen wo das herkommt 
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
        #endregion Public
    }//ende class


    /// <summary>
    /// Reservoir zum vortehalten der EBUS Netze
    /// </summary>
    [Serializable()]
    public class CanDomainReservoir : SmartReservoir
    {
        #region Constructor
        public CanDomainReservoir()
        {
            //Welche Versionen es für Datensätze gibt
            List<short> versionNr = new List<short>() { 0 };
            this.InitDictionary(versionNr);
        }        
        #endregion Constructor

        #region Public        
        /// <summary>
        /// SmartProdukt mit dem gegebenen DBKey updaten
        /// </summary>
        /// <param name="smartProduct">Änderungen von dem SmartProdukt</param>
        /// <param name="dbKey">der Schlüssel anhand dem die Änderungen übernommen werden sollen</param>
        internal override void Update(SmartProduct smartProduct, DBKey dbKey)
        {
            // The record must exist under dbKey and the argument must be a CanDomain. Otherwise
            // the calls below throw.
            if (smartProduct != null)
            {
                CanDomain? m = GetSmartProduct(dbKey);
                CanDomain? um = smartProduct as CanDomain;
                m.Update(um);
                m.DeleteMeFlag = um.DeleteMeFlag;
                if (this.testNachUpdate)
                    Util.TestNachUpdate(m, smartProduct);
            }
        }

        /// <summary>
        /// Liefert eine Liste der EBUS Netze 
        /// </summary>
        /// <returns>Liste  EBUS Netze</returns>
        public List<CanDomain> GetSmartProducts()
        {
            List<CanDomain> canDomains = new List<CanDomain>();
            canDomains.AddRange(GetSmartProducts<CanDomain>(false));
            return canDomains;
        }

        /// <summary>
        /// Liefert die EBUS Netze anhand des DBKey aus der Reservoir
        /// </summary>
        /// <param name="dBKey">DBKey anhand dem die Daten aus der Reservioir geliefert werden</param>
        /// <param name="logError">Soll im Fehlerfall ein Eintrag auf Fehlerebene im Log stehen, wenn die Daten nicht gefunden wurden?</param>
        /// <returns>EBUS Netz aus der Reservoir</returns>
        public CanDomain? GetSmartProduct(DBKey dBKey, bool logError = true)
        {
            // An empty key returns null without logging. A key that is not found is logged with
            // the call stack unless logError is false.
            if (DBUtilities.IsNullOrEmpty(dBKey))
                return null;
            
            List<CanDomain> m = GetSmartProducts();
            
            foreach (CanDomain md in m)
            {
                if (md.DBKey.Equals(dBKey))
                    return md;
            }
            if (logError)
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"CanDomainReservoir mit dem Key {dBKey.ToString()} konnte nicht eingelesen werden!");
                // mal nachverfolgen wo das herkommt 
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
                LogWriter.Instance.Log(MessageType.ERROR, t.ToString());
            }
            return null;
        }
        #endregion Public
    }//ende class
    #endregion Reservoir
}
