/*
 * Edits three illumination percentages of one module. LoadData clones the stored module and seeds
 * three 0 to 100 range values, and DisplayData turns them into text fields whose setters strip
 * non-digits. UpdateData passes the text back through the range values into the clone, and
 * DataValid checks those values. SaveData writes the clone through moduleCtl and resets on
 * success; afterwards the user may apply the settings to other modules. cloneModule is shared
 * state and stays null until LoadData runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System.Linq;
using System.Threading.Tasks;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen
{
	public partial class UcIlluminationViewModel : MaskeViewModel
	{
		private readonly ModuleCtl moduleCtl;
		/// <summary>
		/// Working copy that takes all edits; UpdateData and DataChanged return early while it is
		/// still null.
		/// </summary>
		private Module cloneModule;

		#region Ausgabetexte

		public string LblHigh => Ausgabetexte.IlluminationHighPercent;
		public string LblLow => Ausgabetexte.IlluminationLowPercent;
		public string LblPowersave => Ausgabetexte.IlluminationPowersavePercent;
		public string TextApplyToModuls => Ausgabetexte.ApplyToModuls;

		#endregion

		#region PropertyFields

		/// <summary>
		/// Sit between the text fields and cloneModule; each is built with a range of 0 to 100.
		/// </summary>
		private readonly RangeValue high = new RangeValue(new Range(0, 100));
		private readonly RangeValue low = new RangeValue(new Range(0, 100));
		private readonly RangeValue powersave = new RangeValue(new Range(0, 100));

		[ObservableProperty]
		private string _nmIlluminationHighPercent;
		[ObservableProperty]
		private string _nmIlluminationLowPercent;
		[ObservableProperty]
		private string _nmIlluminationPowersavePercent;
		[ObservableProperty]
		private bool _btnApplyToModulsEnabled = true;

		#endregion

		public UcIlluminationViewModel()
		{
			moduleCtl = GetDataLoader().GetModuleCtl();

			// The predicates read cloneModule, so evaluating them before LoadData would
			// dereference null.
			FeldVerfolgen("lblIlluminationHighPercent", () => cloneModule.IlluminationHighPercent != Original().IlluminationHighPercent);
			FeldVerfolgen("lblIlluminationLowPercent", () => cloneModule.IlluminationLowPercent != Original().IlluminationLowPercent);
			FeldVerfolgen("lblIlluminationPowersavePercent", () => cloneModule.IlluminationPowersavePercent != Original().IlluminationPowersavePercent);
		}

		private Module Original()
		{
			// Fetched anew on every call, so comparisons always use the stored state and never the
			// clone.
			return moduleCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
		}

		protected override SmartProduct LoadData()
		{
			// Cloning keeps edits off the stored object until SaveData passes the clone to
			// moduleCtl.Update.
			cloneModule = Module.Clone(Original());
			high.Value = cloneModule.IlluminationHighPercent;
			low.Value = cloneModule.IlluminationLowPercent;
			powersave.Value = cloneModule.IlluminationPowersavePercent;

			return cloneModule;
		}

		protected override void DisplayData()
		{
			NmIlluminationHighPercent = high.ToString();
			NmIlluminationLowPercent = low.ToString();
			NmIlluminationPowersavePercent = powersave.ToString();
		}

		// Tastatureingaben filtern: nur Ziffern zulassen
		private static string NurZiffern(string s) => s == null ? s : new string(s.ToCharArray().Where(char.IsDigit).ToArray());

		/// <summary>
		/// Example: typing "4a5" gives "45". The reassignment fires this handler again, which then
		/// sees equal strings and stops. Null passes through unchanged.
		/// </summary>
		partial void OnNmIlluminationHighPercentChanged(string value)
		{
			string filtered = NurZiffern(value);
			if (filtered != value)
				NmIlluminationHighPercent = filtered;
		}

		partial void OnNmIlluminationLowPercentChanged(string value)
		{
			string filtered = NurZiffern(value);
			if (filtered != value)
				NmIlluminationLowPercent = filtered;
		}

		partial void OnNmIlluminationPowersavePercentChanged(string value)
		{
			string filtered = NurZiffern(value);
			if (filtered != value)
				NmIlluminationPowersavePercent = filtered;
		}

		protected override void UpdateData()
		{
			if (cloneModule == null)
				return;

			// The digit-only text goes to each range value, and whatever SetValue returns is
			// stored in the clone.
			cloneModule.IlluminationHighPercent = high.SetValue(NmIlluminationHighPercent);
			cloneModule.IlluminationLowPercent = low.SetValue(NmIlluminationLowPercent);
			cloneModule.IlluminationPowersavePercent = powersave.SetValue(NmIlluminationPowersavePercent);
		}

		protected override bool DataValid()
		{
			TaltanorMessageContainer smc = new TaltanorMessageContainer("Illuminatio");

			high.Validate(smc, Ausgabetexte.IlluminationHighPercent, MessageType.ERROR);
			low.Validate(smc, Ausgabetexte.IlluminationLowPercent, MessageType.ERROR);
			powersave.Validate(smc, Ausgabetexte.IlluminationPowersavePercent, MessageType.ERROR);

			// Header info and control highlighting use the same container, and the result is true
			// only when no error was collected.
			SetHeaderInfo(smc, cloneModule);

			HighlightInvalidControls(smc);

			return !smc.HasError();
		}

		public override bool DataChanged()
		{
			if (cloneModule == null)
				return false;

			// Copies pending text into the clone first, so unsaved typing counts as a change;
			// while changes exist, the apply button is disabled.
			UpdateData();
			bool changed = !cloneModule.Equals(Original());
			BtnApplyToModulsEnabled = !changed;

			return changed;
		}

		public override bool SaveData()
		{
			UpdateData();
			// The flag first holds the validation result, then the Update result; ResetData runs
			// only after a successful update.
			bool obsaTraNotifyReceiver = DataValid();

			if (obsaTraNotifyReceiver)
			{
				obsaTraNotifyReceiver = moduleCtl.Update(cloneModule, cloneModule.DBKey);
				if (obsaTraNotifyReceiver)
					ResetData();
			}

			return obsaTraNotifyReceiver;
		}

		protected override async Task NachSpeichernAsync()
		{
			// The question is only shown when more than one module exists, and answering No ends
			// without applying.
			bool applyToOtherModuls = DataLoaderFactory.Instance.GetModuls().Count > 1;

			if (applyToOtherModuls)
				applyToOtherModuls = await Dialog.ZeigeAsync(Ausgabetexte.AskApplyToOtherModuls, Ausgabetexte.Question, DialogKnoepfe.JaNein) == DialogErgebnis.Ja;

			if (applyToOtherModuls)
				await BtnApplyToModulsAsync();
		}

		/// <summary>
		/// With no FormConnector, null is passed as the connector value.
		/// </summary>
		public Task BtnApplyToModulsAsync() => FrmDuplicate.ZeigeAsync(this.FormConnector?.FormConnectorEnum);
	}
}
