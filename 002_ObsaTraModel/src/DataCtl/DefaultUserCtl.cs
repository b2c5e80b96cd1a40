using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// SmartProductCtl wird über Factory und Reservoir konstruiert.
    /// 
    /// Factory hat behavior und Reservoir hat die Daten verantwortung.
    /// Das ist aufgeteilt wie in dem "Entity-Boundary Objects" Modell.
    /// Das Reservoir stellt die Daten Exklusiv und Schützt die Daten vor "Clients"
    /// Dabei wird mit Referenzen aufeinander aufgebaut und Sperren wann immer nötig.
    /// Hier einmal der Lebenszyklus umrissen:
    /// Factory:    1. Laden von DB
    /// Reservoir:  2. Referenzen zuordnen
    /// Factory:    3. Abgleich alter und neuer Daten: Insert, Update, Delete.
    /// </summary>
    public class DefaultUserCtl : SmartProductCtl
    {
        /// <summary>
        /// The reservoir must be set before the factory.
        /// </summary>
        public DefaultUserCtl(DefaultUserFactory smartFactory, DefaultUserReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        internal DefaultUserReservoir GetReservoir()
        {
            return this.smartReservoir as DefaultUserReservoir;
        }

        internal List<DefaultUser> GetDefaultUsers(short moduleNr, Lock argLock)
        {
            List<DefaultUser> result = new List<DefaultUser>();
            foreach (DefaultUser defaultUser in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (defaultUser.Type == argLock.Type && defaultUser.LockIndex == argLock.LockIndex)
                {
                    result.Add(defaultUser);
                }
            }

            return result;
        }

        /// <summary>
        /// A lock counts as time controlled when it has several default users, or exactly one with
        /// TimeEnabled nonzero.
        /// </summary>
        internal bool IsTimeControlled(short moduleNr, Lock argLock)
        {
            List<DefaultUser> candidates = GetDefaultUsers(moduleNr, argLock);
            return candidates.Count > 1 || (candidates.Count == 1 && candidates[0].TimeEnabled != 0);
        }

        internal int CountDefaultUsers(short moduleNr, Lock argLock)
        {
            return GetDefaultUsers(moduleNr, argLock).Count;
        }

        internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
        {
            LogWriter.Instance.Log(MessageType.BASIC, "Start löschen DefaultUser ", smartProduct);
            return base.Delete(smartProduct, preReporting);
        }

        internal override bool Alter(SmartProduct smartProduct)
        {
            return AlterByIndex(smartProduct);
        }

        /// <summary>
        /// Wenn noch kein DefaultUser vorhanden ist, zunächst this.User als Default Wert setzen.
        /// Benötigt beim ersten Update.
        /// z.B. Wenn eine SuperUserPIN gefunden wird, dann wird dieser als Main gesetzt.
        /// (Es muss immer eine Default User Verbindung geben)
        /// </summary>
        public DefaultUser CreateFirtTimeInitMainDefaultUser(short moduleNr, User initDefaultUser)
        {
            DefaultUser result = new DefaultUser(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
            result.SetDefaultUser(initDefaultUser);
            return result;
        }

        internal List<DefaultUser> GetUser(Lock cloneLock)
        {
            List<DefaultUser> result = new List<DefaultUser>();
            foreach (DefaultUser defaultUser in
                    GetReservoir().GetSmartProducts(cloneLock.ModuleNr)
                        .Where(x => x.Type == cloneLock.Type && x.LockIndex == cloneLock.LockIndex))
            {
                result.Add(defaultUser);
            }

            return result;
        }

        /// <summary>
        /// A user Id of -1 is mapped to the shared "no user" entry instead of a reservoir lookup;
        /// the description is captured first so the log can name the user even after the reference
        /// turns null.
        /// </summary>
        internal void SetUser(UserReservoir userReservoir)
        {
            foreach (short moduleNr in GetReservoir().GetModuleNumbers())
            {
                foreach (DefaultUser defaultUser in GetReservoir().GetSmartProducts(moduleNr))
                {
                    if (defaultUser.User != null)
                    {
                        string description = defaultUser.User.GetDescription();
                        if (defaultUser.User != null)
                        {
                            if (defaultUser.User.Id == -1)
                            {
                                defaultUser.SetDefaultUser(this.GetDataLoader().GetUserCtl().GetNoUserUsed());
                            }
                            else
                            {
                                defaultUser.SetDefaultUser(userReservoir.GetSmartProduct(defaultUser.User.DBKey, true));
                            }
                        }
                        if (defaultUser.User == null)
                        {
                            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                                "DefaultUsersCtl.SetDefaultUser() konnte der User " + description + " nicht setzen! ",
                                defaultUser);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null user deletes only the first existing entry, and no entry counts as success.
        /// Otherwise the first existing entry is overwritten, or a new one is written when none
        /// exists; any further entries stay untouched.
        /// </summary>
        internal bool UpdateDefaultUser(short moduleNr, Lock cloneLock, User user)
        {
            List<DefaultUser> oldDefaultUsers = this.GetUser(cloneLock);
            DefaultUser newDefaultUser = new DefaultUser(moduleNr, cloneLock.Type, cloneLock.LockIndex);
            newDefaultUser.SetDefaultUser(user);

            if (newDefaultUser.User == null)
            {
                return oldDefaultUsers.Count == 0 || this.Delete(oldDefaultUsers[0]);
            }

            if (oldDefaultUsers.Count == 0)
            {
                return this.Alter(newDefaultUser);
            }

            oldDefaultUsers[0].Update(newDefaultUser);
            return this.Alter(oldDefaultUsers[0]);
        }
    }
}
