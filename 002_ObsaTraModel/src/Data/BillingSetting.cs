using System;
using System.Collections.Generic;
namespace ObsaTra.Model.Data
{

  [Serializable]
  public class BillingSetting : SmartProduct, IEquatable<BillingSetting>
  {
    /// <summary>
    /// The separator used both to split and to join ShiftDayTimes. Changing it breaks reading of
    /// values already stored.
    /// </summary>
    internal const char ShiftDayTimesSeparator = ';';

    private String _description;
    /// <summary>
    /// Description of BillingSetting
    /// </summary>
    public String Description
    {
      get { return _description; }
      set
      {
        _description = value;
        // The description is the key of this row, so renaming it changes which row is addressed.
        _dBKey.Key1.KeyString = value;
      }
    }
    /// <summary>
    /// No interactive session and no interactive session required.
    /// </summary>
    public bool AutoBilling { get; set; }

    /// <summary>
    /// List credits when doing a billing.
    /// 0: do not list
    /// 1: List all credits
    /// 2: List only credits with tap pers
    /// </summary>
    public ListCreditsEnum ListCredits { get; set; }

    /// <summary>
    /// List pools when doing a billing.
    /// </summary>
    public bool ListPools { get; set; }

    /// <summary>
    /// List pool detail status information when listing pools. 
    /// </summary>
    public bool PoolsDetailed { get; set; }

    /// <summary>
    /// Export daily report as XML for sending as E-Mail.
    /// </summary>
    public bool ExportFile { get; set; }

    /// <summary>
    /// List System-Journal.
    /// </summary>
    public bool ListSystemJournal { get; set; }

    /// <summary>
    /// List all unauthorized drawings (no key used).
    /// 0: do not list
    /// 1: List all credits
    /// 2: List only credits with tap pers
    /// </summary>
    public UnauthDrawingsEnum ListModeUnauthDrawings { get; set; }

    /// <summary>
    /// Maximale Anzahl an unauthorisierten Zapfvorgängen welche im Report angezeigt wird
    /// </summary>
    public int MaxCountUnauthDrawings { get; set; }

    /// <summary>
    /// List all unauthorized tap activities. (no key used).
    /// 0: do not list
    /// 1: List all credits
    /// 2: List only credits with tap pers
    /// </summary>
    public int ListModeUnauthTapActivities { get; set; }

    /// <summary>
    /// Maximale Anzahl an Unauhtorisierten Zapfaktivitäten welche im Report angezeigt wird
    /// </summary>
    public int MaxCountUnauthTapActivities { get; set; }

    /// <summary>
    /// List credits tha never have been used.
    /// 0: do not list
    /// 1: List all credits
    /// 2: List only credits with tap pers
    /// </summary>
    public int ListModeUnusedCredits { get; set; }

    /// <summary>
    /// Maximale Anzahl von ungebrauchten Credits welche im Report angezeigt wird
    /// </summary>
    public int MaxCountUnusedCredits { get; set; }

    /// <summary>
    /// List any errors that occurred and are still present
    /// </summary>
    public bool ListErrors { get; set; }

    /// <summary>
    /// List Log events
    /// </summary>
    public bool ListLogEvents { get; set; }

    /// <summary>
    /// List flowcounter values
    /// </summary>
    public bool ListFlowCounterValues { get; set; }

    /// <summary>
    /// User start disabled for this interval
    /// </summary>
    public bool UserStartDisabled { get; set; }

    /// <summary>
    /// If and which email should be used
    /// </summary>
    public EmailSettingsEnum EmailSettings { get; set; }

    /// <summary>
    /// How to create summarized user view
    /// </summary>
    public SummarizedUserViewEnum SummarizedUserView { get; set; }

    /// <summary>
    /// Whether shift Report is listed or not.
    /// </summary>
    public bool ShiftReport { get; set; }

    /// <summary>
    /// Shiftsystem Tageszeiten (Ende des Report Lauf) in Sekunden mit ";" getrennt
    /// </summary>
    public String ShiftDayTimes { get; set; }

    /// <summary>
    /// Length auf Übergabephase von einer auf verschiedenen Zeiten in Minuten
    /// </summary>
    public int ShiftTransitionMinutes { get; set; }

    /// <summary>
    /// Mitglieder der gleichnamigen Automatischen Abrechnungsgruppe kontrollieren und erstellen ihren Report unter vorgabe dieses Parameters
    /// </summary>
    public int AutomaticBillingGroup { get; set; }


    /// <summary>
    /// create an BillingSetting object with default values.
    /// </summary>
    public BillingSetting()
    {
      // The default description "unknown" is also the default key.
      Description = "unknown";
      AutomaticBillingGroup = 0;
    }


    /// <summary>
    /// create an BillingSetting object with default values.
    /// </summary>
    public BillingSetting(String description)
    {
      Description = description;
      AutomaticBillingGroup = 0;
    }


    public static BillingSetting? Clone(BillingSetting? item)
    {
      if (item == null) return null;
      // The clone takes its description through the constructor, because Update copies every field
      // except Description.
      BillingSetting res = new BillingSetting(item.Description);
      res.Update(item);
      return res;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as BillingSetting);
    }

    public bool Equals(BillingSetting other)
    {
      // All 23 fields are compared, and GetHashCode mixes the same fields. Keep both lists in step
      // when a field is added.
      return other != null &&
             Description == other.Description &&
             AutoBilling == other.AutoBilling &&
             ListCredits == other.ListCredits &&
             ListPools == other.ListPools &&
             PoolsDetailed == other.PoolsDetailed &&
             ExportFile == other.ExportFile &&
             ListSystemJournal == other.ListSystemJournal &&
             ListModeUnauthDrawings == other.ListModeUnauthDrawings &&
             MaxCountUnauthDrawings == other.MaxCountUnauthDrawings &&
             ListModeUnauthTapActivities == other.ListModeUnauthTapActivities &&
             MaxCountUnauthTapActivities == other.MaxCountUnauthTapActivities &&
             ListModeUnusedCredits == other.ListModeUnusedCredits &&
             MaxCountUnusedCredits == other.MaxCountUnusedCredits &&
             ListErrors == other.ListErrors &&
             ListLogEvents == other.ListLogEvents &&
             ListFlowCounterValues == other.ListFlowCounterValues &&
             UserStartDisabled == other.UserStartDisabled &&
             EmailSettings == other.EmailSettings &&
             SummarizedUserView == other.SummarizedUserView &&
             ShiftReport == other.ShiftReport &&
             ShiftDayTimes == other.ShiftDayTimes &&
             ShiftTransitionMinutes == other.ShiftTransitionMinutes &&
             AutomaticBillingGroup == other.AutomaticBillingGroup;
    }

    public override int GetHashCode()
    {
      int hashCode = 939303390;
      hashCode = hashCode * -1521134295 + EqualityComparer<String>.Default.GetHashCode(Description);
      hashCode = hashCode * -1521134295 + AutoBilling.GetHashCode();
      hashCode = hashCode * -1521134295 + ListCredits.GetHashCode();
      hashCode = hashCode * -1521134295 + ListPools.GetHashCode();
      hashCode = hashCode * -1521134295 + PoolsDetailed.GetHashCode();
      hashCode = hashCode * -1521134295 + ExportFile.GetHashCode();
      hashCode = hashCode * -1521134295 + ListSystemJournal.GetHashCode();
      hashCode = hashCode * -1521134295 + ListModeUnauthDrawings.GetHashCode();
      hashCode = hashCode * -1521134295 + MaxCountUnauthDrawings.GetHashCode();
      hashCode = hashCode * -1521134295 + ListModeUnauthTapActivities.GetHashCode();
      hashCode = hashCode * -1521134295 + MaxCountUnauthTapActivities.GetHashCode();
      hashCode = hashCode * -1521134295 + ListModeUnusedCredits.GetHashCode();
      hashCode = hashCode * -1521134295 + MaxCountUnusedCredits.GetHashCode();
      hashCode = hashCode * -1521134295 + ListErrors.GetHashCode();
      hashCode = hashCode * -1521134295 + ListLogEvents.GetHashCode();
      hashCode = hashCode * -1521134295 + ListFlowCounterValues.GetHashCode();
      hashCode = hashCode * -1521134295 + UserStartDisabled.GetHashCode();
      hashCode = hashCode * -1521134295 + EmailSettings.GetHashCode();
      hashCode = hashCode * -1521134295 + SummarizedUserView.GetHashCode();
      hashCode = hashCode * -1521134295 + ShiftReport.GetHashCode();
      hashCode = hashCode * -1521134295 + EqualityComparer<String>.Default.GetHashCode(ShiftDayTimes);
      hashCode = hashCode * -1521134295 + ShiftTransitionMinutes.GetHashCode();
      hashCode = hashCode * -1521134295 + AutomaticBillingGroup.GetHashCode();
      return hashCode;
    }

    /// <summary>
    /// Description and key are not copied, so the target keeps its own key. A null argument throws
    /// NullReferenceException despite the nullable signature.
    /// </summary>
    internal void Update(BillingSetting? billingSettings)
    {
      AutoBilling = billingSettings.AutoBilling;
      ListCredits = billingSettings.ListCredits;
      ListPools = billingSettings.ListPools;
      PoolsDetailed = billingSettings.PoolsDetailed;
      ExportFile = billingSettings.ExportFile;
      ListSystemJournal = billingSettings.ListSystemJournal;
      ListModeUnauthDrawings = billingSettings.ListModeUnauthDrawings;
      MaxCountUnauthDrawings = billingSettings.MaxCountUnauthDrawings;
      ListModeUnauthTapActivities = billingSettings.ListModeUnauthTapActivities;
      MaxCountUnauthTapActivities = billingSettings.MaxCountUnauthTapActivities;
      ListModeUnusedCredits = billingSettings.ListModeUnusedCredits;
      MaxCountUnusedCredits = billingSettings.MaxCountUnusedCredits;
      ListErrors = billingSettings.ListErrors;
      ListLogEvents = billingSettings.ListLogEvents;
      ListFlowCounterValues = billingSettings.ListFlowCounterValues;
      UserStartDisabled = billingSettings.UserStartDisabled;
      EmailSettings = billingSettings.EmailSettings;
      SummarizedUserView = billingSettings.SummarizedUserView;
      ShiftReport = billingSettings.ShiftReport;
      // The raw string is copied as stored, including empty or non-numeric entries.
      ShiftDayTimes = billingSettings.ShiftDayTimes;
      ShiftTransitionMinutes = billingSettings.ShiftTransitionMinutes;
      AutomaticBillingGroup = billingSettings.AutomaticBillingGroup;
    }

    internal List<String> GetShiftDayTimeEntries()
    {
      List<String> res = new List<string>();

      // Null gives an empty list. Empty pieces, for example from "3600;;7200;", are skipped.
      if (ShiftDayTimes != null)
      {
        foreach (String item in ShiftDayTimes.Split(ShiftDayTimesSeparator))
        {
          if (!String.IsNullOrEmpty(item))
          {
            res.Add(item);
          }
        }
      }
      return res;
    }

    internal List<int> GetShiftDayTimeSeconds()
    {
      List<int> res = new List<int>();
      foreach (String item in GetShiftDayTimeEntries())
      {
        // Non-numeric entries are dropped silently. "3600;x;7200" gives [3600, 7200], and order
        // and duplicates are kept.
        if (Int32.TryParse(item, out int valueInt))
        {
          res.Add(valueInt);
        }
      }
      return res;
    }

    internal void SetShiftDayTimes(IEnumerable<int> seconds)
    {
      // The seconds are joined without sorting or a check, so [3600, 7200] becomes "3600;7200" and
      // an empty input gives an empty string.
      ShiftDayTimes = String.Join(ShiftDayTimesSeparator.ToString(), seconds);
    }
  }
}
