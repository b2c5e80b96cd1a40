/*
 * Lays out a key face with two visible text lines and an image area; the top line gets height 0
 * and empty text, and is hidden. The constructor sets one of two metric sets by isSSA21, together
 * with a SpecialOffset, then calls SetKeyData. InitTextLines builds the lines from the text array
 * and SetFonts sizes the fonts from the heights. CalcPos places Button, Mid, the hidden Top and
 * the image in rising PosY.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.Export
{
    class UltralightRendererIH : UltralightRenderer
    {




        public UltralightRendererIH(Key key, UltraLightCell ultraLightCell, float width, float height, bool isSSA21, byte[] keyImagePng)
        {
            this.Width = width;
            this.Height = height;


            // A zero height makes the top line take no vertical space in CalcPos and yields a font
            // size of -2 in SetFonts.
            this.TextHeightTop = 0;
            if (!isSSA21)
            {
                
                
                this.TextHeightMid = 12;
                this.TextHeightButton = 14;
                this.SpaceTextTop =  6;
                this.SpaceTextMid = 1;
                this.SpaceTextButton = 1;
                this.SpaceMinBorder = 2;

                this.Border = 8;
                this.SpecialOffset = 20;
            }
            else
            {
                
                this.TextHeightMid = 26;
                this.TextHeightButton = 28;

                this.SpaceTextTop = 12;
                this.SpaceTextMid = 1;
                this.SpaceTextButton = 2;
                this.SpaceMinBorder = 5;
                
                this.Border = 8;
                this.SpecialOffset = 40;
            }

            SetKeyData(key, ultraLightCell, keyImagePng);
        }        
        public override void InitTextLines(string[] texts)
        {
            // Reads FontTop, FontMid and FontButton, so the lines only get real fonts after
            // SetFonts has run. texts needs at least four entries; texts[0] is unused, and Button
            // joins entries 1 and 2 with a space.
            TextLineTop = new TextLine("", FontTop);
            TextLineMid = new TextLine(texts[3], FontMid);
            TextLineButton = new TextLine(texts[1] + " " + texts[2], FontButton);

            
        }

        internal override void SetFonts()
        {
            FontTop = new UlFont(TextHeightTop - 2, UlFontWeight.Normal);
            FontMid = new UlFont(TextHeightMid - 2, UlFontWeight.Bold);
            // The button font is six below its line height rather than two, e.g. 14 gives Bold 8.
            FontButton = new UlFont(TextHeightButton - 6, UlFontWeight.Bold);
        }

        internal override void CalcPos()
        {
            this.TextLineButton.PosX = 1 + this.Border;
            this.TextLineButton.PosY = this.SpaceTextButton;
            
            this.TextLineButton.Width = this.Width - 2 * this.Border;
            this.TextLineButton.Height = TextHeightButton * 1.5f;

            this.TextLineMid.PosX = 1 + this.Border;
            // Without isSSA21, Button starts at 1, Mid at 1+14+6=21 and Top at 21+12+1=34.
            this.TextLineMid.PosY = this.TextLineButton.PosY + this.TextHeightButton + SpaceTextTop;
            this.TextLineMid.Width = this.Width - 2 * this.Border;
            this.TextLineMid.Height = TextHeightMid * 1.5f;

            this.TextLineTop.PosX = 1 + this.Border;
            this.TextLineTop.PosY =this.TextLineMid.PosY + this.TextHeightMid + SpaceTextMid;
            this.TextLineTop.Width = this.Width - 2 * this.Border;
            this.TextLineTop.Height = TextHeightTop * 1.5f;
            this.TextLineTop.Visible = false;

            if (ImageSpace != null)
            {
                ImageSpace.Visible = true;
                ImageSpace.PosX = 1;
                // TextHeightTop is 0, so the image follows Top by SpaceTextTop alone: 34+6=40,
                // which leaves Height minus 40 minus 2*2.
                ImageSpace.PosY = this.TextLineTop.PosY + this.TextHeightTop + SpaceTextTop;
                ImageSpace.Height = this.Height - ImageSpace.PosY - 2 * SpaceMinBorder;
                ImageSpace.Width = this.Width - 2 * SpaceMinBorder;

                if (ImageSpace.Height < 5f)
                {
                    ImageSpace.Visible = false;
                }
            }
        }
    }
}
