/*
 * Defines one typed reservoir for each kind of data object, all derived from SmartReservoir and
 * reading the inherited per-module store myListDictionary. Each reservoir is built from a list of
 * module numbers handed to InitDictionary. Products are then read in two ways: as a whole module
 * through GetSmartProducts, which copies the base generic query into a typed list, or singly
 * through GetSmartProduct, which scans one module's entries for an equal DBKey. Update overrides
 * the base method and works in a fixed order: it finds the stored object by key, merges the
 * incoming object into it, calls the type's own setters for linked objects, copies DeleteMeFlag,
 * and finally runs Util.TestNachUpdate when the inherited testNachUpdate switch is on.
 */
using System;

namespace ObsaTra.Model.Reservoir;

/// <summary>
/// Reservoir for Data.Module objects. Its Update re-links ModuleBonPrint after the generic copy. It
/// is the only class in this file with a setter for the inherited testNachUpdate switch.
/// </summary>
[Serializable]
public class ModulReservoir : SmartReservoir
{
    /// <summary>
    /// Passes the module numbers to the base InitDictionary. The lookups below index
    /// myListDictionary by the ModuleNr of a key.
    /// </summary>
    public ModulReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    /// <summary>
    /// Copies the base generic result for one module into a new List. Adding to or removing from
    /// the returned list leaves the reservoir's own collection unchanged.
    /// </summary>
    public System.Collections.Generic.List<Data.Module> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.Module> products = new();
        products.AddRange(this.GetSmartProducts<Data.Module>(moduleNr));
        return products;
    }

    /// <summary>
    /// Linear search of a single module's entries. The ModuleNr inside the key chooses which list
    /// is scanned. For example, a key with ModuleNr 3 is only compared against myListDictionary[3],
    /// and the first entry in list order whose DBKey equals it is returned.
    /// </summary>
    public Data.Module GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        // A null or empty key returns null at once and writes nothing to the log. A key that is
        // valid but not found does write to the log.
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                // The as cast yields null if the matching entry is not a Data.Module, so such a
                // match also returns null, and it does so without logging.
                return smartProduct as Data.Module;
            }
        }

        // On a miss with logError true, two ERROR entries are written: the message with the key,
        // then the current call stack, so the log shows which caller asked for the key. With
        // logError false a miss returns null silently.
        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Module mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// Sets the post-update check for this reservoir instance only, because the field is reached
    /// through this. It takes effect from the next Update call. Being internal, only code in the
    /// same assembly can switch it.
    /// </summary>
    internal void SetTestNachUpdate(bool testNachUpdate)
    {
        this.testNachUpdate = testNachUpdate;
    }

    /// <summary>
    /// Merges the incoming copy into the stored object with the same key instead of replacing it.
    /// References that other code holds to the stored Module therefore stay valid and see the new
    /// values.
    /// </summary>
    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        // A null incoming product is ignored and the stored object stays as it was.
        if (smartProduct == null)
        {
            return;
        }

        // The lookup runs with logging on, so a key that is not stored produces the error entry
        // and stack trace from GetSmartProduct.
        Data.Module product = GetSmartProduct(dbKey);
        Data.Module newProduct = smartProduct as Data.Module;

        product.Update(newProduct);

        // ModuleBonPrint is passed on through its own setter after the generic Update. It is the
        // only Module-specific link this method handles.
        product.SetModuleBonPrint(newProduct.ModuleBonPrint);
        // DeleteMeFlag is copied explicitly here, as in every Update in this file, so a deletion
        // mark on the incoming object reaches the stored one.
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        // The check runs last so it compares the fully merged object with the incoming one. If it
        // ran earlier, it would see a partly updated object.
        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.NetworkInterface. Its Update has no type-specific setters: only the generic
/// copy, DeleteMeFlag and the optional check.
/// </summary>
[Serializable]
public class NetworkInterfaceReservoir : SmartReservoir
{
    public NetworkInterfaceReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    /// <summary>
    /// Returns a new typed list for one module. Changes to that list do not affect the stored
    /// entries.
    /// </summary>
    public System.Collections.Generic.List<Data.NetworkInterface> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.NetworkInterface> products = new();
        products.AddRange(this.GetSmartProducts<Data.NetworkInterface>(moduleNr));
        return products;
    }

    /// <summary>
    /// Scans only the entries of the key's module and returns the first equal key. If two entries
    /// shared a key, the earlier one in the list would be returned.
    /// </summary>
    public Data.NetworkInterface GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.NetworkInterface;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "NetworkInterface mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// Merges the incoming interface into the stored instance in place. Holders of the stored
    /// reference see the new values.
    /// </summary>
    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.NetworkInterface product = GetSmartProduct(dbKey);
        Data.NetworkInterface newProduct = smartProduct as Data.NetworkInterface;

        // The generic Update runs before DeleteMeFlag and before the check, following the same
        // order as the other reservoirs.
        product.Update(newProduct);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.PouringDefault. Like NetworkInterface, its Update calls no extra setters.
/// </summary>
[Serializable]
public class PouringDefaultReservoir : SmartReservoir
{
    public PouringDefaultReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.PouringDefault> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.PouringDefault> products = new();
        products.AddRange(this.GetSmartProducts<Data.PouringDefault>(moduleNr));
        return products;
    }

    /// <summary>
    /// Null or empty keys return null silently. A valid key that is missing logs two ERROR entries
    /// unless logError is false.
    /// </summary>
    public Data.PouringDefault GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.PouringDefault;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "PouringDefault mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// Same in-place merge: look up by key, generic Update, DeleteMeFlag, then the optional check.
    /// </summary>
    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.PouringDefault product = GetSmartProduct(dbKey);
        Data.PouringDefault newProduct = smartProduct as Data.PouringDefault;

        product.Update(newProduct);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.PouringDevice. After the generic copy, its Update also passes the incoming
/// Device on through SetDevice.
/// </summary>
[Serializable]
public class PouringDeviceReservoir : SmartReservoir
{
    public PouringDeviceReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.PouringDevice> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.PouringDevice> products = new();
        products.AddRange(this.GetSmartProducts<Data.PouringDevice>(moduleNr));
        return products;
    }

    /// <summary>
    /// First match by DBKey within the key's module, or null. The log message names PouringDevice.
    /// </summary>
    public Data.PouringDevice GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.PouringDevice;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "PouringDevice mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        // The stored object is fetched with logging on, so an unknown key is reported before the
        // merge.
        Data.PouringDevice product = GetSmartProduct(dbKey);
        Data.PouringDevice newProduct = smartProduct as Data.PouringDevice;

        product.Update(newProduct);

        // SetDevice is the only call in this method that hands the new Device to the stored
        // object. It runs after the generic Update, so its value is the one that remains.
        product.SetDevice(newProduct.Device);
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.PressureController. Here Update is declared before the getters, and the order
/// of members has no effect on behaviour.
/// </summary>
[Serializable]
public class PressureControllerReservoir : SmartReservoir
{
    public PressureControllerReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.PressureController product = GetSmartProduct(dbKey);
        Data.PressureController newProduct = smartProduct as Data.PressureController;

        // The cast is written inline instead of using newProduct. Both expressions give the same
        // reference.
        product.Update(smartProduct as Data.PressureController);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
    
    /// <summary>
    /// Returns a fresh typed list of the module's pressure controllers.
    /// </summary>
    public System.Collections.Generic.List<Data.PressureController> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.PressureController> products = new();
        products.AddRange(this.GetSmartProducts<Data.PressureController>(moduleNr));
        return products;
    }

    /// <summary>
    /// Key lookup limited to the module named in the key. An empty key returns null without
    /// logging.
    /// </summary>
    public Data.PressureController GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.PressureController;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "PressureController mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }
}

/// <summary>
/// Reservoir for Data.Printer. Its Update merges the generic fields and DeleteMeFlag only.
/// </summary>
[Serializable]
public class PrinterReservoir : SmartReservoir
{
    public PrinterReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.Printer> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.Printer> products = new();
        products.AddRange(this.GetSmartProducts<Data.Printer>(moduleNr));
        return products;
    }

    /// <summary>
    /// Linear scan of the key's module. A miss logs the message and the stack trace when logError
    /// is true.
    /// </summary>
    public Data.Printer GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.Printer;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Printer mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// In-place merge into the stored printer, followed by the optional consistency check.
    /// </summary>
    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.Printer product = GetSmartProduct(dbKey);
        Data.Printer newProduct = smartProduct as Data.Printer;

        product.Update(newProduct);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.ScaleDoor. Its Update re-links three objects: LockDisplayLock,
/// ScaleDoorSensor and Valve.
/// </summary>
[Serializable]
public class ScaleDoorReservoir : SmartReservoir
{
    public ScaleDoorReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.ScaleDoor> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.ScaleDoor> products = new();
        products.AddRange(this.GetSmartProducts<Data.ScaleDoor>(moduleNr));
        return products;
    }

    /// <summary>
    /// First stored door with an equal DBKey in the key's module, otherwise null.
    /// </summary>
    public Data.ScaleDoor GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.ScaleDoor;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "ScaleDoor mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.ScaleDoor product = GetSmartProduct(dbKey);
        Data.ScaleDoor newProduct = smartProduct as Data.ScaleDoor;

        product.Update(newProduct);

        // The three setters run after the generic copy and before DeleteMeFlag, so the check at
        // the end sees all three links already replaced.
        product.SetLockDisplayLock(newProduct.LockDisplayLock);
        product.SetScaleDoorSensor(newProduct.ScaleDoorSensor);
        product.SetValve(newProduct.Valve);
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.ScaleDoorSensor. It can also look sensors up by bus position as well as by
/// key.
/// </summary>
[Serializable]
public class ScaleDoorSensorReservoir : SmartReservoir
{
    public ScaleDoorSensorReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.ScaleDoorSensor> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.ScaleDoorSensor> products = new();
        products.AddRange(this.GetSmartProducts<Data.ScaleDoorSensor>(moduleNr));
        return products;
    }

    /// <summary>
    /// Key lookup within the key's module. An empty key returns null without logging.
    /// </summary>
    public Data.ScaleDoorSensor GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.ScaleDoorSensor;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "ScaleDoorSensor mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// Finds a sensor by position instead of by key. It walks the typed copy of the module's
    /// sensors, skips any whose CanNode is null, and returns the first one whose BusId and Number
    /// match. A miss returns null and is not logged. For example, (2, 1, 4) gives the first sensor
    /// in module 2 that has a CanNode, BusId 1 and Number 4.
    /// </summary>
    internal Data.ScaleDoorSensor GetScaleDoorSensorByModulAndBus(short moduleNr, int busId, int number)
    {
        foreach (Data.ScaleDoorSensor smartProduct in GetSmartProducts(moduleNr))
        {
            if (smartProduct.ModuleNr == moduleNr && smartProduct.CanNode != null && smartProduct.BusId == busId && smartProduct.Number == number)
            {
                return smartProduct;
            }
        }
        return null;
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.ScaleDoorSensor product = GetSmartProduct(dbKey);
        Data.ScaleDoorSensor newProduct = smartProduct as Data.ScaleDoorSensor;

        // Only here and in the scale reservoir is the generic copy called with incCanNode: true.
        // Every other reservoir relies on the default, so switching this flag changes what gets
        // copied for sensors alone.
        product.Update(newProduct, incCanNode: true);

        // SetCanNode runs after the copy, so whatever it sets is what the stored sensor keeps.
        product.SetCanNode(newProduct.CanNode);
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.ScaleDoorUser. Its Update re-links both the door and the user.
/// </summary>
[Serializable]
public class ScaleDoorUserReservoir : SmartReservoir
{
    public ScaleDoorUserReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.ScaleDoorUser> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.ScaleDoorUser> products = new();
        products.AddRange(this.GetSmartProducts<Data.ScaleDoorUser>(moduleNr));
        return products;
    }

    /// <summary>
    /// First entry with an equal DBKey in the key's module, or null. A miss is logged with the
    /// stack trace when logError is true.
    /// </summary>
    public Data.ScaleDoorUser GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.ScaleDoorUser;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "ScaleDoorUser mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.ScaleDoorUser product = GetSmartProduct(dbKey);
        Data.ScaleDoorUser newProduct = smartProduct as Data.ScaleDoorUser;

        product.Update(newProduct);

        // SetScaleDoor and SetUser pass the incoming links on after the generic copy, and before
        // the check compares the two objects.
        product.SetScaleDoor(newProduct.ScaleDoor);
        product.SetUser(newProduct.User);
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.Scale. Like the sensor reservoir, its Update calls the generic copy with
/// incCanNode: true.
/// </summary>
[Serializable]
public class ScaleReservoir : SmartReservoir
{
    public ScaleReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.Scale> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.Scale> products = new();
        products.AddRange(this.GetSmartProducts<Data.Scale>(moduleNr));
        return products;
    }

    /// <summary>
    /// Scans only the key's module for an equal DBKey. Null or empty keys return null silently.
    /// </summary>
    public Data.Scale GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.Scale;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Scale mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.Scale product = GetSmartProduct(dbKey);
        Data.Scale newProduct = smartProduct as Data.Scale;

        // The incCanNode flag is set here as well as in the sensor reservoir. Every other Update
        // in this file uses the default.
        product.Update(newProduct, incCanNode: true);

        // ContainerScalePool and ScaleDoor are re-linked through their setters after the generic
        // copy, then DeleteMeFlag is copied.
        product.SetContainerScalePool(newProduct.ContainerScalePool);
        product.SetScaleDoor(newProduct.ScaleDoor);
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.Scanner. Its Update merges generic fields and DeleteMeFlag only.
/// </summary>
[Serializable]
public class ScannerReservoir : SmartReservoir
{
    public ScannerReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.Scanner> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.Scanner> products = new();
        products.AddRange(this.GetSmartProducts<Data.Scanner>(moduleNr));
        return products;
    }

    /// <summary>
    /// First match by DBKey in the key's module. Errors are logged under the name Scanner.
    /// </summary>
    public Data.Scanner GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.Scanner;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "Scanner mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// In-place merge into the stored scanner, ending with the optional check.
    /// </summary>
    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.Scanner product = GetSmartProduct(dbKey);
        Data.Scanner newProduct = smartProduct as Data.Scanner;

        product.Update(newProduct);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.SelfservicePoint. Its Update re-links LockDisplayLock, Scanner and
/// SelfserviceRemotePoint.
/// </summary>
[Serializable]
public class SelfservicePointReservoir : SmartReservoir
{
    public SelfservicePointReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    public System.Collections.Generic.List<Data.SelfservicePoint> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.SelfservicePoint> products = new();
        products.AddRange(this.GetSmartProducts<Data.SelfservicePoint>(moduleNr));
        return products;
    }

    /// <summary>
    /// Linear search of the key's module. An empty key returns null before any scan.
    /// </summary>
    public Data.SelfservicePoint GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.SelfservicePoint;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "SelfservicePoint mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.SelfservicePoint product = GetSmartProduct(dbKey);
        Data.SelfservicePoint newProduct = smartProduct as Data.SelfservicePoint;

        product.Update(newProduct);

        // The three setters run in this order after the generic copy, and DeleteMeFlag follows
        // them.
        product.SetLockDisplayLock(newProduct.LockDisplayLock);
        product.SetScanner(newProduct.Scanner);
        product.SetSelfserviceRemotePoint(newProduct.SelfserviceRemotePoint);
        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
}

/// <summary>
/// Reservoir for Data.SerialInterface. Besides the key lookup, it can find an interface by its type
/// and port.
/// </summary>
[Serializable]
public class SerialInterfaceReservoir : SmartReservoir
{
    public SerialInterfaceReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    /// <summary>
    /// Same in-place merge with no type-specific setters.
    /// </summary>
    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.SerialInterface product = GetSmartProduct(dbKey);
        Data.SerialInterface newProduct = smartProduct as Data.SerialInterface;

        product.Update(newProduct);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
    
    public System.Collections.Generic.List<Data.SerialInterface> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.SerialInterface> products = new();
        products.AddRange(this.GetSmartProducts<Data.SerialInterface>(moduleNr));
        return products;
    }

    /// <summary>
    /// Key lookup within the key's module, or null. A miss is logged with the stack trace when
    /// logError is true.
    /// </summary>
    public Data.SerialInterface GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.SerialInterface;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "SerialInterface mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }

    /// <summary>
    /// Second overload that needs no key. It scans the typed copy of the module's interfaces and
    /// returns the first whose InterfaceBaseType and Port both match. For example, port 2 with a
    /// given type returns the first such interface in list order. A miss logs the type and port
    /// instead of a key.
    /// </summary>
    public Data.SerialInterface GetSmartProduct(short moduleNr, InterfaceBaseTypeEnum type, int port, bool logError = true)
    {
        foreach (Data.SerialInterface smartProduct in GetSmartProducts(moduleNr))
        {
            if (smartProduct.InterfaceBaseType == type && smartProduct.Port == port)
            {
                return smartProduct;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "SerialInterface mit dem Type:" + type.ToString() + " Port:" + port.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }
}

/// <summary>
/// Reservoir for Data.SideUpKey. Its Update merges generic fields and DeleteMeFlag only, and the
/// cast is repeated inline as in the pressure controller reservoir.
/// </summary>
[Serializable]
public class SideUpKeyReservoir : SmartReservoir
{
    public SideUpKeyReservoir(System.Collections.Generic.List<short> modules)
    {
        InitDictionary(modules);
    }

    internal override void Update(SmartProduct smartProduct, DBKey dbKey)
    {
        if (smartProduct == null)
        {
            return;
        }

        Data.SideUpKey product = GetSmartProduct(dbKey);
        Data.SideUpKey newProduct = smartProduct as Data.SideUpKey;

        // The inline cast yields the same reference as newProduct.
        product.Update(smartProduct as Data.SideUpKey);

        product.DeleteMeFlag = newProduct.DeleteMeFlag;

        if (testNachUpdate)
        {
            Util.TestNachUpdate(product, smartProduct);
        }

    }
    
    public System.Collections.Generic.List<Data.SideUpKey> GetSmartProducts(short moduleNr)
    {
        System.Collections.Generic.List<Data.SideUpKey> products = new();
        products.AddRange(this.GetSmartProducts<Data.SideUpKey>(moduleNr));
        return products;
    }

    /// <summary>
    /// First equal DBKey in the key's module, or null. The error text reads SideUpKeys, which is
    /// the string to search for in the log.
    /// </summary>
    public Data.SideUpKey GetSmartProduct(DBKey dBKey, bool logError = true)
    {
        if (DBUtilities.IsNullOrEmpty(dBKey))
        {
            return null;
        }

        foreach (SmartProduct smartProduct in myListDictionary[dBKey.ModuleNr])
        {
            if (smartProduct.DBKey.Equals(dBKey))
            {
                return smartProduct as Data.SideUpKey;
            }
        }

        if (logError)
        {
            LogWriter.Instance.Log(MessageType.ERROR, "SideUpKeys mit dem Key " + dBKey.ToString() + " konnte nicht eingelesen werden!");

            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
            LogWriter.Instance.Log(MessageType.ERROR, trace.ToString());
        }

        return null;
    }
}
