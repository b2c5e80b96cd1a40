using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitializerPrinter : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(Printer);

        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            Printer firstPrinter = smartProduct as Printer;
            // The visible default text marks a printer that has not been named yet.
            firstPrinter.Description = "New";
        }
    }
}
