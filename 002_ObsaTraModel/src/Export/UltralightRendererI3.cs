/*
 * Lays out a key face as three text lines placed one after another in rising PosY, with an
 * optional image area after them. The constructor picks one of two metric sets by isSSA21 before
 * passing the key, cell and PNG to SetKeyData. SetFonts and CalcPos both derive their values from
 * those metrics.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.Export
{
    class UltralightRendererI3 : UltralightRenderer
    {       
        
        public UltralightRendererI3(Key key, UltraLightCell ultraLightCell, float width, float height, bool isSSA21, byte[] keyImagePng)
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
                this.SpaceTextMid = 1;
                this.SpaceTextButton = 10;
                this.SpaceMinBorder = 5;
                this.Border = 8;


            }
            SetKeyData(key, ultraLightCell, keyImagePng);
        }
        internal override void SetFonts()
        {
            // Each font is two smaller than its line height, e.g. 14 gives Bold 12.
            FontTop = new UlFont(TextHeightTop - 2, UlFontWeight.Normal);
            FontMid = new UlFont(TextHeightMid - 2, UlFontWeight.Bold);
            FontButton = new UlFont(TextHeightButton - 2, UlFontWeight.Bold);

        }
        internal override void CalcPos()
        {
            this.TextLineButton.PosX = 1 + this.Border;
            
            // Each line starts one text height plus a gap after the previous one: with isSSA21,
            // Button starts at 10, Mid at 10+28+5=43 and Top at 43+28+1=72.
            this.TextLineButton.PosY = this.SpaceTextButton;

            this.TextLineButton.Width = this.Width - 2 * this.Border;
            // Boxes are 1.5 times the text height, so each one reaches past the start of the next
            // line.
            this.TextLineButton.Height = TextHeightButton * 1.5f;

            this.TextLineMid.PosX = 1 + this.Border;
            this.TextLineMid.PosY = this.TextLineButton.PosY + this.TextHeightButton + SpaceTextTop;
            this.TextLineMid.Width = this.Width - 2 * this.Border;
            this.TextLineMid.Height = TextHeightMid * 1.5f;

            this.TextLineTop.PosX = 1 + this.Border;
            this.TextLineTop.PosY =this.TextLineMid.PosY + this.TextHeightMid + SpaceTextMid;
            this.TextLineTop.Width = this.Width - 2 * this.Border;
            this.TextLineTop.Height = TextHeightTop * 1.5f;

            if(ImageSpace != null)
            {
                ImageSpace.Visible = true;
                ImageSpace.PosX = 1;
                // Continuing the example, the image starts at 72+24+5=101 and gets Height minus
                // 101 minus 2*5.
                ImageSpace.PosY = this.TextLineTop.PosY + this.TextHeightTop + SpaceTextTop;
                ImageSpace.Height = this.Height - ImageSpace.PosY - 2 * SpaceMinBorder;
                ImageSpace.Width = this.Width - 2 * SpaceMinBorder;

                // Leftovers under 5, including negative ones from a short cell, hide the image.
                if (ImageSpace.Height < 5f)
                {
                    ImageSpace.Visible = false;
                }
            }


        }

    }
}
