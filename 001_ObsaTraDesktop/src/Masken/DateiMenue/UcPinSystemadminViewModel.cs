/*
 * Edits the PIN of the admin access code in a popup. LoadData fetches the admin code from
 * accessCodeCtl (getting or creating it) and clones it, so edits touch only the copy until saving.
 * DisplayData puts the code into the field, or locks the field when there is no copy. SaveData
 * then copies the field back, validates it and writes the copy with Update, closing the popup only
 * on success. While typing, OnEdtPinSystemAdminChanged shows or hides the digits-only hint.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Desktop.Masken.DateiMenue
{
    public partial class UcPinSystemadminViewModel : MaskeViewModel
    {
        public override FussArt Fuss => FussArt.SpeichernAbbrechen;

        public override string PopupKopfText => V2Texte.MK_AdminPin;

        public override (int Breite, int Hoehe) PopupGroesse => new(468, 127);

        public override bool PopupAbbrechenSichtbar => false;

        private readonly AccessCodeCtl accessCodeCtl;
        /// <summary>
        /// Working copy of the admin code. It is null until LoadData runs and whenever Clone yields
        /// null, and every later step checks for that.
        /// </summary>
        private AccessCode? cloneAccessCode;

        /// <summary>
        /// Read once from the basic settings when the view model is constructed.
        /// </summary>
        public int MaxPinLaenge { get; } = DataLoaderFactory.Instance.TaltanorBasicSettings.MaxPinCodeLength;

        [ObservableProperty] private string? _edtPinSystemAdmin;
        [ObservableProperty] private bool _edtPinSystemAdminEnabled = true;

        [ObservableProperty] private bool _lblMessageNumberOnlyVisible;
        [ObservableProperty] private string _lblMessageNumberOnly = Ausgabetexte.OnlyNumber;

        public UcPinSystemadminViewModel()
        {
            accessCodeCtl = GetDataLoader().GetAccessCodeCtl();
        }

        /// <summary>
        /// Factory to create a new popup.
        /// </summary>
        public static UcPinSystemadminViewModel NeuPopup()
        {
            short mdNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            // The module number fills both parts of the key, so module 3 gives DBKey(3, 3).
            return new UcPinSystemadminViewModel()
            {
                PopupMode = true,
                // Form is called by the file menu of the active module
                PopupKnoten = new MenueKnoten(FormConnectorEnum.BASIC_SETTINGS, new DBKey(mdNr, mdNr)),
            };
        }

        protected override SmartProduct? LoadData()
        {
            cloneAccessCode = AccessCode.Clone(accessCodeCtl.GetOrCreateAdminAccessCode());
            return cloneAccessCode;
        }

        protected override void DisplayData()
        {
            // With no copy, the field is locked with a placeholder and the hint label carries the
            // other message instead.
            if (cloneAccessCode == null)
            {
                EdtPinSystemAdminEnabled = false;
                EdtPinSystemAdmin = "????";
                LblMessageNumberOnly = V2Texte.MK_MehrereSchluesselcodes;
                LblMessageNumberOnlyVisible = true;
            }
            else
            {
                EdtPinSystemAdmin = cloneAccessCode.Code;
            }
            SpeichernSichtbar = true;
            AbbrechenSichtbar = false;
            NeuSichtbar = false;
            LoeschenSichtbar = false;
        }

        protected override void UpdateData()
        {
            if (cloneAccessCode != null)
            {
                cloneAccessCode.Code = Text(EdtPinSystemAdmin, cloneAccessCode.Code);
            }
        }

        public override bool DataChanged()
        {
            // Always make DB access
            return true;
        }

        protected override bool DataValid()
        {
            // Nothing to check without a copy, but SaveData still returns false through its own
            // null check.
            if (cloneAccessCode == null)
            {
                return true;
            }
            // A null code counts as empty and All on an empty sequence is true, so an empty PIN
            // passes. "12a4" fails. char.IsNumber also accepts Unicode numeric characters beyond
            // 0-9.
            if (!(cloneAccessCode.Code ?? "").All(char.IsNumber))
            {
                LblMessageNumberOnlyVisible = true;
                Dialog.ZeigeAsync($"{Ausgabetexte.Error_Data} {Ausgabetexte.OnlyNumber}", Ausgabetexte.BaseSettings, DialogKnoepfe.Ok);
                return false;
            }

            // Pruefen, ob die Codes noch gueltig sind
            if (cloneAccessCode.User != null)
            {
                // Runs only when the code has a user. Errors collect in the container, and the
                // dialog shows at most five of them.
                var msg = new TaltanorMessageContainer(Ausgabetexte.BaseSettings);
                accessCodeCtl.ValidateCodesForUser(new List<AccessCode>() { cloneAccessCode }, cloneAccessCode.User, msg);
                if (msg.HasError())
                {
                    Dialog.ZeigeAsync(msg.GetMessageErrorWarning(maxMessages: 5), Ausgabetexte.BaseSettings, DialogKnoepfe.Ok);
                    return false;
                }
            }
            return true;
        }

        public override bool SaveData()
        {
            // The field goes into the copy first, so validation sees the typed value.
            UpdateData();
            if (!DataValid())
            {
                return false;
            }

            // Short-circuits, so a null copy never reaches Update.
            bool ok = cloneAccessCode != null && accessCodeCtl.Update(cloneAccessCode, cloneAccessCode.DBKey);

            if (ok)
            {
                PopupBeenden(cloneAccessCode);
            }
            return ok;
        }

        public string TestZustand()
        {
            // One-line state summary, e.g. "Feld aktiv True, Länge 4, max 6, nur Ziffern True,
            // Hinweis -".
            return $"Feld aktiv {EdtPinSystemAdminEnabled}, Länge {EdtPinSystemAdmin?.Length}, max {MaxPinLaenge}, nur Ziffern {(EdtPinSystemAdmin ?? "").All(char.IsNumber)}, Hinweis {(LblMessageNumberOnlyVisible ? LblMessageNumberOnly : "-")}";
        }

        partial void OnEdtPinSystemAdminChanged(string? value)
        {
            // Skipped while the field is locked, so the other message in the shared label stays
            // visible.
            if (EdtPinSystemAdminEnabled)
            {
                LblMessageNumberOnlyVisible = !(value ?? "").All(char.IsNumber);
            }
        }
    }
}
