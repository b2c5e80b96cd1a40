using ObsaTra.Model.Data;

namespace ObsaTra.Model.InitData
{
    /// <summary>
    /// Liefert für gefordertes Produkt einen initialisierten Wert: Wird für den neu gebildeten Stamm angewendet.
    /// </summary>
    internal class InitializerScaleDoor : InitializerSmartProduct
    {
        internal override Type TargetType => typeof(ScaleDoor);

        /// <inheritdoc/>
        internal override void FirstInit(SmartProduct smartProduct)
        {
            ScaleDoor firstScaleDoor = smartProduct as ScaleDoor;
            // The description starts empty and the door starts active in authorization mode.
            firstScaleDoor.Description = "";
            firstScaleDoor.Mode = ScaleDoorWorkModeEnum.AUTHORIZATION;
            firstScaleDoor.SetActive(true);
        }
    }
}
