/*
 * Holds one access code tied to a user and keeps the inherited database key in step with its Id.
 * The code value is masked when the owning user hides codes, and the setter refuses any value
 * containing '*', so a masked value written back is ignored. Equals checks the user by database
 * key, while EqualsDeep uses the user's own equality.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{

  [Serializable]
  public class AccessCode : SmartProduct, IEquatable<AccessCode>
  {
    private int _id;
    public int Id
    {
      get { return _id; }
      set
      {
        _id = value;
        // Every Id assignment, including the one in each constructor, also writes the primary key,
        // so the key never lags behind Id.
        _dBKey.Key1.KeyInt32 = value;
      }
    }

    private string _Code;
    public string Code
    {
      get
      {
        // If userCode is Hidden - return '*'
        if (User != null && User.HideUserCode())
        {
          return "**************************";
        }
        return _Code;
      }

      set
      {
        // Avoid updating to '*'; if updating from DataGrid (WPF Bug !)
        if (value != null && !value.Contains("*"))
        {
          _Code = value;
        }
      }
    }

    public User? User { get; private set; }
    /// <summary>
    /// create an AccessCode object
    /// </summary>
    public AccessCode()
    {
      Id = Int32.MinValue;

    }


    /// <summary>
    /// create an AccessCode object with given values
    /// </summary>
    public AccessCode(int id)
    {
      Id = id;
    }

    public static AccessCode? Clone(AccessCode? item)
    {
      if (item == null) return null;
      AccessCode res = new AccessCode(item.Id);
      res.Update(item);
      // The user is cloned through User.Clone rather than shared with the source.
      res.User = User.Clone(item.User);
      return res;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as AccessCode);
    }

    public bool Equals(AccessCode? other)
    {
      return other != null &&
             Id == other.Id &&
             DBUtilities.DBKeyEquals(this.User, other.User) &&
             Code == other.Code &&
             DeleteMeFlag == other.DeleteMeFlag;
    }

    public override int GetHashCode()
    {
      int hashCode = -728483322;
      hashCode = hashCode * -1521134295 + Id.GetHashCode();
      hashCode = hashCode * -1521134295 + DBUtilities.GetHashCodeDBKey(this.User);
      hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Code);
      return hashCode;
    }

    public bool EqualsDeep(AccessCode? other)
    {
      return other != null &&
             Id == other.Id &&
             EqualityComparer<User?>.Default.Equals(this.User, other.User) &&
             Code == other.Code;
    }


    internal void Update(AccessCode accessCodes)
    {
      Code = accessCodes.Code;
    }

    internal void SetUser(User user)
    {
      this.User = user;
    }
  }
}
