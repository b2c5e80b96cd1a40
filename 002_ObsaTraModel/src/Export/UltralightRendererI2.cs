/*
 * Lays out a key cell for this renderer variant. The constructor picks text heights, spacings and
 * borders for the normal or the SSA21 size, then passes the key data to SetKeyData. SetFonts
 * derives fonts from the text heights, and CalcPos places the button, middle and top text lines
 * and the image area in increasing PosY order.
 */
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.UltraLight;

namespace ObsaTra.Model.Export
   {
   //------------------------------------------------
   class UltralightRendererI2 : UltralightRenderer
   {
      //------------------------------------------------
      public UltralightRendererI2(Key key, UltraLightCell ultraLightCell, float width, float height, bool isSSA21, byte[] keyImagePng)
         {
         this.SpecialOffset = 0;

         this.Width = width;
         this.Height = height;

         // The top line has zero height in both sizes, so it adds no space in CalcPos.
         TextHeightTop = 0;
         if (!isSSA21)
            {
            TextHeightMid = 12;
            TextHeightButton = 15;
            SpaceTextTop = 2;
            SpaceTextMid = 1;
            SpaceTextButton = 5;
            SpaceMinBorder = 2;
            Border = 5;
            }
         else
            {
            // The SSA21 metrics are roughly double the normal ones, and the border is three times
            // as wide.
            TextHeightMid = 24;
            TextHeightButton = 30;
            SpaceTextTop = 5;
            SpaceTextMid = 1;
            SpaceTextButton = 10;
            SpaceMinBorder = 5;
            Border = 15;
            }

         // Runs after all metrics are assigned.
         SetKeyData(key, ultraLightCell, keyImagePng);
         }

      //------------------------------------------------
      internal override void SetFonts()
         {
         // Each font size is 2 below its line's text height; the button line uses bold.
         FontTop = new UlFont(TextHeightTop - 2, UlFontWeight.Normal);
         FontMid = new UlFont(TextHeightMid - 2, UlFontWeight.Normal);
         FontButton = new UlFont(TextHeightButton - 2, UlFontWeight.Bold);
         }

      //------------------------------------------------
      internal override void CalcPos()
         {
         // Normal-size trace: the button line sits at PosY 5 with height 22.5, the middle line at
         // 5+15+2 = 22, the hidden top line at 22+12+1 = 35, and the image at 35+0+2 = 37 with
         // height Height-37-4. Each line box is 1.5 times its text height, while the next line
         // starts only one text height plus spacing later.
         TextLineButton.PosX = 1 + Border;
         TextLineButton.PosY = SpaceTextButton;
         TextLineButton.Width = Width - (2 * Border);
         TextLineButton.Height = TextHeightButton * 1.5F;

         TextLineMid.PosX = 1 + Border;
         TextLineMid.PosY = TextLineButton.PosY + TextHeightButton + SpaceTextTop;
         TextLineMid.Width = Width - (2 * Border);
         TextLineMid.Height = TextHeightMid * 1.5F;

         TextLineTop.PosX = 1 + Border;
         TextLineTop.PosY = TextLineMid.PosY + TextHeightMid + SpaceTextMid;
         TextLineTop.Width = Width - (2 * Border);
         TextLineTop.Height = TextHeightTop * 1.5F;
         TextLineTop.Visible = false;

         if (ImageSpace != null)
            {
            ImageSpace.Visible = true;
            ImageSpace.PosX = 1;
            ImageSpace.PosY = TextLineTop.PosY + TextHeightTop + SpaceTextTop;
            ImageSpace.Height = Height - ImageSpace.PosY - (2 * SpaceMinBorder);
            ImageSpace.Width = Width - (2 * SpaceMinBorder);

            // Example: a cell height of 45 in normal size leaves 45-37-4 = 4 for the image, so it
            // is hidden.
            if (ImageSpace.Height < 5)
               {
               ImageSpace.Visible = false;
               }
            }
         }
      }
   }
