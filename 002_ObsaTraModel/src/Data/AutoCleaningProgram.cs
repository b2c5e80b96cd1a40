/*
 * Describes an auto-cleaning program: its name, description, wait time between steps, the module
 * that leads the cleaning, and the flush and rinse media. Both constructors set Id through its
 * setter, which also writes the inherited key, then apply the same defaults. Clone builds a copy
 * with the same Id and then has Update copy every other property. Equals and GetHashCode cover the
 * same eight properties. The overridden Get...Info methods supply display text, and GetSortKey
 * supplies the ordering key.
 */
using System;

namespace ObsaTra.Model.Data
{
  [Serializable]
  public class AutoCleaningProgram : SmartProduct, IEquatable<AutoCleaningProgram>
  {
    private int _id;
    public int Id
    {
      get { return _id; }
      set
      {
        _id = value;
        // Keeps the inherited database key equal to Id, so lookups by key match this object.
        _dBKey.Key1.KeyInt32 = value;
      }
    }


    /// <summary>
    /// Name of autocleaning program
    /// </summary>
    public String Name { get; set; }

    /// <summary>
    /// Description of autocleaning program
    /// </summary>
    public String Description { get; set; }


    /// <summary>
    /// Wait time between steps of autocleaning in sec
    /// </summary>
    public int WaitTimeSec { get; set; }

    

    /// <summary>
    /// Module Id of Dispencer, responsible for autocleaning
    /// </summary>
    public int CleaningMasterModuleId { get; set; }

    /// <summary>
    /// Medium to flush TAP
    /// </summary>
    public CleaningMediumEnum FlushMedium { get; set; }

    /// <summary>
    /// Medium to rinse TAP
    /// </summary>
    public CleaningMediumEnum RinseMedium { get; set; }

    /// <summary>
    /// create an AutoCleaningProgram object
    /// </summary>
    public AutoCleaningProgram()
    {
      Id = Int32.MinValue;
      Name = String.Empty;
      Description = String.Empty;
      // The defaults are zero seconds, module 0, and WATER for both media.
      InitDefaults();
    }


    /// <summary>
    /// create an AutoCleaningProgram object with given values
    /// </summary>
    public AutoCleaningProgram(int id)
    {
      Id = id;
      Name = String.Empty;
      Description = String.Empty;
      InitDefaults();
    }

    /// <summary>
    /// Shared by both constructors, so each new instance starts from the same state whichever
    /// constructor runs.
    /// </summary>
    private void InitDefaults()
    {
      WaitTimeSec = 0;
      CleaningMasterModuleId = 0;
      FlushMedium = CleaningMediumEnum.WATER;
      RinseMedium = CleaningMediumEnum.WATER;
    }

    public static AutoCleaningProgram? Clone(AutoCleaningProgram? item)
    {
      if (item == null) return null;
      // The id constructor both copies the Id and sets the key, so Update only needs to copy the
      // remaining properties.
      AutoCleaningProgram res = new AutoCleaningProgram(item.Id);
      res.Update(item);
      return res;
    }

    /// <summary>
    /// Copies every property except Id, so the target keeps its own identity and key.
    /// </summary>
    internal void Update(AutoCleaningProgram other)
    {
      Name = other.Name;
      Description = other.Description;
      WaitTimeSec = other.WaitTimeSec;
      CleaningMasterModuleId = other.CleaningMasterModuleId;
      FlushMedium = other.FlushMedium;
      RinseMedium = other.RinseMedium;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as AutoCleaningProgram);
    }

    public bool Equals(AutoCleaningProgram other)
    {
      return other != null &&
             Id == other.Id &&
             Name == other.Name &&
             Description == other.Description &&
             WaitTimeSec == other.WaitTimeSec &&
             CleaningMasterModuleId == other.CleaningMasterModuleId &&
             FlushMedium == other.FlushMedium &&
             RinseMedium == other.RinseMedium;
    }

    public override int GetHashCode()
    {
      int hashCode = -1521134295;
      hashCode = hashCode * -1521134295 + Id.GetHashCode();
      // A null Name or Description contributes 0 instead of throwing.
      hashCode = hashCode * -1521134295 + (Name?.GetHashCode() ?? 0);
      hashCode = hashCode * -1521134295 + (Description?.GetHashCode() ?? 0);
      hashCode = hashCode * -1521134295 + WaitTimeSec.GetHashCode();
      hashCode = hashCode * -1521134295 + CleaningMasterModuleId.GetHashCode();
      hashCode = hashCode * -1521134295 + FlushMedium.GetHashCode();
      hashCode = hashCode * -1521134295 + RinseMedium.GetHashCode();
      return hashCode;
    }

    internal override string GetTechnicalDescription()
    {
      return $"AutoCleaningProgram ID {Id} '{Name}'";
    }

    internal override string GetTopInfo()
    {
      // Falls back to the Id when no name is set; for example, Id 7 with an empty Name shows "#7".
      return String.IsNullOrEmpty(Name) ? $"#{Id}" : Name;
    }

    internal override string GetMiddleInfo()
    {
      return Description ?? String.Empty;
    }

    internal override string GetButtonInfo()
    {
      return String.Empty;
    }
    internal override DBKey GetSortKey()
    {
      // Sorts by Id alone, with the first key part fixed at 0.
      return new DBKey((short)0, this.Id);
    }

  }
}
