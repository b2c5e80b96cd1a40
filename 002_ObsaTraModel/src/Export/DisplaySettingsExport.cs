/*
 * Exports a module's display and self-service timeouts as label and value pairs under a two-column
 * header. Which pairs appear depends on whether the module's bon print supports prolonged and
 * duplicate. For the screen-off entry, it also depends on the major data version.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.Export;

public class DisplaySettingsExport:SmartProductExport
{
   public DisplaySettingsExport(List<Module> argSmartProducts){
      foreach (Module x in argSmartProducts)
      {
         smartProducts.Add(x);
      }
      name = Ausgabetexte.FormConnectorEnum_DISPLAY_SETTINGS;
      count = int.MinValue;
    }
    internal override string[] GetHeader()
    {
       return new string[] { "Einstellungen", "Wert" };
    }

    internal override float[] GetHeaderWidths()
    {
       return new float[] { 1, 2 };
    }

    internal override string[] GetExportData(SmartProduct smartProduct)
    {
       // The cast result is used directly, so each stored product must be a Module with a
       // ModuleBonPrint.
       Module module = smartProduct as Module;

         // Modules that support prolonged and duplicate get the timeout list. All other modules
         // get only the two bon-print settings.
         if (module.ModuleBonPrint.SupportsProlongedAndDuplicate)
        {

            // Labels and values alternate, so the list always has an even length.
            List<string> helperList = new(){
                Ausgabetexte.ConfirmationWindowTimeoutSeconds,
                GetString(module.ConfirmationWindowTimeoutSeconds) + " " + Ausgabetexte.Seconds,
                Ausgabetexte.PostingExternalKeysDisabled,
                GetString(module.PostingExternalKeysDisabled),
                Ausgabetexte.ScreenSaverTimeoutMinutes,
                GetString(module.ScreenSaverTimeoutMinutes) + " " + Ausgabetexte.Minutes,
            };
            // Bildschirm aus: ab DB 65.
            if (DataManager.DataLoaderFactory.Instance.GetMajorVersion() >= 65)
            {
                // On major version 64 or lower, this pair is left out and the later pairs move up,
                // giving 24 strings instead of 26.
                helperList.Add(Ausgabetexte.ScreenOffTimeoutMinutes);
                // 0 = aus (nie)
                helperList.Add(module.ScreenOffTimeoutMinutes > 0
                    ? GetString(module.ScreenOffTimeoutMinutes) + " " + Ausgabetexte.Minutes
                    : Ausgabetexte.Never);
            }

            // The repeat interval is read in seconds and divided by 60 to show minutes, so 300
            // seconds appears as 5 minutes.
            helperList.AddRange(new string[]{
                Ausgabetexte.EmptyMessageTimeoutSeconds,
                GetString(module.EmptyMessageTimeoutSeconds) + " " + Ausgabetexte.Seconds,
                Ausgabetexte.Repeat,
                GetString(module.EmptyMessageRepeatIntervalSeconds/60) + " " + Ausgabetexte.Minutes,
                Ausgabetexte.SelfServiceTimeoutSeconds,
                GetString(module.SelfServiceTimeoutSeconds) + " " + Ausgabetexte.Seconds,
                Ausgabetexte.SelfServiceConfirmationTimeoutSeconds,
                GetString(module.SelfServiceConfirmationTimeoutSeconds) + " " + Ausgabetexte.Seconds,
                Ausgabetexte.SelfServiceLoginTimeoutSeconds,
                GetString(module.SelfServiceLoginTimeoutSeconds) + " " + Ausgabetexte.Seconds,
                Ausgabetexte.SelfServiceLogoutTimeoutSeconds,
                GetString(module.SelfServiceLogoutTimeoutSeconds) + " " + Ausgabetexte.Seconds
            });

            return helperList.ToArray();

            
        }
        else
        { 
            // The fallback returns the bon print's cut and enabled flags as two label and value
            // pairs.
            string[] ret = new string[] {
                Ausgabetexte.BonPrint_Cut,
                GetString(module.ModuleBonPrint.Cut),
                Ausgabetexte.BonPrint_On,
                GetString(module.ModuleBonPrint.Enabled),
            };

        return ret;

        }
    }
}
