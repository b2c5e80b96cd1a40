namespace ObsaTra.Model.DataCtl
{
    /// <summary>
    /// Base for controllers of records that live outside the dispenser configuration.
    /// </summary>
    public abstract class TaltanorSystemCtl : SmartProductCtl
    {
        /// <summary>
        /// Always false for every subclass, so none of them counts as configuration data.
        /// </summary>
        protected override bool IsConfigurationData
        {
            get
            {
                /* In TaltanorSystemCtl „systembezogene" Speicherbereiche verwalten, die nicht Teil der Schankanlagen-Konfiguration sind, zB. TaltanorTemplate
                 */
                return false;
            }
        }

        protected TaltanorSystemCtl() : base()
        {
        }
    }
}
