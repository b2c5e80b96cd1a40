/*
 * Holds an abstract base for controllers that write products through a factory to the data layer
 * and mirror each successful change into an in-memory reservoir. The Alter methods pick Insert,
 * Delete or Update; each of these asks the factory first, touches the reservoir only when the
 * factory reports success, and then calls MarkConfigurationChanged. A subclass must call
 * SetFactory and SetReservoir before any of these methods run, because both fields start as null.
 * Beside it sit a store of boolean flags that are kept per configuration and per session, with a
 * JSON round trip for the configuration part, and a small holder of menu entry state.
 */
using Microsoft.Win32.SafeHandles;
using ObsaTra.DataManager;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Reservoir;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ObsaTra.Model
{
    public abstract class SmartProductCtl
    {
        #region Konfigurationsdaten-Kennung

        /// <summary>
        ///      <para>
        ///          Kennzeichnet, ob die von diesem Controller verwalteten Daten
        ///          Konfigurationsdaten sind. Änderungen an solchen Daten werden
        ///          über <see cref="ObsaTra.DataManager.TaltanorComposite.SetConfigChanged(bool, DateTime)"/>
        ///          vermerkt.
        ///      </para>
        ///      <para>
        ///          Standardmässig handelt es sich um Konfigurationsdaten. Controller
        ///          für Betriebsdaten überschreiben diese Eigenschaft um
        ///          <c>false</c> zurückzugeben.
        ///      </para>
        ///  </summary>
        protected virtual bool IsConfigurationData => true;

        #endregion Konfigurationsdaten-Kennung

        #region Modification-AccessLayer
        /// <summary>
        /// These virtual hooks touch only the reservoir, never the database. Insert calls the first
        /// one after the factory reports a written row. A subclass can override them to change how
        /// the in-memory list is kept.
        /// </summary>
        internal virtual void AddSmartProductToListe(SmartProduct smartProduct)
        {
            smartReservoir.Add(smartProduct);
        }
        /// <summary>
        /// Passes on the key the update was issued with. When it comes from Alter(smartProduct,
        /// oldDBKey), that is the previous key, not smartProduct.DBKey.
        /// </summary>
        internal virtual void UpdateSmartProductFromListe(SmartProduct smartProduct, DBKey dbKey)
        {
            smartReservoir.Update(smartProduct, dbKey);
        }
        protected virtual void DeleteSmartProductFromListe(SmartProduct smartProduct)
        {
            smartReservoir.Remove(smartProduct);
        }
        /// <summary>
        /// Both fields are null until SetFactory and SetReservoir are called. Every database and
        /// list method dereferences them without a check.
        /// </summary>
        protected SmartFactory smartFactory=null;
        protected SmartReservoir smartReservoir=null;
        #region Factory und Komtainer
        /// <summary>
        /// Für die Umsetzung der SmartProts auf den DataLayer
        /// Muss jede SmartProductCtl eine instanze bereitstellen
        /// </summary>
        /// <param name="smartFactory"></param>
        protected void SetFactory(SmartFactory smartFactory)
        {
            this.smartFactory = smartFactory;
        }
        public SmartFactory GetFactory()
        {
            return smartFactory;
        }
        /// <summary>
        /// Für die übernahme der DatenContainers der für das VollDuplex nötig ist
        /// </summary>
        /// <param name="smartReservoir"></param>
        protected void SetReservoir(SmartReservoir smartReservoir)
        {
            this.smartReservoir = smartReservoir;
        }
        internal SmartReservoir GetSmartReservoir()
        {
            return smartReservoir;
        }
        /// <summary>
        /// Counts the products the reservoir returns for one module number, so it reflects the
        /// in-memory list and not the database.
        /// </summary>
        internal int Count(Int16 moduleNr) 
        { 
            return GetSmartReservoir().GetSmartProducts<SmartProduct>(moduleNr).Count;
        }

        #endregion Factory und Container
        /// <summary>
        /// Returns true only when the factory reports a positive number of updated rows. A null
        /// product, an InvalidOperationException, or a result of -1 or 0 all return false and leave
        /// the reservoir and the configuration flag untouched. For example, a factory result of 1
        /// updates the list entry, sets the configuration-changed flag and returns true.
        /// </summary>
        internal bool UpdateBase(SmartProduct smartProduct, DBKey? dbKey)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Update in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }
            LogWriter.Instance.Log(MessageType.BASIC, " Start Update ", smartProduct);
            int nrOfUpdateSets;
            // Only InvalidOperationException is caught and turned into false; any other exception
            // from the factory reaches the caller.
            try
            {
                nrOfUpdateSets = smartFactory.UpdateData(smartProduct, dbKey);
            }
            catch (InvalidOperationException ioex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Update verweigert für {smartProduct.ToJson()} und dem Key {dbKey}: {ioex.Message}");
                return false;
            }
            // -1 and 0 are logged separately, and -1 gets one extra line. Both end without
            // changing the list.
            if (nrOfUpdateSets == -1) 
            { 
                LogWriter.Instance.Log(MessageType.ERROR, "Update mit -1 beendet!");
                LogWriter.Instance.Log(MessageType.ERROR, $"Für {smartProduct.ToJson()} und dem Key {dbKey}" + "wurde kein Update durchgeführt!");
                LogWriter.Instance.Log(MessageType.ERROR, "Warscheinlich existiert der Datensatz nicht in der DB!");
                return false;
            }
            if (nrOfUpdateSets == 0) 
            { 
                LogWriter.Instance.Log(MessageType.ERROR, $"Für {smartProduct.ToJson()} und dem Key {dbKey}" + "wurde kein Update durchgeführt!");
                LogWriter.Instance.Log(MessageType.ERROR, "Warscheinlich existiert der Datensatz nicht in der DB!");
                return false;
            }
            // The reservoir is changed only after the database has confirmed the update, so the
            // list does not get ahead of the stored data.
            UpdateSmartProductFromListe(smartProduct, dbKey);
            LogWriter.Instance.Log(MessageType.BASIC, "Update in DB und Liste ist erfolgt ", smartProduct);
            MarkConfigurationChanged();
            return true;
        }

        /// <summary>
        /// Returns at once for controllers that override IsConfigurationData to false. Otherwise it
        /// sets the composite's configuration-changed flag with the current local time. Only Insert
        /// passes a product, so only inserts are handed on to AlterDataManager.
        /// </summary>
        protected void MarkConfigurationChanged(SmartProduct? insertedProduct = null)
        {
            if (!IsConfigurationData)
                return;
            DataLoaderFactory.Instance.TaltanorComposite.SetConfigChanged(true, DateTime.Now);
            if (insertedProduct != null)
                InitDataManager.Instance.AlterDataManager(insertedProduct);
        }

        /// <summary>
        /// Virtual wrapper, so a subclass can add steps around an update and still reuse
        /// UpdateBase.
        /// </summary>
        internal virtual bool Update(SmartProduct smartProduct, DBKey dbKey)
        {
            return UpdateBase(smartProduct, dbKey);
        }

        /// <summary>
        /// Works in two modes. Without a queue, it deletes in the database, and exactly one deleted
        /// row counts as success: the list entry is removed and the configuration is marked. A
        /// result of 0 is logged; any other count returns false without a log line. With a queue,
        /// nothing is deleted from the database or the list; only a text line is recorded.
        /// </summary>
        internal virtual bool Delete(SmartProduct smartProduct, ReportQueue? preReporting = null)
        {
            if (preReporting == null)
            {
                LogWriter.Instance.Log(MessageType.BASIC, "Start Delete ", smartProduct);
                int nrOfUpdateSets = smartFactory.DeleteData(smartProduct);
                if (nrOfUpdateSets == 1)
                {
                    DeleteSmartProductFromListe(smartProduct);
                    LogWriter.Instance.Log(MessageType.BASIC, $"Delete in DB und Liste ist erfolgt ", smartProduct);
                    MarkConfigurationChanged();
                    return true;
                }
                else
                {
                    if (nrOfUpdateSets == 0)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR, $"Für {smartProduct.ToJson()} wurde kein Löschen durchgeführt!");
                    }
                    return false;
                }
            }
            else 
            {
                // Once the queue reports its line-error limit, further deletes are refused and no
                // line is added.
                if (preReporting.MaxLineError)
                    return false;
                if (smartProduct == null)
                {
                    preReporting.Add("DELETE: NULL");
                    return false;
                }
                preReporting.Add($"DELETE: {smartProduct.GetTechnicalDescription()}");
                // The preview path also sets the configuration-changed flag and returns true, just
                // as a confirmed delete does.
                MarkConfigurationChanged();
                return true;
            }
        }
        /// <summary>
        /// Success means AddData reported at least one row. The product is then appended to the
        /// list and passed to MarkConfigurationChanged, so the init data manager sees the new
        /// record.
        /// </summary>
        internal virtual bool Insert(SmartProduct smartProduct)
        {
            if (smartProduct== null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Insert in die DB zu schreiben, ohne Daten zu übergeben.");
                return false;
            }
            if (smartFactory.AddData(smartProduct) >= 1)
            {
                AddSmartProductToListe(smartProduct);
                MarkConfigurationChanged(smartProduct);
                return true;
            }
            else
            {
                LogWriter.Instance.Log(MessageType.ERROR, $"Für {smartProduct.ToJson()} wurde kein Insert durchgeführt!");
                return false;
            }
        }
        /// <summary>
        /// Chooses the operation from the product's state. An empty key means the product is not
        /// stored yet, so it is inserted; but if it is also flagged for deletion, true is returned
        /// and nothing is written. With a key and the delete flag it is deleted without a queue.
        /// Otherwise it is updated under its own DBKey.
        /// </summary>
        internal virtual bool Alter(SmartProduct smartProduct)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Alter in die DB zu schreiben, ohne Daten zu übergeben.");
                return false;
            }
            if (smartProduct.DBKeyIsEmpty())
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Aufruf Insert, da DBKey == Empty");
                if (smartProduct.DeleteMeFlag)
                {
                    LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz wird nicht eingefügt, da er bereits als gelöscht markiert wurde.");
                    return true;
                }
                else return this.Insert(smartProduct);
            }
            if (smartProduct.DeleteMeFlag)
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz soll gelöscht werden.");
                return this.Delete(smartProduct);
            }
            LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz soll aktualisiert werden.");
            return this.Update(smartProduct, smartProduct.DBKey);
        }
        /// <summary>
        /// Same choice as Alter, but "not stored yet" is decided by the reservoir index being -1
        /// instead of by an empty key. A product that has a key but is missing from the list is
        /// therefore inserted. Unlike Alter, this method is not virtual.
        /// </summary>
        internal bool AlterByIndex(SmartProduct smartProduct)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SmartProductCtl.AlterByList: Es wurde versucht ein Alter in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }
            LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl.AlterByList: Alter wird durchgeführt für ", smartProduct);
            if (smartReservoir.GetIndex(smartProduct)==-1) {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Aufruf Insert, da für das Element der index -1 emittelt wurde");
                if (smartProduct.DeleteMeFlag)
                {
                    LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz wird nicht eingefügt, da er bereits als gelöscht markiert wurde.");
                    return true;
                }
                else return this.Insert(smartProduct);
            }
            if (smartProduct.DeleteMeFlag)
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl.AlterByList: Datensatz soll gelöscht werden.");
                return this.Delete(smartProduct);
            }
            LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl.AlterByList: Datensatz soll aktualisiert werden.");
            return this.Update(smartProduct, smartProduct.DBKey);
        }
        /// <summary>
        /// Like Alter, but the update is issued with oldDBKey, so a record whose key changed in the
        /// product can still be found under its previous key.
        /// </summary>
        internal virtual bool Alter(SmartProduct smartProduct, DBKey oldDBKey)
        {
            if (smartProduct == null)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Es wurde versucht ein Alter in die DB zu schreiben, ohne ein Daten zu übergeben.");
                return false;
            }
            LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Alter wird durchgeführt für ", smartProduct);
            if (smartProduct.DBKeyIsEmpty())
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Aufruf Insert, da DBKey == Empty");
                if (smartProduct.DeleteMeFlag)
                {
                    LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz wird nicht eingefügt, da er bereits als gelöscht markiert wurde.");
                    return true;
                }
                else return this.Insert(smartProduct);
            }
            if (smartProduct.DeleteMeFlag)
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz soll gelöscht werden.");
                return this.Delete(smartProduct);
            }
            if (!smartProduct.DeleteMeFlag)
            {
                LogWriter.Instance.Log(MessageType.BASIC, "SmartProductCtl: Datensatz soll aktualisiert werden.");
                return this.Update(smartProduct, oldDBKey);
            }
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, $"Für {smartProduct.ToJson()} wurde kein Alter durchgeführt!");
            return false;
        }
        /// <summary>
        /// Liefert den Dataloader für die andere einfachere möglichkeit der Datenabschtes
        /// </summary>
        protected DataLoader GetDataLoader()
        {
            // Returns the data loader from the shared DataLoaderFactory instance, not one tied to
            // this controller's factory.
            return DataLoaderFactory.Instance.GetDataLoader();
        }
        #endregion Modification-AccessLayer
        #region MessageLog
        /// <summary>
        /// Returns the technical description followed by one space, or an empty string. When
        /// printKey is true, smartProduct must not be null.
        /// </summary>
        internal string GetPrefixMessage(SmartProduct smartProduct, bool printKey) 
        {
            if (printKey)
                return $"{smartProduct.GetTechnicalDescription()} ";
            return "";
        }
        #endregion MessageLog
    }

    /// <summary>
    /// PLU-Max-Prüfungseinstellungen: pro Konfiguration ein gespeicherter Wert
    /// sowie ein sitzungsbezogener Wert. Gelesen und geschrieben wird das JSON-Format
    /// von <c>PLU_MAX_CHECK_PER_CONFIG</c>.
    /// </summary>
    internal class PluMaxCheckSettings
    {
        /// <summary>
        /// Both maps compare keys ignoring case, so "Cfg1" and "cfg1" are the same entry. Only the
        /// stored map is ever serialized; session values last as long as this object.
        /// </summary>
        private readonly Dictionary<string, bool> stored = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> session = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Skips null entries and entries with a null or empty Id. If an Id appears twice, the
        /// later entry overwrites the earlier one.
        /// </summary>
        internal PluMaxCheckSettings(string json)
        {
            foreach (Entry entry in Load(json))
                if (!string.IsNullOrEmpty(entry?.Id))
                    stored[entry.Id] = entry.Check;
        }

        /// <summary>
        /// Null or empty input gives an empty list. A JSON text of null also deserializes to null
        /// and becomes an empty list. Unreadable JSON is logged and replaced by an empty list, so
        /// the stored settings start over instead of failing.
        /// </summary>
        private static List<Entry> Load(string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json))
                    return new List<Entry>();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entry>>(json) ?? new List<Entry>();
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR, "PLU_MAX_CHECK_PER_CONFIG konnte nicht gelesen werden, die Liste wird neu aufgebaut: " + ex.Message);
                return new List<Entry>();
            }
        }

        /// <summary>
        /// Writes the stored map as an array of objects with Id and Check. The session map is left
        /// out.
        /// </summary>
        internal string ToJson()
        {
            List<Entry> entries = new List<Entry>();
            foreach (KeyValuePair<string, bool> kvp in stored)
                entries.Add(new Entry { Id = kvp.Key, Check = kvp.Value });
            return Newtonsoft.Json.JsonConvert.SerializeObject(entries);
        }

        /// <summary>
        /// A non-null configId takes priority. If configId is given but has no entry, null is
        /// returned and the session map is not consulted. Null means "no setting" rather than
        /// false.
        /// </summary>
        internal bool? Get(string configId, string sessionKey)
        {
            if (configId != null)
            {
                bool value;
                return stored.TryGetValue(configId, out value) ? value : (bool?)null;
            }
            if (sessionKey != null)
            {
                bool value;
                return session.TryGetValue(sessionKey, out value) ? value : (bool?)null;
            }
            return null;
        }

        /// <summary>
        /// Ist der Wert null, wird der Eintrag entfernt statt auf "aus" gesetzt.
        /// Liefert nur bei einer Änderung der gespeicherten Werte <c>true</c>.
        /// </summary>
        internal bool Set(string configId, string sessionKey, bool? value)
        {
            // Session changes always return false, so a caller that saves ToJson only on true will
            // never save session-only values.
            if (configId != null)
                return Apply(stored, configId, value);
            if (sessionKey != null)
                Apply(session, sessionKey, value);
            return false;
        }

        /// <summary>
        /// A null value removes the key and returns whether it existed. An equal value returns
        /// false. For example, with "A" stored as true, setting "a" to true returns false, and
        /// setting "a" to false stores false and returns true.
        /// </summary>
        private static bool Apply(Dictionary<string, bool> target, string key, bool? value)
        {
            if (value == null)
                return target.Remove(key);
            bool current;
            if (target.TryGetValue(key, out current) && current == value.Value)
                return false;
            target[key] = value.Value;
            return true;
        }

        /// <summary>
        /// The JSON shape used by Load and ToJson; the property names Id and Check are the field
        /// names in the JSON text.
        /// </summary>
        public class Entry
        {
            public string Id { get; set; }
            public bool Check { get; set; }
        }
    }

    /// <summary>
    /// Mutable pair of a visibility level and a show-anyway flag. Both are set by the constructor
    /// and can be changed afterwards.
    /// </summary>
    public class TaltanorMenueTreeEntryState
    {
        public TaltanorMenueTreeEntryState(int levelVisible, bool showAnyway)
        {
            LevelVisible=levelVisible;
            ShowAnyway=showAnyway;
        }

        public int LevelVisible { get; set; }
        public bool ShowAnyway { get; set; }
    }

}
