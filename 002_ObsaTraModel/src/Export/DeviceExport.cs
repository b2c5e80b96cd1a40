/*
 * Turns devices into table rows sorted by sort key, with four columns: translated protocol,
 * display name, serial interface description and lock short description.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class DeviceExport:SmartProductExport
{
    public DeviceExport(List<Device> argSmartProducts){
       foreach (Device x in argSmartProducts.OrderBy(x => x.GetSortKey()))
       {
          smartProducts.Add(x);
       }
       name = Ausgabetexte.FormConnectorEnum_DEVICES;
       count = argSmartProducts.Count;
    }
    internal override string[] GetHeader()
    {
       return new string[] { Ausgabetexte.Protocoll, Ausgabetexte.Description, Ausgabetexte.Interface, Ausgabetexte.Lock };
    }

    internal override float[] GetHeaderWidths()
    {
       // The widths 3, 3, 3 and 1 give the lock column one tenth of the table width.
       return new float[] { 3, 3, 3, 1 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       Device device = smartProduct as Device;
       // The key and interface columns stay empty when the device has no lock display or no serial
       // interface.
       String key = "";
       String serialInterface = "";

      if (device.LockDisplayLock != null)
      {
         key = device.LockDisplayLock.GetShortDescription();
      }

       if (device.SerialInterface != null)
       {
          serialInterface = device.SerialInterface.GetDescription();
       }

       string[] ret = new string[] {
                          Util.EnumTranslate(device.Protocol),
                          device.DisplayMember,
                          serialInterface,
                          key
       };

       return ret;
    }
}
