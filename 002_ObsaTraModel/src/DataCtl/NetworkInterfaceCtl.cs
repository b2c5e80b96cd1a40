/*
 * Keeps network interface records in step with the devices that use them. Persist inserts or
 * updates the network settings held in a device interface, depending on whether the reservoir
 * already has the record. DeleteIfUnused removes a record only when no printer or cash register in
 * the same module still points at it. Equal treats a missing interface and one flagged for
 * deletion as the same.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl {
public class NetworkInterfaceCtl : SmartProductCtl {
  public NetworkInterfaceCtl(NetworkInterfaceFactory smartFactory, NetworkInterfaceReservoir smartReservoir) {
    this.SetReservoir(smartReservoir);
    this.SetFactory(smartFactory);
  }

  internal NetworkInterfaceReservoir GetReservoir() {
    return this.smartReservoir as NetworkInterfaceReservoir;
  }

  internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null) {
    LogWriter.Instance.Log(MessageType.BASIC, "Start löschen NetworkInterface ", smartProduct);
    NetworkInterface networkInterface = (NetworkInterface)smartProduct;
    return base.Delete(networkInterface, preReporting);
  }

  /// <summary>
  /// A non-null new interface is inserted or updated according to whether the reservoir holds it.
  /// Otherwise the old one is deleted. If both are null, nothing happens.
  /// </summary>
  internal void AlterNetworkInterface(NetworkInterface newNetworkInterface, NetworkInterface oldNetworkInterface) {
    if(newNetworkInterface != null) {
      if(this.GetReservoir().GetSmartProduct(newNetworkInterface.DBKey, false) == null) {
        this.Insert(newNetworkInterface);
      } else {
        this.Update(newNetworkInterface, newNetworkInterface.DBKey);
      }
    } else if(oldNetworkInterface != null) {
      this.Delete(oldNetworkInterface, null);
    }
  }

  internal void Persist(DeviceInterface deviceInterface) {
    if(deviceInterface == null || !deviceInterface.IsNetwork) {
      return;
    }
    NetworkInterface network = deviceInterface.Network;
    // An empty DBKey means the interface has never been stored, so it goes straight to insert
    // without a lookup.
    NetworkInterface smartProduct = network.DBKeyIsEmpty() ? null : this.GetReservoir().GetSmartProduct(network.DBKey, false);
    if(smartProduct == null) {
      NetworkInterface networkInterface = NetworkInterface.Clone(network);
      if(this.Insert(networkInterface)) {
        // Copies the generated Id back onto the caller's object so that a later Persist finds the
        // stored record. If the insert fails, nothing changes.
        network.Id = networkInterface.Id;
        return;
      }
    } else {
      // Applies the incoming values to a clone of the stored record, not to the reservoir object,
      // and then updates under the stored key.
      NetworkInterface item = NetworkInterface.Clone(smartProduct);
      item.Update(network);
      this.Update(item, smartProduct.DBKey);
    }
  }

  internal void DeleteIfUnused(short moduleNr, int id) {
    NetworkInterface smartProduct = this.GetReservoir().GetSmartProduct(new DBKey(moduleNr, id), false);
    if(smartProduct == null) {
      return;
    }
    if(this.IsUsed(smartProduct)) {
      LogWriter.Instance.Log(MessageType.INFO, smartProduct.GetTechnicalDescription() + " wird noch genutzt und bleibt stehen.");
      return;
    }
    // Calls base.Delete directly, so the start-of-delete log line from this class's Delete
    // override is not written.
    base.Delete(smartProduct, null);
  }

  internal bool IsUsed(NetworkInterface stored) {
    short moduleNr = stored.ModuleNr;
    // Only printers and cash registers in the interface's own module are checked, and matching is
    // done by Id.
    foreach(Printer smartProduct in this.GetDataLoader().GetPrinterCtl().GetReservoir().GetSmartProducts(moduleNr)) {
      if(smartProduct.Interface.IsNetwork && smartProduct.Interface.Network.Id == stored.Id) {
        return true;
      }
    }
    foreach(Cash smartProduct in this.GetDataLoader().GetCasheCtl().GetReservoir().GetSmartProducts(moduleNr)) {
      if(smartProduct.NetworkInterface != null && smartProduct.NetworkInterface.Id == stored.Id) {
        return true;
      }
    }
    return false;
  }

  internal bool Equal(NetworkInterface networkInterface_1, NetworkInterface networkInterface_2) {
    if(networkInterface_1 == null && networkInterface_2 == null) {
      return true;
    }
    // A null on one side equals an interface flagged for deletion on the other.
    if(networkInterface_1 == null && networkInterface_2 != null && networkInterface_2.DeleteMeFlag) {
      return true;
    }
    if(networkInterface_2 == null && networkInterface_1 != null && networkInterface_1.DeleteMeFlag) {
      return true;
    }
    return networkInterface_1 != null && networkInterface_1.Equals(networkInterface_2);
  }
}
}
