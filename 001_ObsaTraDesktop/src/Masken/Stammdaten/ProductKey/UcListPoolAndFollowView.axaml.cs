/*
 * Defines an Avalonia user control whose content and layout come entirely from its XAML markup,
 * which the constructor loads; the class adds no logic or state of its own.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
using Avalonia.Platform;
using Avalonia.Threading;
using System.Net.Http;
using Avalonia;
using ObsaTra.Desktop.Menue;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using ObsaTra.Model;


namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
	//======================================================================================================================================
	public partial class UcListPoolAndFollowView : UserControl
		{
		public UcListPoolAndFollowView()
			{
			// Builds this instance's child controls from the matching XAML, so the control stays
			// empty without this call.
			AvaloniaXamlLoader.Load(this);
			}
		}
	}
