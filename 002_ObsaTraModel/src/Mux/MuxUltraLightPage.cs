/*
 * Supplies fixed page geometry, a zoom offset, display texts and sort keys for UltraLight page
 * kinds. Each method switches on UltraLightPageEnum. GetPageNameWithInfo combines GetPageName and
 * GetPageInfo and adds page info only for the explicit key and pool pages. Unlisted page kinds get
 * the Error text, or a sort key with Key1 = 0.
 */
#nullable disable
namespace ObsaTra.Model.Mux;

/// <summary>
/// Reine Algorithmen zu <c>UltraLightPage</c> — Seitengröße, Zoom-Versatz, Seitennamen und
/// Sortierschlüssel.
/// </summary>
internal static class MuxUltraLightPage
{
	/// <summary>
	/// Bestimmt die fixe Seitenbreite in Pixeln: ohne SSA21 immer 320, mit SSA21 426 für
	/// KEY, sonst 480.
	/// </summary>
	internal static int GetPageWidth(UltraLightPageEnum ultraLightPageEnum, bool ssa21)
	{
		// Without SSA21 the width is 320 for every page kind, e.g. GetPageWidth(KEY, false) = 320.
		if (!ssa21)
			return 320;

		// With SSA21 only KEY is narrower: KEY gives 426, while KEY_EXPLECITE and every other kind
		// give 480.
		return ultraLightPageEnum == UltraLightPageEnum.KEY ? 426 : 480;
	}

	/// <summary>
	/// Bestimmt die fixe Seitenhöhe in Pixeln: ohne SSA21 immer 200, mit SSA21 528 für
	/// KEY, sonst 710.
	/// </summary>
	internal static int GetPageHeight(UltraLightPageEnum ultraLightPageEnum, bool ssa21)
	{
		if (!ssa21)
			return 200;

		// Heights follow the same split as widths, so KEY with SSA21 is 426 x 528 and any other
		// kind with SSA21 is 480 x 710.
		return ultraLightPageEnum == UltraLightPageEnum.KEY ? 528 : 710;
	}

	/// <summary>
	/// Zoom-Versatz: Hauptmodul auf SSA16 → 0,3, sonst 0.
	/// </summary>
	internal static double GetZoomOffset(bool isMainModule, HwPlattformEnum hwPlattform)
	{
		// Both conditions must hold: a main module on another platform, or a non-main module on
		// SSA16, gets 0.0.
		return isMainModule && hwPlattform == HwPlattformEnum.SSA16 ? 0.3 : 0.0;
	}

    internal static string GetPageName(UltraLightPageEnum ultraLightPageEnum)
    {
        switch (ultraLightPageEnum)
        {
            case UltraLightPageEnum.KREDIT:
                return Ausgabetexte.CreditsPageTemplate;
            case UltraLightPageEnum.POOL:
            case UltraLightPageEnum.POOL_EXPLECITE:
                return Ausgabetexte.PoolPageTemplate;
            case UltraLightPageEnum.POOL_ADDITIONAL:
                return Ausgabetexte.PoolPageAdditional;
            case UltraLightPageEnum.KEY:
            case UltraLightPageEnum.KEY_EXPLECITE:
                return Ausgabetexte.KeysPageTemplate;
            case UltraLightPageEnum.PORTIONIERER:
                return Ausgabetexte.PourerPageTemplate;
            default:
                return Ausgabetexte.Error;
        }
    }

    internal static string GetPageInfo(UltraLightPageEnum ultraLightPageEnum, int pageNumber)
    {
        switch (ultraLightPageEnum)
        {
            case UltraLightPageEnum.KREDIT:
                return Ausgabetexte.CreditsPageTemplateInfo;
            case UltraLightPageEnum.POOL:
                return Ausgabetexte.PoolPageTemplateInfoMain;
            case UltraLightPageEnum.POOL_EXPLECITE:
                // Replaces the literal "{0}" placeholder with the page number, e.g. page 2 puts
                // "2" in its place.
                return Ausgabetexte.PoolPageTemplateInfo.Replace("{0}", pageNumber.ToString());
            case UltraLightPageEnum.KEY:
                return Ausgabetexte.KeysPageTemplateMainInfo;
            case UltraLightPageEnum.KEY_EXPLECITE:
                // The info is the Page text, a space and the number, e.g. the Page text followed
                // by " 3" for page 3.
                return Ausgabetexte.Page + " " + pageNumber.ToString();
            case UltraLightPageEnum.POOL_ADDITIONAL:
            case UltraLightPageEnum.PORTIONIERER:
                return "";
            default:
                return Ausgabetexte.Error;
        }
    }

    internal static string GetPageNameWithInfo(UltraLightPageEnum ultraLightPageEnum, int pageNumber)
    {
        // Only the two explicit kinds append ", " plus their info. Every other kind returns the
        // bare name and ignores pageNumber.
        if (ultraLightPageEnum == UltraLightPageEnum.POOL_EXPLECITE || ultraLightPageEnum == UltraLightPageEnum.KEY_EXPLECITE)
        {
            return MuxUltraLightPage.GetPageName(ultraLightPageEnum) + ", " + MuxUltraLightPage.GetPageInfo(ultraLightPageEnum, pageNumber);
        }
        else
        {
            return MuxUltraLightPage.GetPageName(ultraLightPageEnum);
        }
    }

    /// <summary>
    /// Key1 groups the page kinds: key pages 1, pool pages 2, POOL_ADDITIONAL 4, KREDIT 5,
    /// PORTIONIERER 6, anything else 0. For key and pool pages, Key2 is 1 for the explicit page and
    /// 2 for the main page, and Key3 carries the page number or 0.
    /// </summary>
    internal static DBKey GetSortDBKey(UltraLightPageEnum ultraLightPageEnum, int pageNumber)
    {
        DBKey dBKey = new DBKey();
        switch (ultraLightPageEnum)
        {
            case UltraLightPageEnum.KEY_EXPLECITE:
                dBKey.Key1 = new KeyElement(1);
                dBKey.Key2 = new KeyElement(1);
                dBKey.Key3 = new KeyElement(pageNumber);
                break;
            case UltraLightPageEnum.KEY:
                dBKey.Key1 = new KeyElement(1);
                dBKey.Key2 = new KeyElement(2);
                dBKey.Key3 = new KeyElement(0);
                break;
            case UltraLightPageEnum.POOL_EXPLECITE:
                dBKey.Key1 = new KeyElement(2);
                dBKey.Key2 = new KeyElement(1);
                dBKey.Key3 = new KeyElement(pageNumber);
                break;
            case UltraLightPageEnum.POOL:
                dBKey.Key1 = new KeyElement(2);
                dBKey.Key2 = new KeyElement(2);
                dBKey.Key3 = new KeyElement(0);
                break;
            // From here on only Key1 is set; Key2 and Key3 keep whatever the new DBKey holds.
            case UltraLightPageEnum.POOL_ADDITIONAL:
                dBKey.Key1 = new KeyElement(4);
                break;
            case UltraLightPageEnum.KREDIT:
                dBKey.Key1 = new KeyElement(5);
                break;
            case UltraLightPageEnum.PORTIONIERER:
                dBKey.Key1 = new KeyElement(6);
                break;
            default:
                dBKey.Key1 = new KeyElement(0);
                break;
        }
        return dBKey;
    }

}
