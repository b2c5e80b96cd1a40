/*
 * Declares the bindable state of a scales settings view model. The CommunityToolkit.Mvvm source
 * generator turns each [ObservableProperty] field into a public property that raises
 * PropertyChanging and PropertyChanged when it is assigned a different value. The fields hold
 * label and entry texts, checkbox states, a selected grid row and a collection of additional rows,
 * and no logic acts on them in this part of the class.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Timers;
using HttpClient = System.Net.Http.HttpClient;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcScalesViewModel : ObservableObject, IFeldMarken
    {
        /// <summary>
        /// The generator strips the leading underscore and uppercases the first letter, so this
        /// lowercase field and the capitalised ones below all yield properties such as
        /// TlpGlobalVisible; this one starts true.
        /// </summary>
        [ObservableProperty]
        private bool _tlpGlobalVisible = true;

        #region View wagen1
        [ObservableProperty]
        private string _LblCalibrateScales = "";

        [ObservableProperty]
        private string _LblButtonTare = "";
        [ObservableProperty]
        private string _LblButtonToZero = "";
        [ObservableProperty]
        private string _LblButtonCalibrate = "";
        [ObservableProperty]
        private string _LblCalibrateWeight = "";
        /// <summary>
        /// The weight is kept as text, not a number, so parsing and range checks must happen
        /// wherever the property is read; it starts empty rather than null.
        /// </summary>
        [ObservableProperty]
        private string _EdtWeightValue = "";

        /// <summary>
        /// Unlike the empty strings above, fields without an initializer start as null or false, so
        /// bound controls see no value until they are assigned.
        /// </summary>
        [ObservableProperty]
        private string _LblSciKeypad;
        [ObservableProperty]
        private bool _SciValidateWeightButton;
        [ObservableProperty]
        private string _SciValidateWeightButtonText;
        #endregion

        [ObservableProperty]
        private string _LblArticleList = "";
        [ObservableProperty]
        private string _CmdAddProducToList = "";
        [ObservableProperty]
        private bool _ChkCentAll;

        [ObservableProperty]
        private string _LblVidKeypad;

        /// <summary>
        /// The generated setter compares with EqualityComparer&lt;T&gt;.Default, so assigning a
        /// value equal to the current one raises no notification.
        /// </summary>
        [ObservableProperty]
        private GridValidArticle _SelectedArtikelList;

        [ObservableProperty]
        private string _CmdArticleSearch;
        [ObservableProperty]
        private string _EdtArticleSearch;

        [ObservableProperty]
        private string _LblBreakfastOpenTime;
        [ObservableProperty]
        private string _CmbBreakfastOpenTime;

        [ObservableProperty]
        private string _LblBreakfastCloseTime;
        [ObservableProperty]
        private string _CmbBreakfastCloseTime;

        [ObservableProperty]
        private string _LblBreakfastAllowed;
        [ObservableProperty]
        private bool _ChkBreakfastAllowed;

        [ObservableProperty]
        private string _LblTimeDisabled;
        [ObservableProperty]
        private string _EdtTimeDisabled;

        [ObservableProperty]
        private string _LblStaffAllowed;
        [ObservableProperty]
        private bool _ChkStaffAllowed;

        [ObservableProperty]
        private string _LblAdditionalArticle;
        [ObservableProperty]
        private string _CmdAddAdditionalArticleText;
        /// <summary>
        /// Notification fires only when the whole collection is replaced; adds and removes on the
        /// existing instance are reported through ObservableCollection's own CollectionChanged
        /// event.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GridAdditionalValidArticle> _AdditionalArticles;

        [ObservableProperty]
        private string _HdrDrinkArticle;
        [ObservableProperty]
        private string _HdrPlu;
        [ObservableProperty]
        private string _HdrDelete;
    }
}
