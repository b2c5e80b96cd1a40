/*
 * Saves and deletes a pouring device together with the Device it wraps, and stores the pouring
 * defaults passed in with it. Device and pouring device are written as a pair, and on delete the
 * Device is removed only after the pouring device.
 */
using System.Collections.Generic;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl {
public class PouringDeviceCtl : SmartProductCtl {
  public PouringDeviceCtl(PouringDeviceFactory smartFactory, PouringDeviceReservoir smartReservoir) {
    this.SetReservoir(smartReservoir);
    this.SetFactory(smartFactory);
  }

  internal PouringDeviceReservoir GetReservoir() {
    return this.smartReservoir as PouringDeviceReservoir;
  }

  internal bool SaveComplete(Device device, PouringDevice pouringDevice, List<PouringDefault> pouringDefaults, bool newEntry) {
    bool flag = false;
    // For a new entry, the device is saved first and attached before the pouring device is
    // inserted. If saving the device fails, no insert is made.
    if(newEntry) {
      if(this.GetDataLoader().GetDeviceCtl().SaveWithSerialInterface(device, true)) {
        pouringDevice.SetDevice(device);
        flag = this.Insert(pouringDevice);
      }
    } else {
      // For an existing entry, the result is true when either the device save or the pouring
      // device update succeeds.
      flag = this.GetDataLoader().GetDeviceCtl().SaveWithSerialInterface(device, false);
      if(this.Update(pouringDevice, pouringDevice.DBKey)) {
        flag = true;
      }
    }
    // Defaults are saved whatever the outcome above, and their results do not affect the return
    // value.
    foreach(PouringDefault pouringDefault in pouringDefaults) {
      this.GetDataLoader().GetPouringDefaultsCtl().Alter(pouringDefault);
    }
    return flag;
  }

  internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null) {
    LogWriter.Instance.Log(MessageType.BASIC, "Start löschen PouringDevice ", smartProduct);
    PouringDevice pouringDevice = (PouringDevice)smartProduct;
    // The Device is read before deletion. Because && short-circuits, it is deleted only if
    // deleting the pouring device succeeded.
    Device device = pouringDevice.Device;
    return base.Delete(pouringDevice, preReporting) && this.GetDataLoader().GetDeviceCtl().Delete(device, preReporting);
  }

  internal override bool Alter(SmartProduct smartProduct) {
    return this.AlterByIndex(smartProduct);
  }
}
}
