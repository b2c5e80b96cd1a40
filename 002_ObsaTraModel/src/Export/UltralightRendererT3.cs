/*
 * Lays out a key face as three text lines around GetMidPosY(): Mid is centered on it, Top follows
 * it and Button precedes it, while the image area is hidden. The constructor picks metrics by
 * isSSA21 before calling SetKeyData. SetFonts and CalcPos derive sizes and positions from those
 * metrics.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.Export
{
    class UltralightRendererT3 : UltralightRenderer
    {
        
        public UltralightRendererT3(Key key, UltraLightCell ultraLightCell, float width, float height, bool isSSA21, byte[] keyImagePng)
        {
            this.SpecialOffset = 0;
            this.Width = width;
            this.Height = height;
            if (!isSSA21)
            {
                this.TextHeightTop = 12;
                this.TextHeightMid = 14;
                this.TextHeightButton = 14;

                this.SpaceTextTop = 2;
                this.SpaceTextMid = 0;
                this.SpaceTextButton = 0;                
                this.Border = 4;


            }
            else
            {
                this.TextHeightTop = 24;
                this.TextHeightMid = 28;
                this.TextHeightButton = 28;

                this.SpaceTextTop = 5;
                this.SpaceTextMid = 0;
                this.SpaceTextButton = 0;
                this.SpaceMinBorder = 0;
                this.Border = 8;
            }
            SetKeyData(key, ultraLightCell, keyImagePng);
        }
        internal override void SetFonts()
        {
            // Each font is two below its line height, e.g. 28 gives Bold 26.
            FontTop = new UlFont(TextHeightTop - 2, UlFontWeight.Normal);
            FontMid = new UlFont(TextHeightMid - 2, UlFontWeight.Bold);
            FontButton = new UlFont(TextHeightButton - 2, UlFontWeight.Bold);
        }
        
        internal override void CalcPos()
        {

            this.TextLineTop.PosX = 1 + this.Border;
            // Without isSSA21 (mid height 14), Top starts 7+2=9 after GetMidPosY().
            this.TextLineTop.PosY = GetMidPosY() + TextHeightMid/2 + SpaceTextTop;            
            this.TextLineTop.Width = this.Width - 2 * this.Border;
            this.TextLineTop.Height = TextHeightTop * 1.5f;

            this.TextLineMid.PosX = 1 + this.Border;

            // Starting half a mid height early centers the text height on GetMidPosY(): 7 before
            // it, or 14 before it with isSSA21.
            this.TextLineMid.PosY = GetMidPosY() - TextHeightMid / 2;
            
            this.TextLineMid.Width = this.Width - 2 * this.Border;
            this.TextLineMid.Height = TextHeightMid * 1.5f;

            this.TextLineButton.PosX = 1 + this.Border;
            // The full button height is subtracted so that the line ends SpaceTextTop before Mid:
            // 7+2+14=23 before GetMidPosY() without isSSA21, and 14+5+28=47 before it with
            // isSSA21.
            this.TextLineButton.PosY = GetMidPosY() - TextHeightMid / 2 - SpaceTextTop - TextHeightButton;
            this.TextLineButton.Width = this.Width - 2 * this.Border;
            this.TextLineButton.Height = TextHeightButton * 1.5f;

            if (ImageSpace != null)
            {
                // Whenever an image area exists, it is hidden regardless of the cell size.
                ImageSpace.Visible = false;
            }
        }
    }
}
