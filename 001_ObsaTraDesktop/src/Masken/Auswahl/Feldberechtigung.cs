/*
 * Observable pair of a field name and a numbered permission level, shown by ToString as name=level
 * text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace ObsaTra.Desktop.Masken.Auswahl
{
	public partial class FeldBerechtigung : ObservableObject
	{
		[ObservableProperty]
		string fieldname;

		[ObservableProperty]
		KeyValuePair<int, string> stufe;

		public override string ToString()
		{
			return Fieldname + "=" + Stufe.Value;
		}
	}
}
