/*
 * Lays out a key face as two text lines placed symmetrically around GetMidPosY(), with the middle
 * line and the image area hidden. TextHeightMid only sets the gap between the two lines. The
 * constructor picks metrics by isSSA21 and then calls SetKeyData; SetFonts and CalcPos derive
 * sizes and positions from those metrics.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.Export
{
    class UltralightRendererT2 : UltralightRenderer
    {

        public UltralightRendererT2(Key key, UltraLightCell ultraLightCell, float width, float height, bool isSSA21, byte[] keyImagePng)
        {
            this.SpecialOffset = 0;
            this.Width = width;
            this.Height = height;
            this.SpaceMinBorder = 0;
            if (!isSSA21)
            {
                this.TextHeightTop = 28;
                // The small mid height only narrows the gap between Top and Button; the matching
                // font size comes out as 3.
                this.TextHeightMid = 5;
                this.TextHeightButton = 24;

                this.SpaceTextTop = 2;
                this.SpaceTextMid = 0;
                this.SpaceTextButton = 0;
                
                this.Border = 4;
            }
            else
            {
                this.TextHeightTop = 24;
                this.TextHeightMid = 5;
                this.TextHeightButton = 28;

                this.SpaceTextTop = 5;
                this.SpaceTextMid = 0;
                this.SpaceTextButton = 0;
                
                this.Border = 8;
            }
            SetKeyData(key, ultraLightCell, keyImagePng);
        }

        
        internal override void SetFonts()
        {
            FontTop = new UlFont(TextHeightTop - 2, UlFontWeight.Normal);
            FontMid = new UlFont(TextHeightMid - 2, UlFontWeight.Bold);
            FontButton = new UlFont(TextHeightButton - 2, UlFontWeight.Bold);
        }

        internal override void CalcPos()
        {
                       

            this.TextLineTop.PosX = 1 + this.Border;
            // Top starts half of TextHeightMid plus SpaceTextTop after GetMidPosY(), and Button
            // ends the same distance before it, so the gap between them is twice that distance.
            this.TextLineTop.PosY = GetMidPosY() + TextHeightMid / 2 + SpaceTextTop;
            this.TextLineTop.Width = this.Width - 2 * this.Border;
            this.TextLineTop.Height = TextHeightTop * 1.5f;

            this.TextLineMid.Visible = false;

            this.TextLineButton.PosX = 1 + this.Border;
            // Subtracting TextHeightButton turns the end of the line into its start, e.g. with
            // isSSA21 it starts 28+5 plus half of TextHeightMid before GetMidPosY().
            this.TextLineButton.PosY = GetMidPosY() - TextHeightMid / 2 - SpaceTextTop - TextHeightButton;
            this.TextLineButton.Width = this.Width - 2 * this.Border;
            this.TextLineButton.Height = TextHeightButton * 1.5f;

            if (ImageSpace != null)
            {
                ImageSpace.Visible = false;
            }
        }
    }
}
