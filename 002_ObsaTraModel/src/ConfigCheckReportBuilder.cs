/*
 * Collects the lines of a configuration check report into a list of strings. When the LogWriter
 * snapshot holds messages, the report starts with a framed error headline and a blank line. Then
 * come the text of each message, the error lines of every SmartProduct and a closing blank line.
 * The DB check's report lines always follow. Only when neither source produced a line is the
 * framed no-error headline added.
 */
using System.Collections.Generic;
using ObsaTra.DataManager;

namespace ObsaTra.Model
{
    /// <summary>
    /// Baut den zeilenweisen Fehlerreport aus den gesammelten LogWriter-Meldungen,
    /// den Fehlern der SmartProducts und den Meldungen der DB-Pruefung.
    /// </summary>
    internal static class ConfigCheckReportBuilder
    {
        internal static List<string> Build(DataLoader dataLoader, DBCheckMessageContainer dBCheckMessageContainer)
        {
            bool hasSnapError = false;
            List<string> info = new List<string>();

            List<TaltanorErrorAndSolution> messageSnap = LogWriter.Instance.GetMessageSnap();
            if (messageSnap != null && messageSnap.Count > 0)
            {
                hasSnapError = true;
                AddHeadline(info, Ausgabetexte.ErrorFound);
                info.Add("");
                foreach (TaltanorErrorAndSolution errorAndSolution in messageSnap)
                {
                    info.Add(errorAndSolution.TaltanorMessage.MessageText);
                }
                // SmartProduct errors are gathered only when the snapshot had messages, so product
                // errors alone never reach the report.
                AddSmartProductErrors(info, dataLoader);
                info.Add("");
            }

            // DB check lines are appended in both cases; if any are present, the no-error headline
            // below is left out.
            info.AddRange(dBCheckMessageContainer.ReportStringList());

            if (info.Count == 0 && !hasSnapError)
            {
                AddHeadline(info, Ausgabetexte.NoErrorFound);
            }

            return info;
        }

        /// <summary>
        /// Skips controllers without a reservoir and products without a message container. Only
        /// ERROR_SERIOUS and ERROR messages are listed, one line each, shaped like "Module:3 |
        /// &lt;technical description&gt;  &lt;message text&gt;".
        /// </summary>
        private static void AddSmartProductErrors(List<string> info, DataLoader dataLoader)
        {
            // Fehlermeldungen der SmartProducts aller Module sammeln.
            MessageType[] errorTypes = { MessageType.ERROR_SERIOUS, MessageType.ERROR };
            foreach (SmartProductCtl smartProductCtl in dataLoader.GetAllCtl())
            {
                if (smartProductCtl.GetSmartReservoir() == null) continue;
                foreach (SmartProduct smartProduct in smartProductCtl.GetSmartReservoir().GetSmartProducts<SmartProduct>(true))
                {
                    if (smartProduct.TaltanorMessageContainer == null) continue;
                    foreach (TaltanorMessage msg in smartProduct.TaltanorMessageContainer.GetMessage(errorTypes))
                    {
                        info.Add("Module:" + smartProduct.ModuleNr.ToString() + " | " + smartProduct.GetTechnicalDescription() + "  " + msg.MessageText);
                    }
                }
            }
        }

        /// <summary>
        /// Frames the headline with a separator line above and below, so each headline takes three
        /// list entries.
        /// </summary>
        private static void AddHeadline(List<string> info, string headline)
        {
            info.Add("======================================================");
            info.Add(headline);
            info.Add("======================================================");
        }
    }
}
