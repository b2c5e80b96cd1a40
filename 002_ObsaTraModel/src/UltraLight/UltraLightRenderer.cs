/*
 * Defines a font value made of size and weight, and an abstract base that lays out one key's
 * button inside a Width by Height area. The layout holds up to three text lines and an optional
 * image. SetKeyData runs the sequence: fonts, then texts taken from the key, then the image, then
 * positions. Derived renderers can override SetFonts, InitTextLines and CalcPos. Width and Height
 * have to be set before SetKeyData, because CalcPos reads them.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model.UltraLight
{
    public class UlFont
    {
        public float Size { get; set; }
        public UlFontWeight Weight { get; set; }

        public UlFont(float size, UlFontWeight weight)
        {
            this.Size = size;
            this.Weight = weight;
        }
    }

    abstract class UltralightRenderer
    {
        /// <summary>
        /// Diese Klasse wird als Kind-Klasse in allen UltralightRenderer-Projekten als Datastore-Objekt für 
        /// ultraleight-button-Objekte verwendet.
        /// Sie enthält die notwendigen Daten um die
        /// grafische Anzeige des Textes UND des Bildes bestimmen zu können.
        /// Jedes einzelne Renderer-Projekt muss ihre Nachkommen-Klasse mit diesen Properties herfüllen 
        /// und dem Rendering übergeben.
        /// 
        /// Die Koordinaten liegen im Achsen-Kreuz links-unten.
        /// </summary>
        public float Width { get; set; }
        public float Height { get; set; }
        public TextLine TextLineTop { get; set; }
        public TextLine TextLineMid { get; set; }
        public TextLine TextLineButton { get; set; }
        public ImageSpace ImageSpace { get; set; }
        public UlFont FontTop { get; set; }
        public UlFont FontMid { get; set; }
        public UlFont FontButton { get; set; }
        public float SpecialOffset { get; set; }
        public float TextHeightTop { get; set; }
        public float TextHeightMid { get; set; }
        public float TextHeightButton { get; set; }
        public float SpaceTextTop { get; set; }
        public float SpaceTextMid { get; set; }
        public float SpaceTextButton { get; set; }
        public float SpaceMinBorder { get; set; }
        public float Border { get; set; }

        internal UltralightRenderer()
        {
        }

        /// <summary>
        /// The order of steps matters. InitTextLines hands FontTop, FontMid and FontButton to each
        /// TextLine, so SetFonts must run first. CalcPos runs last because it positions the lines
        /// and the image created before it.
        /// </summary>
        internal void SetKeyData(Key key, UltraLightCell ultraLightCell, byte[] keyImagePng)
        {

            this.SetFonts();
            // Whether the key's module supports QT5 is passed on to the text lookup.
            bool supportsQT5 = UltraLightCtl.GetModul(key.ModuleNr).SupportsQT5();

            InitTextLines(Mux.MuxTaltanorButtonText.GetTaltanorButtonTexts(key, ultraLightCell, supportsQT5));
            LoadImage(keyImagePng);
            CalcPos();
        }

        /// <summary>
        /// Anstatt den Text auf TextLineTop.Text etc setzen, kann diese Funktion überschrieben werden und die TextLines werden irgendwo anders herausgesucht.
        /// </summary>
        /// <param name="texts"></param>
        public virtual void InitTextLines(string[] texts)
        {

            // Index 0 of texts is not used here. The array needs at least four entries, or an
            // IndexOutOfRangeException is thrown.
            TextLineTop = new TextLine(texts[1], this.FontTop);
            TextLineMid = new TextLine(texts[2], this.FontMid);
            TextLineButton = new TextLine(texts[3], this.FontButton);
        }

        internal void LoadImage(byte[] keyImagePng)
        {
            // With a null image, ImageSpace is left as it was, so an image set earlier stays in
            // place.
            if (keyImagePng != null)
            {
                this.ImageSpace = new ImageSpace(keyImagePng);
            }
        }

        /// <summary>
        /// Default-Font-Groesse 20 
        /// </summary>
        internal virtual void SetFonts()
        {
            this.FontTop = new UlFont(20, UlFontWeight.Normal);
            this.FontMid = new UlFont(20, UlFontWeight.Normal);
            this.FontButton = new UlFont(20, UlFontWeight.Normal);
        }

        internal virtual void CalcPos()
        {
            // The layout uses these fixed values. The font sizes and the TextHeight and SpaceText
            // properties do not enter the calculation.
            float fontHeightTop = 29;
            float fontHeightMid = 29;
            float fontHeightButton = 29;

            float offsetCenter2TextTop = 6;

            float offsetCenter2TextButton = 6;

            float spaceMinBorder = 6;

            if (this.ImageSpace != null)
            {
                // The image takes half the width and half the height and sits 6 units in from the
                // left and the top. The top is at Height because y grows upward from the
                // bottom-left origin. For example, Width 100 and Height 80 give a 50 by 40 image
                // at PosX 6 and PosY 80-6-40=34.
                this.ImageSpace.Width = Width / 100 * 50;
                this.ImageSpace.Height = Height / 100 * 50;

                this.ImageSpace.PosX = spaceMinBorder;
                this.ImageSpace.PosY = this.Height - spaceMinBorder - this.ImageSpace.Height;
            }

            if (this.TextLineTop != null)
            {
                // Each line starts at x 1 and spans the full Width.
                this.TextLineTop.PosX = 1;
                // The lines stack around the vertical centre. The top line starts above the middle
                // line's half height plus an offset of 6. With Height 80 this gives
                // 40+14.5+6=60.5.
                this.TextLineTop.PosY = this.GetMidPosY() + fontHeightMid / 2 + offsetCenter2TextTop;
                this.TextLineTop.Width = Width;
                // Each line box is 1.5 times the line height, which is 43.5 here.
                this.TextLineTop.Height = fontHeightTop * 1.5f;
            }

            if (this.TextLineMid != null)
            {
                this.TextLineMid.PosX = 1;
                // The middle line starts half a line height below the centre, so with Height 80 it
                // sits at 40-14.5=25.5.
                this.TextLineMid.PosY = this.GetMidPosY() - fontHeightMid / 2;
                this.TextLineMid.Width = Width;
                this.TextLineMid.Height = fontHeightMid * 1.5f;
            }

            if (this.TextLineButton != null)
            {
                this.TextLineButton.PosX = 1;
                // The bottom line sits one offset and one full line height below the middle line.
                // With Height 80 this gives 25.5-6-29=-9.5, which lies below the origin.
                this.TextLineButton.PosY = this.GetMidPosY() - fontHeightMid / 2 - offsetCenter2TextButton - fontHeightButton;
                this.TextLineButton.Width = Width;
                this.TextLineButton.Height = fontHeightButton * 1.5f;
            }
        }

        private float GetMidPosX()
        {
            return this.Width / 2;
        }
        internal float GetMidPosY()
        {
            return this.Height / 2;
        }
    }
}
