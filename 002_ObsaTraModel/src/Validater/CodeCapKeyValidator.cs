/*
 * Validates CodeCap keys, either all keys of a module or one key at a time. A key whose Id is
 * int.MinValue is skipped. Every other key is compared with the keys that GetCodeCapKeys returns
 * for it. A warning is raised for each one that uses a different dedicated article or a different
 * drink article key.
 */
using System;
using ObsaTra.Model.Components;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Model.Validater;

internal class CodeCapKeyValidator : TaltanorValidator
{
    internal override TaltanorMessageContainer Validate(short moduleNr)
    {
        var taltanorMessageContainer = new TaltanorMessageContainer(Name);
        var devices = GetDataLoader().GetCodeCapKeyCtl().GetCodeCapKeys(moduleNr);

        foreach (var circuitBoard in devices)
        {
            Validate(circuitBoard, taltanorMessageContainer);
        }

        return taltanorMessageContainer;
    }

    internal override void Validate(SmartProduct smartProduct, TaltanorMessageContainer taltanorMessageContainer)
    {
        if (!(smartProduct is CodeCapKey))
        {
            taltanorMessageContainer.Add(MessageType.ERROR, smartProduct.GetTechnicalDescription(),
                Ausgabetexte.WrongSmartProductType.Replace("{0}", smartProduct.GetTechnicalDescription()).Replace("{1}",
                    "CodeCapDevice"));
            return;
        }

        var codeCapKey = smartProduct as CodeCapKey;


        // A key whose Id is int.MinValue is left without checks.
        if (codeCapKey.Id == int.MinValue)
        {
            return;
        }

        // The two comparisons run on their own, so one differing key can add two warnings, and N
        // differing keys add up to 2N warnings.
        var devices = GetDataLoader().GetCodeCapKeyCtl().GetCodeCapKeys(codeCapKey);

        foreach (var device in devices)
        {
            if (device.DrinkArticleDedicated.Id!=codeCapKey.DrinkArticleDedicated.Id)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                "Es werden unterschiedliche DidicatedArtikel verwendet!");
            }

            if (device.GetDrinkArticleKey().Id != codeCapKey.GetDrinkArticleKey().Id)
            {
                taltanorMessageContainer.Add(MessageType.WARNING, smartProduct.GetTechnicalDescription(),
                    "Es werden unterschiedliche DrinkArticleKey verwendet!");
            }
        }
    }
}
