/*
 * Backs the edit screen for one cash register entry. It loads a stored Cash, lets the user edit
 * only a clone of it, and fills observable properties from that clone for the view to bind.
 * UpdateData writes those properties back into the clone, and DataChanged, DataValid and SaveData
 * then compare, check and store the clone through the CashCtl. While the anzeigen flag is true,
 * code is filling properties: the change hooks then neither rerun protocol and interface setup nor
 * mark the receipt-parser fields as edited. The chosen protocol decides which panels are visible,
 * which interfaces and transport protocols are offered, and the default port, IP address and
 * parser presets. A tracker records each field's value from the clone at load time, so the base
 * class can flag fields whose value has moved away from it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using ObsaTra.Model;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.InitData;
using ObsaTra.Desktop.Masken.Auswahl;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen
{
    public partial class UcCashesViewModel : MaskeViewModel
    {
        public override FussArt Fuss => FussArt.SpeichernAbbrechenLoeschen;

        readonly CashCtl cashCtl;
        readonly SerialInterfaceCtl serialInterfaceCtl;
        /// <summary>
        /// The working copy the user edits. It is null when no entry is loaded, after a template
        /// playback, after a new entry has been inserted and after a delete. Code that dereferences
        /// it with ! relies on its caller having checked for an entry first.
        /// </summary>
        Cash? cloneCashe;
        /// <summary>
        /// The stored cash as read from the reservoir, left unmodified so DataChanged can compare
        /// the clone against it. It is null in new-entry mode.
        /// </summary>
        Cash? SmartProductCompare;
        /// <summary>
        /// Set by BonGeaendert only for user edits of receipt-parser fields, and cleared after the
        /// form is filled. DataChanged reports a change when it is true, even if the clone equals
        /// the stored cash.
        /// </summary>
        bool bonParserChanged;
        /// <summary>
        /// True while code is writing properties. UpdateData and the property-changed hooks do
        /// nothing while it is set. Methods that raise it keep the previous value and restore it
        /// afterwards, so a nested call does not end the outer caller's filling phase early.
        /// </summary>
        bool anzeigen;
        /// <summary>
        /// Set by UpdateData when the IP text cannot be converted and cleared at the start of every
        /// UpdateData run. DataValid refuses the entry while it is true.
        /// </summary>
        bool ipUngueltig;

        /// <summary>
        /// Index 2 is the third entry of ArtikeltrennungItems, the text mode. Only in that mode is
        /// the separator text box shown. OnDrpArtikeltrennungChanged raises the notification for
        /// this property.
        /// </summary>
        public bool ArtikeltrennungTextSichtbar => DrpArtikeltrennung == 2;
        /// <summary>
        /// Any index other than 0 means the header mode, which is the second entry of
        /// StornokennungItems. Only then can the header cancellation text be edited.
        /// OnDrpStornokennungChanged raises the notification.
        /// </summary>
        public bool StornokennungBonkopfEnabled => DrpStornokennung != 0;
        /// <summary>
        /// Read from the basic settings each time the binding asks, so it is never cached here.
        /// </summary>
        public int EdtDescriptionMaxLength => DataManager.DataLoaderFactory.Instance.TaltanorBasicSettings.MaxDescriptionTxtLength;

        /// <summary>
        /// Captions and labels are read from the localized text resources on every get, so they
        /// follow whatever text set is currently loaded.
        /// </summary>
        public string GrbParserSettings => Ausgabetexte.Settings;
        public string GrbNetworkParam => Ausgabetexte.CashEntryProtocolEnum_NETWORK + " " + Ausgabetexte.Params;
        public string GrbSerielleParam => Ausgabetexte.Seriell + " " + Ausgabetexte.Params;
        public string LblArtikeldarstellung => Ausgabetexte.ArticlPresentation;
        public string LblDescription => Ausgabetexte.Description;
        public string LblInterface => Ausgabetexte.Interface;
        public string LblTransportProtocol => Ausgabetexte.Transportprotokoll;
        public string LblIPAddress => Ausgabetexte.IpAdresse;
        public string LblPort => Ausgabetexte.Port;
        public string LblProtocol => Ausgabetexte.Protokocol;
        public string LblBaudrate => Ausgabetexte.Baudrate;
        public string LblParity => Ausgabetexte.Parität;
        public string LblDatabits => Ausgabetexte.Databits;
        public string LblStopBits => Ausgabetexte.Stoppbits;
        public string LblLoansWithNumberSending => Ausgabetexte.LoansWithNumberSending;
        public string LblPlu3Digits => Ausgabetexte.Plu3Digits;
        public string ChkPrintTicketText => Ausgabetexte.PrintTicket;
        public string LblGutscheinticketDrucken => Ausgabetexte.GutscheinticketDrucken;
        public string LblChecksumme => Ausgabetexte.Checksum;
        public string LblKellnerDreistellig => Ausgabetexte.KellnerDreistellig;
        public string LblChkCancellation => Ausgabetexte.Stornoprüfung;
        public string LblWaiter => Ausgabetexte.Waiter;
        public string LblDepartment => Ausgabetexte.Department;
        public string LblInquiryTimeout => Ausgabetexte.InquiryTimeout;
        public string LblDezimalzeichen => Ausgabetexte.Dezimalzeichen;
        public string LblLaengeArtikeltext => Ausgabetexte.LängeArtikeltext;
        public string LblPLUKennung => Ausgabetexte.PluKennung;
        public string LblStartArtikel => Ausgabetexte.StartArtikel;
        public string LblArtikeltrennung => Ausgabetexte.Artikeltrennung;
        public string LblZeichenkodierung => Ausgabetexte.Zeichenkodierung;
        public string LblStornokennung => Ausgabetexte.Stornokennung;
        public string LblIdentifikation => Ausgabetexte.Identifikation;
        public string LblTischkennung => Ausgabetexte.Tischkennung;
        public string LblBedienerkennung => Ausgabetexte.Bedienerkennung;
        public string GrpbxParserBon => Ausgabetexte.Bon;
        public string GrpbxParserArtikel => Ausgabetexte.Article;
        public string GrpbxParserArtikelliste => Ausgabetexte.ArticleList;
        public string LblAntwortTimeout => Ausgabetexte.AntwortTimeout;
        public string LblEndeArtikel => Ausgabetexte.EndeArtikel;
        /// <summary>
        /// The range hints are built from the ranges held by the RangeValue fields below, with "ID"
        /// or the seconds text as the unit.
        /// </summary>
        public string LblWaiterInfo => FormUtils.GetNumericRangeText(WaiterId, "ID");
        public string LblDepartmentInfo => FormUtils.GetNumericRangeText(DepartmentId, "ID");
        public string LblInquiryTimeoutInfo => FormUtils.GetNumericRangeText(InquiryTimeoutSeconds, Ausgabetexte.Seconds);
        public string LblAntwortTimeoutInfo => FormUtils.GetNumericRangeText(TimeoutMs, Ausgabetexte.Seconds);

        /// <summary>
        /// Maps each tracked label to its value at the last TrackerStart. Until the first capture
        /// it is empty, so every lookup yields null.
        /// </summary>
        Dictionary<string, object?> trackerStart = new();


        /// <summary>
        /// Each RangeValue is built from a range looked up in SysParams by key. It holds the
        /// current number, parses entered text through SetValue and supplies the text for its input
        /// box through ToString.
        /// </summary>
        readonly RangeValue WaiterId = new(SysParams.GetRange<Range>("InforCash.WaiterId"));
        readonly RangeValue DepartmentId = new(SysParams.GetRange<Range>("InforCash.DepartmentId"));
        readonly RangeValue InquiryTimeoutSeconds = new(SysParams.GetRange<Range>("InforCash.InquiryTimeoutSeconds"));
        readonly RangeValue TimeoutMs = new(SysParams.GetRange<Range>("Cash.TimeoutMs"), 750, 750);

        /// <summary>
        /// Selector lists are built once per view model. SetSerialInterfaceFields finds the stored
        /// serial settings in them by Id or IdString.
        /// </summary>
        public List<SelectorItem> BaudItems { get; } = new SelectorBaudrate().GetSelectors().ToList();
        public List<SelectorItem> DatabitsItems { get; } = new SelectorDatabits().GetSelectors().ToList();
        public List<SelectorItem> ParityItems { get; } = new SelectorParity().GetSelectors().ToList();
        public List<SelectorItem> StopbitsItems { get; } = new SelectorStopBits().GetSelectors().ToList();
        /// <summary>
        /// The ids 0 and 1 match the values that ShowFlags and SetCashEntryProtocol write into
        /// DrpChkCancellation. UpdateData treats any value above 0 as cancellation with message.
        /// </summary>
        public List<SelectorItem> StornoPruefungItems { get; } = new()
        {
            new SelectorItem("STORNO_CASH_INTERN", 0, Ausgabetexte.STORNO_CASH_INTERN),
            new SelectorItem("STORNO_CASH_WITH_MESSAGE", 1, Ausgabetexte.STORNO_CASH_WITH_MESSAGE),
        };
        /// <summary>
        /// The position in this list is the stored ArticleSeparatorMode value. ShowBonParserValues
        /// accepts a stored mode only when it lies between 0 and the list's count minus one, here 0
        /// to 2.
        /// </summary>
        public List<string> ArtikeltrennungItems { get; } = new()
        {
            Ausgabetexte.None, Ausgabetexte.Leerzeile, Ausgabetexte.Text,
        };
        /// <summary>
        /// Index 0 is the minus sign and index 1 is the receipt header. For mode 1, UpdateData also
        /// stores the header text under CancellationText.
        /// </summary>
        public List<string> StornokennungItems { get; } = new() { Ausgabetexte.Minuszeichen, Ausgabetexte.ImBonkopf };
        public List<string> ZeichenkodierungItems { get; } = new SelectorGetZeichenkodierung().GetSelectors().Select(x => x.Text).ToList();
        /// <summary>
        /// Index 0 stands for "." and index 1 for ",". UpdateData writes "." for 0 and "," for any
        /// other index.
        /// </summary>
        public List<string> DezimalzeichenItems { get; } = new() { ". " + Ausgabetexte.Dot, ", " + Ausgabetexte.Comma };
        /// <summary>
        /// The dropdown holds these translated texts rather than an index. ArtikelLines maps the
        /// selected text back to the enum by string comparison and falls back to TWO_LINES when
        /// nothing matches.
        /// </summary>
        public List<string> ArtikeldarstellungItems { get; } = new()
        {
            Util.EnumTranslate(BonParserCashesArtikelLinesEnum.TWO_LINES_ONE_TEXT),
            Util.EnumTranslate(BonParserCashesArtikelLinesEnum.TWO_LINES),
            Util.EnumTranslate(BonParserCashesArtikelLinesEnum.ONE_LINE),
        };

        /// <summary>
        /// Gets the cash and serial-interface controllers from the data loader, then registers
        /// every tracked field with the base class. Registration does not call the value functions
        /// itself; they read cloneCashe only when they are invoked.
        /// </summary>
        public UcCashesViewModel()
        {
            cashCtl = GetDataLoader().GetCasheCtl();
            serialInterfaceCtl = GetDataLoader().GetSerialInterfaceCtl();
            foreach (var (lbl, ctl, wert) in TrackerFelder())
            {
                FeldMitStartwertVerfolgen(lbl, ctl, wert);
            }
        }

        /// <summary>
        /// Die verfolgten Felder: Steuerung, Anzeigetext und wie sich ihr Inhalt ermittelt.
        /// </summary>
        private IEnumerable<(string Lbl, string Ctl, Func<object?> Wert)> TrackerFelder()
        {
            yield return ("lblDescription", "edtDescription",
                () => cloneCashe!.Description ?? "");
            yield return ("lblProtocol", "drpProtocol",
                () => (int)cloneCashe!.Protocol);
            yield return ("lblInterface", "drpInterface",
                () => (int)MuxCash.GetInterfaceBaseType(cloneCashe!.Protocol, cloneCashe));
            // The transport protocol gives -1 when the clone has no network interface. The IP and
            // port below give "" in that case.
            yield return ("lblTransportProtocol", "drpTransportProtocol",
                () => cloneCashe!.NetworkInterface != null ? (int)cloneCashe.NetworkInterface.Protocol : -1);
            yield return ("lblIPAddress", "edtIPAddress",
                () => cloneCashe!.NetworkInterface != null ? Util.LongToIp(cloneCashe.NetworkInterface.Ip) : "");
            yield return ("lblPort", "edtPort",
                () => cloneCashe!.NetworkInterface == null ? "" : cloneCashe.NetworkInterface.Port.ToString());
            yield return ("lblBaudrate", "drpBaudrate",
                () => cloneCashe!.SerialInterface?.Baud ?? -1);
            yield return ("lblDatabits", "drpDatabits",
                () => cloneCashe!.SerialInterface?.Bits ?? -1);
            yield return ("lblParity", "drpParity",
                () => cloneCashe!.SerialInterface?.Parity ?? "");
            yield return ("lblStopBits", "drpStopBits",
                () => cloneCashe!.SerialInterface?.Stop ?? -1);
            yield return ("lblGutscheinticketDrucken", "chkGutscheinticketDrucken",
                () => cloneCashe!.PrintTicket);
            yield return ("lblAntwortTimeout", "nmupdAntwortTimeout",
                () => cloneCashe!.TimeoutMs);
            // Flags() returns default CashFlags for protocols without ISBE support, so these five
            // entries then read as the defaults.
            yield return ("lblChkCancellation", "drpChkCancellation",
                () => Flags().CancellationWithMessage ? 1 : 0);
            yield return ("lblPlu3Digits", "chkPlu3Digits",
                () => Flags().Plu3Digits);
            yield return ("lblLoansWithNumberSending", "chkLoansWithNumberSending",
                () => Flags().LoansWithNumberSending);
            yield return ("lblKellnerDreistellig", "chkKellnerDreistellig",
                () => Flags().WaiterNumber3Digits);
            yield return ("lblChecksumme", "chkChecksumme",
                () => Flags().Checksum);
            // int.MinValue stands in for each of the three Infor values when the clone has no
            // InforCash.
            yield return ("lblWaiter", "nmUpdWaiter",
                () => cloneCashe!.InforCash?.WaiterId ?? int.MinValue);
            yield return ("lblDepartment", "nmupdDepartment",
                () => cloneCashe!.InforCash?.DepartmentId ?? int.MinValue);
            yield return ("lblInquiryTimeout", "nmupdInquiryTimeout",
                () => cloneCashe!.InforCash?.InquiryTimeoutSeconds ?? int.MinValue);
            yield return ("lblZeichenkodierung", "drpZeichenkodierung", () => Bon("Encoding"));
            // Mode "1" is combined with its header text, for example "1|STORNO", so changing the
            // text counts only in that mode. Any other mode is returned alone.
            yield return ("lblStornokennung", "drpStornokennung",
                () => Bon("CancellationMode") == "1" ? "1|" + Bon("CancellationText") : Bon("CancellationMode"));
            yield return ("lblIdentifikation", "edtIdentifikation", () => Bon("IdentificationText"));
            yield return ("lblTischkennung", "edtTischkennung", () => Bon("TablePrefix"));
            yield return ("lblBedienerkennung", "edtBedienerkennung", () => Bon("WaiterPrefix"));
            yield return ("lblStartArtikel", "edtStartArtikel", () => Bon("ArticleListStart"));
            yield return ("lblEndeArtikel", "edtEndeArtikel", () => Bon("ArticleListEnd"));
            // Mode and text are joined with "|", for example "2|---", so a change to either one
            // changes the tracked value.
            yield return ("lblArtikeltrennung", "drpArtikeltrennung",
                () => Bon("ArticleSeparatorMode") + "|" + Bon("ArticleSeparatorText"));
            yield return ("lblArtikeldarstellung", "drpArtikeldarstellung", () => Bon("ArticleLines"));
            yield return ("lblDezimalzeichen", "drpDezimalzeichen", () => Bon("DecimalPoint"));
            yield return ("lblLaengeArtikeltext", "edtLaengeArtikeltext", () => Bon("ArticleTextLength"));
            yield return ("lblPLUKennung", "edtPLUKennung", () => Bon("PluPrefix"));
        }

        /// <summary>
        /// Evaluates every value function against the current clone and stores the results under
        /// their labels. It must run after cloneCashe is set. AddNewEntryAsync calls it again after
        /// the defaults are written, so for a new entry that later capture is the one that counts.
        /// ToDictionary throws on a repeated label; every label in TrackerFelder is distinct.
        /// </summary>
        void TrackerStart()
        {
            trackerStart = TrackerFelder()
                .ToDictionary(f => f.Lbl, f => f.Wert());
        }

        /// <summary>
        /// Decodes the flag bits only for protocols that support ISBE. DisplayData applies the same
        /// rule inline before calling ShowFlags.
        /// </summary>
        CashFlags Flags()
        {
            return MuxCash.SupportsISBE(cloneCashe!.Protocol)
                ? MuxCash.DecodeFlags(cloneCashe.Protocol, cloneCashe.Flags)
                : new CashFlags();
        }

        /// <summary>
        /// Returns the value of the first parser entry with the given key. A missing entry or a
        /// null value yields "".
        /// </summary>
        string? Bon(string key)
        {
            return cloneCashe!.BonParser.FirstOrDefault(bp => bp.Key == key)?.Value ?? "";
        }

        /// <summary>
        /// The footer depends on whether a clone is loaded. Templates are played back in new-entry
        /// mode and recorded in edit mode. Whether templates may be used at all comes from the
        /// current login level.
        /// </summary>
        public override void SetNewEditMode(bool newEntryMode)
        {
            base.SetNewEditMode(newEntryMode);
            SetButtonFooter(cloneCashe != null, newEntryMode);
            SetTemplateMode(newEntryMode ? VorlagenModus.Abspielen : VorlagenModus.Aufzeichnen,
                MuxTaltanorUser.MayUseTemplates(ObsaTraConfig.Instance.GetLoginLevel()));
        }

        /// <summary>
        /// Der Menüpunkt "Template": aufnehmen oder abspielen. Die Vorlage ist der Datensatz als JSON
        /// mitsamt dem Datenart-Schlüssel; beim Abspielen werden daraus neue Datensätze.
        /// </summary>
        protected override async Task VorlageKlickAsync()
        {
            // Recording serializes the whole clone with Newtonsoft.Json and hands it to the
            // template editor.
            if (VorlageModus == VorlagenModus.Aufzeichnen)
            {
                UcTemplateEdit.Zeige(FormConnector!.FormConnectorEnum,
                    JsonConvert.SerializeObject(cloneCashe), TemplateDataType.CASH);
            }
            else if (VorlageModus == VorlagenModus.Abspielen)
            {
                var neu =
                    await UcTemplatePlay.ZeigeAsync(FormConnector!.FormConnectorEnum);
                // Playback drops the clone first. Each returned SmartProduct is then added as a
                // tile when a menu is attached, and an empty result calls ResetData instead.
                cloneCashe = null;
                foreach (SmartProduct sp in neu)
                {
                    if (Menue != null)
                    {
                        Menue.NeueKachel(sp);
                    }
                }

                if (neu.Count == 0) ResetData();
            }
        }

        /// <summary>
        /// The order matters. SetNewEditMode(true) comes first so LoadData takes the new-entry
        /// branch and creates a fresh Cash. DisplayData fills the form, and SetCashEntryProtocol
        /// applies the protocol defaults. The default parser profile then overwrites the parser
        /// fields it contains. UpdateData copies the result into the clone, and TrackerStart
        /// captures that state as the start values.
        /// </summary>
        protected override Task AddNewEntryAsync()
        {
            SetNewEditMode(true);
            SetEditable(LoadData());
            DisplayData();
            SetCashEntryProtocol(cloneCashe!.Protocol);
            ShowBonParserValues(MuxCash.GetBonParserDefaultProfile(cloneCashe!.Protocol));
            UpdateData();
            TrackerStart();
            // The parser fields were filled while anzeigen was true. The flag is still cleared
            // here so a new entry starts unmodified.
            bonParserChanged = false;
            return Task.CompletedTask;
        }

        protected override SmartProduct? LoadData()
        {
            // A new entry is a fresh Cash for the current module, initialised by InitDataManager.
            // With no stored record to compare against, SmartProductCompare is null.
            if (NeuAnlageModus)
            {
                cloneCashe = new Cash(GetActModuleNr());
                InitDataManager.Instance.InitSmartProduct(cloneCashe);
                SmartProductCompare = null;
            }
            else
            {
                // With no database key, nothing is loaded: the panel is hidden, the clone cleared
                // and the footer set up without a record.
                if (FormConnector!.DBKeyIsEmpty())
                {
                    PnlGlobalVisible = false;
                    cloneCashe = null;
                    SetButtonFooter(false, NeuAnlageModus);
                    return null;
                }

                SmartProductCompare = cashCtl.GetReservoir().GetSmartProduct(FormConnector.DBKey, true);
                cloneCashe = Cash.Clone(SmartProductCompare); //Benutzer soll nur eine Kopie bearbeiten
            }

            PnlGlobalVisible = true;
            // When no clone results, null is returned after the panel has already been made
            // visible.
            if (cloneCashe == null) return null;
            // Header info and the highlighting of invalid controls are set from the loaded clone
            // before the tracker captures its start values.
            SetHeaderInfos(cloneCashe);
            HighlightInvalidControls(this.TaltanorMessageContainer);
            TrackerStart();
            // The footer reflects whether a stored record exists, so it differs for new entries.
            SetButtonFooter(SmartProductCompare != null, NeuAnlageModus);

            return cloneCashe;
        }

        protected override void DisplayData()
        {
            // Two filling phases run with anzeigen true. SetCashEntryProtocol runs between them
            // and raises and restores the flag itself.
            if (cloneCashe == null) return;
            anzeigen = true;

            try
            {
                // Je nach Hauptversion werden ältere Kassen-Protokolle nur noch angeboten,
                // wenn der gewählte Eintrag sie schon nutzt.
                int versionMajor = DataManager.DataLoaderFactory.Instance.GetMajorVersion();
                var selection = new Selector(typeof(CashEntryProtocolEnum));
                foreach (CashEntryProtocolEnum p in Enum.GetValues(typeof(CashEntryProtocolEnum)))
                {
                    if (!MuxCash.IsProtocolAvailableForSelection(p, cloneCashe!.Protocol, versionMajor))
                    {
                        // Protocols that are not offered are removed from the selector by their
                        // numeric id.
                        selection.Remove(selection.GetSelectorItem((int)p));
                    }
                }
                ProtocolItems = selection.GetSelectors().ToList();
                // Set while anzeigen is true, so OnDrpProtocolChanged does not rerun the protocol
                // setup here; it is called explicitly below. When the clone's protocol is not in
                // the filtered list, the selection becomes null.
                DrpProtocol = ProtocolItems.FirstOrDefault(x => x.Id == (int)cloneCashe!.Protocol);
            }
            finally
            {
                anzeigen = false;
            }

            // Runs after the protocol list is built. It fills the interface and transport lists,
            // sets visibility and shows the fixed parser presets. For a new entry it also applies
            // the default description and interface.
            SetCashEntryProtocol(cloneCashe!.Protocol);

            anzeigen = true;
            try
            {
                // The stored values replace whatever SetCashEntryProtocol put into the same
                // fields, including the description and the port.
                EdtDescription = cloneCashe!.Description;
                SetNetworkInterfaceFields(cloneCashe.NetworkInterface);
                SetSerialInterfaceFields(cloneCashe.SerialInterface);
                ChkPrintTicket = cloneCashe.ForwardBon;
                ChkGutscheinticketDrucken = cloneCashe.PrintTicket;
                // The RangeValue receives the stored number and then provides the text for the
                // timeout box.
                TimeoutMs.Value = cloneCashe.TimeoutMs;
                NmupdAntwortTimeout = TimeoutMs.ToString();
                ShowFlags(MuxCash.SupportsISBE(cloneCashe.Protocol)
                    ? MuxCash.DecodeFlags(cloneCashe.Protocol, cloneCashe.Flags)
                    : new CashFlags());
                // Without an Infor block, the three Infor text boxes keep their current text.
                if (cloneCashe.InforCash != null)
                {
                    WaiterId.Value = cloneCashe.InforCash.WaiterId;
                    DepartmentId.Value = cloneCashe.InforCash.DepartmentId;
                    InquiryTimeoutSeconds.Value = cloneCashe.InforCash.InquiryTimeoutSeconds;
                    NmUpdWaiter = WaiterId.ToString();
                    NmupdDepartment = DepartmentId.ToString();
                    NmupdInquiryTimeout = InquiryTimeoutSeconds.ToString();
                }

                // Every parser key except PluOffsets is looked up through Bon, so missing keys
                // show as "". Because this runs after the fixed presets from SetCashEntryProtocol,
                // the stored value shows for any key found in both.
                ShowBonParserValues(
                    BonParserCash.Keys.All
                        .Where(k => k != "PluOffsets")
                        .ToDictionary(k => k, Bon));
            }
            finally
            {
                anzeigen = false;
            }

            // Filling the form does not count as an edit. For existing entries, a validation pass
            // then refreshes the header with its messages.
            bonParserChanged = false;
            if (!NeuAnlageModus)
            {
                var ssmc = new TaltanorMessageContainer("Cashes");
                FormConnector!.Validate(cloneCashe, ssmc);
                SetHeaderInfo(ssmc, cloneCashe);
            }
        }

        /// <summary>
        /// Called from DisplayData, from AddNewEntryAsync and when the user picks a protocol. It
        /// raises anzeigen so that the writes to DrpInterface, DrpTransportProtocol and the parser
        /// fields do not fire their hooks, and restores the caller's value at the end.
        /// </summary>
        void SetCashEntryProtocol(CashEntryProtocolEnum p)
        {
            bool save = anzeigen;
            anzeigen = true;
            if (NeuAnlageModus)
            {
                EdtDescription = Util.EnumTranslate(p);
            }
            if (NeuAnlageModus)
            {
                // For a new entry, the protocol's default interface kind decides whether a new
                // network interface is attached or the existing or default serial interface is
                // used. The serial default uses the onboard type and the fixed cash port.
                if (MuxCash.GetDefaultInterfaceBaseType(p) == InterfaceBaseTypeEnum.NETWORK)
                {
                    cloneCashe!.SetNetworkInterface(new NetworkInterface(cloneCashe.ModuleNr));
                }
                else
                {
                    cloneCashe!.SetSerialInterface(NewSerialInterface(InterfaceBaseTypeEnum.SERIAL_ONBOARD,
                        (int)MuxInterface.GetFixedSerialPort(InterfaceBaseUserTypeEnum.CASH)));
                }
            }

            SetComponentVisible(p);
            InterfaceItems = MuxCash.GetValidInterfaceBaseTypes(p)
                .Select(t => new SelectorItem(Util.EnumTranslate(t), (int)t)).ToList();
            // Selects the interface type that MuxCash reports for the clone. When that type is not
            // offered, the item with id 0 is used, and when neither exists the selection is null
            // and 0 is passed on.
            DrpInterface = InterfaceItems.FirstOrDefault(x =>
                x.Id == (int)MuxCash.GetInterfaceBaseType(p, cloneCashe!)) ?? InterfaceItems.FirstOrDefault(x => x.Id == 0);
            SetInterfaceVisible(DrpInterface?.Id ?? 0);
            FillPort(p);

            NetworkItems = MuxCash.GetValidNetworkProtocols(p)
                .Select(t => new SelectorItem(Util.EnumTranslate(t), (int)t)).ToList();
            // Keeps the clone's transport protocol when it is offered, otherwise the first offered
            // one. With no network interface, the first one is taken.
            DrpTransportProtocol = (cloneCashe!.NetworkInterface != null
                    ? NetworkItems.FirstOrDefault(x => x.Id == (int)cloneCashe.NetworkInterface.Protocol)
                    : null)
                ?? NetworkItems.FirstOrDefault();
            FillPort(p);
            // When no transport protocol is selected, TCP is passed so a default IP can still be
            // looked up.
            FillIpAddress(p, (NetworkProtocolEnum)(DrpTransportProtocol?.Id ?? (int)NetworkProtocolEnum.TCP));

            if (MuxCash.SupportsISBE(p))
            {
                // The cancellation-check dropdown is set from the clone's stored flags, decoded
                // according to the newly chosen protocol.
                DrpChkCancellation =
                    MuxCash.DecodeFlags(p, cloneCashe.Flags).CancellationWithMessage ? 1 : 0;
            }

            FillPort(p);
            // The fixed presets overwrite only the parser fields they contain. Any other field
            // keeps what is showing.
            ShowBonParserValues(MuxCash.GetBonParserFixedPresets(p));
            anzeigen = save;
        }

        void SetComponentVisible(CashEntryProtocolEnum p)
        {
            // Each visibility flag is recomputed from the protocol on every call. The
            // voucher-ticket checkbox is re-enabled first, so only the VECTRON_STANDARD branch
            // below can leave it disabled.
            ChkGutscheinticketDruckenEnabled = true;
            InforSichtbar = MuxCash.SupportsInfor(p);
            BonSichtbar = MuxCash.UsesBonParser(p);
            IsbeSichtbar = MuxCash.SupportsISBE(p);
            StornoPruefungSichtbar = IsbeSichtbar;
            // ISBE controls are enabled whenever they are hidden. When they are shown, MuxCash
            // decides whether the protocol lets the user edit them.
            IsbeEnabled = !IsbeSichtbar || MuxCash.IsISBEEditable(p);
            if (p == CashEntryProtocolEnum.VECTRON_STANDARD)
            {
                // VECTRON_STANDARD: "Gutscheinticket drucken" nicht wählbar, Stornoprüfung sichtbar, Checksumme gesetzt.
                ChkGutscheinticketDruckenEnabled = false;
                StornoPruefungSichtbar = true;
                ChkChecksumme = true;
            }
            // The special parser area needs both parser support and the PARSER_OBSATRA protocol.
            ParserSpezialSichtbar = MuxCash.UsesBonParser(p) && p == CashEntryProtocolEnum.PARSER_OBSATRA;
            IpSichtbar = MuxCash.SupportsIpAddress(p);
            GutscheinSichtbar = MuxCash.SupportsGutscheinTicket(p);
            TimeoutSichtbar = MuxCash.SupportsAntwortTimeout(p);
        }

        void SetInterfaceVisible(int interfaceType)
        {
            var t = (InterfaceBaseTypeEnum)interfaceType;
            // Visibility follows the interface type. USB stops after that without creating any
            // interface set.
            NetzwerkSichtbar = MuxCash.UsesNetworkInterface(t);
            SeriellSichtbar = MuxCash.UsesSerialInterface(t);
            if (t == InterfaceBaseTypeEnum.USB) return;
            // Missing interface sets are created on demand: a network interface gets the
            // protocol's default port, and a serial one comes from NewSerialInterface. An existing
            // set of the other kind stays on the clone until ApplyInterfaceExclusivity runs at
            // save time.
            if (MuxCash.UsesNetworkInterface(t) && cloneCashe!.NetworkInterface == null)
            {
                cloneCashe.SetNetworkInterface(new NetworkInterface(cloneCashe.ModuleNr));
                cloneCashe.NetworkInterface.Port = MuxCash.GetDefaultPort(cloneCashe.Protocol, cloneCashe);
                SetNetworkInterfaceFields(cloneCashe.NetworkInterface);
            }
            else if (MuxCash.UsesSerialInterface(t))
            {
                if (cloneCashe!.SerialInterface == null)
                {
                    cloneCashe.SetSerialInterface(NewSerialInterface(InterfaceBaseTypeEnum.SERIAL_ONBOARD,
                        (int)MuxInterface.GetFixedSerialPort(InterfaceBaseUserTypeEnum.CASH)));
                }
                SetSerialInterfaceFields(cloneCashe.SerialInterface);
            }
        }

        /// <summary>
        /// Der von der gewählten Schnittstellenart nicht genutzte Schnittstellen-Satz wird verworfen.
        /// </summary>
        void ApplyInterfaceExclusivity(InterfaceBaseTypeEnum t)
        {
            // Only SaveData calls this, after validation. While editing, the clone can hold both
            // sets, so switching the interface type back and forth keeps earlier values.
            if (!MuxCash.UsesNetworkInterface(t)) cloneCashe!.SetNetworkInterface(null);
            if (!MuxCash.UsesSerialInterface(t)) cloneCashe!.SetSerialInterface(null);
        }

        /// <summary>
        /// Die vorhandene serielle Schnittstelle der Kasse, sonst ein Standardsatz über den SerialInterfaceCtl.
        /// </summary>
        SerialInterface NewSerialInterface(InterfaceBaseTypeEnum type, int port)
        {
            // An existing serial interface is returned as is, whatever type and port are passed.
            // Those two arguments only matter when a default set has to be created.
            return cloneCashe!.SerialInterface
                ?? serialInterfaceCtl.GetOrCreateDefault(cloneCashe.ModuleNr, type, port);
        }

        void FillPort(CashEntryProtocolEnum p)
        {
            // int.MinValue means no port. A new entry always gets the protocol's default port. An
            // existing entry shows its stored port only while the clone's protocol equals p and
            // the port is neither 0 nor int.MinValue. For example, a stored 9100 shows "9100",
            // while a stored 0 leaves the box empty. A protocol not yet written into the clone
            // also gives an empty box.
            int port = int.MinValue;
            if (NeuAnlageModus)
            {
                port = MuxCash.GetDefaultPort(p, cloneCashe);
            }
            else if (cloneCashe?.NetworkInterface is { } ni && cloneCashe.Protocol == p)
            {
                if (ni.Port != int.MinValue && ni.Port != 0) port = ni.Port;
            }
            EdtPort = port != int.MinValue ? port.ToString() : "";
        }

        void FillIpAddress(CashEntryProtocolEnum p, NetworkProtocolEnum n)
        {
            string? ip = MuxCash.GetDefaultIpAddress(p, n);
            // Only new entries receive a default address, and only when MuxCash has one for this
            // protocol and transport. Existing entries keep the address being edited.
            if (NeuAnlageModus && ip != null) EdtIPAddress = ip;
        }

        void SetNetworkInterfaceFields(NetworkInterface? n)
        {
            // A null interface clears both boxes. The stored IP is a long, turned into text by
            // Util.LongToIp.
            EdtIPAddress = n != null ? Util.LongToIp(n.Ip) : "";
            EdtPort = n != null ? n.Port.ToString() : "";
        }

        void SetSerialInterfaceFields(SerialInterface? s)
        {
            // A null interface leaves the serial dropdowns as they are. A stored value missing
            // from its list makes that selection null.
            if (s != null)
            {
                DrpBaudrate = BaudItems.FirstOrDefault(x => x.Id == s.Baud);
                DrpDatabits = DatabitsItems.FirstOrDefault(x => x.Id == s.Bits);
                DrpParity = ParityItems.FirstOrDefault(x => x.IdString == s.Parity);
                DrpStopBits = StopbitsItems.FirstOrDefault(x => x.Id == s.Stop);
            }
        }

        void ShowFlags(CashFlags f)
        {
            // The cancellation flag becomes index 1 or 0 of StornoPruefungItems.
            DrpChkCancellation = f.CancellationWithMessage ? 1 : 0;
            ChkPlu3Digits = f.Plu3Digits;
            ChkLoansWithNumberSending = f.LoansWithNumberSending;
            ChkKellnerDreistellig = f.WaiterNumber3Digits;
            ChkChecksumme = f.Checksum;
        }

        void ShowBonParserValues(Dictionary<string, string> v)
        {
            // Only keys present in the dictionary overwrite a field, so a partial dictionary such
            // as a preset list leaves the other fields untouched. anzeigen is raised so that these
            // writes are not recorded as user edits by BonGeaendert.
            bool save = anzeigen;
            anzeigen = true;
            if (v.TryGetValue("Encoding", out string? k))
            {
                DrpZeichenkodierung = k;
            }
            if (v.TryGetValue("DecimalPoint", out k))
            {
                // Any value containing a dot selects index 0. Anything else, including "", selects
                // the comma, index 1.
                DrpDezimalzeichen = k.Contains(".") ? 0 : 1;
            }
            if (v.TryGetValue("ArticleTextLength", out k))
            {
                EdtLaengeArtikeltext = k;
            }
            if (v.TryGetValue("PluPrefix", out k))
            {
                EdtPLUKennung = k;
            }
            if (v.TryGetValue("ArticleListStart", out k))
            {
                EdtStartArtikel = k;
            }
            if (v.TryGetValue("ArticleListEnd", out k))
            {
                EdtEndeArtikel = k;
            }
            if (v.TryGetValue("ArticleSeparatorText", out k))
            {
                EdtArtikeltrennung = k;
            }
            if (v.TryGetValue("IdentificationText", out k))
            {
                EdtIdentifikation = k;
            }
            if (v.TryGetValue("TablePrefix", out k))
            {
                EdtTischkennung = k;
            }
            if (v.TryGetValue("WaiterPrefix", out k))
            {
                EdtBedienerkennung = k;
            }
            if (v.TryGetValue("CancellationText", out k))
            {
                EdtStornokennungBonkopf = k;
            }
            // A mode that does not parse or lies outside the list, such as "5" or "x", leaves the
            // dropdown unchanged.
            if (v.TryGetValue("ArticleSeparatorMode", out k)
                && int.TryParse(k, out int vi)
                && vi >= 0 && vi < ArtikeltrennungItems.Count)
            {
                DrpArtikeltrennung = vi;
            }
            if (v.TryGetValue("CancellationMode", out k)
                && int.TryParse(k, out vi)
                && vi >= 0 && vi < StornokennungItems.Count)
            {
                DrpStornokennung = vi;
            }
            if (v.TryGetValue("ArticleLines", out k))
            {
                // A value that does not parse becomes 2. The number is cast to the enum and
                // translated, and the translated text is what the dropdown holds.
                DrpArtikeldarstellung = Util
                    .EnumTranslate((BonParserCashesArtikelLinesEnum)Util.ToIntOrDefault(k, 2));
            }
            anzeigen = save;
        }

        void BonGeaendert()
        {
            // Only edits made outside a filling phase set the flag. Nothing here clears it;
            // DisplayData and AddNewEntryAsync do.
            if (!anzeigen)
            {
                bonParserChanged = true;
            }
        }

        /// <summary>
        /// Keeps only the characters for which char.IsDigit is true, so "12a3" becomes "123" and
        /// "-5" becomes "5". Null stays null.
        /// </summary>
        private static string? NurZiffern(string? s) =>
            s == null ? null : new string(s.Where(char.IsDigit).ToArray());

        void BindBack(string key, string value)
        {
            // Looks for an entry with this key that belongs to this cash's Id. If one is found, it
            // is re-linked to the clone and its value replaced. Otherwise a new entry for the
            // clone's module is created, linked and appended. With several matching entries, only
            // the first is updated.
            var bp = cloneCashe!.BonParser.FirstOrDefault(x => x.Key == key && x.CashId == cloneCashe.Id);
            if (bp != null)
            {
                bp.SetCash(cloneCashe);
                bp.Value = value;
            }
            else
            {
                bp = new BonParserCash(cloneCashe.ModuleNr) { Key = key, Value = value };
                bp.SetCash(cloneCashe);
                cloneCashe.BonParser.Add(bp);
            }
        }

        protected override void UpdateData()
        {
            // Does nothing while the form is being filled or no clone is loaded. DataChanged and
            // SaveData both call it, so each check writes the view into the clone first.
            if (cloneCashe == null || anzeigen) return;
            // Without a selection the protocol stays as stored. Without an interface selection the
            // type is taken as 0.
            cloneCashe.Protocol = (CashEntryProtocolEnum)(DrpProtocol?.Id ?? (int)cloneCashe.Protocol);
            cloneCashe.Description = Text(EdtDescription, cloneCashe.Description);
            var iface = (InterfaceBaseTypeEnum)(DrpInterface?.Id ?? 0);
            ipUngueltig = false;
            // The network values are written only when the clone already has a network interface
            // and the selected type uses one.
            if (cloneCashe.NetworkInterface != null && MuxCash.UsesNetworkInterface(iface))
            {
                cloneCashe.NetworkInterface.Protocol = (NetworkProtocolEnum)(DrpTransportProtocol?.Id ?? 0);
                // An unparsable IP address leaves the previously stored IP in place; DataValid
                // then refuses the save.
                try { cloneCashe.NetworkInterface.Ip = Util.IpToLong(EdtIPAddress); } catch { ipUngueltig = true; }
                // A port that is not numeric is stored as int.MinValue, which FillPort later shows
                // as an empty box.
                cloneCashe.NetworkInterface.Port = Util.ToIntOrDefault(EdtPort, int.MinValue);
            }
            if (MuxCash.UsesSerialInterface(iface) && cloneCashe.SerialInterface != null)
            {
                var si = cloneCashe.SerialInterface;
                // Each serial setting keeps its previous value when its dropdown has no selection.
                si.Baud = DrpBaudrate?.Id ?? si.Baud;
                si.Bits = DrpDatabits?.Id ?? si.Bits;
                si.Parity = DrpParity?.IdString ?? si.Parity;
                si.Stop = DrpStopBits?.Id ?? si.Stop;
            }
            cloneCashe.ForwardBon = ChkPrintTicket;
            if (MuxCash.SupportsISBE(cloneCashe.Protocol))
            {
                // The flag bits are recomputed from the five controls only for ISBE protocols.
                // Other protocols keep the stored value, apart from HTTP below.
                cloneCashe.Flags = MuxCash.ComputeFlags(cloneCashe.Protocol,
                    new CashFlags
                    {
                        CancellationWithMessage = DrpChkCancellation > 0,
                        Plu3Digits = ChkPlu3Digits,
                        LoansWithNumberSending = ChkLoansWithNumberSending,
                        WaiterNumber3Digits = ChkKellnerDreistellig,
                        Checksum = ChkChecksumme,
                    });
            }
            if (cloneCashe.Protocol == CashEntryProtocolEnum.HTTP)
            {
                // Runs after the ISBE block, so for HTTP this value is the one that remains. It is
                // 1 when the clone has a network or a serial interface and 0 when it has neither.
                cloneCashe.Flags = Convert.ToInt32(
                    cloneCashe.NetworkInterface != null || cloneCashe.SerialInterface != null);
            }
            // For parser protocols, every field is written back under its key. CancellationText is
            // kept only in header mode (1), and PluOffsets is always removed. For any other
            // protocol, the parser list is emptied.
            if (MuxCash.UsesBonParser(cloneCashe.Protocol))
            {
                BindBack("Encoding", DrpZeichenkodierung ?? "");
                BindBack("CancellationMode", DrpStornokennung.ToString());
                if (DrpStornokennung == 1)
                    BindBack("CancellationText", EdtStornokennungBonkopf ?? "");
                else
                    cloneCashe.BonParser.RemoveAll(bp => bp.Key == "CancellationText");
                BindBack("IdentificationText", EdtIdentifikation ?? "");
                BindBack("TablePrefix", EdtTischkennung ?? "");
                BindBack("WaiterPrefix", EdtBedienerkennung ?? "");
                BindBack("ArticleListStart", EdtStartArtikel ?? "");
                BindBack("ArticleSeparatorMode", DrpArtikeltrennung.ToString());
                BindBack("ArticleSeparatorText", EdtArtikeltrennung ?? "");
                BindBack("ArticleListEnd", EdtEndeArtikel ?? "");
                BindBack("ArticleLines", ((int)ArtikelLines()).ToString());
                BindBack("DecimalPoint", DrpDezimalzeichen == 0 ? "." : ",");
                BindBack("ArticleTextLength", EdtLaengeArtikeltext ?? "");
                BindBack("PluPrefix", EdtPLUKennung ?? "");
                cloneCashe.BonParser.RemoveAll(bp => bp.Key == "PluOffsets");
            }
            else
            {
                cloneCashe.BonParser.Clear();
            }
            cloneCashe.PrintTicket = ChkGutscheinticketDrucken;
            if (MuxCash.SupportsInfor(cloneCashe.Protocol))
            {
                // For Infor protocols, a missing block is created and each value is parsed from
                // its text box through its RangeValue. For any other protocol, the block is
                // removed.
                cloneCashe.InforCash ??= new InforCash(cloneCashe.ModuleNr);
                cloneCashe.InforCash.WaiterId = WaiterId.SetValue(NmUpdWaiter);
                cloneCashe.InforCash.DepartmentId = DepartmentId.SetValue(NmupdDepartment);
                cloneCashe.InforCash.InquiryTimeoutSeconds = InquiryTimeoutSeconds.SetValue(NmupdInquiryTimeout);
            }
            else
            {
                cloneCashe.InforCash = null;
            }
            if (MuxCash.SupportsAntwortTimeout(cloneCashe.Protocol))
            {
                // Protocols without a response timeout keep the stored TimeoutMs unchanged.
                cloneCashe.TimeoutMs = TimeoutMs.SetValue(NmupdAntwortTimeout);
            }
        }

        BonParserCashesArtikelLinesEnum ArtikelLines()
        {
            // Compares the dropdown text with the translated enum names. A null or unmatched text
            // yields TWO_LINES.
            if (Util.EnumTranslate(BonParserCashesArtikelLinesEnum.TWO_LINES_ONE_TEXT).Equals(DrpArtikeldarstellung))
                return BonParserCashesArtikelLinesEnum.TWO_LINES_ONE_TEXT;
            if (Util.EnumTranslate(BonParserCashesArtikelLinesEnum.ONE_LINE).Equals(DrpArtikeldarstellung))
                return BonParserCashesArtikelLinesEnum.ONE_LINE;
            return BonParserCashesArtikelLinesEnum.TWO_LINES;
        }

        public override bool DataChanged()
        {
            // Reports no change when no connector or clone exists, or when an existing entry has
            // no database key.
            if (FormConnector == null || cloneCashe == null
                || (FormConnector.DBKey == null && !NeuAnlageModus))
                return false;
            // Copies the view into the clone, then compares the clone with the stored copy through
            // Equals. An edited parser field counts as a change on its own.
            UpdateData();
            return !cloneCashe.Equals(SmartProductCompare) || bonParserChanged;
        }

        protected override bool DataValid()
        {
            // No clone counts as valid. Otherwise the IP must have converted in the last
            // UpdateData run and the base check must pass. SaveData runs UpdateData first, so
            // ipUngueltig is current there.
            return cloneCashe == null || (!ipUngueltig && DataValid(cloneCashe, false, false));
        }

        public override bool SaveData()
        {
            UpdateData();
            if (!DataValid()) return false;
            // The unused interface set is dropped only after validation has passed, right before
            // storing.
            ApplyInterfaceExclusivity((InterfaceBaseTypeEnum)(DrpInterface?.Id ?? 0));
            bool saveOk = false;
            if (NeuAnlageModus)
            {
                // For a new entry, a failed insert returns false with the clone kept. On success
                // the entry is reread from the reservoir by its key, the clone cleared and the
                // form switched to edit mode. The reread record is then added as a tile, and the
                // method returns before the connector update below.
                if (!cashCtl.Insert(cloneCashe!)) return false;
                var fromDb = cashCtl.GetReservoir().GetSmartProduct(cloneCashe!.DBKey, true);
                cloneCashe = null;
                SetNewEditMode(false);
                Menue?.NeueKachel(fromDb);
                return true;
            }
            else
            {
                if (cashCtl.Update(cloneCashe!, cloneCashe!.DBKey))
                {
                    saveOk = true;
                }
            }
            // A failed update keeps the edits on screen instead of reloading the stored cash.
            if (!saveOk) return false;
            // Only a successful update of an existing entry reaches this point: the connector gets
            // the saved clone, and ResetData is called.
            FormConnector.Update(cloneCashe);
            ResetData();
            return saveOk;
        }

        protected override async Task DeleteDataAsync()
        {
            // Nothing is deleted while the connector is UNKNOWN or no entry is loaded.
            if (FormConnector == null || FormConnector.FormConnectorEnum == FormConnectorEnum.UNKNOWN
                || cloneCashe == null)
            {
                return;
            }

            // Because of the short-circuit &&, Delete runs only after the user has confirmed.
            if (await FormUtils.AskDeleteAsync(Ausgabetexte.Device, cashCtl, cloneCashe)
                && cashCtl.Delete(cloneCashe, null))
            {
                cloneCashe = null;
                // When no menu is attached or the tile cannot be removed, the panel is hidden and
                // the footer set up with no record and no new-entry mode.
                if (Menue == null || !Menue.EntferneKachel(FormConnector))
                {
                    PnlGlobalVisible = false;
                    SetButtonFooter(false, false);
                }
                DatenGespeichertMelden();
            }
        }

        public string TestProtokolle()
        {
            // Lists the texts of the protocols currently offered, separated by commas.
            return string.Join(", ", ProtocolItems.Select(x => x.Text));
        }

        public string TestZustand()
        {
            // Builds a one-line text of the view state. Sections appear only for visible panels. "
            // fest" is appended when ISBE is shown but not editable, and " spezial" when the
            // special parser area is visible. The text always ends with the editability state.
            return
                $"'{DrpProtocol?.Text}' ({ProtocolItems.Count}) '{EdtDescription}'"
                + $" Schnittstelle '{DrpInterface?.Text}' [{string.Join(", ", InterfaceItems.Select(x => x.Text))}]"
                + (NetzwerkSichtbar
                    ? $" Netz {DrpTransportProtocol?.Text} Port {EdtPort}" + (IpSichtbar ? $" IP {EdtIPAddress}" : "")
                    : "")
                + (SeriellSichtbar
                    ? $" Seriell {DrpBaudrate?.Text} {DrpParity?.Text} {DrpDatabits?.Text} {DrpStopBits?.Text}"
                    : "")
                + (GutscheinSichtbar ? $" Gutschein {ChkGutscheinticketDrucken}" : "")
                + (TimeoutSichtbar ? $" Timeout {NmupdAntwortTimeout}" : "")
                + (IsbeSichtbar
                    ? $" ISBE Chk {ChkChecksumme} K3 {ChkKellnerDreistellig} Kredite {ChkLoansWithNumberSending}"
                      + $" PLU3 {ChkPlu3Digits}" + (IsbeEnabled ? "" : " fest")
                    : "")
                + (StornoPruefungSichtbar ? $" Storno {DrpChkCancellation}" : "")
                + (InforSichtbar ? $" Infor {NmUpdWaiter}/{NmupdDepartment}/{NmupdInquiryTimeout}" : "")
                + (BonSichtbar
                    ? $" Bon [{DrpZeichenkodierung}|{DrpStornokennung}|{EdtIdentifikation}|{EdtTischkennung}|"
                      + $"{EdtBedienerkennung}|{EdtStartArtikel}|{DrpArtikeltrennung}|{EdtEndeArtikel}|"
                      + $"{DrpArtikeldarstellung}|{DrpDezimalzeichen}|{EdtLaengeArtikeltext}|{EdtPLUKennung}]"
                      + $" Druck {ChkPrintTicket}" + (ParserSpezialSichtbar ? " spezial" : "")
                    : "")
                + $" editierbar {Editierbar}";
        }

        /// <summary>
        /// CommunityToolkit.Mvvm generates a public property with change notification for each
        /// field, such as ProtocolItems from _protocolItems. It also generates the partial
        /// On…Changed hooks used at the end of the class.
        /// </summary>
        [ObservableProperty]
        private List<SelectorItem> _protocolItems = new();
        [ObservableProperty]
        private List<SelectorItem> _interfaceItems = new();
        [ObservableProperty]
        private List<SelectorItem> _networkItems = new();

        /// <summary>
        /// Hidden when no entry is loaded or after a delete whose tile could not be removed.
        /// </summary>
        [ObservableProperty]
        private bool _pnlGlobalVisible = true;
        [ObservableProperty]
        private SelectorItem? _drpProtocol;
        [ObservableProperty]
        private string? _edtDescription;
        [ObservableProperty]
        private SelectorItem? _drpInterface;
        [ObservableProperty]
        private bool _chkGutscheinticketDrucken;
        [ObservableProperty]
        private bool _chkGutscheinticketDruckenEnabled = true;
        [ObservableProperty]
        private string? _nmupdAntwortTimeout;
        [ObservableProperty]
        private bool _chkChecksumme;
        [ObservableProperty]
        private bool _chkKellnerDreistellig;
        [ObservableProperty]
        private bool _chkLoansWithNumberSending;
        [ObservableProperty]
        private bool _chkPlu3Digits;
        /// <summary>
        /// An index into StornoPruefungItems; any value above 0 means cancellation with message.
        /// </summary>
        [ObservableProperty]
        private int _drpChkCancellation;
        [ObservableProperty]
        private bool _isbeEnabled = true;
        [ObservableProperty]
        private string? _nmUpdWaiter;
        [ObservableProperty]
        private string? _nmupdDepartment;
        [ObservableProperty]
        private string? _nmupdInquiryTimeout;
        [ObservableProperty]
        private SelectorItem? _drpTransportProtocol;
        [ObservableProperty]
        private string? _edtIPAddress;
        [ObservableProperty]
        private string? _edtPort;
        [ObservableProperty]
        private SelectorItem? _drpBaudrate;
        [ObservableProperty]
        private SelectorItem? _drpDatabits;
        [ObservableProperty]
        private SelectorItem? _drpParity;
        [ObservableProperty]
        private SelectorItem? _drpStopBits;
        [ObservableProperty]
        private bool _chkPrintTicket;
        /// <summary>
        /// Holds the encoding text itself. That text is stored unchanged as the Encoding parser
        /// value.
        /// </summary>
        [ObservableProperty]
        private string? _drpZeichenkodierung;
        /// <summary>
        /// An index into StornokennungItems, stored as text under CancellationMode.
        /// </summary>
        [ObservableProperty]
        private int _drpStornokennung;
        [ObservableProperty]
        private string? _edtStornokennungBonkopf;
        [ObservableProperty]
        private string? _edtIdentifikation;
        [ObservableProperty]
        private string? _edtTischkennung;
        [ObservableProperty]
        private string? _edtBedienerkennung;
        [ObservableProperty]
        private string? _edtStartArtikel;
        /// <summary>
        /// An index into ArtikeltrennungItems, stored as text under ArticleSeparatorMode.
        /// </summary>
        [ObservableProperty]
        private int _drpArtikeltrennung;
        [ObservableProperty]
        private string? _edtArtikeltrennung;
        [ObservableProperty]
        private string? _edtEndeArtikel;
        /// <summary>
        /// Holds a translated text, not an index; ArtikelLines turns it back into the enum.
        /// </summary>
        [ObservableProperty]
        private string? _drpArtikeldarstellung;
        /// <summary>
        /// An index into DezimalzeichenItems.
        /// </summary>
        [ObservableProperty]
        private int _drpDezimalzeichen;
        [ObservableProperty]
        private string? _edtLaengeArtikeltext;
        [ObservableProperty]
        private string? _edtPLUKennung;
        [ObservableProperty]
        private bool _netzwerkSichtbar;
        [ObservableProperty]
        private bool _seriellSichtbar;
        [ObservableProperty]
        private bool _ipSichtbar;
        [ObservableProperty]
        private bool _gutscheinSichtbar;
        [ObservableProperty]
        private bool _timeoutSichtbar;
        [ObservableProperty]
        private bool _isbeSichtbar;
        [ObservableProperty]
        private bool _stornoPruefungSichtbar;
        [ObservableProperty]
        private bool _inforSichtbar;
        [ObservableProperty]
        private bool _bonSichtbar;
        [ObservableProperty]
        private bool _parserSpezialSichtbar;

        /// <summary>
        /// Only a protocol picked by the user reruns the protocol setup: not while filling, not
        /// without a clone and not for a null selection.
        /// </summary>
        partial void OnDrpProtocolChanged(SelectorItem? value)
        {
            if (!anzeigen && cloneCashe != null && value != null)
            {
                SetCashEntryProtocol((CashEntryProtocolEnum)value.Id);
            }
        }

        /// <summary>
        /// The guard already requires anzeigen to be false, so setting it back to false afterwards
        /// restores the earlier state. The port is refilled for the selected protocol, or for the
        /// clone's protocol when none is selected.
        /// </summary>
        partial void OnDrpInterfaceChanged(SelectorItem? value)
        {
            if (!anzeigen && cloneCashe != null && value != null)
            {
                anzeigen = true;
                SetInterfaceVisible(value.Id);
                FillPort((CashEntryProtocolEnum)(DrpProtocol?.Id ?? (int)cloneCashe.Protocol));
                anzeigen = false;
            }
        }

        partial void OnNmupdAntwortTimeoutChanged(string? value)
        {
            // Setting the filtered text fires this hook again. The second value is already digits
            // only and equals itself, so the loop stops there; for example, "7a5" becomes "75".
            var sv = NurZiffern(value);
            if (sv != value) { NmupdAntwortTimeout = sv; }
        }

        partial void OnNmUpdWaiterChanged(string? value)
        {
            var sv = NurZiffern(value);
            if (sv != value) { NmUpdWaiter = sv; }
        }
        partial void OnNmupdDepartmentChanged(string? value)
        {
            var sv = NurZiffern(value);
            if (sv != value) { NmupdDepartment = sv; }
        }
        partial void OnNmupdInquiryTimeoutChanged(string? value)
        {
            var sv = NurZiffern(value);
            if (sv != value) { NmupdInquiryTimeout = sv; }
        }

        partial void OnDrpTransportProtocolChanged(SelectorItem? value)
        {
            // A user change of the transport protocol refills the port and, for new entries only,
            // the default IP for the new transport.
            if (!anzeigen && cloneCashe != null && value != null)
            {
                var prot = (CashEntryProtocolEnum)(DrpProtocol?.Id ?? (int)cloneCashe.Protocol);
                anzeigen = true;
                FillPort(prot);
                FillIpAddress(prot, (NetworkProtocolEnum)value.Id);
                anzeigen = false;
            }
        }

        /// <summary>
        /// Each parser field hook marks the parser settings as edited. The two dropdown hooks below
        /// also notify the computed properties that depend on them.
        /// </summary>
        partial void OnDrpZeichenkodierungChanged(string? value) => BonGeaendert();
        partial void OnDrpStornokennungChanged(int value) { BonGeaendert(); OnPropertyChanged(nameof(StornokennungBonkopfEnabled)); }
        partial void OnEdtStornokennungBonkopfChanged(string? value) => BonGeaendert();
        partial void OnEdtIdentifikationChanged(string? value) => BonGeaendert();
        partial void OnEdtTischkennungChanged(string? value) => BonGeaendert();
        partial void OnEdtBedienerkennungChanged(string? value) => BonGeaendert();
        partial void OnEdtStartArtikelChanged(string? value) => BonGeaendert();
        partial void OnDrpArtikeltrennungChanged(int value) { BonGeaendert(); OnPropertyChanged(nameof(ArtikeltrennungTextSichtbar)); }
        partial void OnEdtArtikeltrennungChanged(string? value) => BonGeaendert();
        partial void OnEdtEndeArtikelChanged(string? value) => BonGeaendert();
        partial void OnDrpArtikeldarstellungChanged(string? value) => BonGeaendert();
        partial void OnDrpDezimalzeichenChanged(int value) => BonGeaendert();
        partial void OnEdtLaengeArtikeltextChanged(string? value) => BonGeaendert();
        partial void OnEdtPLUKennungChanged(string? value) => BonGeaendert();

        /// <summary>
        /// Registers a predicate with the base class that compares the field's current value with
        /// its captured start value using object.Equals, so boxed numbers compare by value. Before
        /// the first TrackerStart the start value is null, so any non-null value counts as changed.
        /// The value functions read the clone, so an edit shows only after UpdateData has copied it
        /// there.
        /// </summary>
        void FeldMitStartwertVerfolgen(string lbl, string ctl, Func<object?> wert)
        {
            FeldVerfolgen(lbl, ctl, () => !Equals(wert(), trackerStart.GetValueOrDefault(lbl)));
        }
    }
}
