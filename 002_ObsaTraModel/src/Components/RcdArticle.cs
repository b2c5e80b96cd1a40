using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
  /// <summary>
  /// Item für das RemoteProductCatalog (rpc)
  /// Auf Steusergerät eingespielter Datensatz
  /// liegt in der Datenbank als eigenständiger Datensatz
  /// muss synchron zum Server gehalten werden!!!
  /// </summary>
  [Serializable()]
  public class RcdArticle : SmartProduct, IEquatable<RcdArticle>
  {
    /// <summary>
    /// Setting Id also writes the database key, so the key stays in line with the article number.
    /// </summary>
    private int _id;

    //Der Getränkedatenens artikelschlüssel 
    public int Id
    {
      get { return _id; }
      set
      {
        _id = value;
        _dBKey.Key1.KeyInt32 = value;
      }
    }

    public DrinkArticle DrinkArticle { get; private set; }

    //Produktschlüssel des Produktes, das von der Steuereinheit ausgelöst wird.
    //das sind z.B. auch nur die Schlüssel für die Löse- und Spülmittel,
    //wenn die auch ausgewählt wurden, stehen hier auch diese Produkte
    public List<RcdProductKey> RctProductKeys { get; }

    public List<string> TransponderCodes { get; }

    /// <summary>
    /// drinkArticle must not be null; its Id becomes this article's Id.
    /// </summary>
    public RcdArticle(DrinkArticle drinkArticle)
    {
      DrinkArticle = drinkArticle;
      Id = DrinkArticle.Id;

      RctProductKeys = new List<RcdProductKey>();
      TransponderCodes = new List<string>();
    }
    public static RcdArticle Clone(RcdArticle item)
    {
      if (item == null) return null;

      // Product keys are cloned individually and transponder codes copied into new lists, so the
      // clone does not share collections with the source.
      RcdArticle clone = new RcdArticle(DrinkArticle.Clone(item.DrinkArticle));
      foreach (var rctProductKey in item.RctProductKeys)
      {
        clone.RctProductKeys.Add(RcdProductKey.Clone(rctProductKey));
      }
      foreach (var t in item.TransponderCodes)
      {
        clone.TransponderCodes.Add(t);
      }

      clone.Update(item);

      return clone;
    }

    internal void Update(RcdArticle rcdArticle)
    {

    }


    internal void SetDrinkArticle(DrinkArticle drinkArticle)
    {
      DrinkArticle = drinkArticle;
    }

    internal void AddRctProductKey(RcdProductKey rctProductKey)
    {
      RctProductKeys.Add(rctProductKey);
    }
    internal void AddTransponderCodes(string id)
    {
      TransponderCodes.Add(id);
    }
    public override bool Equals(object obj)
    {
      return Equals(obj as RcdArticle);
    }

    /// <summary>
    /// Compares the drink article and the product keys in order; transponder codes do not count.
    /// </summary>
    public bool Equals(RcdArticle other)
    {
      bool ret1 = other != null;
      bool ret2 = false;
      bool ret3 = false;
      bool ret4 = false;
      if (ret1)
      {
        ret2 = EqualityComparer<DrinkArticle>.Default.Equals(DrinkArticle, other.DrinkArticle);
        ret3 = RctProductKeys.Count == other.RctProductKeys.Count;
        if (ret3)
        {
          ret4 = true;
          for (int i = 0; i < RctProductKeys.Count; i++)
          {

            if (RctProductKeys[i].Equals(other.RctProductKeys[i]) == false)
            {
              ret4 = false;
              break;
            }
          }
        }
      }

      return ret1 && ret2 && ret3 && ret4;
    }

    public override int GetHashCode()
    {
      int hashCode = 469649780;
      hashCode = hashCode * -1521134295 + EqualityComparer<DrinkArticle>.Default.GetHashCode(DrinkArticle);
      // Only the number of product keys is hashed, so equal articles with
      // different list instances get the same hash code.
      hashCode = hashCode * -1521134295 + RctProductKeys.Count.GetHashCode();
      return hashCode;
    }

    internal override string GetTechnicalDescription()
    {
      return "RcdArticle (" + DrinkArticle.GetTechnicalDescription() + ")";
    }

    internal override string GetTopInfo()
    {
      return DrinkArticle.GetTopInfo();
    }
    internal override string GetMiddleInfo()
    {
      return DrinkArticle.GetMiddleInfo();
    }
    internal override string GetButtonInfo()
    {
      return DrinkArticle.GetButtonInfo();
    }

  }
}
