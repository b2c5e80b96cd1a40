/*
 * Checks the locks of a module and reports problems into a message container. Validate(short)
 * takes every lock of the module from the lock reservoir and runs the per-product Validate on
 * each, so all findings for the module collect in one container. The per-product check merges the
 * lock's own messages, then tests the announce IP, an optional default-user note and lock-number
 * clashes between locks of different type. ValidateTapPool stands apart and compares the lock
 * numbers of a CAN node and a tap pool.
 */
using System;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Data;
using ObsaTra.DataManager;
namespace ObsaTra.Model.Validater
{
    internal class LockValidator : TaltanorValidator
    {
        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(Name);

            foreach (Data.Lock item in GetDataLoader().GetLockCtl().GetReservoir().GetSmartProducts(moduleNr))
            {
                Validate(item, container);
            }

            return container;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            Data.Lock _lock = smartProduct as Data.Lock;
            // A product of another type gets one error naming both types and no further checks,
            // because every later step reads Lock members.
            if (_lock == null)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(Data.Lock)));
                return;
            }
            // Messages already gathered on the lock itself are merged into the caller's container
            // before this validator adds its own.
            taltanorMessageContainer.Add(_lock.TaltanorMessageContainer, true);
            if (!Util.IsIP(_lock.AnnounceToIp, true))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.InvalidThing.Replace("{0}", Ausgabetexte.IpAdresse));
            }

            // Applies only when the data loader reports a major version of 48 or lower; higher
            // versions skip the default-user note entirely.
            if (DataLoaderFactory.Instance.GetMajorVersion() <= 48)
            {
                // Warnung für fehlenden Freikredit-User
                if (GetDataLoader().GetGlobalSettingsCtl().GetGetGlobalSettings(true).UnusedCreditsUser_Obsolete == null && _lock.DefaultUser != null)
                {
                    taltanorMessageContainer.Add(MessageType.INFO, smartProduct.GetTechnicalDescription(), "Freie Kredite werden nicht dem Standardbenutzer zugewiesen, was zu Abrechnungsfehlern führen kann.");
                }
            }

            int lockNumber = _lock.GetLockNumber();

            // Every lock of the same module is compared, including this one, which the type test
            // skips. Each lock of another type that shares the number adds its own error, so two
            // such locks give two errors.
            foreach (Data.Lock temp in GetDataLoader().GetLockCtl().GetReservoir().GetSmartProducts(_lock.ModuleNr))
            {
                if (!temp.Type.Equals(_lock.Type))
                {
                    if (temp.GetLockNumber().Equals(lockNumber))
                    {
                        taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "Unter der Schlossnummer " + lockNumber + " existiert ein Kellnerschloss und Nebenschloss.");
                    }
                }
            }
        }

        internal TaltanorMessageContainer ValidateTapPool(CanNode canNode, TapPool tappool)
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer(nameof(ValidateTapPool));
            // When both sides report IsLock, nothing is compared and the container comes back
            // empty.
            if (canNode.LockDisplayLock.IsLock() && tappool.LockDisplayLock.IsLock())
            {
                return container;
            }
            int lockId = GetDataLoader().GetLockDisplayLockCtl().GetLockNumber(canNode.LockDisplayLock);
            int lockTappool = GetDataLoader().GetLockDisplayLockCtl().GetLockNumber(tappool.LockDisplayLock);
            // Example: node lock number 3 and tap pool lock number 5 give one warning that names
            // both numbers.
            if (!lockId.Equals(lockTappool))
            {
                container.Add(MessageType.WARNING, Ausgabetexte.BewareAssignment + " Modul S:" + lockId + " TapPool S:" + lockTappool);
            }
            return container;
        }
    }
}
