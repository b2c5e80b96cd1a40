/*
 * Manages the locks of each module that are held in the lock reservoir: lookups, default-user
 * assignment, pairing of locks into partner groups, deletion and the list of lock slots not yet
 * created. Two locks count as partners when they share the same LockGroup number, and int.MinValue
 * means no group. UpdateLocksAndPartner first releases old pairings through ReleaseLockGroup and
 * then takes a free number from GetNextLockGroup. Default users are read from the DefaultUserCtl
 * when the data loader provides one, and otherwise from the lock's own DefaultUser field, with the
 * user from GetNoUserUsed standing for "none". Before a lock is deleted, every object that refers
 * to it is pointed at the module's main lock, or those changes are only listed when a report queue
 * is passed.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl;

public class LockCtl : SmartProductCtl
{
    /// <summary>
    /// Hands the reservoir and the factory to the base controller, whose Insert, Update and Delete
    /// calls used below work on them.
    /// </summary>
    public LockCtl(LockFactory smartFactory, LockReservoir smartReservoir)
    {
        SetReservoir(smartReservoir);
        SetFactory(smartFactory);
    }

    /// <summary>
    /// The as-cast yields null if the base reservoir is not a LockReservoir.
    /// </summary>
    internal LockReservoir GetReservoir()
    {
        return smartReservoir as LockReservoir;
    }

    /// <summary>
    /// Replaces each lock's DefaultUser with the instance the user reservoir returns for that
    /// DBKey, so that locks and the user reservoir share user objects.
    /// </summary>
    internal void SetDefaultUser(UserReservoir userReservoir)
    {
        foreach (short modNr in GetReservoir().GetModuleNumbers())
        {
            foreach (Data.Lock actLock in GetReservoir().GetSmartProducts(modNr))
            {
                if (actLock.DefaultUser != null)
                {
                    actLock.SetDefaultUser(userReservoir.GetSmartProduct(actLock.DefaultUser.DBKey, true));
                }
            }
        }
    }
    
    /// <summary>
    /// Stores the default user either through the DefaultUserCtl or on the lock itself and persists
    /// it. A null user changes nothing and still counts as success; only the GetNoUserUsed
    /// placeholder actually clears the default.
    /// </summary>
    internal bool SetAndUpdateDefaultUser(Data.User selectedUser, Data.Lock actLock)
    {
        if (selectedUser == null)
        {
            return true;
        }
        if(actLock == null)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SetAndUpdateDefaultUser ohne Schloss aufgerufen.", selectedUser);
            return false;
        }

        // When a DefaultUserCtl exists, the assignment is kept there and the lock itself is not
        // updated by this method.
        if (GetDataLoader().GetDefaultUserCtl() != null)
        {
            DefaultUserCtl defuCtl = GetDataLoader().GetDefaultUserCtl();
            return defuCtl.UpdateDefaultUser(actLock.ModuleNr, actLock, selectedUser);
        }

        Data.User noUserSelektedUser = GetDataLoader().GetUserCtl().GetNoUserUsed();

        if (selectedUser.Equals(noUserSelektedUser))
        {
            actLock.SetDefaultUser(null);
        }
        else
        {
            // Stores the reservoir instance for the user's DBKey rather than the object that was
            // passed in.
            actLock.SetDefaultUser(GetDataLoader().GetUserCtl().GetReservoir().GetSmartProduct(selectedUser.DBKey, true));
        }

        return Update(actLock, actLock.DBKey);
    }

    /// <summary>
    /// Speichert das Schloss, seinen Standard-User und den zugehörigen Partner zusammen.
    /// </summary>
    /// <param name="locks">Das zu speichernde Schloss (Datenbank-Klon).</param>
    /// <param name="partnerlock">Das zugehörige Partnerschloss (Datenbank-Klon), falls eines existiert. Null sonst.</param>
    /// <param name="defaultUser">Der Standard-User des Schlosses. Null ist auch gültig.</param>
    /// <param name="insert">true Einfügung, false nur Update.</param>
    /// <returns>true, wenn der Vorgang erfolgreich war, ansonsten false.</returns>
    internal bool SaveLockWithDefaultUserAndPartner(Data.Lock locks, Data.Lock partnerlock, User defaultUser, bool insert)
    {
        if (locks == null)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "SaveLockWithDefaultUserAndPartner ohne Schloss aufgerufen.");
            return false;
        }

        // Zunächst wird das Schloss abgespeichert
        if(insert && !Insert(locks))
        {
            // A failed insert stops before the default user or partner is touched. A failed
            // default-user update does not stop the partner update; it only makes the overall
            // result false.
            return false;
        }

        // Nun wird der Standard-User gesetzt oder gelöscht
        bool defuOk = SetAndUpdateDefaultUser(defaultUser, locks);

        // Jetzt folgen die Schlösser. Als erstes werden die Partner neu gesetzt.
        return UpdateLocksAndPartner(locks, partnerlock) && defuOk;
    }

    /// <summary>
    /// True only for a display lock that is not the main lock and has no CAN display registered
    /// under its module and lock number.
    /// </summary>
    internal bool IsDisplayLockWithoutCanDisplay(Data.Lock actLock)
    {
        if (actLock == null || actLock.IsMainLock() || !actLock.IsDisplayLock())
        {
            return false;
        }

        return GetDataLoader().GetCanDisplayCtl().GetCanDisplay(actLock.ModuleNr, actLock.GetLockNumber()) == null;
    }

    /// <summary>
    /// Clears the default user on each lock in the user's module that refers to that user by DBKey,
    /// and updates those locks. This works only on the lock field, not on the DefaultUserCtl.
    /// </summary>
    internal void RemoveDefaultUser(Data.User user)
    {
        if (user == null)
        {
            return;
        }

        foreach (Data.Lock actLock in GetReservoir().GetSmartProducts(user.ModuleNr))
        {
            if (actLock.DefaultUser != null && actLock.DefaultUser.DBKey.Equals(user.DBKey))
            {
                actLock.SetDefaultUser(null);
                Update(actLock, actLock.DBKey);
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first lock of the module for which IsMainLock holds, or null
    /// if there is none.
    /// </summary>
    internal Data.Lock GetMainLock(short moduleNr)
    {
        foreach (Data.Lock actLock in GetReservoir().GetSmartProducts(moduleNr))
        {
            if (actLock.IsMainLock())
            {
                return actLock;
            }
        }

        return null;
    }

    /// <summary>
    /// Never returns null. A missing or empty default is returned as the GetNoUserUsed placeholder,
    /// so callers can show it as an explicit "no user" choice.
    /// </summary>
    internal User GetDefaultUser(Data.Lock cloneLock)
    {
        if (GetDataLoader().GetDefaultUserCtl() != null)
        {
            List<DefaultUser> defaUsers = GetDataLoader().GetDefaultUserCtl().GetUser(cloneLock);
            // Only the first DefaultUserCtl entry is used here; GetDefaultUsers returns all of
            // them.
            if (defaUsers.Count == 0 || defaUsers[0].User == null)
            {
                return GetDataLoader().GetUserCtl().GetNoUserUsed();
            }
            else
            {
                return defaUsers[0].User;
            }
        }
        else
        {
            if (cloneLock == null || cloneLock.DefaultUser == null)
            {
                return GetDataLoader().GetUserCtl().GetNoUserUsed();
            }
            return cloneLock.DefaultUser;
        }
    }

    /// <summary>
    /// Returns every default user that is set, skipping null entries, and returns an empty list for
    /// a null lock. Unlike GetDefaultUser, this method never adds the placeholder.
    /// </summary>
    internal List<User> GetDefaultUsers(Data.Lock actLock)
    {
        List<User> usersList = new();
        if (actLock == null)
        {
            return usersList;    
        }

        if (GetDataLoader().GetDefaultUserCtl() != null)
        {
            DefaultUserCtl defuCtl = GetDataLoader().GetDefaultUserCtl();
            List<DefaultUser> defaUsers = defuCtl.GetUser(actLock);
            foreach (DefaultUser defaUser in defaUsers)
            {
                if (defaUser.User != null)
                {
                    usersList.Add(defaUser.User);
                }
            }
        }
        else
        {
            if (actLock.DefaultUser != null)
            {
                usersList.Add(actLock.DefaultUser);
            }
        }
        return usersList;
    }

    /// <summary>
    /// Reads only the main lock's DefaultUser field and does not consult the DefaultUserCtl. It
    /// returns null when the module has no main lock or the main lock has no default user.
    /// </summary>
    internal User GetDefaultUser(short moduleNr)
    {
        Data.Lock actLock = GetMainLock(moduleNr);

        if (actLock != null)
        {
            return actLock.DefaultUser;
        }

        return null;
    }

    /// <summary>
    /// Returns the first lock in the module with the same type and LockIndex, or null if none
    /// matches.
    /// </summary>
    internal Data.Lock GetLock(short moduleNr, LockTypeEnum type, int lockIndex)
    {
        foreach (Data.Lock actLock in GetReservoir().GetSmartProducts(moduleNr))
        {
            if (actLock.Type == type && actLock.LockIndex == lockIndex)
            {
                return actLock;
            }
        }

        return null;
    }


    /// <summary>
    /// Update des Schlosses und alle abhängigen Komponenten.
    /// Falls der Partner verändert wird, werden die Schlösser und Partner zusammen geupdatet.
    /// </summary>
    /// <param name="locks">Das zu moduierende Schloss, sowie alle Felder, die editiert wurden.</param>
    /// <param name="partnerlock">Der Partner, falls direkt geändert oder es hat der Partner geändert.</param>
    /// <returns>false bei aufgetretenen Fehler. true bei Update OK</returns>
    internal bool UpdateLocksAndPartner(Data.Lock locks, Data.Lock partnerlock)
    {
        if (locks == null)
        {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "UpdateLocksAndPartner ohne Schloss aufgerufen.");
            return false;
        }

        // A partner with LockIndex int.MinValue is the fake entry from GetNullLocks and is treated
        // as "no partner wanted".
        bool partnerlockSet = partnerlock != null && !(partnerlock.LockIndex == int.MinValue);

        // The reservoir copy holds the current group, while the locks argument may already carry
        // edited values.
        Data.Lock orgActLock = GetReservoir().GetSmartProduct(locks.ModuleNr, locks.Type, locks.LockIndex, true);

        Data.Lock actLockPartner = GetPartnerLock(orgActLock);
        Data.Lock actPartnerLockPartner = null;
        if (partnerlockSet)
        {
            // The chosen partner's current partner has to be known so it can be detached before
            // the chosen partner joins a new group.
            actPartnerLockPartner = GetPartnerLock(GetReservoir().GetSmartProduct(partnerlock.ModuleNr, partnerlock.Type, partnerlock.LockIndex, true));
        }

        // If the chosen partner is already the current partner, both locks keep the existing group
        // number and no group is released.
        if (partnerlockSet && actLockPartner != null && actLockPartner.DBKey.Equals(partnerlock.DBKey))
        {
            locks.LockGroup = orgActLock.LockGroup;
            partnerlock.LockGroup = orgActLock.LockGroup;
        }
        else
        {
            if (actLockPartner != null && !ReleaseLockGroup(actLockPartner))  // wenn Schloss bisher einen Partner hatte, wird dieser gelöst.
            {
                return false;
            }

            if (actPartnerLockPartner != null && !actPartnerLockPartner.DBKey.Equals(locks.DBKey))  // wenn Partnerschloss bereits eine andere Gruppe hatte
            {
                // dann wird dieses Partnerschloss von einem evtl. aktuellen Partner getrennt.
                if (!ReleaseLockGroup(actPartnerLockPartner))
                {
                    return false;
                }
            }

            // Example: lock A is in group 3 with B, and the user picks C, which is in group 5 with
            // D. B is released, D is released because it is not A, and then A and C both receive
            // the lowest group number that no lock of the module currently uses.
            if (partnerlockSet)
            {
                // ein neuer Partner wird nun gesetzt
                int nextgroup = GetNextLockGroup(locks.ModuleNr);
                locks.LockGroup = nextgroup;
                partnerlock.LockGroup = nextgroup;
            }
            else
            {
                // kein Partner gewünscht
                locks.LockGroup = int.MinValue;
            }
        }

        // The lock is written first; if that fails, the partner is not written at all.
        if (!Update(locks, locks.DBKey))
        {
            return false;
        }

        // Without a partner only the lock is written; any earlier partner was already saved by
        // ReleaseLockGroup.
        if (partnerlockSet)
        {
            return Update(partnerlock, partnerlock.DBKey);
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Sets the group to int.MinValue on the object returned by Data.Lock.Clone rather than on the
    /// reservoir lock that was passed in, and persists it through Update.
    /// </summary>
    private bool ReleaseLockGroup(Data.Lock reservoirLock)
    {
        Data.Lock actLock = Data.Lock.Clone(reservoirLock);
        actLock.LockGroup = int.MinValue;
        return Update(actLock, actLock.DBKey);
    }

    /// <summary>
    /// Repoints CAN nodes, code-cap devices, scale doors, devices, tap pools and self-service
    /// points from the deleted lock to the module's main lock, and then deletes the lock. When
    /// preReporting is non-null, only one "UPDATE old --&gt; new" line is queued per affected
    /// object, and the queue is passed on to the base delete.
    /// </summary>
    internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
    {
        LogWriter.Instance.Log(MessageType.BASIC, "Start löschen Lock ", smartProduct);

        Data.Lock deleteLock = (Data.Lock)smartProduct;
        LockDisplayLock deletedLockDisplayLock = new LockDisplayLock(deleteLock);
        LockDisplayLock mainLockDisplayLock = new LockDisplayLock(GetMainLock(deleteLock.ModuleNr));

        foreach (CanNode actCanNode in GetDataLoader().GetCanNodeCtl().GetCanNodes(deletedLockDisplayLock))
        {
            if(preReporting == null)
            {
                actCanNode.LockDisplayLock = mainLockDisplayLock;
                GetDataLoader().GetCanNodeCtl().Update(actCanNode, actCanNode.DBKey);
            }
            else
            {
                preReporting.Add("UPDATE " + actCanNode.GetTechnicalDescription() + ": " + actCanNode.LockDisplayLock.GetTechnicalDescription() +
                    " --> " + mainLockDisplayLock.GetTechnicalDescription());
            }
        }

        foreach (CodeCapDevice actCodeCapDevice in GetDataLoader().GetCodeCapDeviceCtl().GetCodeCapDevices(deletedLockDisplayLock))
        {
            if (preReporting == null)
            {
                actCodeCapDevice.SetLockDisplayLock(mainLockDisplayLock);
                GetDataLoader().GetCodeCapDeviceCtl().Update(actCodeCapDevice, actCodeCapDevice.DBKey);
            }
            else
            {
                preReporting.Add("UPDATE " + actCodeCapDevice.GetTechnicalDescription() + ": " + actCodeCapDevice.LockDisplayLock.GetTechnicalDescription() +
                    " --> " + mainLockDisplayLock.GetTechnicalDescription());
            }
        }

        foreach (ScaleDoor actScaleDoor in GetDataLoader().GetScaleDoorCtl().GetScaleDoors(deletedLockDisplayLock))
        {
            if (preReporting == null)
            {
                actScaleDoor.SetLockDisplayLock(mainLockDisplayLock);
                GetDataLoader().GetScaleDoorCtl().Update(actScaleDoor, actScaleDoor.DBKey);
            }
            else
            {
                preReporting.Add("UPDATE " + actScaleDoor.GetTechnicalDescription() + ": " + actScaleDoor.LockDisplayLock.GetTechnicalDescription() +
                    " --> " + mainLockDisplayLock.GetTechnicalDescription());
            }
        }

        foreach (Device actDevice in GetDataLoader().GetDeviceCtl().GetDevives(deletedLockDisplayLock))
        {
            if (preReporting == null)
            {
                actDevice.SetLockDisplayLock(mainLockDisplayLock);
                GetDataLoader().GetDeviceCtl().Update(actDevice, actDevice.DBKey);
            }
            else
            {
                preReporting.Add("UPDATE " + actDevice.GetTechnicalDescription() + ": " + actDevice.LockDisplayLock.GetTechnicalDescription() +
                    " --> " + mainLockDisplayLock.GetTechnicalDescription());
            }
        }

        foreach (TapPool actTapPool in GetDataLoader().GetTapPoolCtl(null).GetTapPools(deletedLockDisplayLock))
        {
            if (preReporting == null)
            {
                actTapPool.SetLockDisplayLock(mainLockDisplayLock);
                GetDataLoader().GetTapPoolCtl(null).Update(actTapPool, actTapPool.DBKey);
            }
            else
            {
                preReporting.Add("UPDATE " + actTapPool.GetTechnicalDescription() + ": " + actTapPool.LockDisplayLock.GetTechnicalDescription() +
                    " --> " + mainLockDisplayLock.GetTechnicalDescription());
            }
        }

        // Self-service points are found by scanning the module's reservoir list through a ToArray
        // snapshot, so the loop runs over a copy while Update is being called.
        foreach (SelfservicePoint actSelfservicePoint in GetDataLoader().GetSelfservicePointCtl().GetReservoir().GetSmartProducts(deleteLock.ModuleNr).ToArray())
        {
            // Matches by DBKey against the deleted lock, not by LockDisplayLock type and index.
            if (actSelfservicePoint.LockDisplayLock.DBKey.Equals(deleteLock.DBKey))
            {
                if (preReporting == null)
                {
                    actSelfservicePoint.SetLockDisplayLock(mainLockDisplayLock);
                    GetDataLoader().GetSelfservicePointCtl().Update(actSelfservicePoint, actSelfservicePoint.DBKey);
                }
                else
                {
                    preReporting.Add("UPDATE " + actSelfservicePoint.GetTechnicalDescription() + ": " + actSelfservicePoint.LockDisplayLock.GetTechnicalDescription() +
                        " --> " + mainLockDisplayLock.GetTechnicalDescription());
                }
            }
        }

        return base.Delete(deleteLock, preReporting);
    }

    /// <summary>
    /// Changes to a lock are applied through the base AlterByIndex.
    /// </summary>
    internal override bool Alter(SmartProduct smartProduct)
    {
        return AlterByIndex(smartProduct);
    }

    /// <summary>
    /// True when the database major version is below 48, or is exactly 48 with a patch version of
    /// at most 9; otherwise false.
    /// </summary>
    public bool OnboardRangeEstablishedByDbVersion()
    {
        int majorVersionDB = DataManager.DataLoaderFactory.Instance.GetMajorVersion();

        if (majorVersionDB < 48)
        {
            return true;
        }

        if (majorVersionDB == 48 && DataManager.DataLoaderFactory.Instance.GetPatchVersion(999) <= 9)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ermittelt die Onboardschlösser 2-4 und Can-Display-Schlösser 8-15 und 56-63, die noch nicht angelegt sind.
    /// </summary>
    /// <param name="moduleNr">Baueinheit mit gewünschten Schlössern</param>
    /// <returns>Liste mit Schlössern, die noch in der Datenbank fehlen</returns>

    public List<Data.Lock> GetLocksNotCreatedYet(short moduleNr)
    {
        // Builds unsaved Lock objects for the slots of a module that are still free; nothing is
        // inserted into the database here.
        List<Data.Lock> notCreatedListe = new();

        for (int lockIndex = 2; lockIndex <= 4; lockIndex++)
        {
            // Loop value 2 checks onboard index 1 and CAN-display index 2. The slot counts as
            // missing only if neither exists, and it is then offered as onboard index 1.
            Data.Lock onboardLock = GetReservoir().GetSmartProduct(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, lockIndex - 1, false);
            Data.Lock cantatLock = GetReservoir().GetSmartProduct(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex, false);

            if (onboardLock == null && cantatLock == null)
            {
                Data.Lock newNotCreated = new(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, lockIndex - 1);
                notCreatedListe.Add(newNotCreated);
            }
        }

        // Only when OnboardRangeEstablishedByDbVersion is false are the values 2 to 7 checked in
        // the same way and offered as CAN-display locks.
        if (!OnboardRangeEstablishedByDbVersion())
        {
            for (int lockIndex = 2; lockIndex <= 7; lockIndex++)
            {
                Data.Lock onboardLock = GetReservoir().GetSmartProduct(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, lockIndex - 1, false);
                Data.Lock cantatLock = GetReservoir().GetSmartProduct(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex, false);

                if (onboardLock == null && cantatLock == null)
                {
                    Data.Lock newNotCreated = new(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex);
                    notCreatedListe.Add(newNotCreated);
                }
            }
        }

        // CAN-display indices 8 to 15 and 56 to 63 have no onboard counterpart; each index that is
        // missing is added.
        for (int lockIndex = 8; lockIndex <= 15; lockIndex++)
        {
            Data.Lock cantatLock = GetReservoir().GetSmartProduct(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex, false);

            if (cantatLock == null)
            {
                Data.Lock newNotCreated = new(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex);
                notCreatedListe.Add(newNotCreated);
            }
        }

        for (int lockIndex = 56; lockIndex <= 63; lockIndex++)
        {
            Data.Lock cantatLock = GetReservoir().GetSmartProduct(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex, false);

            if (cantatLock == null)
            {
                Data.Lock newNotCreated = new(moduleNr, LockTypeEnum.LOCK_TYPE_CAN_DISPLAY, lockIndex);
                notCreatedListe.Add(newNotCreated);
            }
        }

        return notCreatedListe;
    }

    /// <summary>
    /// Liefert das Reservoirschloss, was die LockGroup mit diesem Schloss besitzt. null wenn nicht vorhanden bzw LockGroup = unbelegt.
    /// </summary>
    /// <param name="actLock">Schloss, dessen Partner Schloss gesucht wird.</param>
    /// <returns>null oder das Partnerschloss.</returns>
    public Data.Lock GetPartnerLock(Data.Lock actLock)
    {
        // Returns the first other lock of the module that has the same LockGroup. A lock without a
        // group (int.MinValue) never has a partner.
        if (actLock == null || actLock.LockGroup == int.MinValue)
        {
            return null;
        }

        foreach (Data.Lock partnerCandidate in GetReservoir().GetSmartProducts(actLock.ModuleNr))
        {
            if (partnerCandidate.Equals(actLock))
            {
                continue;
            }
            if (partnerCandidate.LockGroup == actLock.LockGroup)
            {
                return partnerCandidate;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns all locks in the given module except the one with actLock's DBKey; the module is
    /// taken from the moduleNr argument, not from actLock.
    /// </summary>
    internal List<Data.Lock> GetPartnerCandidates(Data.Lock actLock, short moduleNr)
    {
        return GetReservoir().GetSmartProducts(moduleNr).FindAll(x => !x.DBKey.Equals(actLock.DBKey));
    }
    
    /// <summary>
    /// Gibt aktuell nächste verfügbare Lockgroup zurück, falls vorhanden.
    /// </summary>
    public int GetNextLockGroup(short moduleNr)
    {
        // Tries the numbers 0 to 99 and returns the first one that no lock of the module uses. For
        // example, if groups 0, 1 and 3 are used, the result is 2. If all 100 numbers are used,
        // int.MinValue is returned, which is the value meaning "no group".
        int nextGroup = int.MinValue;
        for (int i = 0; i < 100; i++)
        {
            bool nextSelectedTemp = true;
            foreach (Data.Lock lock2 in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (lock2.LockGroup == i)
                {
                    nextSelectedTemp = false;
                    break;
                }
            }
            if (nextSelectedTemp)
            {
                return i;
            }
        }
        return nextGroup;
    }

    /// <summary>
    /// Liefert ein "Fake-Lock", welches nur in der Combobox auf der Maske anstelle eines echten Locks angezeigt wird.
    /// Alle Fakes haben den Typ "LOCK_TYPE_UNKNOWN" und "LockIndex"= int.MinValue.
    /// </summary>
    /// <param name="moduleNr">Das aktuelle Modul in dem das Fake angezeigt wird.</param>
    /// <param name="text">Der Anzeigetext des Fungierenden Locks.</param>
    public Data.Lock GetNullLocks(short moduleNr, string text)
    {
        // LockIndex int.MinValue marks this lock as a fake, which is what UpdateLocksAndPartner
        // treats as "no partner", and LockGroup int.MinValue keeps it out of every group.
        Data.Lock newLock = new(moduleNr, LockTypeEnum.LOCK_TYPE_UNKNOWN, int.MinValue);
        newLock.DisplayMember = text;
        newLock.AnnounceToIp = null;
        newLock.LockGroup = int.MinValue;
        newLock.ShowInverted = false;
        return newLock;
    }

    /// <summary>
    /// Erstellt beim ersten Zugriff auf das Main-Lock dieses.
    /// </summary>
    public Data.Lock CreateFirtTimeInitMainLock(short moduleNr, User initDefaultUser)
    {
        // Onboard index 0 is the main lock. The new lock is only returned, not inserted.
        Data.Lock newMainLock = new(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
        newMainLock.SetDefaultUser(initDefaultUser);
        return newMainLock;
    }
}
