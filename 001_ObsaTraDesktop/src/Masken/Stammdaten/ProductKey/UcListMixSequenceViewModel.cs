/*
 * View model for editing a product key's mix recipe. It shows the recipe as a flat list of rows
 * and offers a grid of tap layout tiles to choose from. Adding a tile, deleting a row, moving rows
 * or editing amounts changes the KeyComponentsAssembly held in kca; SetAssemblyData then rebuilds
 * the rows from it and Refill rebuilds the tiles. Validation runs on the sequences in row order
 * and sets the message image and text. The Details view model reports back through events that
 * trigger a rebuild, a message or a validation. SaveData validates, renumbers the sequences by row
 * order and writes them back to the assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.SystemComponents;
using ObsaTra.Desktop.ViewModels;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Validater;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey;

    public partial class UcListMixSequenceViewModel : ViewModelBase 
    {
        private static bool askAmountMerker = false;

       
        public string BtnAddTapValve => Ausgabetexte.BtnTapValve;
        public string ChkAskAmountText => Ausgabetexte.AskAmount;
        public string ChkSelectionAllText => Ausgabetexte.AllAvailable;
        public string ChkAsMainText => Ausgabetexte.UseAsMainProduct;
        public string BtnAddFollowLoan => Ausgabetexte.FollowLoans;
        public string BtnSetAmound => Ausgabetexte.Amount;
        /// <summary>
        /// Image for the search button: a plain search icon while the filter is empty, a cancel
        /// icon otherwise; OnEdtFilterChanged raises the change notification for it.
        /// </summary>
        public string SuchBild => string.IsNullOrEmpty(this.EdtFilter) ? "Search_16px" : "Search_Cancel_16px";

        private readonly ProductKeyHelper helper;
        private readonly TapLayoutCtl tapLayoutCtl;
        private readonly MixSequenceValidator validator = new MixSequenceValidator();
        /// <summary>
        /// Set by SetData, which the constructor calls; nearly every method dereferences it, so it
        /// must be set before any command runs.
        /// </summary>
        private KeyComponentsAssembly kca;

        /// <summary>
        /// Row order matters: SequenzenNachReihenfolge, and through it validation, renumbering and
        /// saving, all follow this order.
        /// </summary>
        public ObservableCollection<RezeptZeile> Zeilen { get; } = new ObservableCollection<RezeptZeile>();
        public MixSequenceDetailsViewModel Details { get; } = new MixSequenceDetailsViewModel();
        public ObservableCollection<LayoutKachel> Kacheln { get; } = new ObservableCollection<LayoutKachel>();

        [ObservableProperty]
        private RezeptZeile? _auswahl;

        [ObservableProperty]
        private string _edtFilter = string.Empty;

        [ObservableProperty]
        private bool _chkSelectionAll;

        [ObservableProperty]
        private bool _chkAskAmount = askAmountMerker;

        [ObservableProperty]
        private bool _chkAsMain;

        [ObservableProperty]
        private string _meldungBild;

        [ObservableProperty]
        private string _meldungText;

        [ObservableProperty]
        private bool _meldungSichtbar;

        /// <summary>
        /// The Details events are subscribed before SetData, so the first rebuild and validation
        /// already run with the handlers in place.
        /// </summary>
        public UcListMixSequenceViewModel(ProductKeyHelper helper)
        {
            this.helper = helper;
            this.tapLayoutCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl();
            this.Details.RebuildRequested += SetAssemblyData;
            this.Details.MessageReported += Meldung;
            this.Details.ValidateRequested += () => { DataValid(); }; 
            this.SetData();
        }

        /// <summary>
        /// Keeps the Ausgewaehlt flag on exactly the current row and passes the new row to Details,
        /// including null when the selection is cleared.
        /// </summary>
        partial void OnAuswahlChanged(RezeptZeile? oldValue, RezeptZeile? newValue)
        {
            if (oldValue != null)
            {
                oldValue.Ausgewaehlt = false;
            }
            if (newValue != null)
            {
                newValue.Ausgewaehlt = true;
            }
            this.Details.ShowDetails(newValue);
        }

        /// <summary>
        /// Any filter change rebuilds the tile grid, so the filter applies while typing.
        /// </summary>
        partial void OnEdtFilterChanged(string value)
        {
            OnPropertyChanged(nameof(SuchBild));
            this.Refill();
        }

        partial void OnChkSelectionAllChanged(bool value)
        {
            this.Refill();
        }

        partial void OnChkAskAmountChanged(bool value)
        {
            askAmountMerker = value;
        }

        partial void OnChkAsMainChanged(bool value)
        {
            this.Refill();
        }

        /// <summary>
        /// Reads the assembly from the helper on every call, so calling it again picks up an
        /// assembly that the helper has replaced.
        /// </summary>
        public void SetData()
        {
            this.kca = helper.KeyComponentsAssembly;
            this.Details.SetAssembly(kca);
            this.SetAssemblyData();
            this.Refill();
        }

        /// <summary>
        /// Rebuilds all rows from kca. A step with no leading sequence is skipped completely,
        /// including its add-ons. Example: a step with leading L and admixtures A and B yields the
        /// rows (L, A) and (null, B); with at most one admixture it yields one row (L, first
        /// admixture). Add-on rows with only Sequence1 follow.
        /// </summary>
        public void SetAssemblyData()
        {
            RezeptZeile? vorher = this.Auswahl;
            Zeilen.Clear();

            foreach (MixRecipeStep step in kca.MixRecipe.GetSteps())
            {
                MixSequence? geführt = step.GetLeadingMixSequence();
                if (geführt == null)
                {
                    continue;
                }

                List<MixSequence> admix = step.GetAdmixture();
                if (admix.Count > 1)
                {
                    // Dreiwege: die erste Zeile trägt als Sequence1 den Haupt-Schritt und den ersten
                    // Beimischungs-Strang; jeder weitere Beimischungs-Strang hängt darunter (Sequence2), ohne Haupt-Schritt.
                    bool erste = true;
                    foreach (MixSequence adm in admix)
                    {
                        Zeilen.Add(new RezeptZeile { Step = step, Sequence1 = erste ? geführt : null, Sequence2 = adm });
                        erste = false;
                    }
                }
                else
                {
                    Zeilen.Add(new RezeptZeile { Step = step, Sequence1 = geführt, Sequence2 = step.GetFirstAdmixture() });
                }

                // Beimischungen als eigene Schrittzeilen direkt unter ihrem Schritt
                foreach (MixSequence? addon in step.GetMainProductAdons().Where(a => a != null))
                {
                    Zeilen.Add(new RezeptZeile { Step = step, Sequence1 = addon });
                }
            }

            // Folgekredite am Ende als Trenner + Zeilen
            bool folgekreditTrennerGesetzt = true;
            foreach (DedicatedArticle folgekredit in kca.DedicateArtFollowLoans.Where(x => !x.DeleteMeFlag))
            {
                if (folgekreditTrennerGesetzt)
                {
                    Zeilen.Add(new RezeptZeile { IstTrenner = true, Text2 = " ---------------- " + Ausgabetexte.FollowLoans + " ----------------" });
                    folgekreditTrennerGesetzt = false;
                }
                Zeilen.Add(new RezeptZeile { Folgekredit = folgekredit });
            }

            // Texts are set only after all rows exist.
            foreach (RezeptZeile zeile in Zeilen)
            {
                zeile.SetTexte();
            }

            // Auswahl wiederherstellen – bevorzugt gleiche Sequenz, sonst der erste Schritt
            RezeptZeile? gewaehlt = vorher == null ? null : Zeilen.FirstOrDefault(z =>
                vorher.Folgekredit != null ? z.Folgekredit == vorher.Folgekredit : (z.Step != null && z.Sequence1 == vorher.Sequence1 && z.Sequence2 == vorher.Sequence2));
            // The old row objects are gone after Clear, so the previous selection is found again
            // by its follow loan or by both sequences. If that fails, the first step row is used;
            // if there is none, the selection becomes null.
            gewaehlt ??= Zeilen.FirstOrDefault(z => z.IstSchritt);
            // Setting Auswahl runs OnAuswahlChanged, which refreshes Details.
            this.Auswahl = gewaehlt;

            DataValid();
        }

        /// <summary>
        /// Separator rows are ignored; null is ignored as well.
        /// </summary>
        [RelayCommand]
        private void Waehlen(RezeptZeile? zeile)
        {
            if (zeile != null && !zeile.IstTrenner)
            {
                this.Auswahl = zeile;
            }
        }

        /// <summary>Reihenfolge der Sequenzen gemäß Zeilenordnung.</summary>
        private List<MixSequence> SequenzenNachReihenfolge()
        {
            // For each step row, Sequence1 comes before Sequence2. Example: rows (L, A), (null,
            // B), (X) give L, A, B, X.
            List<MixSequence> ergebnis = new List<MixSequence>();
            foreach (RezeptZeile zeile in Zeilen.Where(z => z.IstSchritt)) // Hauptschritte + Beimischungen (keine Trenner)
            {
                if (zeile.Sequence1 != null)
                {
                    ergebnis.Add(zeile.Sequence1);
                }
                if (zeile.Sequence2 != null)
                {
                    ergebnis.Add(zeile.Sequence2);
                }
            }
            return ergebnis;
        }

        /// <summary>
        /// Uses a new container on every call, so old messages never carry over. Returns true when
        /// there are no errors; warnings and infos still count as valid.
        /// </summary>
        public bool DataValid()
        {
            TaltanorMessageContainer container = new TaltanorMessageContainer("UcListMixSequence");
            validator.Validate(container, SequenzenNachReihenfolge());
            Meldung(container);
            return !container.HasError();
        }

        /// <summary>
        /// The most severe level wins: error, then warning, then info. The message area is hidden
        /// only when there is none, but the text is still set from the container.
        /// </summary>
        private void Meldung(TaltanorMessageContainer container)
        {
            if (container.HasError())
            {
                this.MeldungBild = "Error_On_32px";
                this.MeldungSichtbar = true;
            }
            else if (container.HasWarning())
            {
                this.MeldungBild = "Warning_On_32px";
                this.MeldungSichtbar = true;
            }
            else if (container.HasInfo())
            {
                this.MeldungBild = "Info_On_32px";
                this.MeldungSichtbar = true;
            }
            else
            {
                this.MeldungBild = "Ok_On_32px";
                this.MeldungSichtbar = false;
            }

            this.MeldungText = container.GetMessageErrorWarning(false, 5);
        }

        /// <summary>Verschiebt die Quell-Zeile auf die Position der Ziel-Zeile (Drag & Drop).</summary>
        public void Verschieben(RezeptZeile? quelle, RezeptZeile? ziel)
        {
            // Only step rows can be moved; separators, follow loans, a missing row or a row
            // dropped on itself do nothing.
            if (quelle == null || ziel == null || quelle == ziel || !quelle.IstSchritt || !ziel.IstSchritt)
            {
                return;
            }
            // The target index is read before the move. Move takes the source out and inserts it
            // at that index, so the source ends up in the target's place. Example: [a, b, c] with
            // a dropped on c becomes [b, c, a].
            int zielIndex = Zeilen.IndexOf(ziel);
            Zeilen.Move(Zeilen.IndexOf(quelle), zielIndex);
            // Sequences are renumbered right away in the new row order so the row texts refreshed
            // below show the new numbers.
            MixRecipe.RenumberSequences(SequenzenNachReihenfolge());
            foreach (RezeptZeile zeile in Zeilen)
            {
                zeile.SetTexte();
            }
            DataValid();
        }

        [RelayCommand]
        private void SucheLeeren()
        {
            this.EdtFilter = string.Empty;
        }

        /// <summary>
        /// With ChkSelectionAll, all smart products of the module are candidates; otherwise only
        /// the layouts of the mix valve group taken from the key's bus id. The candidates are
        /// filtered by whether their type can be chosen in the current main-product mode and are
        /// then sorted by type.
        /// </summary>
        public void Refill()
        {
            Kacheln.Clear();
            List<TapLayout> all = (ChkSelectionAll
                ? tapLayoutCtl.GetReservoir().GetSmartProducts(kca.ActModuleNr)
                : tapLayoutCtl.GetTapLayoutsForValveGroup(kca.ActModuleNr, MuxKey.GetMixValveGroup(kca.Key.GetBusId()))).ToList();
            List<TapLayout> items = all.Where(x => MuxTaplayout.IsSelectableForRecipe(x.Type, this.ChkAsMain)).ToList();

            MixRecipeStep? lastStep = kca.MixRecipe.GetLastStep();
            int nr = 0;
            foreach (TapLayout t in items.OrderBy(x => x.Type))
            {
                // Outside main-product mode, an addition without a partner is left out while the
                // last step has no main product or there is no step at all.
                if (!this.ChkAsMain && MuxTaplayout.IsMixAddtionWithoutPartner(t) && lastStep?.GetMainProduct() == null)
                {
                    continue;
                }
                // The preview tile exists only for the filter check. Numbers grow only for kept
                // tiles, so the grid is numbered 1 to n without gaps, which Hotkey relies on.
                LayoutKachel vorschau = KachelFuer(t, nr + 1); // für den Filter: Adresse/Name/Info aus TapLayout
                if (!string.IsNullOrEmpty(this.EdtFilter) &&
                    !(vorschau.Adresse + vorschau.Name + vorschau.Info).Contains(this.EdtFilter, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                nr++;
                Kacheln.Add(KachelFuer(t, nr));
            }

            // Kachel „Pause" (nicht für neues Hauptprodukt)
            if (!this.ChkAsMain)
            {
                // The pause tile always comes last outside main-product mode and takes the next
                // number.
                nr++;
                Kacheln.Add(new LayoutKachel
                {
                    TapLayout = TapLayout.CreatePausePlaceholder(kca.ActModuleNr),
                    Name = Ausgabetexte.Pause,
                    Bild = "Pause_On_32px",
                    Nummer = nr
                });
            }
        }

        /// <summary>
        /// Builds the tile texts. Example: bus 3, valve 7 gives "3.7" followed by spaces, the short
        /// valve group label and the group id. A missing CAN node shows "?" and a valve number of
        /// int.MinValue shows "_". A tap pool adds to address and name and clears the info. The
        /// partner flag only affects the image for dosed and manual additions, and unknown types
        /// get the error image.
        /// </summary>
        private static LayoutKachel KachelFuer(TapLayout t, int nummer)
        {
            string adresse = "";
            string name = "";
            string info = "";
            if (t.Valve != null)
            {
                adresse = (t.Valve.CanNode == null ? "?" : t.Valve.BusId.ToString()) + "." + (t.Valve.Number != int.MinValue ? t.Valve.Number + " " : "_ ") +
                          "  " + V2Texte.MK_VentilgruppeKurz + t.MixValveGroupId;
                name = t.Valve!.Name;
                info = t.FlowCounter != null ? t.FlowCounter.Name : Ausgabetexte.ZeitsteuerungAktiv;
            }
            if (t.TapPool != null)
            {
                adresse += "TapPool" + (t.TapPool.LockDisplayLock != null ? " - " + t.TapPool.LockDisplayLock.DisplayMember : "");
                name += t.TapPool.Name;
                info = "";
            }
            bool mitPartner = MuxTaplayout.IsMixAddtionWithPartner(t);
            string bild = t.Type switch
            {
                TapLayoutTypeEnum.MIX_MAIN_INGEDIENT or TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT => MuxBeverageLine.GetResourcesImageName(t.Type, false),
                TapLayoutTypeEnum.MIX_ADDITION_DOSED or TapLayoutTypeEnum.MIX_ADDITION_MANUAL => MuxBeverageLine.GetResourcesImageName(t.Type, mitPartner),
                TapLayoutTypeEnum.INVALD => MuxBeverageLine.GetResourcesImageName(t.Type, false),
                _ => "Error_On_16px"
            };
            return new LayoutKachel { TapLayout = t, Adresse = adresse, Name = name, Info = info, Bild = bild, Nummer = nummer };
        }

        [RelayCommand]
        private Task KachelGewaehltAsync(LayoutKachel? kachel)
        {
            return AddTapLayoutAsync(kachel?.TapLayout, ChkAsMain);
        }

        /// <summary>Eine Kachel per Hotkey wählen — die i-te Kachel des aktuellen Rasters (1-basiert).</summary>
        public Task Hotkey(int nummer)
        {
            if (nummer < 1 || nummer > Kacheln.Count)
            {
                return Task.CompletedTask;
            }
            return AddTapLayoutAsync(Kacheln[nummer - 1].TapLayout, ChkAsMain);
        }

        /// <summary>
        /// A null layout is ignored. Adding an addition as a main product when the recipe does not
        /// allow another sequence first asks for confirmation, and anything but OK aborts.
        /// </summary>
        public async Task AddTapLayoutAsync(TapLayout? tapLayout, bool addMixtureAsMain)
        {
            if (tapLayout == null)
            {
                return;
            }
            if (MuxTaplayout.IsMixAddtion(tapLayout) && addMixtureAsMain && !kca.MixRecipe.IsAddSequenceAdditionalPossible())
            {
                if (await Dialog.ZeigeAsync(V2Texte.MK_BeimischungAlsHauptprodukt, Ausgabetexte.Question, DialogKnoepfe.OkAbbrechen) != DialogErgebnis.Ok)
                {
                    return;
                }
            }

            // The default amount is the remaining forecast amount. It is used as is when no input
            // is asked for, including for additions without a partner.
            int amount = kca.GetRemainingForecastAmount();
            // Amount input and the pause default apply only to non-additions, additions with a
            // partner, or anything added as a main product.
            bool berechneAmount = !MuxTaplayout.IsMixAddtion(tapLayout) || MuxTaplayout.IsMixAddtionWithPartner(tapLayout) || addMixtureAsMain;
            bool pause = MuxTaplayout.IsPause(tapLayout.Type);

            if (ChkAskAmount && berechneAmount)
            {
                // A pause is entered in seconds with a default of 3 and stored in milliseconds.
                // Cancelling or entering something that is not an integer aborts without changing
                // anything.
                string? value = await Dialog.EingabeAsync(pause ? Ausgabetexte.Pause + " " + Ausgabetexte.Seconds : Ausgabetexte.Amount, kca.Key.Description, pause ? "3" : amount.ToString());
                if (value == null || !int.TryParse(value, out amount))
                {
                    return;
                }
                amount = pause ? MixSequence.PauseSecondsToMs(amount) : amount;
            }
            else if (berechneAmount && pause)
            {
                amount = MixSequence.PauseSecondsToMs(3);
            }
            // After the change, rows and tiles are rebuilt, since the recipe's last step can
            // decide which tiles are shown.
            kca.AddMixSequence(kca.Key, tapLayout, amount, addMixtureAsMain);
            this.SetAssemblyData();
            this.Refill();
        }

        [RelayCommand]
        private async Task ZapfventilNeuAsync()
        {
            UcValvesViewModel popup = new UcValvesViewModel(ValveTypeEnum.MIX, kca.Key.ParentId);
            if (await TaltanorPopupFenster.ZeigeAsync(popup, Ausgabetexte.Valve))
            {
                if (popup.PopupErgebnis is Valve valve && tapLayoutCtl.GetTapLayout(valve) != null)
                {
                    await AddTapLayoutAsync(tapLayoutCtl.GetTapLayout(valve), false);
                }
                this.SetAssemblyData();
            }
            this.Refill();
        }

        [RelayCommand]
        private void Loeschen(RezeptZeile? zeile)
        {
            if (zeile == null)
            {
                return;
            }

            if (zeile.Folgekredit != null)
            {
                zeile.Folgekredit.DeleteMeFlag = true;
            }
            else
            {
                MixSequence? sequenz = zeile.Sequence1 ?? zeile.Sequence2;
                if (sequenz != null)
                {
                    kca.MixRecipe.Remove(sequenz);
                }
            }

            this.SetAssemblyData();
            this.Refill();
        }

        [RelayCommand]
        private async Task FolgekreditNeuAsync()
        {
            // Rows are rebuilt only when the dialog reports a change; tiles are left as they are.
            if (await helper.AddFollowLoanViaDialogAsync(kca))
            {
                this.SetAssemblyData();
            }
        }

        /// <summary>Ruft die Mengendialoge pro Schritt bzw. den Pausendialog; der letzte Schritt mit Menge erhält die Rest-Menge als Vorgabe.</summary>
        [RelayCommand]
        private async Task MengenAsync()
        {
            List<MixRecipeStep> schritte = Zeilen.Where(z => z.IstSchritt).Select(z => z.Step!).Distinct().ToList();
            int letzterMitMenge = schritte.FindLastIndex(s => s.GetPause() == null);
            for (int i = 0; i < schritte.Count; i++)
            {
                MixRecipeStep step = schritte[i];
                MixSequence? pause = step.GetPause();
                if (pause != null)
                {
                    double alt = pause.GetPauseSeconds();
                    string? neu = await Dialog.EingabeAsync(Ausgabetexte.Pause, Ausgabetexte.Schritt + " " + step.StepNr + " (" + Ausgabetexte.Seconds + ")", alt.ToString());
                    if (neu == null)
                    {
                        break;
                    }
                    // Input that cannot be parsed keeps the old pause; cancelling stops the loop
                    // for the remaining steps.
                    pause.SetPauseSeconds(double.TryParse(neu, out double sek) ? sek : alt);
                }
                else
                {
                    int orgMenge = step.GetStepAmount();
                    string alt = orgMenge.ToString();
                    if (i == letzterMitMenge)
                    {
                        // The step amount is zeroed before the remaining forecast is read, so the
                        // suggested value includes this step's own share.
                        step.SetStepAmount(0); // Rest-Menge als Vorgabe
                        alt = kca.GetRemainingForecastAmount().ToString();
                    }
                    string? neu = await Dialog.EingabeAsync(Ausgabetexte.Amount, step.GetTopInfo(), alt);
                    // Cancelling or non-integer input restores the step's original amount and
                    // stops; steps already done keep their new values.
                    if (neu == null || !int.TryParse(neu, out int amount))
                    {
                        step.SetMainProductStepAmount(orgMenge);
                        break;
                    }
                    step.SetMainProductStepAmount(amount);
                }
                foreach (RezeptZeile zeile in Zeilen.Where(z => z.Step == step))
                {
                    zeile.SetTexte();
                }
            }
            // Details is refreshed because the amounts of the selected row may have changed.
            this.Details.ShowDetails(this.Auswahl);
        }

        /// <summary>
        /// If validation fails, returns false without touching the assembly. Otherwise it clears
        /// the pulsing amounts, renumbers the sequences in row order, writes them back and sets the
        /// key amount to the recipe total.
        /// </summary>
        public bool SaveData()
        {
            if (!DataValid())
            {
                return false;
            }

            kca.MixRecipe.ClearPulsingAmountsForPumpAdmixtures();
            List<MixSequence> sequenzen = SequenzenNachReihenfolge();
            MixRecipe.RenumberSequences(sequenzen);
            kca.SetNewMixSequencesData(sequenzen);
            kca.Key.Amount = kca.MixRecipe.GetAmount();
            return true;
        }

        /// <summary>Inhalt der Schritt- und Kachel-Listen sowie der Meldung für Tests.</summary>
        public string TestListe()
        {
            return "Schritte [" + string.Join(" | ", Zeilen.Select(z => z.IstTrenner ? "—" : z.Rechts2 + ": " + z.Text1 + " / " + z.Text2 + " / " + z.Text3)) + "] Kacheln [" +
                   string.Join(", ", Kacheln.Select(k => k.Nummer + ":" + k.Name)) + "] Meldung '" + this.MeldungText + "'";
        }
    }
