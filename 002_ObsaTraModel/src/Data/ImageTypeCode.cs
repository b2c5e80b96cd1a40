/*
 * Packs an image type and an owning module number into the single integer stored for an image, and
 * splits that integer back into its two parts.
 */
using System;

namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Kodierung von Images.type in SQLite (INTEGER):
    ///
    ///   type = ImageType * TYPE_FACTOR + ModuleNr
    ///
    /// ModuleNr in 1..999 für module-spezifische Bilder. ModuleNr = 0 für geteilte
    /// Bilder; dort bleibt type unverändert.
    /// </summary>
    internal static class ImageTypeCode
    {
        internal const int TYPE_FACTOR = 1000;
        internal const short SHARED = 0;

        internal static int Encode(ImageType type, short ownerModuleNr)
        {
            // The module number must stay below TYPE_FACTOR so that the remainder in
            // DecodeModuleNr can recover it; 1000 or any negative number throws.
            if (ownerModuleNr < 0 || ownerModuleNr >= TYPE_FACTOR)
            {
                throw new ArgumentOutOfRangeException(nameof(ownerModuleNr), ownerModuleNr, $"Modulnummer für Images.type muss in 0..{TYPE_FACTOR-1} liegen.");
            }
            // Product images can only be shared, so PRODUCT_IMAGE with any nonzero module number
            // throws.
            if (type == ImageType.PRODUCT_IMAGE && ownerModuleNr != SHARED)
            {
                throw new ArgumentException("Produktbilder haben keine Modulnummer.", nameof(ownerModuleNr));
            }
            if (ownerModuleNr == SHARED)
            {
                return (int)type; // Type bleibt unverändert (kompatibel mit Altdaten)
            }
            // Example: type value 3 with module 12 gives 3 × 1000 + 12 = 3012.
            return (int)type * TYPE_FACTOR + ownerModuleNr;
        }

        internal static ImageType DecodeType(int dbType)
        {
            // Values of 1000 or more are module-specific: 3012 / 1000 gives type 3. Values below
            // 1000 are shared and are the type itself.
            if (dbType >= TYPE_FACTOR)
            {
                return (ImageType)(dbType / TYPE_FACTOR);
            }
            return (ImageType)dbType; 
        }

        internal static short DecodeModuleNr(int dbType)
        {
            // 3012 % 1000 gives module 12; any value below 1000 yields SHARED.
            if (dbType >= TYPE_FACTOR)
            {
                return (short)(dbType % TYPE_FACTOR);
            }
            return SHARED;
        }
    }
}
