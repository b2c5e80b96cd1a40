/*
 * Backs the detail panel for one selected line of a mix recipe. ShowDetails(RezeptZeile) stores
 * the line and refills every field while the fuellen counter is raised, so the generated
 * property-change hooks skip writing back during the fill. After that, user edits flow through the
 * On…Changed hooks into the selected step's sequences. Each hook then either refreshes the line
 * texts and header, redisplays the panel, or raises RebuildRequested when the table structure
 * changes. SetAssembly must run before any selected step line is shown or edited, because type
 * lists, resets and tap lookups read kca.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Range = ObsaTra.Model.Range;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    /// <summary>
    /// Детали выделенной строки рецептуры (MixSequence): тип, клапан, объём шага, промывка,
    /// мощность насоса, пауза, интервал вспенивания, пульсация, коэффициент примешивания,
    /// насос 2 и количество Folgekredit. Изменения сообщаются наружу через
    /// <see cref="RebuildRequested"/> и <see cref="MessageReported"/>.
    /// </summary>
    public partial class MixSequenceDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Taken once when the view model is constructed and reused for every tap-layout lookup and
        /// selector list below.
        /// </summary>
        private readonly TapLayoutCtl tapLayoutCtl = DataLoaderFactory.Instance.GetDataLoader().GetTapLayoutCtl();

        /// <summary>
        /// Each RangeValue wraps a system-parameter range looked up by name, parses text into Value
        /// and formats it back with ToString; every field handler goes text, then SetValue, then
        /// Value, then model.
        /// </summary>
        private readonly RangeValue stepAmount = new(SysParams.GetRange<Range>("StepAmount"));
        private readonly RangeValue rinseAmount = new(SysParams.GetRange<Range>("RinseAmount"));
        /// <summary>
        /// Both pump-power fields share one parameter range but keep separate instances, so editing
        /// one field never overwrites the other's parsed value.
        /// </summary>
        private readonly RangeValue pumpPower = new(SysParams.GetRange<Range>("PumpPowerPercent"), 0, int.MinValue);
        private readonly RangeValue pumpPower2 = new(SysParams.GetRange<Range>("PumpPowerPercent"), 0, int.MinValue);
        private readonly RangeValue foamInterval = new(SysParams.GetRange<Range>("FoamInterval"));
        private readonly RangeValue pulsingAmount = new(SysParams.GetRange<Range>("ValvePulsingAmount"));
        private readonly RangeValue pieces = new(SysParams.GetRange<Range>("PiecesDedicatedArticle"));
        private readonly DoubleRangeValue pause = new(SysParams.GetRange<DoubleRange>("Pause"));
        private readonly DoubleRangeValue additionRatio = new(SysParams.GetRange<DoubleRange>("AdditionRatio"));

        /// <summary>
        /// Null until SetAssembly is called; TypFuellen, the reset command and every tap lookup
        /// dereference it without a check.
        /// </summary>
        private KeyComponentsAssembly? kca;

        /// <summary>Выбранная строка рецептуры (шаг, разделитель или Folgekredit).</summary>
        private RezeptZeile? auswahl;

        /// <summary>&gt; 0 — идёт наполнение полей; обработчики свойств не применяют изменения.</summary>
        private int fuellen;

        /// <summary>Наполнение полей в процессе?</summary>
        private bool Fuellt => fuellen > 0;

        /// <summary>Поля шага доступны к правке (не при наполнении, выбранная строка — шаг)?</summary>
        private bool StepEditable => !Fuellt && auswahl != null && auswahl.IstSchritt;

        /// <summary>
        /// Raised after structural edits (type change, admixture removal) so the owner can rebuild
        /// the recipe table instead of this panel redisplaying itself.
        /// </summary>
        public event Action? RebuildRequested;
        /// <summary>
        /// Carries the message container from a type change or a missing-admixture error; the
        /// type-change handler raises it even when the container holds no error.
        /// </summary>
        public event Action<TaltanorMessageContainer>? MessageReported;
        /// <summary>Запрос внешней проверки рецептуры (см. <see cref="Verlassen"/>).</summary>
        public event Action? ValidateRequested;

        // ---------------------------------------------------------------
        // Надписи (resource-ключи)
        // ---------------------------------------------------------------

        public string LblMixSequenceType   => Ausgabetexte.Ausgabeart;
        public string LblValve             => Ausgabetexte.Valve;
        public string LblStepAmount        => Ausgabetexte.StepAmount;
        public string LblRinseAmount       => Ausgabetexte.RinseAmount;
        public string LblPumpPowerPercent  => Ausgabetexte.PumpCapacity;
        public string LblPause             => Ausgabetexte.Pause;
        public string LblSeconds           => Ausgabetexte.Seconds;
        public string ChkFoamText          => Ausgabetexte.FoamInterval;
        public string LblAdditionRatio     => Ausgabetexte.MixRatio;
        public string LblValvePulsingAmount => Ausgabetexte.PulsingAmount;
        /// <summary>
        /// The numbers in this text are fixed literals and are not read from the ValvePulsingAmount
        /// range loaded above.
        /// </summary>
        public string LblPulsingInfo       => "0, " + 30 + "-" + 500 + " " + Ausgabetexte.ml;
        public string LblPieces            => Ausgabetexte.CountFollowUp;
        public string ChkPump2Text         => Ausgabetexte.PumpPowerPercent;
        public string LblPercent           => Ausgabetexte.PercentMe;
        public string LblMl                => Ausgabetexte.ml;
        public string LblMsek              => Ausgabetexte.msek;
        public string LblAdditionInfo      => Ausgabetexte.MixSequenceAdd;

        // ---------------------------------------------------------------
        // Видимость
        // ---------------------------------------------------------------

        [ObservableProperty]
        private bool _kopfSichtbar;

        /// <summary>
        /// All Zeige… flags are written only by Sichtbar and the two later overrides in ShowDetails
        /// and ShowStepDetails; nothing else toggles them.
        /// </summary>
        [ObservableProperty]
        private bool _zeigeHauptprodukt;

        [ObservableProperty]
        private bool _zeigePause;

        [ObservableProperty]
        private bool _zeigeTyp;

        [ObservableProperty]
        private bool _zeigeSchrittmenge;

        [ObservableProperty]
        private bool _zeigePumpenleistung;

        [ObservableProperty]
        private bool _zeigePulsmenge;

        [ObservableProperty]
        private bool _zeigeBeimischung;

        [ObservableProperty]
        private bool _zeigeFolgekredit;

        [ObservableProperty]
        private bool _zeigePumpe2;

        // ---------------------------------------------------------------
        // Шапка: Kopf1..3 = Text1..3, KopfRechts = Rechts2.
        // ---------------------------------------------------------------

        [ObservableProperty]
        private string _kopf1;

        /// <summary>
        /// The header strings are copied from the line's Text1..3 and Rechts2 by KopfAuffrischen,
        /// so they go stale after a model edit unless TexteAuffrischen runs.
        /// </summary>
        [ObservableProperty]
        private string _kopf2;

        [ObservableProperty]
        private string _kopf3;

        [ObservableProperty]
        private string _kopfRechts;

        // ---------------------------------------------------------------
        // Тип и клапан дозировки выбранной строки.
        // ---------------------------------------------------------------

        [ObservableProperty]
        private SelectorItem _drpMixSequenceType;

        /// <summary>
        /// Setting either selector during a fill is ignored by its change hook; outside a fill, the
        /// hook writes the chosen tap layout or type into the model.
        /// </summary>
        [ObservableProperty]
        private SelectorItem _drpTapLayout;

        /// <summary>
        /// Lists are replaced rather than mutated, so each refill raises OnPropertyChanged by hand
        /// for bindings to pick up the new instance.
        /// </summary>
        public List<SelectorItem> TypItems { get; private set; } = [];
        public List<SelectorItem> VentilItems { get; private set; } = [];
        public List<SelectorItem> BeimischungItems { get; private set; } = [];

        /// <summary>Задать сборку компонентов ключа, к которой относится рецептура.</summary>
        public void SetAssembly(KeyComponentsAssembly k) => kca = k;

        // ---------------------------------------------------------------
        // Дозировка выбранной строки: Sequence1, иначе Sequence2.
        // ---------------------------------------------------------------

        private MixSequence? ButtonSequence => auswahl?.Sequence1 ?? auswahl?.Sequence2;

        /// <summary>Ведущая дозировка шага (или null).</summary>
        private MixSequence? Leading => auswahl?.Step?.GetLeadingMixSequence();

        /// <summary>Дозировка-примешивание строки (Sequence1 или Sequence2), иначе null.</summary>
        private MixSequence? Admixture
        {
            // Sequence1 is checked first, so when both sequences are admixtures, Sequence1 is the
            // one returned.
            get
            {
                // The pattern match also guards against a null line, returning null for a missing
                // or non-step selection.
                if (auswahl?.Sequence1 is { } s1 && MuxMixSequence.IsAdmixture(s1.Type)) return auswahl.Sequence1;
                if (auswahl?.Sequence2 is { } s2 && MuxMixSequence.IsAdmixture(s2.Type)) return auswahl.Sequence2;
                return null;
            }
        }

        /// <summary>Количество шага: для паузы -1, для вспенивания — StepAmountMl дозировки,
        /// иначе сумма главного продукта; без Sequence1 — StepAmountMl Sequence2.</summary>
        private int GetStepAmount()
        {
            // Pause returns -1 and WITH_MAIN_PRODUCT returns its own StepAmountMl; any other type shows the
            // step's main-product sum. A line without Sequence1 uses Sequence2's own amount.
            if (auswahl.Sequence1 != null)
                return auswahl.Sequence1.Type switch
                {
                    MixSequenceTypeEnum.PAUSE => -1,
                    MixSequenceTypeEnum.WITH_MAIN_PRODUCT => auswahl.Sequence1.StepAmountMl,
                    _ => auswahl.Step.GetMainProductSumAmount()
                };
            // Reached only when Sequence1 is null, so the line must carry a Sequence2 here.
            return auswahl.Sequence2.StepAmountMl;
        }

        /// <summary>
        /// Returns a message only from the step path; the caller shows its text under the field and
        /// clears it when null is returned.
        /// </summary>
        private TaltanorMessage? SetStepAmount(int amount)
        {
            if (auswahl.Sequence1 != null)
            {
                // Pause and WITH_MAIN_PRODUCT keep their amount on the sequence itself and produce no message;
                // other types go through the step, which may return a message shown under the
                // field.
                if (auswahl.Sequence1.Type is MixSequenceTypeEnum.PAUSE or MixSequenceTypeEnum.WITH_MAIN_PRODUCT)
                {
                    // Пауза/Вспенивание — собственный StepAmount дозировки.
                    auswahl.Sequence1.StepAmountMl = amount;
                    return null;
                }
                return auswahl.Step.SetMainProductStepAmount(amount);
            }
            else
            {
                auswahl.Sequence2.StepAmountMl = amount;
                return null;
            }
        }

        /// <summary>
        /// Показать детали выделенной строки рецептуры.
        /// </summary>
        public void ShowDetails(RezeptZeile zeile)
        {
            // Storing the line before the parameterless overload runs lets the command and change
            // handlers later call that overload to redisplay the same line.
            auswahl = zeile;
            ShowDetails();
        }

        /// <summary>Заново заполнить поля по текущей строке <see cref="auswahl"/>.</summary>
        private void ShowDetails()
        {
            // This is a counter rather than a flag, so a nested ShowDetails call, reached through
            // a handler during a fill, cannot end the guard early.
            fuellen++;
            try
            {
                LblTaltanorMessageText = "";
                // Separator lines and an empty selection hide every field and the header; the
                // finally block still lowers the counter on this early return.
                if (auswahl == null || auswahl.IstTrenner)
                {
                    // An empty MixSequenceDetailFields is used to switch every step field off in
                    // one call.
                    Sichtbar(new MixSequenceDetailFields());
                    KopfSichtbar = false;
                    return;
                }
                KopfSichtbar = true;
                KopfAuffrischen();
                // A follow-up credit line shows only the pieces field; Sichtbar resets
                // ZeigeFolgekredit, so it must be set to true after that call.
                if (auswahl.IstFolgekredit)
                {
                    // This call clears all step fields before the pieces field is switched on.
                    Sichtbar(new MixSequenceDetailFields());
                    ZeigeFolgekredit = true;
                    pieces.SetValue(auswahl.Folgekredit.Pieces);
                    NmPiecesDedicatedArticle = pieces.ToString();
                    return;
                }
                ShowStepDetails();
            }
            finally { fuellen--; }
        }

        /// <summary>
        /// Null-conditional reads let this run safely when no line is selected; the header then
        /// simply empties.
        /// </summary>
        private void KopfAuffrischen()
        {
            Kopf1 = auswahl?.Text1;
            Kopf2 = auswahl?.Text2;
            Kopf3 = auswahl?.Text3;
            KopfRechts = auswahl?.Rechts2;
        }

        /// <summary>
        /// Requires a step line: auswahl.Step and at least one of the two sequences must be
        /// non-null, otherwise ButtonSequence.Type throws.
        /// </summary>
        private void ShowStepDetails()
        {
            var step = auswahl.Step;
            var admixture = Admixture;
            // An additional tap layout counts only when the admixture has a valve and its tap
            // layout is a manual addition.
            var hasAdditionalTapLayout = admixture?.TapLayout?.Valve != null && admixture.TapLayout.Type == TapLayoutTypeEnum.MIX_ADDITION_MANUAL;
            // Field visibility depends on the shown sequence's type and valve, whether Sequence1
            // exists, whether the step has an extra sequence, the admixture valve type and the
            // manual-addition tap layout.
            Sichtbar(MuxMixSequence.GetDetailFields(
                ButtonSequence.Type, auswahl.Sequence1 != null, ButtonSequence.GetValve()?.Type,
                step.HasAdditionalSequence(), admixture?.GetValve()?.Type, hasAdditionalTapLayout));

            // For a pause this shows -1 as returned by GetStepAmount; how the range formats it
            // depends on RangeValue.
            stepAmount.SetValue(GetStepAmount());
            NmStepAmount = stepAmount.ToString();

            // Without a leading sequence, the rinse and foam fields below are not touched and keep
            // the text from the previously shown line.
            var leading = Leading;
            if (leading != null)
            {
                rinseAmount.SetValue(leading.RinseAmountMl);
                NmRinseAmount = rinseAmount.ToString();
            }

            // int.MinValue stands for no pump power in this file; it is passed when there is no
            // leading sequence.
            pumpPower.SetValue(leading?.GetEffectivePumpPowerPercent() ?? int.MinValue);
            NmPumpPowerPercent = pumpPower.ToString();

            pause.SetValue(leading?.GetPauseSeconds() ?? 0);
            NmPause = pause.ToString();

            // The foam check box is derived from the stored interval: 0 means unchecked and
            // anything else means checked.
            if (leading != null)
            {
                foamInterval.SetValue(leading.FoamIntervalMs);
                NmFoamInterval = foamInterval.ToString();
                ChkbxFoamInterval = leading.FoamIntervalMs != 0;
            }

            if (admixture != null)
            {
                additionRatio.SetValue(admixture.AdditionRatio);
                NmAdditionRatio = additionRatio.ToString();
                pulsingAmount.SetValue(admixture.ValvePulsingAmountMl);
                NmValvePulsingAmount = pulsingAmount.ToString();

                // Only taps of the admixture's own module with a valve, whose tap type is allowed
                // for this admixture type, are offered.
                BeimischungItems = tapLayoutCtl.GetReservoir().GetSmartProducts(admixture.ModuleNr)
                    .Where(t => t.Valve != null && MuxMixSequence.IsAdmixtureTapLayoutSelectable(admixture.Type, t.Type))
                    .Select(t => new SelectorItem(t.Valve.DisplayMember, t.Id)).ToList();
                OnPropertyChanged(nameof(BeimischungItems));
                // int.MinValue is used when the admixture has no tap layout, so no item is found
                // and the selector shows null.
                DrpTapAddonRatio = BeimischungItems.FirstOrDefault(s => s.Id == (admixture.TapLayout?.Id ?? int.MinValue));
            }

            // Set after Sichtbar, which always clears it; pump 2 appears only when the admixture's
            // valve is a pump.
            ZeigePumpe2 = admixture?.GetValve()?.Type == ValveTypeEnum.PUMP;
            if (ZeigePumpe2)
            {
                // The check box is ticked when the admixture stores its own pump power;
                // int.MinValue in PumpPowerPercent leaves it unticked.
                var useMachinePumpPower = admixture!.PumpPowerPercent != int.MinValue;
                pumpPower2.SetValue(admixture.GetEffectivePumpPowerPercent());
                NmPumpPowerPercent2 = admixture.GetEffectivePumpPowerPercent().ToString();
                ChkPumpPowerPercent2 = useMachinePumpPower;
            }

            // This is the same sequence as ButtonSequence, Sequence1 first and Sequence2
            // otherwise.
            var seq = auswahl.Sequence1 ?? auswahl.Sequence2;
            VentilFuellen(seq);
            TypFuellen(seq, step, auswahl.Sequence1 != null && auswahl.Sequence2 != null);
        }

        /// <summary>
        /// hasAdmixture is true only when the line has both sequences, as passed from
        /// ShowStepDetails.
        /// </summary>
        private void TypFuellen(MixSequence seq, MixRecipeStep step, bool hasAdmixture)
        {
            // A step with no predecessor in the recipe gets its own restriction in the selectable
            // types.
            var hasPrevStep = kca.MixRecipe.GetPrevStep(step) != null;
            // The item Id is the enum's integer value, which lets the change hook cast it back to
            // MixSequenceTypeEnum.
            TypItems = MuxMixSequence.GetSelectableTypes(seq.Type, seq.TapLayout != null, hasAdmixture, hasPrevStep)
                .Select(t => new SelectorItem(t.EnumTranslate(), (int)t)).ToList();
            OnPropertyChanged(nameof(TypItems));
            DrpMixSequenceType = TypItems.FirstOrDefault(s => s.Id == (int)seq.Type);
        }

        /// <summary>
        /// Lists taps of the sequence's module that have a valve and are selectable for its type;
        /// the current tap is flagged so the filter can keep it.
        /// </summary>
        private void VentilFuellen(MixSequence seq)
        {
            VentilItems = tapLayoutCtl.GetReservoir().GetSmartProducts(seq.ModuleNr)
                .Where(t => t.Valve != null && MuxMixSequence.IsTapLayoutSelectable(seq.Type, t.Type, seq.TapLayout != null && t.Id == seq.TapLayout.Id))
                .Select(t => new SelectorItem(t.Valve.DisplayMember, t.Id)).ToList();
            OnPropertyChanged(nameof(VentilItems));
            // As with the admixture selector, a sequence without a tap layout leaves the selector
            // at null.
            DrpTapLayout = VentilItems.FirstOrDefault(s => s.Id == (seq.TapLayout?.Id ?? int.MinValue));
        }

        /// <summary>
        /// Always clears ZeigeFolgekredit and ZeigePumpe2, so callers that need those flags set
        /// them after this call.
        /// </summary>
        private void Sichtbar(MixSequenceDetailFields f)
        {
            ZeigeHauptprodukt = f.ShowMainProductFields;
            ZeigePause = f.ShowPause;
            ZeigeTyp = f.ShowType;
            ZeigeSchrittmenge = f.ShowStepAmount;
            ZeigePumpenleistung = f.ShowPumpPower;
            ZeigePulsmenge = f.ShowPulsingAmount;
            ZeigeBeimischung = f.ShowAddition;
            ZeigeFolgekredit = false;
            ZeigePumpe2 = false;
        }

        /// <summary>Обновить тексты выбранной строки и шапку.</summary>
        private void TexteAuffrischen()
        {
            // SetTexte rebuilds the line's texts from the model; the header is copied again
            // afterwards so both stay in step.
            auswahl?.SetTexte();
            KopfAuffrischen();
        }

        // ---------------------------------------------------------------
        // Команды (Wiederherstellen / Löschen / Ventil bearbeiten)
        // ---------------------------------------------------------------

        /// <summary>
        /// Кнопка «Восстановить» у поля количества шага: сначала 0, затем остаток прогноза.
        /// </summary>
        [RelayCommand]
        private void SchrittmengeZuruecksetzen()
        {
            // StepEditable also blocks the command during a fill and on separator or follow-up
            // credit lines.
            if (!StepEditable) return;
            // The step is zeroed before GetRemainingForecastAmount is called, so that call sees
            // this step with an amount of 0.
            auswahl.Step.SetStepAmount(0);
            // The remaining forecast amount becomes the step amount, passing through the step's
            // own setter and not the stepAmount range.
            auswahl.Step.SetStepAmount(kca.GetRemainingForecastAmount());
            TexteAuffrischen();
            ShowDetails();
        }

        /// <summary>
        /// Кнопка «Восстановить» у поля мощности насоса: значение по умолчанию ведущей дозировки.
        /// </summary>
        [RelayCommand]
        private void PumpenleistungZuruecksetzen()
        {
            if (!StepEditable) return;
            // With no leading sequence the range gets int.MinValue and nothing is written;
            // otherwise the default passes through the range before storing.
            pumpPower.SetValue(Leading?.GetDefaultPumpPowerPercent() ?? int.MinValue);
            if (Leading != null) Leading.PumpPowerPercent = pumpPower.Value;
            TexteAuffrischen();
            ShowDetails();
        }

        /// <summary>
        /// Кнопка «Удалить» примешивания: убирает Sequence2 из шага, обнуляет промывку
        /// ведущей дозировки и запрашивает перестройку таблицы.
        /// </summary>
        [RelayCommand]
        private void BeimischungLoeschen()
        {
            // Only lines with a second sequence can drop it; Sequence1 is never removed here.
            if (!StepEditable || auswahl.Sequence2 == null) return;
            auswahl.Step.Remove(auswahl.Sequence2);
            if (Leading != null) Leading.RinseAmountMl = 0;
            // The panel is not redisplayed here; the owner is expected to rebuild the table after
            // this event.
            RebuildRequested?.Invoke();
        }

        /// <summary>
        /// Both edit commands share one body and differ only in which selected tap they pass.
        /// </summary>
        [RelayCommand]
        private Task VentilBearbeitenAsync() => VentilBearbeitenAsync(DrpTapLayout);

        [RelayCommand]
        private Task BeimischungVentilBearbeitenAsync() => VentilBearbeitenAsync(DrpTapAddonRatio);

        private async Task VentilBearbeitenAsync(SelectorItem? item)
        {
            // Taps are looked up in the assembly's active module by the selector Id; a null item
            // or a tap without a valve ends the command silently.
            var tap = item == null ? null : tapLayoutCtl.GetReservoir().GetSmartProduct(new DBKey(kca.ActModuleNr, item.Id), true);
            if (tap?.Valve == null) return;

            var ok = await TaltanorPopupFenster.ZeigeAsync(new UcValvesViewModel(tap.Valve, false), Ausgabetexte.Valve);
            // StepEditable is checked again after the await, since the selection or fill state may
            // have changed while the popup was open.
            if (ok && StepEditable)
            {
                TexteAuffrischen();
                ShowDetails();
            }
        }

        // ---------------------------------------------------------------
        // Поля ввода
        // ---------------------------------------------------------------

        [ObservableProperty]
        private string _nmStepAmount;

        [ObservableProperty]
        private string _nmRinseAmount;

        [ObservableProperty]
        private string _nmPumpPowerPercent;

        [ObservableProperty]
        private string _nmPause;

        [ObservableProperty]
        private bool _chkbxFoamInterval;

        [ObservableProperty]
        private string _nmFoamInterval;

        [ObservableProperty]
        private SelectorItem _drpTapAddonRatio;

        [ObservableProperty]
        private string _nmAdditionRatio;

        [ObservableProperty]
        private string _nmValvePulsingAmount;

        [ObservableProperty]
        private string _nmPiecesDedicatedArticle;

        [ObservableProperty]
        private bool _chkPumpPowerPercent2;

        [ObservableProperty]
        private string _nmPumpPowerPercent2;

        /// <summary>
        /// Shows the message returned by SetStepAmount under the field; each ShowDetails clears it.
        /// </summary>
        [ObservableProperty]
        private string _lblTaltanorMessageText;

        // ---------------------------------------------------------------
        // Обработчики изменений полей: применяются только при StepEditable,
        // затем обновляются тексты либо запрашивается перестройка таблицы.
        // ---------------------------------------------------------------

        partial void OnDrpMixSequenceTypeChanged(SelectorItem value)
        {
            // A new type can change which sequences the step has, so success triggers a full
            // rebuild instead of a local redisplay.
            if (!StepEditable || value == null || ButtonSequence == null) return;
            var errors = new TaltanorMessageContainer("Product Key");
            // errors is passed by ref, so ChangeType may add to it or replace the container that
            // is reported next.
            kca.MixRecipe.ChangeType(ButtonSequence, (MixSequenceTypeEnum)value.Id, ref errors);
            MessageReported?.Invoke(errors);
            // On error the panel is redisplayed from the model, so the dropdown shows the type the
            // sequence actually holds.
            if (errors.HasError()) { ShowDetails(); return; }
            RebuildRequested?.Invoke();
        }

        partial void OnDrpTapLayoutChanged(SelectorItem value)
        {
            // The chosen tap is applied to the step's leading sequence, and the panel is
            // redisplayed because visibility depends on the valve type.
            if (!StepEditable || value == null || Leading == null) return;
            Leading.SetTapLayout(tapLayoutCtl.GetReservoir().GetSmartProduct(new DBKey(kca.ActModuleNr, value.Id), true));
            TexteAuffrischen();
            ShowDetails();
        }

        partial void OnNmStepAmountChanged(string value)
        {
            if (!StepEditable) return;
            // Text goes through the range first, and the model receives the parsed Value; the
            // field itself is not reformatted here.
            stepAmount.SetValue(value);
            var msg = SetStepAmount(stepAmount.Value);
            // A null message clears the label, so an old warning disappears once a valid amount is
            // entered.
            LblTaltanorMessageText = msg?.MessageText ?? string.Empty;
            TexteAuffrischen();
        }

        partial void OnNmRinseAmountChanged(string value)
        {
            if (!StepEditable || Leading == null) return;
            rinseAmount.SetValue(value);
            Leading.RinseAmountMl = rinseAmount.Value;
            TexteAuffrischen();
        }

        partial void OnNmPumpPowerPercentChanged(string value)
        {
            if (!StepEditable || Leading == null) return;
            pumpPower.SetValue(value);
            Leading.PumpPowerPercent = pumpPower.Value;
            TexteAuffrischen();
        }

        partial void OnNmPauseChanged(string value)
        {
            // The pause field writes only to a leading sequence of type PAUSE; edits are ignored
            // for other types.
            if (!StepEditable || Leading?.Type != MixSequenceTypeEnum.PAUSE) return;
            pause.SetValue(value);
            Leading.SetPauseSeconds(pause.Value);
            TexteAuffrischen();
        }

        partial void OnChkbxFoamIntervalChanged(bool value)
        {
            // Only the fill guard is checked here; the interval text set below triggers
            // OnNmFoamIntervalChanged, which applies it when the step is editable. Ticking with
            // "0" writes "300", which then reaches Leading.FoamIntervalMs through foamInterval.
            if (Fuellt) return;
            if (value)
            {
                // An interval other than "0" is kept when ticking; unticking always writes "0".
                if (NmFoamInterval == "0") NmFoamInterval = "300";
            }
            else
            {
                NmFoamInterval = "0";
            }
        }

        partial void OnNmFoamIntervalChanged(string value)
        {
            if (!StepEditable || Leading == null) return;
            foamInterval.SetValue(value);
            Leading.FoamIntervalMs = foamInterval.Value;
            TexteAuffrischen();
        }

        partial void OnDrpTapAddonRatioChanged(SelectorItem value)
        {
            // The addition tap is set on Sequence2 only, even though the Admixture property can
            // also return Sequence1.
            if (!StepEditable || value == null) return;
            var boost = auswahl.Sequence2;
            // When Sequence2 is missing, boost?.Type is null and only the message text is appended
            // to the recipe message container.
            if (boost == null || !MuxMixSequence.IsAdmixture(boost.Type))
            {
                var err = kca.GetRecipieMessage();
                err.Add(new TaltanorMessage(MessageType.ERROR, V2Texte.MK_AddonErwartet + boost?.Type));
                MessageReported?.Invoke(err);
                return;
            }
            // Redisplays so the visible fields follow the new tap's valve type, for example
            // showing pump 2.
            boost.SetTapLayout(tapLayoutCtl.GetReservoir().GetSmartProduct(new DBKey(kca.ActModuleNr, value.Id), true));
            TexteAuffrischen();
            ShowDetails();
        }

        partial void OnNmAdditionRatioChanged(string value)
        {
            if (!StepEditable) return;
            // Both sequences get the ratio except main-product sequences; when the step accepts a ratio,
            // the main-product sum is recomputed.
            foreach (var seq in new[] { auswahl.Sequence1, auswahl.Sequence2 })
            {
                // Main-product sequences never receive a ratio; a null sequence is skipped.
                if (seq == null || seq.Type == MixSequenceTypeEnum.MAIN_PRODUCT) continue;
                // The text is parsed again for each sequence, giving both the same Value.
                additionRatio.SetValue(value);
                // The main-product sum is recomputed only when the step accepts the ratio for that
                // sequence, so it can run twice or not at all.
                if (auswahl.Step.SetAdditionRatio(seq, additionRatio.Value))
                {
                    auswahl.Step.SetMainProductSumAmount();
                }
            }
            TexteAuffrischen();
        }

        partial void OnNmValvePulsingAmountChanged(string value)
        {
            if (!StepEditable) return;
            pulsingAmount.SetValue(value);
            auswahl.Step.SetPulsingAmount(pulsingAmount.Value);
            TexteAuffrischen();
        }

        partial void OnNmPiecesDedicatedArticleChanged(string value)
        {
            // Follow-up credit lines are not steps, so StepEditable is not used; only the fill
            // guard and a present Folgekredit are checked.
            if (Fuellt || auswahl?.Folgekredit == null) return;
            pieces.SetValue(value);
            auswahl.Folgekredit.Pieces = pieces.Value;
        }

        partial void OnChkPumpPowerPercent2Changed(bool value)
        {
            // Only unticking has an effect: it writes int.MinValue through the range to the step;
            // ticking writes nothing until a value is typed.
            if (!StepEditable || value) return;
            pumpPower2.SetValue(int.MinValue);
            auswahl.Step.SetPumpPowerPercent(pumpPower2.Value);
            TexteAuffrischen();
        }

        /// <summary>
        /// The typed value goes to the step's SetPumpPowerPercent and not to an admixture sequence
        /// directly.
        /// </summary>
        partial void OnNmPumpPowerPercent2Changed(string value)
        {
            if (!StepEditable) return;
            pumpPower2.SetValue(value);
            auswahl.Step.SetPumpPowerPercent(pumpPower2.Value);
            TexteAuffrischen();
        }

        // ---------------------------------------------------------------
        // Выход из секции
        // ---------------------------------------------------------------

        /// <summary>
        /// Запрашивает у родителя проверку рецептуры через <see cref="ValidateRequested"/>.
        /// </summary>
        public void Verlassen()
        {
            // Only the event is raised; validation is left to whatever handler the owner attached.
            ValidateRequested?.Invoke();
        }
    }
}
