/*
 * Holds the bindable state of a station settings view model organised as subtanks S1 to S4. It has
 * label texts looked up from LocaleProvider.Current, an edited description and node id,
 * SmartProduct selections for valve and empty indices, and timeout and delay values. Each
 * [ObservableProperty] field becomes a generated public property that raises PropertyChanging and
 * PropertyChanged on change, and two ObservableCollection fields hold SmartProduct lists.
 */
using Avalonia.Markup.Xaml.MarkupExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcSideUpStationViewModel :  ObservableObject, INotifyPropertyChanged
    {
        [ObservableProperty]
        private bool _TlpGlobalVisible = true;

        #region View    
        /// <summary>
        /// Field initializers run once, when the instance is constructed, so every label text is
        /// fixed from LocaleProvider.Current at that moment; a later locale change reaches the view
        /// only if these properties are reassigned.
        /// </summary>
        [ObservableProperty]
        private string _LblDescription = LocaleProvider.Current["lblDescription"];
        [ObservableProperty]
        private string _EdtDescription;

        [ObservableProperty]
        private string _LblLedNodeId = LocaleProvider.Current["lblLedNodeId"];
        /// <summary>
        /// Stored as text; nothing here converts or range-checks it, so whoever reads the property
        /// must parse it.
        /// </summary>
        [ObservableProperty]
        private string _NmlLedNodeId;

        #region subtank S1
        [ObservableProperty]
        private string _LblValveIndexS1 = LocaleProvider.Current["lblValveIndexS1"];
        /// <summary>
        /// Replacing this collection raises PropertyChanged for the generated property; changes to
        /// items inside it are signalled only through the collection's CollectionChanged event.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SmartProduct> _Ventile;
        /// <summary>
        /// Selections start null, so code reading any Cmbx property must handle the case where no
        /// choice has been made yet.
        /// </summary>
        [ObservableProperty]
        private SmartProduct _CmbxValveIndexS1;

        [ObservableProperty]
        private string _LblValveIndexV1 = LocaleProvider.Current["lblValveIndexV1"];
        /// <summary>
        /// S1 is the only subtank with both an S and a V valve index; S2 to S4 each have only a V
        /// index.
        /// </summary>
        [ObservableProperty]
        private SmartProduct _CmbxValveIndexV1;

        [ObservableProperty]
        private string _LblEmptyIndexS1 = LocaleProvider.Current["lblEmptyIndexS1"];
        [ObservableProperty]
        private ObservableCollection<SmartProduct> _Leermelder;
        [ObservableProperty]
        private SmartProduct _CmbxEmptyIndexS1;
        #endregion

        #region subtank S2
        [ObservableProperty]
        private string _LblValveIndexV2 = LocaleProvider.Current["lblValveIndexV2"];
        [ObservableProperty]
        private SmartProduct _CmbxValveIndexV2;

        [ObservableProperty]
        private string _LblEmptyIndexS2 = LocaleProvider.Current["lblEmptyIndexS2"];
        [ObservableProperty]
        private SmartProduct _CmbxEmptyIndexS2;

        /// <summary>
        /// Timeouts exist for S2, S3 and S4 but not for S1, and the LblMs unit label below is
        /// declared once, without a subtank suffix.
        /// </summary>
        [ObservableProperty]
        private string _LblTimeoutS2 = LocaleProvider.Current["lblTimeoutS2"];
        [ObservableProperty]
        private string _NmTimeoutS2;
        [ObservableProperty]
        private string _LblMs = LocaleProvider.Current["lblMs"];
        #endregion

        #region subtank S3 
        [ObservableProperty]
        private string _LblValveIndexV3 = LocaleProvider.Current["lblValveIndexV3"];
        [ObservableProperty]
        private SmartProduct _CmbxValveIndexV3;

        [ObservableProperty]
        private string _LblEmptyIndexS3 = LocaleProvider.Current["lblEmptyIndexS3"];
        [ObservableProperty]
        private SmartProduct _CmbxEmptyIndexS3;

        [ObservableProperty]
        private string _LblTimeoutS3 = LocaleProvider.Current["lblTimeoutS3"];
        [ObservableProperty]
        private string _NmTimeoutS3;

        /// <summary>
        /// S3 alone has a turn-off delay in addition to its timeout, also held as an unparsed
        /// string.
        /// </summary>
        [ObservableProperty]
        private string _LblTurnOffDelayS3 = LocaleProvider.Current["lblTurnOffDelayS3"];
        [ObservableProperty]
        private string _NmTurnOffDelayS3;
        #endregion

        #region subtank S4
        [ObservableProperty]
        private string _LblValveIndexV4 = LocaleProvider.Current["lblValveIndexV4"];
        [ObservableProperty]
        private SmartProduct _CmbxValveIndexV4;

        [ObservableProperty]
        private string _LblEmptyIndexS4 = LocaleProvider.Current["lblEmptyIndexS4"];
        [ObservableProperty]
        private SmartProduct _CmbxEmptyIndexS4;

        [ObservableProperty]
        private string _LblTimeoutS4 = LocaleProvider.Current["lblTimeoutS4"];
        [ObservableProperty]
        private string _NmTimeoutS4;

        #endregion


        #endregion
    }
}
