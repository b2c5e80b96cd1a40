namespace ObsaTra.Model.Mux
{
    /// <summary>
    /// Decides what to do next given the error state of the configuration check:
    /// upload directly, ask for confirmation, or refuse entirely.
    /// </summary>
    internal static class MuxUpload
    {
        /// <summary>
        /// The order matters. A check without errors always passes, and a serious error always
        /// blocks, even in service mode or above.
        /// </summary>
        internal static UploadGate GetUploadGate(bool hasError, bool hasErrorSerious, TaltanorUserLevel loginLevel)
        {
            if (!hasError)
            {
                return UploadGate.Allowed;
            }

            if (hasErrorSerious)
            {
                return UploadGate.Blocked;
            }

            // A minor error can be confirmed only from TECHNICIAN upward; this relies on the
            // enum values rising with privilege.
            if (loginLevel >= TaltanorUserLevel.TECHNICIAN)
            {
                return UploadGate.AllowedWithConfirm;
            }

            return UploadGate.Blocked;
        }
    }
}
