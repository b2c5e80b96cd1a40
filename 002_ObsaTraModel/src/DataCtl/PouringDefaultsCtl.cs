using System;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;

namespace ObsaTra.Model.DataCtl {
public class PouringDefaultsCtl : SmartProductCtl {
  public PouringDefaultsCtl(PouringDefaultFactory smartFactory, PouringDefaultReservoir smartReservoir) {
    this.SetReservoir(smartReservoir);
    this.SetFactory(smartFactory);
  }

  internal PouringDefaultReservoir GetReservoir() {
    return this.smartReservoir as PouringDefaultReservoir;
  }

  /// <summary>
  /// The DBKey is built from module and milliliters, so the volume acts as the record's id. The
  /// caller gets a clone, and a newly created default is not stored here. For example, an unstored
  /// 40 ml gives 3000 ms.
  /// </summary>
  internal PouringDefault GetOrCreateDefault(short moduleNr, Int32 milliliters) {
    PouringDefault pouringDefault = PouringDefault.Clone(this.GetReservoir().GetSmartProduct(new DBKey(moduleNr, milliliters), true));
    if(pouringDefault != null) {
      return pouringDefault;
    }
    return new PouringDefault(moduleNr){Milliliters = milliliters, Milliseconds = GetDefaultMilliseconds(milliliters)};
  }

  /// <summary>
  /// Only 20, 40 and 100 ml have built-in times. Any other volume logs a warning and returns 0.
  /// </summary>
  static Int32 GetDefaultMilliseconds(Int32 milliliters) {
    switch(milliliters) {
    case 20:
      return 2000;
    case 40:
      return 3000;
    case 100:
      return 4000;
    default:
      LogWriter.Instance.Log(MessageType.WARNING, "PouringDefaultsCtl: Für " + milliliters.ToString() + " ml ist keine Standardzeit hinterlegt!");
      return 0;
    }
  }

  internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null) {
    LogWriter.Instance.Log(MessageType.BASIC, "Start löschen PouringDefault ", smartProduct);
    PouringDefault pouringDefault = (PouringDefault)smartProduct;
    return base.Delete(pouringDefault, preReporting);
  }

  /// <summary>
  /// Saving always goes through AlterByIndex.
  /// </summary>
  internal override bool Alter(SmartProduct smartProduct) {
    return this.AlterByIndex(smartProduct);
  }
}
}
