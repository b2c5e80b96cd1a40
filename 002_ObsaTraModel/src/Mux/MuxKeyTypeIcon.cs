/*
 * Builds icon resource names from the key type and size. Most types join a fixed prefix with a
 * 16px or 32px suffix. TAP goes through GetTapIconName, whose 32px name also depends on the
 * restriction mode.
 */
namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Maps key types to their icon. The TAP icon depends on the restriction mode and the image
    /// size.
    /// </summary>
    internal static class MuxKeyTypeIcon
    {
        internal static string GetIconName(KeyTypeEnum keyType, TastenfreigabeEnum restrictions, KeyTypeIconSize size)
        {
            // Any size other than Px32 yields the 16px suffix.
            string px = size == KeyTypeIconSize.Px32 ? "32px" : "16px";
            switch (keyType)
            {
                case KeyTypeEnum.MODULE:
                    return "BookingKey_On_" + px;
                case KeyTypeEnum.TAPPOOL:
                    return "PoolKey_On_" + px;
                case KeyTypeEnum.TAP:
                    return GetTapIconName(restrictions, size);
                case KeyTypeEnum.CONTAINER:
                    return "OpenDispensing_On_" + px;
                case KeyTypeEnum.DEVICE:
                    return "DeviceKey_On_" + px;
                case KeyTypeEnum.CODECAP:
                    return "CodeCap_On_" + px;
                case KeyTypeEnum.PIECES:
                    return "GeneralCargo_On_" + px;
                case KeyTypeEnum.POURER:
                    return "Portioning_On_" + px;
                case KeyTypeEnum.NAVIGATION:
                    return "NavigationKey_On_" + px;
                case KeyTypeEnum.VNC_CASH:
                    return "VncCashRegister_On_" + px;
                case KeyTypeEnum.SELF_INFO:
                    return "SelfserviceInfo_On_" + px;
                // Types without a case, such as START, TOUCH_AND_POUR and INVALID, get null
                // instead of a name.
                default:
                    return null;
            }
        }

        private static string GetTapIconName(TastenfreigabeEnum restrictions, KeyTypeIconSize size)
        {
            // At 16px the restriction mode is ignored and every tap key shares one icon.
            if (size == KeyTypeIconSize.Px16)
            {
                return "TapKey_On_16px";
            }
            // Only ALWAYS and DEBITLOCK have their own 32px variant; any other mode gets the plain
            // 32px tap icon.
            switch (restrictions)
            {
                case TastenfreigabeEnum.ALWAYS:
                    return "TapKey_On_FR_AL_32px";
                case TastenfreigabeEnum.DEBITLOCK:
                    return "TapKey_On_FR_DL_32px";
                default:
                    return "TapKey_On_32px";
            }
        }
    }
}
