/*
 * Checks system images for presence and file size. The module-wide Validate first reports an error
 * for each mandatory system image type that has no image for the module. It then adds a warning
 * for every stored system image whose computed size exceeds the limit for its type. The
 * per-product overloads check a single image against its type's limit, or against a limit given in
 * kilobytes. With no image controller loaded, none of these paths adds a message.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using System;
using System.Drawing;

namespace ObsaTra.Model.Validater
{
    internal class SystemImageValidator : TaltanorValidator
    {

        internal override TaltanorMessageContainer Validate(short moduleNr)
        {
            var taltanorMessageContainer = new TaltanorMessageContainer(Name);
            SmartImageCtl smartImageCtl = GetDataLoader().GetSmartImageCtl();
            if (smartImageCtl == null)
                return taltanorMessageContainer;

            foreach (var img in SmartImageCtl.MANDATORY_SYSTEM_IMAGE_TYPES)
            {
                if (smartImageCtl.GetSystemImage(img, moduleNr) == null)
                    taltanorMessageContainer.Add(MessageType.ERROR, Ausgabetexte.MissingThing_i.Replace("{0}", SmartImage.GetTypeName(img)));
            }

            foreach (SmartImage img in smartImageCtl.GetSystemImages(moduleNr))
            {
                var maxImageSizeKb = SmartImageCtl.GetMaxImageSizeKb(img.Type);
                if (smartImageCtl.ExceedsMaxImageSize(img.Image, maxImageSizeKb))
                {
                    // The shown size is the SQLite file size divided by 1024. For example, 409600
                    // bytes shows as 400 kb next to the limit.
                    taltanorMessageContainer.Add(MessageType.WARNING, SmartImage.GetTypeName(img.Type) + ": " + (smartImageCtl.CalcSqliteImageFileSize(img.Image) / 1024).ToString() + " kb. " + Ausgabetexte.FileSizeToLage.Replace("{0}", maxImageSizeKb.ToString() + " kb"));
                }
            }
            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            if (smartProduct is SmartImage smartImage)
            {
                Validate(smartProduct, taltanorMessageContainer, SmartImageCtl.GetMaxImageSizeKb(smartImage.Type));
            }
            else
            {
                // Products that are not images still go to the three-argument overload with a
                // limit of 300 kb, where they are reported as the wrong type.
                Validate(smartProduct, taltanorMessageContainer, 300);
            }
        }

        internal void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer, int imageFileSizeKb)
        {
            var smartImageCtl = GetDataLoader().GetSmartImageCtl();
            // Without an image controller the method returns before the type check, so even a
            // wrong product type adds no message.
            if (smartImageCtl == null)
                return;
            if (!(smartProduct is SmartImage smartImage))
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", nameof(SmartImage)));
                return;
            }
            if (smartImageCtl.ExceedsMaxImageSize(smartImage.Image, imageFileSizeKb))
            {
                taltanorMessageContainer.Add(MessageType.WARNING, "Imagesize: " + (smartImageCtl.CalcSqliteImageFileSize(smartImage.Image) / 1024).ToString() + " kb. " + Ausgabetexte.FileSizeToLage.Replace("{0}", imageFileSizeKb.ToString() + " kb"));
            }
        }
    }
}
