/*
 * Edits one module's key behaviour settings on a clone of the stored module and saves it back
 * through the module controller. LoadData clones the stored module and derives two MDB flags from
 * its MdbAdvancePayment, and DisplayData copies the clone's values into the bound properties. The
 * change handlers write PreDraw, pour button and tap start choices straight into the clone. The
 * two MDB choices reach the clone only when UpdateData folds them into MdbAdvancePayment, so
 * DataChanged and SaveData call it first. After a save, the user may be offered to copy the
 * settings to other modules.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
	public partial class UcKeyBehaviorViewModel : MaskeViewModel
	{
		private readonly ModuleCtl moduleCtl;

		/// <summary>
		/// Stays null until LoadData runs, so every handler and UpdateData checks it before use.
		/// </summary>
		private Module           cloneModule;
		private bool             mdbMultiSession;
		private bool             mdbPaymentSofort;
		/// <summary>
		/// startMulti and startSofort keep the flags as loaded, so change tracking for the two MDB
		/// fields compares against them instead of the stored module.
		/// </summary>
		private bool             startMulti;
		private bool             startSofort;

		[ObservableProperty]
		private bool _chkPreDraw;

		[ObservableProperty]
		private SelectorItem _drpPourButtonMode;

		[ObservableProperty]
		private SelectorItem _drpTapStartMode;

		[ObservableProperty]
		private SelectorItem _drpMdbAdvancePayment;

		[ObservableProperty]
		private int _drpMDBBetriebsmodus;

		public string LblPreDraw          => Ausgabetexte.PreDrawAllowed;
		public string LblPourButtonMode   => Ausgabetexte.PourButtonMode;
		public string LblMDBBetriebsmodus => Ausgabetexte.MDBBetriebsmodus;
		public string LblMdbAdvancePayment => Ausgabetexte.ProductReleaseForMDB;
		public string LblTapStartMode     => Ausgabetexte.TapStartMode;
		public string TextApplyToModuls   => Ausgabetexte.ApplyToModuls;

		public List<SelectorItem> PourButtonItems    { get; } = new Selector(typeof(PourButtonModeEnum)).GetSelectors().ToList();
		public List<SelectorItem> TapStartItems      { get; } = new Selector(typeof(TapStartModeEnum)).GetSelectors().ToList();
		public List<SelectorItem> MdbPaymentItems    { get; } = new Selector(typeof(ProduktfreigabeBeiMDBEnum)).GetSelectors().ToList();
		/// <summary>
		/// The position in this list is used as the operating mode: index 0 is single session and
		/// index 1 is multi-session.
		/// </summary>
		public List<string> BetriebsmodusItems { get; } = (from b in MuxModule.GetAvailableMdbBetriebsmodi(DataLoaderFactory.Instance.GetMajorVersion()) select Util.EnumTranslate(b)).ToList();

		[ObservableProperty]
		private bool _btnApplyToModulsEnabled = true;

		public UcKeyBehaviorViewModel()
		{
			moduleCtl = GetDataLoader().GetModuleCtl();

			FeldVerfolgen("lblPreDraw"         , () => cloneModule.PreDraw         != Original().PreDraw        );
			FeldVerfolgen("lblMdbAdvancePayment" , () => mdbPaymentSofort   != startSofort       );
			FeldVerfolgen("lblMDBBetriebsmodus" , () => mdbMultiSession     != startMulti        );
			FeldVerfolgen("lblPourButtonMode"  , () => cloneModule.PourButtonMode  != Original().PourButtonMode );
			FeldVerfolgen("lblTapStartMode"    , () => cloneModule.TapStartMode    != Original().TapStartMode   );
		}

		/// <summary>
		/// Fetches the stored module on every call, so each comparison sees the current saved
		/// state.
		/// </summary>
		private Module Original() => moduleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);

		protected override SmartProduct LoadData()
		{
			cloneModule = Module.Clone(Original());
			// Both flags are decoded from the single MdbAdvancePayment value, and the
			// multi-session check also depends on the major version.
			mdbMultiSession = startMulti = MuxModule.IsMdbMultiSession(cloneModule.MdbAdvancePayment, DataLoaderFactory.Instance.GetMajorVersion());
			mdbPaymentSofort = startSofort = MuxModule.IsMdbPaymentSofort(cloneModule.MdbAdvancePayment);
			return cloneModule;
		}

		protected override void DisplayData()
		{
			ChkPreDraw    = cloneModule.PreDraw;
			DrpPourButtonMode = PourButtonItems.FirstOrDefault(s => s.Id == cloneModule.PourButtonMode);
			DrpMDBBetriebsmodus = mdbMultiSession ? 1 : 0;
			// Item Id 0 is selected when mdbPaymentSofort is true, and Id 1 otherwise.
			DrpMdbAdvancePayment = MdbPaymentItems.FirstOrDefault(s => s.Id == (mdbPaymentSofort ? 0 : 1));
			DrpTapStartMode    = TapStartItems.FirstOrDefault(s => s.Id == cloneModule.TapStartMode);

			ValidateModule();
		}

		private void ValidateModule()
		{
			FormConnector.Update(cloneModule);
			SetHeaderInfo(FormConnector.GetMessageContainer(), cloneModule);
		}

		protected override void UpdateData()
		{
			if (cloneModule is null)
				return;

			// A missing selection counts as the first item, so mdbPaymentSofort becomes true.
			mdbPaymentSofort = DrpMdbAdvancePayment is null || MdbPaymentItems.IndexOf(DrpMdbAdvancePayment) == 0;
			mdbMultiSession   = DrpMDBBetriebsmodus != 0;
			// For example, operating mode 1 with the first payment item gives
			// GetMdbAdvancePayment(true, true).
			cloneModule.MdbAdvancePayment = MuxModule.GetMdbAdvancePayment(mdbMultiSession, mdbPaymentSofort);
		}

		public override bool DataChanged()
		{
			if (cloneModule is null)
				return false;

			UpdateData();
			bool result = !cloneModule.Equals(Original());
			// Copying to other modules is allowed only while there are no unsaved changes.
			BtnApplyToModulsEnabled = !result;
			return result;
		}

		public override bool SaveData()
		{
			UpdateData();
			var result = moduleCtl.Update(cloneModule, FormConnector.DBKey);
			if (result)
			{
				// On success the clone and its start flags are rebuilt from the stored module, so
				// change tracking starts again from the saved state.
				SetEditable(LoadData());
				DisplayData();
				return result;
			}

			// On failure the clone stays as edited and is revalidated, so the header shows the
			// messages.
			ValidateModule();

			return result;
		}

		protected override async Task NachSpeichernAsync()
		{
			// The dialog is offered only when more than one module is loaded.
			var apply = DataLoaderFactory.Instance.GetModuls().Count > 1;
			if (apply)
				apply = await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question, DialogKnoepfe.JaNein) == DialogErgebnis.Ja;
			if (apply)
				await BtnApplyToModulsAsync();
		}

		public Task BtnApplyToModulsAsync() => FrmDuplicate.ZeigeAsync(FormConnector?.FormConnectorEnum);

		partial void OnChkPreDrawChanged(bool value)
		{
			if (cloneModule is not null)
			{
				cloneModule.PreDraw = value;
				// Only a PreDraw change revalidates right away, while the pour button and tap
				// start handlers update the clone without validation.
				ValidateModule();
			}
		}

		partial void OnDrpPourButtonModeChanged(SelectorItem value)
		{
			if (cloneModule is not null && value is not null)
				cloneModule.PourButtonMode = value.Id;
		}

		partial void OnDrpTapStartModeChanged(SelectorItem value)
		{
			if (cloneModule is not null && value is not null)
				cloneModule.TapStartMode = value.Id;
		}
	}
}
