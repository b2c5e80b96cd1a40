using ObsaTra.Model.Data;

namespace ObsaTra.Model.DataCtl;

/// <summary>
/// Builds LockDisplayLock values only; all storing operations throw NotSupportedException.
/// </summary>
public class LockDisplayLockCtl : SmartProductCtl
{
    public LockDisplayLockCtl()
    {
        SetReservoir(null);
        SetFactory(null);
    }

    /// <summary>
    /// Update wird für dieses Objekt nicht benötigt.
    /// </summary>
    internal override bool Update(SmartProduct smartProduct, DBKey dbKey)
    {
        throw new NotSupportedException("No Update of LockDisplayLockCtl");
    }

    /// <summary>
    /// Insert wird für dieses Objekt nicht benötigt.
    /// </summary>
    internal override bool Insert(SmartProduct smartProduct)
    {
        throw new NotSupportedException("No Insert of LockDisplayLockCtl");
    }

    /// <summary>
    /// Delete wird für dieses Objekt nicht benötigt.
    /// </summary>
    internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null)
    {
        throw new NotSupportedException("No Delete of LockDisplayLockCtl");
    }

    internal override void UpdateSmartProductFromListe(SmartProduct smartProduct, DBKey dbKey)
    {
        throw new NotSupportedException("No UpdateSmartProductFromListe of LockDisplayLockCtl");
    }

    protected override void DeleteSmartProductFromListe(SmartProduct smartProduct)
    {
        throw new NotSupportedException("No DeleteSmartProductFromListe of LockDisplayLockCtl");
    }

    public ObsaTra.Model.Data.LockDisplayLock CreateLockDisplayLock(CanNode canNode)
    {
        if (canNode == null)
        {
            return null;
        }
        // A CAN node with an assigned display is referenced by its bus id; otherwise the main lock
        // is used.
        if (GetDataLoader().GetCanDisplayCtl().GetLockDisplayLock(canNode) != null)
        {
            return new LockDisplayLock(canNode.ModuleNr, LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY, canNode.BusId);
        }
        return new LockDisplayLock(canNode.ModuleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
    }

    /// <summary>
    /// Wird nur beim Speichern der Geräte aufgerufen. Busid ist dabei die Adressnummer.
    /// </summary>
    internal ObsaTra.Model.Data.LockDisplayLock CreateLockDisplayLock(short moduleNr, int busId)
    {
        // Bus id 0 always maps to the main lock, onboard index 0.
        if (busId == 0)  // nur bei Mainlock ist busid = 0.
        {
            return new LockDisplayLock(moduleNr, LockTypeEnum.LOCK_TYPE_ONBOARD, 0);
        }

        return new LockDisplayLock(moduleNr, LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY, busId);
    }

    /// <summary>
    /// Liefert die "Schlossnummer", die dem Bediener angezeigt wird.
    /// Onboard 2-4 = 1-3, Can-Display 8-15.
    /// </summary>
    /// <param name="lockDisplayLock"></param>
    /// <returns>die "Schlossnummer", die dem Bediener angezeigt wird.</returns>
    public int GetLockNumber(LockDisplayLock lockDisplayLock)
    {
        if (lockDisplayLock.IsMainLock())
        {
            return 0;
        }

        if (lockDisplayLock.Type == LockTypeEnum.LOCK_TYPE_ONBOARD)
        {
            return lockDisplayLock.Index + 1;
        }

        if (lockDisplayLock.Type == LockTypeEnum.LOCK_TYPE_CAN_DISPLAY)
        {
            return lockDisplayLock.Index;
        }
        if (lockDisplayLock.Type == LockTypeEnum.LOCK_TYPE_RELATED_CAN_DISPLAY)
        {
            // schauen ob ein Schloss zugeordnet worden ist
            CanNode tempCanNode = GetDataLoader().GetCanNodeCtl().GetCanNodeByBus(lockDisplayLock.ModuleNr, lockDisplayLock.Index);
            if (tempCanNode != null)
            {
                return tempCanNode.LockDisplayLock.Index;
            }
            return lockDisplayLock.Index;
        }
        return -1;
    }
}
