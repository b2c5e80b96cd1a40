/*
 * Builds the visual description of a key button (texts, colours, article picture, padding, tooltip
 * and a set of small status icons) for the key list and the key editor. Erzeuge reads a key
 * together with an optional ultralight cell and page, takes colours from KeyColorCtl, formats
 * amount and price for the lower right corner, validates the key and adds icons as the
 * configuration switches allow. Editor, EditorNeu and Neuanlage return fixed-looking instances for
 * the editor preview, an empty editor button and the placeholder for creating a new key. Each icon
 * is a TastenSymbol whose PosX/PosY give its slot on the button.
 */
using Avalonia.Media.Imaging;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Tools;
using ObsaTra.Model.Validater;
using ObsaTra.DataManager;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
    /// <summary>
    /// In Erzeuge, row 0 holds the validation icon (column 0) and the key type icon (column 99),
    /// row 1 the follow-credit icon (column 99), and row 2 the feature icons. AuchWennKlein is set
    /// true only for error and warning icons.
    /// </summary>
    public record TastenSymbol(Avalonia.Media.Imaging.Bitmap Bild, int PosX, int PosY, string Tooltip, bool AuchWennKlein);

    public class TastenDarstellung
    {
        public Key? Key { get; init; }
        public bool IstNeuanlage { get; init; }
        public string Rendering { get; init; } = "S";
        public string LinksOben { get; init; }
        /// <summary>
        /// Four text lines. The null-cell path of Erzeuge, EditorNeu and Neuanlage each supply
        /// exactly four entries.
        /// </summary>
        public string[] Haupttext { get; init; } = { "","","","" };
        public string RechtsOben { get; init; }
        public string RechtsUnten { get; init; }
        public Color FarbeStart { get; init; }
        /// <summary>
        /// Erzeuge leaves this null when the end colour equals the start colour, so a single colour
        /// can be told apart from a two-colour range.
        /// </summary>
        public Color? FarbeEnde { get; init; }
        public Color FarbeText { get; init; }
        public Color FarbeHover { get; init; }
        public Bitmap? Bild { get; init; }
        public List<TastenSymbol> Symbole { get; init; } = new List<TastenSymbol>();
        public int Padding { get; init; }
        public string? Tooltip { get; init; }

        /// <summary>
        /// Copies alpha, red, green and blue one to one from the System.Drawing colour into an
        /// Avalonia colour.
        /// </summary>
        private static Color Wandeln(System.Drawing.Color c)
        {
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Builds the display for a real key: zelle supplies the rendering code and, if present,
        /// the button texts; seite supplies the padding; qt5Mode is passed on to the text builder.
        /// </summary>
        public static TastenDarstellung Erzeuge(Key key, UltraLightCell? zelle, UltraLightPage? seite, bool qt5Mode)
        {
            DataLoader Ctl = DataLoaderFactory.Instance.GetDataLoader();
            ObsaTraConfig cfg = ObsaTraConfig.Instance!;

            // The rendering code is taken from the cell only for valid key types or START. Any
            // other type, or a missing cell, gives "".
            string rendering = (MuxKey.GetValidKeyTypeEnums().Contains(key.Type) || key.Type == KeyTypeEnum.START ? zelle?.R ?? "" : "");

            int busId = key.GetBusId();
            // Bus id 0 marks a key on the module itself (not on a CAN node). Only such keys can get the ultralight
            // colour set, and only when the active module uses ultralight.
            bool istAmModul = busId == 0;
            bool useUserLight = istAmModul && DataLoaderFactory.Instance.GetActModule().UseUltralight();

            // The start, end and text colours come from the key's colour scheme, adjusted by
            // useUserLight. The hover colour is taken later from the same scheme id without that
            // flag.
            KeyColor kColor = new KeyColorCtl().GetColor(key.ColorScheme, useUserLight);
            Color cs = Wandeln(kColor.ColorStart);
            Color ce = Wandeln(kColor.ColorEnd);

            string rechtsUnten = "";

            // Amount and price are joined in that order. With a non-zero amount and price the text
            // is the amount string, a space, then the currency string. A price alone gives only
            // the currency string, and both zero leave the corner empty.
            if (key.Amount != 0)
                rechtsUnten = Util.MlToAmountString(key.Amount, " ml", " l") + " ";

            if (key.GetPrice() != 0)
                rechtsUnten += Util.CentToCurrencyString(key.GetPrice(), true);

            Bitmap? bild = null;

            // An ImageId of int.MaxValue is treated as "no picture", so no load is attempted and
            // Bild stays null.
            if(key.DrinkArticle != null && key.DrinkArticle.ImageId != int.MaxValue)
                bild = ArtikelBilder.Laden(Ctl.GetDrinkArticleCtl(), key.DrinkArticle);

            List<TastenSymbol> symbole = new List<TastenSymbol>();

            // Icons are only built for keys that are not empty.
            if (Ctl.GetKeyCtl().IsEmpty(key) == false && RenderingZeigtSymbole(rendering))
            {
                // This switch decides whether inactive features also show their "_Off" icon.
                // Active features show their "_On" icon regardless.
                bool unterIconZeigen = cfg.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_NOT_ACTIVE, true);

                TaltanorMessageContainer container = new TaltanorMessageContainer("");
                new KeyValidator().Validate(key, container);

                // Only one validation icon is added at slot (0,0). Error wins over warning,
                // warning over info. The Ok icon appears only when none of the three is present
                // and its own switch is on.
                if (container.HasError())
                {
                    symbole.Add(new TastenSymbol(TaltanorBilder.Hole("Error_On_32px")!, 0, 0, container.GetMessageErrorWarning(false, 5), true));
                }
                else if (container.HasWarning())
                {
                    symbole.Add(new TastenSymbol(TaltanorBilder.Hole("Warning_On_32px")!, 0, 0, container.GetMessageErrorWarning(false, 5), true));
                }
                else if (container.HasInfo())
                {
                    symbole.Add(new TastenSymbol(TaltanorBilder.Hole("Info_On_32px")!, 0, 0, container.GetMessageInfo(), false));
                }
                else
                {
                    if (cfg.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_CONF_VALID, true))
                    {
                        string texte = Ausgabetexte.Configuration + " " + Ausgabetexte.Ok;
                        symbole.Add(new TastenSymbol(TaltanorBilder.Hole("Ok_On_32px")!, 0, 0, texte, false));
                    }
                }

                if (cfg.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_KEY_TYPE, true))
                {
                    // When no icon name exists for the type/restriction pair, an error icon with
                    // an invalid-key-type tooltip takes the same slot.
                    string? resName = MuxKeyTypeIcon.GetIconName(key.Type, key.Restrictions, KeyTypeIconSize.Px32);
                    // The tooltip is the translated key type. For TAP keys the translated
                    // restriction is appended after a space.
                    string texte = Util.EnumTranslate(key.Type) + (key.Type == KeyTypeEnum.TAP ? $" {Util.EnumTranslate(key.Restrictions)}" : "");

                    if(resName == null)
                        symbole.Add(new TastenSymbol(TaltanorBilder.Hole("Error_On_32px")!, 99, 0, Ausgabetexte.InvalidThing.Replace("{0}", "Key Type"), false));
                    else
                        symbole.Add(new TastenSymbol(TaltanorBilder.Hole(resName)!, 99, 0, texte, false));
                }

                // With follow credits the "_On" icon needs only its switch. Without them the
                // "_Off" icon also needs unterIconZeigen.
                if (Ctl.GetDedicatedArticleCtl().HasFollowLoans(key))
                {
                    if (cfg.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_FOLLOW_LOANS, true))
                        symbole.Add(new TastenSymbol(TaltanorBilder.Hole("FollowCredit_On_32px")!, 99, 1, Ausgabetexte.Folgekredite + ": " + Ausgabetexte.Yes, false));
                }
                else
                {
                    if (unterIconZeigen && cfg.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_FOLLOW_LOANS, true))
                        symbole.Add(new TastenSymbol(TaltanorBilder.Hole("FollowCredit_Off_32px")!, 99, 1, Ausgabetexte.Folgekredite + ": " + Ausgabetexte.No, false));
                }


                // The row-2 feature icons use columns 0 to 2 for every non-empty key, column 3
                // only for TAP and TAPPOOL, and column 4 (start/stop behaviour) only for TAP.
                Unten(symbole, 0, ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_PERSONAL, key.StaffAllowed, unterIconZeigen, "Staff", Ausgabetexte.StaffAllowed + " :" + Ausgabetexte.Yes, Ausgabetexte.StaffAllowed + " :" + Ausgabetexte.No);
                Unten(symbole, 1, ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_BREAKFIRST, key.BreakfastAllowed, unterIconZeigen, "Breakfast", Ausgabetexte.BreakfastAllowed + ": " + Ausgabetexte.Yes, Ausgabetexte.BreakfastAllowed + ": " + Ausgabetexte.No);
                // Credit automode counts as active for both ACTIVE and IMMEDIATELY. Any other
                // value shows the inactive state.
                bool ccia = key.CreditAutomode == CreditAutomodeEnum.ACTIVE || key.CreditAutomode == CreditAutomodeEnum.IMMEDIATELY;
                Unten(symbole, 2, ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_KREDITAUTOSTART, ccia, unterIconZeigen, "Autostart", Ausgabetexte.CreditAutomode + " " + Ausgabetexte.CreditAutomodeEnum_ACTIVE, Ausgabetexte.CreditAutomode + " " + Ausgabetexte.Inactiv);

                // The continuous-portion icon applies only to tap pool and tap keys. It
                // counts as active when permanent debit is either active or allowed.
                if (key.Type == KeyTypeEnum.TAPPOOL || key.Type == KeyTypeEnum.TAP)
                    Unten(symbole, 3, ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_DAUERPORTION, key.PermanentDebitActive || key.PermanentDebitAllowed, unterIconZeigen, "ContinuousPortion", Ausgabetexte.DebitPermanent + " " + Ausgabetexte.Active, Ausgabetexte.DebitPermanent + " " + Ausgabetexte.Inactiv);


                if (key.Type == KeyTypeEnum.TAP && cfg.GetConfigValueBool(ObsaTraConfigEnum.KEY_LISTSHOW_PICTURE_START_STOP_VERHALTEN, true))
                {
                    // Relies on DBKey being set for tap keys that reach this point.
                    TapKey? tk = Ctl.GetTapKeyCtl().GetReservoir().GetSmartProduct(key.DBKey!, true);

                    string? resName;
                    // A missing tap key (tk null) or any other behaviour falls to the default
                    // case, and no icon is added.
                    switch (tk?.StartStopBehaviour)
                    {
                        case StartStopBehaviourEnum.START_INSTANTLY_STOP_PAUSE: resName = "StartPause_On_32px"; break;
                        case StartStopBehaviourEnum.START_INSTANDLY_STOP_ABORT: resName = "StartAbort_On_32px"; break;
                        case StartStopBehaviourEnum.INTERNAL: resName = "StartKeyInternal_On_32px"; break;
                        default: resName = null; break;
                    }

                    if (resName != null)
                        symbole.Add(new TastenSymbol(TaltanorBilder.Hole(resName)!, 4, 2, Ausgabetexte.StartStopBehaviour + " " + Util.EnumTranslate(tk!.StartStopBehaviour), false));

                }
            }

            // Texte
            string[] texts;
            // Without a cell only the key description is shown, placed in the second of the four
            // lines.
            if (zelle == null)
                texts = new string[] { "", key.Description, "", "" };
            else
                texts = MuxTaltanorButtonText.GetTaltanorButtonTexts(key, zelle, qt5Mode);

            return new TastenDarstellung
            {
                Key = key,
                Rendering = rendering,
                Haupttext = texts,
                LinksOben = key.DrinkArticle?.PluDescription,
                RechtsOben = $"#{key.SequenceNumber}",
                RechtsUnten = rechtsUnten,
                FarbeStart = cs,
                FarbeEnde = ce != cs ? ce : null,
                FarbeText = Wandeln(kColor.ColorText),
                FarbeHover = Wandeln(KeyColor.GetColorById(key.ColorScheme)),
                Bild = bild,
                Symbole = symbole,
                Padding = seite?.ButtonPadding ?? 0,
                Tooltip = key.DBKeyIsEmpty() ? null : $"{key.Description} {key.Id}",
            };
        }
        /// <summary>
        /// Adds one row-2 icon at column posX. It does nothing when the switch is off or no
        /// configuration instance exists (the null case yields false). The image name is the base
        /// name plus "_On_32px" or "_Off_32px". When the feature is inactive and nichtAktivZeigen
        /// is false, nothing is added.
        /// </summary>
        private static void Unten(List<TastenSymbol> liste, int posX, ObsaTraConfigEnum schalter, bool aktiv, bool nichtAktivZeigen, string bild, string tipAn, string tipAus)
        {
            if (!(ObsaTraConfig.Instance?.GetConfigValueBool(schalter, true) ?? false))
                return;

            if (aktiv)
                liste.Add(new TastenSymbol(TaltanorBilder.Hole(bild + "_On_32px")!, posX, 2, tipAn, false));
            else
                if (nichtAktivZeigen)
                    liste.Add(new TastenSymbol(TaltanorBilder.Hole(bild + "_Off_32px")!, posX, 2, tipAus, false));
        }
        private static bool RenderingZeigtSymbole(string rendering)
        {
            return true;
        }
        /// <summary>
        /// Preview for the editor: the passed key is changed in place, getting a demo article and
        /// the additional-text description, before its texts are built. Colours and the logo
        /// picture are fixed. The QT5 mode comes from the active module instead of a parameter.
        /// </summary>
        public static TastenDarstellung Editor(Key key, UltraLightCell? zelle, UltraLightPage? seite)
        {
            DrinkArticle? artikel = new DrinkArticle { ShortName1 = V2Texte.MK_DemoKurz1, ShortName2 = V2Texte.MK_DemoKurz2, Name = V2Texte.MK_DemoArtikelname };
            key.Description = Ausgabetexte.AdditionalText;
            key.SetDrinkArticle(artikel);

            bool qt5Mode = DataLoaderFactory.Instance.GetActModule().SupportsQT5();

            return new TastenDarstellung
            {
                Key = key,
                Rendering = zelle?.R ?? "",
                Haupttext = MuxTaltanorButtonText.GetTaltanorButtonTexts(key, zelle, qt5Mode),
                FarbeStart = Color.FromRgb(230, 236, 215),
                FarbeText = Colors.Black,
                FarbeHover = Color.FromRgb(177, 177, 177),
                Bild = TaltanorBilder.Hole("DalretiaLogoBlue"),
                Padding = seite?.ButtonPadding ?? 0,
            };
        }

        /// <summary>
        /// Empty editor button with no Key, the "S" rendering code and four blank text lines.
        /// </summary>
        public static TastenDarstellung EditorNeu()
        {
            return new TastenDarstellung
            {
                Rendering = "S",
                Haupttext = new string[]{ "", "", "", ""},
                FarbeStart = Color.FromRgb(227, 227, 227),
                FarbeText = Colors.Black,
                FarbeHover = Color.FromRgb(177, 177, 177),
            };
        }

        /// <summary>
        /// Placeholder button for creating a new key. IstNeuanlage is true, and the "new product
        /// key" text sits in the third line.
        /// </summary>
        public static TastenDarstellung Neuanlage(Key key)
        {
            return new TastenDarstellung
            {
                Key = key,
                IstNeuanlage = true,
                Haupttext = new string[] { "", "", Ausgabetexte.NewProductKey, "" },
                FarbeStart = Color.FromRgb(160, 160, 160),
                FarbeText = Colors.Black,
                FarbeHover = Color.FromRgb(227, 227, 227),
            };
        }

    }
}
