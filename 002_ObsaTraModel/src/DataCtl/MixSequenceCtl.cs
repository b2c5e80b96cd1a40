/*
 * Manages mix sequences held per module in the reservoir. After loading, SetKey and SetTapLayout
 * replace each sequence's key and tap-layout references with the matching objects from the key and
 * tap-layout reservoirs, and log serious errors where that fails. Lookups filter one module's
 * sequences by tap layout or by key; the key results come back ordered by sequence number. Type
 * syncs and valve mix-ratio changes are written back through Update or Alter, and GetAmount works
 * out a total amount that depends on the key type.
 */
using System.Collections.Generic;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using System.Linq;

namespace ObsaTra.Model.DataCtl {
public class MixSequenceCtl : SmartProductCtl {
  public MixSequenceCtl(MixSequenceFactory smartFactory, MixSequenceReservoir smartReservoir) {
    this.SetReservoir(smartReservoir);
    this.SetFactory(smartFactory);
  }

  internal MixSequenceReservoir GetReservoir() {
    return this.smartReservoir as MixSequenceReservoir;
  }

  internal List<MixSequence> CloneList(IEnumerable<MixSequence> mixSequences) {
    List<MixSequence> list = new List<MixSequence>();
    foreach(MixSequence mixSequence in mixSequences) {
      list.Add(MixSequence.Clone(mixSequence));
    }
    return list;
  }

  internal void SetKey(KeyReservoir keyReservoir) {
    // Walks every module the reservoir knows and resolves the keys of that module's sequences.
    foreach(short num in this.GetReservoir().GetModuleNumbers()) {
      this.SetKey(keyReservoir, this.GetReservoir().GetSmartProducts(num));
    }
  }

  internal void SetKey(KeyReservoir keyReservoir, List<MixSequence> mixSequences) {
    foreach(MixSequence mixSequence in mixSequences) {
      if(mixSequence.Key != null) {
        mixSequence.SetKey(keyReservoir.GetSmartProduct(mixSequence.Key.DBKey, true));
      }
      // Checked separately from the branch above, so a sequence that arrives with no key at all is
      // reported too.
      if(mixSequence.Key == null) {
        string str = "";
        // Adds valve and flow counter descriptions, where present, so the bad row can be
        // identified from the log.
        if(mixSequence.TapLayout != null && mixSequence.TapLayout.Valve != null) {
          str = " Valve: " + mixSequence.TapLayout.Valve.GetTechnicalDescription();
        }
        if(mixSequence.TapLayout != null && mixSequence.TapLayout.FlowCounter != null) {
          str = str + " DFZ: " + mixSequence.TapLayout.FlowCounter.GetTechnicalDescription();
        }
        // Logs a suggested DELETE for this row, along with the connection string of the module's
        // config database.
        LogWriter.Instance.LogErrorAndSolution(MessageType.ERROR_SERIOUS, "Fehler in der Datenbank. Für die MixSequence " + mixSequence.Id.ToString() + " konnt der Key nicht eingelesen werden! " + str, "DELETE FROM MixSequences WHERE Id=" + mixSequence.Id.ToString(), this.smartFactory.GetConnectionString(mixSequence.ModuleNr, DbId.CONFIG_MODULE));
      }
    }
  }

  internal void SetTapLayout(TapLayoutReservoir tapLayoutReservoir) {
    foreach(short num in this.GetReservoir().GetModuleNumbers()) {
      foreach(MixSequence smartProduct1 in this.GetReservoir().GetSmartProducts(num)) {
        // Sequences whose tap layout Id is -1 are skipped. When no match is found, the error is
        // logged and the existing reference is left in place.
        if(smartProduct1.TapLayout.Id != -1) {
          TapLayout smartProduct2 = tapLayoutReservoir.GetSmartProduct(smartProduct1.TapLayout.DBKey, true);
          if(smartProduct2 == null) {
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler in der Datenbank. Für die MixSequence konnt kein TapLayout eingelesen werden! ", smartProduct1);
          } else {
            smartProduct1.SetTapLayout(smartProduct2);
          }
        }
      }
    }
  }

  internal List<MixSequence> GetMixSequence(TapLayout tapLayout) {
    if(tapLayout == null) {
      return new List<MixSequence>();
    }
    // Only the tap layout's own module is searched, and matches are made by DBKey equality.
    return this.GetReservoir().GetSmartProducts(tapLayout.ModuleNr).FindAll((MixSequence x) => {
      if(x.TapLayout != null) {
        return x.TapLayout.DBKey.Equals(tapLayout.DBKey);
      }
      return false;
    }
    );
  }

  internal List<MixSequence> GetMixSequence(Key argKey) {
    if(argKey == null) {
      return new List<MixSequence>();
    }
    return this.GetReservoir().GetSmartProducts(argKey.ModuleNr).FindAll((MixSequence x) => {
      if(x.Key != null) {
        return x.Key.DBKey.Equals(argKey.DBKey);
      }
      return false;
    }
    ).OrderBy((MixSequence X) => {
      return X.SequenceNumber;
    }
    ).ToList<MixSequence>();
  }

  internal List<MixSequence> GetMixSequences(List<Key> keys) {
    List<MixSequence> list = new List<MixSequence>();
    // Results are joined in the order of the keys; a key listed twice gives its sequences twice.
    foreach(Key key in keys) {
      list.AddRange(this.GetMixSequence(key));
    }
    return list;
  }

  internal void SyncMixSequenceType(TapLayout tapLayout, List<Key> keys) {
    foreach(MixSequence mixSequence in this.GetMixSequences(keys)) {
      // Matches on tap layout Id only, and each match is written at once with Update.
      if(mixSequence.TapLayout.Id.Equals(tapLayout.Id)) {
        mixSequence.SetMixSequenceType(tapLayout.Type);
        this.Update(mixSequence, mixSequence.DBKey);
      }
    }
  }

  internal void PropagateMixRatioChange(Valve valve, List<Key> usedKeys) {
    foreach(Key key in usedKeys) {
      // Builds a recipe from one key's ordered sequences. Each admixture driven by the changed
      // valve (same Id) gets the valve's new ratio, its step's main product amount is recomputed,
      // and the whole step is persisted.
      MixRecipe mixRecipe = new MixRecipe(this.GetMixSequence(key));
      foreach(MixRecipeStep step in mixRecipe.GetSteps()) {
        foreach(MixSequence additionalProduct in step.GetAdmixture()) {
          Valve valve1 = additionalProduct.GetValve();
          if(valve1 != null) {
            if(valve1.Id.Equals(valve.Id)) {
              step.SetAdditionRatio(additionalProduct, valve.MixRatio);
              step.SetMainProductSumAmount();
              this.Alter(step);
            }
          }
        }
      }
    }
  }

  internal void Alter(MixRecipeStep mixRecipeStep) {
    // Persists each sequence of the step under its own DBKey.
    foreach(MixSequence sequence in mixRecipeStep.GetSequences()) {
      this.Alter(sequence, sequence.DBKey);
    }
  }

  internal override bool Delete(SmartProduct smartProduct, ReportQueue preReporting = null) {
    LogWriter.Instance.Log(MessageType.BASIC, "Start löschen MixSequence ", smartProduct);
    MixSequence mixSequence = (MixSequence)smartProduct;
    return base.Delete(mixSequence, preReporting);
  }

  internal void FixDomainTapLayout(MixSequence item) {
    TapLayout tapLayout = item.TapLayout;
  }

  /// <summary>
  /// Returns 0 when the key has no drink article or its type is not handled. TAP takes the recipe
  /// amount. TAPPOOL and MODULE add up the dedicated articles of type TAP_POOL that are not flagged
  /// for deletion, so amounts 500 and 300 give 800. CONTAINER uses the fallback value.
  /// </summary>
  internal int GetAmount(Key key, MixRecipe mixRecipe, List<DedicatedArticle> dedicatedArticles, int fallBackAmontCountainer) {
    int sum = 0;
    if(key.DrinkArticle != null) {
      if(key.Type == KeyTypeEnum.TAP) {
        sum = mixRecipe.GetAmount();
      } else if(key.Type == KeyTypeEnum.TAPPOOL || key.Type == KeyTypeEnum.MODULE) {
        dedicatedArticles.Where((DedicatedArticle de) => {
          if(de.DrinkArticle != null && de.DrinkArticle.Type == DrinkArticleTypeEnum.TAP_POOL) {
            return !de.DeleteMeFlag;
          }
          return false;
        }
        ).ToList<DedicatedArticle>().ForEach(delegate (DedicatedArticle d) {
             sum += d.Amount;
             return;
           }
           );
      } else if(key.Type == KeyTypeEnum.CONTAINER) {
        sum = fallBackAmontCountainer;
      }
    }
    return sum;
  }
}
}
