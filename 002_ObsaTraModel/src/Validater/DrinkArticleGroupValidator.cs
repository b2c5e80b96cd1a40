/*
 * Checks drink article groups for duplicate numbers; they are global rather than per-module data
 * (IsModuleData is false). Validate(moduleNr) ignores the module number and returns an empty
 * container when no group controller is loaded. Otherwise it runs the per-item check on every
 * group in the reservoir, and that check compares the group against the whole reservoir again.
 */
using System;

namespace ObsaTra.Model.Validater
{
    internal class DrinkArticleGroupValidator : TaltanorValidator
    {
        internal override Boolean IsModuleData { get => false; }

        internal override TaltanorMessageContainer Validate(Int16 moduleNr)
        {
            TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer(Name);
            
            if (GetDataLoader().GetDrinkArticleGroupsCtl() == null)
            {
                return taltanorMessageContainer;
            }

            foreach (Data.DrinkArticleGroup drinkArticleGroup in GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts())
            {
                Validate(drinkArticleGroup, taltanorMessageContainer);   
            }

            return taltanorMessageContainer;
        }

        internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
        {
            // nicht Bestandteil von HandleDuplicatesLv
            if (smartProduct is not Data.DrinkArticleGroup)
            {
                taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}", "DrinkArticleGroup"));
                return;
            }
            Data.DrinkArticleGroup drinkArticleGroup = smartProduct as Data.DrinkArticleGroup;

            foreach (Data.DrinkArticleGroup drinkArticleGroupOther in GetDataLoader().GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts())
            {
                // A group clashes with any group that has a different Id but the same Type and
                // Number. For example, two groups of one type both numbered 5 each get an error,
                // so validating the whole reservoir yields two messages for that pair.
                if (drinkArticleGroup.Id != drinkArticleGroupOther.Id && drinkArticleGroup.Type == drinkArticleGroupOther.Type && drinkArticleGroup.Number == drinkArticleGroupOther.Number)
                {
                    taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(), "DrinkArticleGroup " + drinkArticleGroup.Number.ToString() + " " + Ausgabetexte.AlreadyUsed);
                }
            }
        }
    }
}
