/*
 * Represents one row in a mix recipe list, which is a recipe step with up to two sequences, a
 * dedicated follow-up article or a separator. SetTexte fills the bindable text fields from
 * whichever of these is set and picks a layout from the sequence type. It also chooses a status
 * image from the step's message container. The init properties must be set before SetTexte is
 * called, because it reads them but never writes them.
 */
#pragma warning disable MVVMTK0034 // Direct field reference to [ObservableProperty] backing field

using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class RezeptZeile : ObservableObject
    {
        public MixRecipeStep Step { get; init; }

        public MixSequence Sequence1 { get; init; }

        public MixSequence Sequence2 { get; init; }

        public DedicatedArticle Folgekredit { get; init; }

        public bool IstTrenner { get; init; }

        public bool IstSchritt => Step != null;

        public bool IstFolgekredit => Folgekredit != null;

        [ObservableProperty]
        string _Text1;

        [ObservableProperty]
        string _Text2;

        [ObservableProperty]
        string _Text3;

        [ObservableProperty]
        string _Links2;

        [ObservableProperty]
        string _Rechts2;

        [ObservableProperty]
        string _StatusBild;

        [ObservableProperty]
        bool _Ausgewaehlt;

        public void SetTexte()
        {
            // A follow-up article row only sets Text2 and returns, so its other fields and its
            // status image keep whatever values they had before.
            if (Folgekredit != null)
            {
                Text2 = Folgekredit.DisplayMember;
                return;
            }

            // A row without a step, such as a separator, is left untouched.
            if (Step == null)
                return;

            // These fields are cleared first so that texts from an earlier call don't survive in
            // branches that assign only some of them.
            this.Text1 = null;
            this.Text2 = null;
            this.Text3 = null;
            this.Links2 = null;

            // Filler?
            if (this.Sequence1?.Type == MixSequenceTypeEnum.WITH_MAIN_PRODUCT)
            {
                this.Text1 = Ventil(this.Sequence1);
                this.Text2 = hue(this.Sequence1.StepAmountMl);
                this.Links2 = Zaehler(this.Sequence1);
                this.Text3 = Ausgabetexte.MixSequenceTypeEnum_WITH_MAIN_PRODUCT;
            }
            else
            {
                // The leading sequence picks the layout. If it is null or has a type not listed
                // here, only the step number and the status are set below.
                var s = this.Step.GetLeadingMixSequence();
                switch (s?.Type)
                {
                    case MixSequenceTypeEnum.MAIN_PRODUCT:
                        // With no admixture, the row shows the main product alone, with its valve,
                        // its counter and the summed amount.
                        if (this.Step.GetAdmixture().Count == 0)
                        {
                            this.Text1 = Ventil(this.Sequence1);
                            this.Links2 = Zaehler(this.Sequence1);
                            this.Text2 = hue(this.Step.GetMainProductSumAmount());
                            this.Text3 = Ausgabetexte.MixSequenceTypeEnum_MAIN_PRODUCT;
                            break;
                        }

                        // Without Sequence1, the amount and the ratio of Sequence2 move up into
                        // Text1, and the valve of Sequence2 goes into Text2.
                        if (this.Sequence1 == null)
                        {
                            this.Text1 = hue(this.Step.GetMainProductSumAmount()) + "     " + Verhaeltnis(this.Sequence2);
                            this.Text2 = Ventil(this.Sequence2);
                            break;
                        }

                        this.Text1 = Ventil(this.Sequence1);
                        this.Links2 = Zaehler(this.Sequence1);
                        this.Text2 = hue(this.Step.GetMainProductSumAmount()) + "     " + Verhaeltnis(this.Sequence2);
                        this.Text3 = Ventil(this.Sequence2);
                        break;

                    case MixSequenceTypeEnum.ADMIXTURE_LIMITED:
                        this.Text1 = Ventil(s) + " " + Verhaeltnis(s);
                        this.Text2 = hue(this.Step.GetMainProductSumAmount());
                        this.Text3 = Ausgabetexte.MixSequenceTypeEnum_ADMIXTURE_LIMITED;
                        break;

                    case MixSequenceTypeEnum.PAUSE:
                        // The pause is stored in milliseconds and shown in seconds, so 1500 gives
                        // 1.5 through decimal division, with the decimal separator taken from the
                        // current culture.
                        this.Text1 = ((decimal)s.PauseMs / 1000).ToString();
                        this.Text3 = Ausgabetexte.MixSequenceTypeEnum_PAUSE;
                        break;

                    case MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED:
                        this.Text1 = Ventil(s) + " " + Verhaeltnis(s);
                        this.Text2 = hue(this.Step.GetMainProductSumAmount());
                        this.Text3 = Ausgabetexte.MixSequenceTypeEnum_ADMIXTURE_NOT_LIMITED;
                        break;
                }
            }

            // This is the step label followed by the step number, for example the label text plus
            // " 3" for step 3.
            this.Rechts2 = Ausgabetexte.Schritt + " " + this.Step.StepNr.ToString();
            var taltanorContainer = this.Step.TaltanorMessageContainer;
            // An error takes precedence over a warning. The image stays null when neither is
            // present or when there is no container.
            this.StatusBild = null;
            if (taltanorContainer != null)
            {
                if (taltanorContainer.HasError())
                    this.StatusBild = "Error_On_16px";
                else if (taltanorContainer.HasWarning())
                    this.StatusBild = "Warning_On_16px";
            }
        }

        /// <summary>
        /// A missing sequence shows "?:1". Otherwise a ratio of 20 yields "20: 1", with a space
        /// after the colon.
        /// </summary>
        static string Verhaeltnis(MixSequence s)
        {
            if (s != null)
                return s.AdditionRatio.ToString() + ": 1";

            return "?:1";
        }

        static string Ventil(MixSequence s)
        {
            if (s != null)
                return s.DisplayMember;

            return "?";
        }

        /// <summary>
        /// This returns an empty string when no valve is laid out. A valve with no flow counter
        /// shows the text for active time control.
        /// </summary>
        static string Zaehler(MixSequence s)
        {
            if (s?.TapLayout?.Valve == null)
                return "";

            // ohne Zähler?
            if (s.TapLayout.FlowCounter == null)
                return Ausgabetexte.ZeitsteuerungAktiv;

            return s.TapLayout.FlowCounter.Name;
        }

        /// <summary>
        /// This prefixes the amount label and lets Util format the millilitres, using the ml or l
        /// unit suffix.
        /// </summary>
        static internal string hue(int ml)
        {
            return Ausgabetexte.Amount + " " + Util.MlToAmountString(ml, " ml", " l");
        }
    }
}
