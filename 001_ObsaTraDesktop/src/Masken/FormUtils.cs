/*
 * Shared helpers for the input forms: range texts, ComboBox ids, number parsing with fallbacks,
 * and yes/no or message dialogs through Dialog.ZeigeAsync. The subscription helpers ask the user
 * about each CAN source, or once for a whole list of empty indicators. Each accepted source is
 * passed to DuplicateManager, and its messages are collected in a TaltanorMessageContainer that is
 * shown only if it holds errors. The delete helpers call SmartProductCtl.Delete with a ReportQueue
 * before asking for confirmation and show that queue's text in the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Domain;
using ObsaTra.Model.Tools;

namespace ObsaTra.Desktop.Masken;

/// <summary>
/// Hilfsfunktionen für die Eingabemasken.
/// </summary>
public static class FormUtils
{
    public static string GetNumericRangeText(decimal min, decimal max, string unitOfMeasure)
    {
        // decimal.ToString uses the current culture. Example: min 0.5, max 10 and "bar" give "(0,5
        // - 10) bar" under a German culture.
        return "(" + min.ToString() + " - " + max.ToString() + ") " + unitOfMeasure;
    }

    public static string GetNumericRangeText(RangeValue rangeValue, string unitOfMeasure)
    {
        return GetNumericRangeText(rangeValue.Range.Min, rangeValue.Range.Max, unitOfMeasure);
    }

    public static string GetNumericRangeText(ObsaTra.Model.Range range, string unitOfMeasure)
    {
        return GetNumericRangeText(range.Min, range.Max, unitOfMeasure);
    }

    public static string GetNumericRangeText(string fieldName, string unitOfMeasure)
    {
        // The range is read from SysParams by field name and then formatted like the other
        // overloads.
        return GetNumericRangeText(SysParams.GetRange<ObsaTra.Model.Range>(fieldName), unitOfMeasure);
    }

    /// <summary>
    /// Wert der Id aus einem ComboBox-Eintrag, der SelectorItem sein kann.
    /// </summary>
    public static int GetDrpValue(object selectedItem, int oldValue = int.MinValue)
    {
        // Any item that is not a SelectorItem, including null, returns oldValue, which defaults to
        // int.MinValue.
        if (selectedItem is not SelectorItem item) return oldValue;

        return item.Id;
    }

    public static double ToDouble(string text, double doubleVal)
    {
        return Util.ToDoubleFromInput(text, doubleVal);
    }

    /// <summary>
    /// Minutenwert aus einer Eingabe in Sekunden umrechnen.
    /// </summary>
    /// <returns>int.MinValue bei ungültiger Eingabe.</returns>
    public static int MinutenZuSekunden(string text, int rueckfallSekunden)
    {
        // The fallback is converted to minutes so it is in the same unit as the input. A result of
        // double.MinValue is treated as invalid input.
        double wert = ToDouble(text, UnitConversion.SecondsToMinutes(rueckfallSekunden));
        if (wert == double.MinValue) return int.MinValue;

        // Example: 1.5 minutes gives 90 seconds, and 0.025 minutes gives 1.5 seconds, rounded away
        // from zero to 2.
        return (int)System.Math.Round(wert * 60d, System.MidpointRounding.AwayFromZero);
    }

    public static string ToString(double value)
    {
        // double.MinValue is the empty marker and is shown as empty text.
        return value != double.MinValue ? value.ToString() : string.Empty;
    }

    public static int ToInteger(string text, int integerVal)
    {
        // int.TryParse uses the current culture and rejects decimals and null. Failures are logged
        // at INFO level and return the fallback.
        if (int.TryParse(text, out int resInt))
        {
            return resInt;
        }
        else
        {
            LogWriter.Instance.Log(MessageType.INFO, "Fehler beim Umwandeln des Strings " + text + " in einen Integer.");

            return integerVal;
        }
    }

    /// <summary>
    /// Fragt, ob ein Fehlereingang abonniert werden soll.
    /// </summary>
    public static async Task<bool> AskSubscribeFailureInputAsync(CanFailureInputs source)
    {
        // The format placeholders are filled in this order: Text, BusId, Number, ModuleNr.
        string text = string.Format(Ausgabetexte.AskSubscribeFailureInput, source.Text, source.BusId, source.Number, source.ModuleNr);
        var ergebnis = await Dialog.ZeigeAsync(text, Ausgabetexte.Question, DialogKnoepfe.JaNein);
        return ergebnis == DialogErgebnis.Ja;
    }

    public static async Task<bool> AskSubscribeCanSensorAsync(CanSensor source)
    {
        string text = string.Format(Ausgabetexte.AskSubscribeCanSensor, source.Text, source.BusId, source.Number, source.ModuleNr);
        var ergebnis = await Dialog.ZeigeAsync(text, Ausgabetexte.Question, DialogKnoepfe.JaNein);
        return ergebnis == DialogErgebnis.Ja;
    }

    public static async Task OfferFailureInputSubscriptionsAsync(List<CanFailureInputs> sources, short targetModuleNr)
    {
        // No question is asked at all when sharing is not supported.
        if (!SmartCanAddress.IsShareSupported()) return;

        foreach (var source in sources)
        {
            // Each source gets its own dialog and its own message container, so errors are shown
            // right after that source's subscription, before the next question.
            if (await AskSubscribeFailureInputAsync(source))
            {
                var messages = new TaltanorMessageContainer("Abonnieren von " + nameof(CanFailureInputs));
                DuplicateManager.Instance.CreateSubscriber(source, targetModuleNr, messages);

                if (messages.HasError())
                    await Dialog.ZeigeAsync(messages.GetMessageStringAllType(), Ausgabetexte.Error);
            }
        }
    }

    public static async Task OfferCanSensorSubscriptionsAsync(List<CanSensor> sources, short targetModuleNr)
    {
        if (!SmartCanAddress.IsShareSupported()) return;

        foreach (var source in sources)
        {
            if (await AskSubscribeCanSensorAsync(source))
            {
                var messages = new TaltanorMessageContainer("Abonnieren von " + nameof(CanSensor));
                DuplicateManager.Instance.CreateSubscriber(source, targetModuleNr, messages);

                if (messages.HasError())
                    await Dialog.ZeigeAsync(messages.GetMessageStringAllType(), Ausgabetexte.Error);
            }
        }
    }

    public static async Task OfferBarrelLineSubscriptionsAsync(List<EmptyIndicator> sources, short targetModuleNr)
    {
        // Checking for an empty list here prevents the sources[0] access below from failing.
        if (!SmartCanAddress.IsShareSupported() || sources.Count == 0) return;

        var first = sources[0];
        // Bus and module numbers come from the first source only. Each listed line reads like
        // „Name“ (BusId.Number).
        string text = string.Format(Ausgabetexte.AskSubscribeBarrelLines, first.BusId, first.ModuleNr,
            string.Join(Environment.NewLine, sources.Select(x => $"„{x.Name}“ ({x.BusId}.{x.Number})")));

        var ergebnis = await Dialog.ZeigeAsync(text, Ausgabetexte.Question, DialogKnoepfe.JaNein);
        if (ergebnis != DialogErgebnis.Ja) return;

        var messages = new TaltanorMessageContainer("Abonnieren der Fasswechsler-Linien");
        // Unlike the per-source helpers above, one answer covers all sources, and their errors are
        // collected into one container and shown once.
        foreach (var source in sources)
            DuplicateManager.Instance.CreateEmptyIndicator(source, targetModuleNr, messages);

        if (messages.HasError())
            await Dialog.ZeigeAsync(messages.GetMessageStringAllType(), Ausgabetexte.Error);
    }

    public static async Task<bool> AskDeleteAsync(string caption, SmartProductCtl smartProductCtl, SmartProduct smartProduct)
    {
        var reportQueue = new ReportQueue();
        reportQueue.Add(Ausgabetexte.AskDelete);
        reportQueue.Add("");

        // Delete is called before the user answers; its output goes into the queue after the
        // AskDelete text and a blank line.
        smartProductCtl.Delete(smartProduct, reportQueue);

        // Only Ja counts as confirmation; Nein and Abbrechen both return false.
        var ergebnis = await Dialog.ZeigeAsync(reportQueue.GetReportString(35), caption, DialogKnoepfe.JaNeinAbbrechen);
        return ergebnis == DialogErgebnis.Ja;
    }

    public static async Task<bool> AskDeleteAsync(string caption, SmartProductCtl smartProductCtl, List<SmartProduct> smartProducts)
    {
        var reportQueue = new ReportQueue();
        reportQueue.Add(Ausgabetexte.AskDelete);
        reportQueue.Add("");

        // Every product writes into the same queue, so a single dialog lists the output for all of
        // them.
        foreach (var smartProduct in smartProducts)
            smartProductCtl.Delete(smartProduct, reportQueue);

        var ergebnis = await Dialog.ZeigeAsync(reportQueue.GetReportString(35), caption, DialogKnoepfe.JaNeinAbbrechen);
        return ergebnis == DialogErgebnis.Ja;
    }

    public static Task ShowDeleteBlockedAsync(string caption, string displayMember, string blockedReason)
    {
        return Dialog.ZeigeAsync(caption + ": " + displayMember + Environment.NewLine + blockedReason, Ausgabetexte.Delete);
    }

    public static Task ShowErrorAsync(string message)
    {
        return Dialog.ZeigeAsync(message, Ausgabetexte.MessageType_ERROR);
    }

    public static Task ShowWarningAsync(string message)
    {
        return Dialog.ZeigeAsync(message, Ausgabetexte.MessageType_WARNING);
    }

    public static Task ShowInfoAsync(string message)
    {
        return Dialog.ZeigeAsync(message, Ausgabetexte.MessageType_INFO);
    }

    public static Task ShowErrorAsync(TaltanorMessageContainer taltanorMessageContainer)
    {
        // Only warning and error messages from the container are put into the text.
        return ShowErrorAsync(taltanorMessageContainer.GetMessageString([MessageType.WARNING, MessageType.ERROR], false, 5));
    }
}
