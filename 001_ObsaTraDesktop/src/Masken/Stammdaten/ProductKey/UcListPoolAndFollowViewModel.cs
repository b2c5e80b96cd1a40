/*
 * Shows the tap-pool and follow-loan articles of the helper's key component assembly as rows, plus
 * numbered tiles for the tap pools that can still be added. SetData, which the constructor calls,
 * reads the assembly and builds both collections. Each action (picking a tile, creating a pool,
 * deleting a row) changes the assembly first and then rebuilds the lists from it. A row is never
 * patched in place, but editing a row's quantity writes straight into its article.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

public partial class PoolZeile : ObservableObject
{
   public DedicatedArticle Artikel { get; init; }
   public string Text { get; init; }
   public string Bild { get; init; }
   public string Einheit { get; init; }
   public bool IstTrenner { get; init; } = false;
   public bool IstFolgekredit { get; init; } = false;

   [ObservableProperty]
   private string _menge;
   /// <summary>
   /// Separator rows have no article, so they stop here. Follow loans keep their quantity in Pieces
   /// and tap pools in Amount, and the current value is passed as the fallback. The object
   /// initializers set Artikel and IstFolgekredit before Menge. If Menge came first, the initial
   /// value would be written to the wrong field or dropped.
   /// </summary>
   partial void OnMengeChanged(string value)
   {
      if (Artikel == null) return;
      if (IstFolgekredit)
         Artikel.Pieces = value.ToIntOrDefault(Artikel.Pieces); else
         Artikel.Amount = value.ToIntOrDefault(Artikel.Amount);
   }
}

public class LayoutKachel
{
   public TapLayout TapLayout { get; init; }
   public string Adresse { get; init; }
   public string Name { get; init; }
   public string Info { get; init; }
   public string Bild { get; init; }
   public int Nummer { get; init; }
}

public partial class UcListPoolAndFollowViewModel : ViewModelBase
{
   private readonly ProductKeyHelper helper;
   private readonly TapPoolCtl tapPoolCtl;
   /// <summary>
   /// Replaced on each SetData call, so every later rebuild reads the helper's current assembly.
   /// </summary>
   private KeyComponentsAssembly kca;

   public string BtnAddTapPool => Ausgabetexte.TapPool;
   public string BtnAddFollowLoan => Ausgabetexte.Folgekredite;
   public string ChkAllLocksText => Ausgabetexte.AllLocks;

   [ObservableProperty]
   private bool _chkAllLocks;


   /// <summary>Die Zapfstellen / Leitungen in der Liste</summary>
   public ObservableCollection<PoolZeile> Zeilen { get; } = new();

   /// <summary>Mögliche Zapfstellenleitungen</summary>
   public ObservableCollection<LayoutKachel> Kacheln { get; } = new();


   public UcListPoolAndFollowViewModel(ProductKeyHelper helper)
   {
      this.helper = helper;
      tapPoolCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapPoolCtl();
      SetData();
   }

   public void SetData()
   {
      kca = helper.KeyComponentsAssembly;
      SetAssemblyData();
      FillTapLayouts();
   }

   private void SetAssemblyData()
   {
      Zeilen.Clear();
      // Tracks whether any tap-pool row was added, so that a single separator appears only when
      // both kinds exist. For example, 2 pools and 1 loan give pool, pool, separator, loan. No
      // pools means no separator.
      var t = false;
      // Articles flagged for deletion stay in the assembly and are only left out of the rows.
      foreach (var a in kca.DedicateArtTapPools.Where(x => !x.DeleteMeFlag))
      {
         t = true;
         Zeilen.Add(new PoolZeile { Artikel = a, Text = PoolText(a), Bild = "PoolKey_On_16px", Einheit = Ausgabetexte.Amount, Menge = a.Amount.ToString() });
      }
      foreach (var a in kca.DedicateArtFollowLoans.Where(x => !x.DeleteMeFlag))
      {
         if (t)
         {
            t = false;
            Zeilen.Add(new PoolZeile { IstTrenner = true, Text= "--------- " + Ausgabetexte.Folgekredite + " ---------" });
         }
         Zeilen.Add(new PoolZeile { Artikel = a, Text = a.DisplayMember, Bild = "FollowCredit_On_16px", Einheit = Ausgabetexte.Piece, IstFolgekredit = true, Menge = a.Pieces.ToString() });
      }
   }

   private string PoolText(DedicatedArticle d)
   {
      // Looks up the pool by module number and drink article, and fills the placeholder of the
      // missing-item text when the pool or its drink is absent.
      var t = tapPoolCtl.GetTapPool(d.ModuleNr, d.DrinkArticle);
      if (t == null) return Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.TapPool);
      if (t.DrinkArticle == null) return Ausgabetexte.MissingThing_i.Replace("{0}", Ausgabetexte.TapPool + ":" + Ausgabetexte.DrinkArticle);
      return t.DrinkArticle.Name + (t.LockDisplayLock == null ? "" : " - " + t.LockDisplayLock.DisplayMember);
   }
   private void FillTapLayouts()
   {
      Kacheln.Clear();

      // The checkbox value is passed to the assembly query, and the tiles are sorted by layout
      // type.
      var tapLayouts = kca.GetAvailableTapPools(ChkAllLocks).Select(p => { var tl = new TapLayout(p.ModuleNr); tl.SetTapPool(p); return tl; }).OrderBy(x => x.Type).ToList();
      // Tile numbers start at 1 and follow the sorted order. Hotkey relies on this.
      var i = 0;
      foreach (var t in tapLayouts)
      {
         i++;
         Kacheln.Add(new LayoutKachel
         {
            TapLayout = t,
            Adresse = "TapPool" + (t.TapPool.LockDisplayLock == null ? "" : " - " + t.TapPool.LockDisplayLock.DisplayMember),
            Name = t.TapPool.Name,
            Info = "",
            Bild = MuxBeverageLine.GetResourcesImageName(t.Type, false),
            Nummer = i

         });
      }
   }

   partial void OnChkAllLocksChanged(bool value)
   {
      FillTapLayouts();
   }

   [RelayCommand]
   private void KachelGewaehlt(LayoutKachel kachel)
   {
      if (kachel?.TapLayout?.TapPool != null)
      {
         // The new pool receives the assembly's remaining forecast amount. Both lists are rebuilt
         // afterwards so that rows and tiles match the changed assembly.
         kca.AddTapPool(kachel.TapLayout.TapPool, kca.GetRemainingForecastAmount());
         SetAssemblyData();
         FillTapLayouts();
      }
   }

   public void Hotkey(int nummer)
   {
      // Only tiles 1 to 9 can be reached. With 12 tiles, a call with 10 does nothing.
      if (nummer>=1 && nummer<=Kacheln.Count && nummer<=9)
      {
         KachelGewaehlt(Kacheln[nummer - 1]);
      }
   }

   [RelayCommand]
   private async Task ZapfpoolNeuAsync()
   {
      var popup = await UcTapPoolViewModel.NeuPopupAsync();
      // The pool is added only if a popup was created, the dialog was confirmed and its result is
      // a TapPool.
      if (popup != null) if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.TapPool))
         if (popup.PopupErgebnis is TapPool p)
         {
            kca.AddTapPool(p, kca.GetRemainingForecastAmount());
            SetAssemblyData();
            FillTapLayouts();
         }
   }
   [RelayCommand]
   private async Task FolgekreditNeuAsync()
   {
      // Only the rows are rebuilt here. The tiles stay as they are.
      if (await helper.AddFollowLoanViaDialogAsync(kca)) SetAssemblyData();
   }

   [RelayCommand]
   private void Loeschen(PoolZeile zeile)
   {
      if (zeile == null) return;
      if (zeile.Artikel == null) return;
      // This is a soft delete: the rebuild hides the row, and the tiles are refreshed as well.
      zeile.Artikel.DeleteMeFlag = true;
      SetAssemblyData();
      FillTapLayouts();
   }


   public string TestListe()
   {
      // Separators are listed without a quantity, for example "Zeilen [Cola 5, --- … ---, Loan 2]
      // Kacheln [1:Pool A]".
      return "Zeilen [" + string.Join(", ", Zeilen.Select(z => z.Text + (z.IstTrenner?"":" "+ z.Menge ))) + "]" +
             " Kacheln [" + string.Join(", ", Kacheln.Select(k => k.Nummer + ":" + k.Name)) + "]";
   }
}
