/*
 * Defines three tap-layout presets, each made of a column list, a factory and a validator, all
 * working on TapLayout's 21 fixed slots LayoutColumn1 to LayoutColumn21. A factory either builds a
 * fresh layout from the preset defaults when given null, or builds a new TapLayout that takes
 * every slot from the given layout as it stands. A validator edits the given layout in place. It
 * first runs EntferneDopplung, which replaces repeated columns with None, then fills empty slots:
 * the Nitrogene and Cleaning validators use each position's default, and the Spare validator uses
 * None. The list properties build a new list on every read.
 */
using ObsaTra.Model;

namespace ObsaTra.Base.Avalonia;

/// <summary>
/// Static and without fields, so every method works only on its arguments and no preset state is
/// shared between calls.
/// </summary>
public static class TapLayoutPresets
{
    /// <summary>
    /// Expression-bodied, so each read builds a new list of new LayoutColumn objects, and changing
    /// the returned list does not affect later reads. It holds 22 entries, one more than TapLayout
    /// has slots, with Mischz between Bierfluss and IstKohlensaeure. MoreNitrogeneFactory's
    /// defaults are this list without Mischz.
    /// </summary>
    public static List<LayoutColumn> MoreNitrogene => [
        new LayoutColumn(Model.TapLayoutColumn.Ausgabe),
        new LayoutColumn(Model.TapLayoutColumn.Art),
        new LayoutColumn(Model.TapLayoutColumn.Bierfluss),
        new LayoutColumn(Model.TapLayoutColumn.Mischz),
        new LayoutColumn(Model.TapLayoutColumn.IstKohlensaeure),
        new LayoutColumn(Model.TapLayoutColumn.Druck),
        new LayoutColumn(Model.TapLayoutColumn.BrixText),
        new LayoutColumn(Model.TapLayoutColumn.Alk),
        new LayoutColumn(Model.TapLayoutColumn.Volkonz),
        new LayoutColumn(Model.TapLayoutColumn.IstTemp),
        new LayoutColumn(Model.TapLayoutColumn.IstHuelle),
        new LayoutColumn(Model.TapLayoutColumn.SollHuelle),
        new LayoutColumn(Model.TapLayoutColumn.Mengezaehler),
        new LayoutColumn(Model.TapLayoutColumn.Mengedisplay),
        new LayoutColumn(Model.TapLayoutColumn.Mengeablauf),
        new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz),
        new LayoutColumn(Model.TapLayoutColumn.HausMenge),
        new LayoutColumn(Model.TapLayoutColumn.Spritzer),
        new LayoutColumn(Model.TapLayoutColumn.RestMenge),
        new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen),
        new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen),
        new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag)
    ];

    /// <summary>
    /// Always returns a new TapLayout and never reassigns a slot of poLayout. No validation happens
    /// here: slots taken from poLayout may still be null or repeated, so a complete layout needs a
    /// MoreNitrogeneValidate call on the result.
    /// </summary>
    public static TapLayout MoreNitrogeneFactory(TapLayout? poLayout)
    {
        // With null input there is nothing to copy, so all 21 slots get the preset defaults.
        if (poLayout is null)
        {
            // Slots 1 to 3 equal MoreNitrogene entries 1 to 3. From slot 4 on, slot n holds list
            // entry n+1 because Mischz is skipped: slot 4 is IstKohlensaeure, the list's fifth
            // entry, and slot 21 is KegsFullFlag, the list's 22nd.
            return new TapLayout()
            {
                LayoutColumn1 = new LayoutColumn(Model.TapLayoutColumn.Ausgabe),
                LayoutColumn2 = new LayoutColumn(Model.TapLayoutColumn.Art),
                LayoutColumn3 = new LayoutColumn(Model.TapLayoutColumn.Bierfluss),
                LayoutColumn4 = new LayoutColumn(Model.TapLayoutColumn.IstKohlensaeure),
                LayoutColumn5 = new LayoutColumn(Model.TapLayoutColumn.Druck),
                LayoutColumn6 = new LayoutColumn(Model.TapLayoutColumn.BrixText),
                LayoutColumn7 = new LayoutColumn(Model.TapLayoutColumn.Alk),
                LayoutColumn8 = new LayoutColumn(Model.TapLayoutColumn.Volkonz),
                LayoutColumn9 = new LayoutColumn(Model.TapLayoutColumn.IstTemp),
                LayoutColumn10 = new LayoutColumn(Model.TapLayoutColumn.IstHuelle),
                LayoutColumn11 = new LayoutColumn(Model.TapLayoutColumn.SollHuelle),
                LayoutColumn12 = new LayoutColumn(Model.TapLayoutColumn.Mengezaehler),
                LayoutColumn13 = new LayoutColumn(Model.TapLayoutColumn.Mengedisplay),
                LayoutColumn14 = new LayoutColumn(Model.TapLayoutColumn.Mengeablauf),
                LayoutColumn15 = new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz),
                LayoutColumn16 = new LayoutColumn(Model.TapLayoutColumn.HausMenge),
                LayoutColumn17 = new LayoutColumn(Model.TapLayoutColumn.Spritzer),
                LayoutColumn18 = new LayoutColumn(Model.TapLayoutColumn.RestMenge),
                LayoutColumn19 = new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen),
                LayoutColumn20 = new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen),
                LayoutColumn21 = new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag),
            };
        }
        else
        {
            // Each slot is assigned as it stands on poLayout, null included. The result is a
            // different TapLayout object, so later slot reassignments on it, such as those made by
            // the validators, leave poLayout's own slots unchanged.
            return new TapLayout()
            {
                LayoutColumn1 = poLayout.LayoutColumn1,
                LayoutColumn2 = poLayout.LayoutColumn2,
                LayoutColumn3 = poLayout.LayoutColumn3,
                LayoutColumn4 = poLayout.LayoutColumn4,
                LayoutColumn5 = poLayout.LayoutColumn5,
                LayoutColumn6 = poLayout.LayoutColumn6,
                LayoutColumn7 = poLayout.LayoutColumn7,
                LayoutColumn8 = poLayout.LayoutColumn8,
                LayoutColumn9 = poLayout.LayoutColumn9,
                LayoutColumn10 = poLayout.LayoutColumn10,
                LayoutColumn11 = poLayout.LayoutColumn11,
                LayoutColumn12 = poLayout.LayoutColumn12,
                LayoutColumn13 = poLayout.LayoutColumn13,
                LayoutColumn14 = poLayout.LayoutColumn14,
                LayoutColumn15 = poLayout.LayoutColumn15,
                LayoutColumn16 = poLayout.LayoutColumn16,
                LayoutColumn17 = poLayout.LayoutColumn17,
                LayoutColumn18 = poLayout.LayoutColumn18,
                LayoutColumn19 = poLayout.LayoutColumn19,
                LayoutColumn20 = poLayout.LayoutColumn20,
                LayoutColumn21 = poLayout.LayoutColumn21,
            };
        }
    }

    /// <summary>
    /// Mutates poLayout in place and returns nothing. Duplicates are cleared first, so the null
    /// checks below see the slots as EntferneDopplung wrote them back. The fallback defaults match
    /// MoreNitrogeneFactory's null case slot for slot.
    /// </summary>
    public static void MoreNitrogeneValidate(TapLayout poLayout)
    {
        // A null poLayout throws a NullReferenceException here, because EntferneDopplung reads its
        // slots without a check.
        EntferneDopplung(poLayout);

        // A slot is refilled only when the column object is missing or its TapLayoutColumn is
        // null. The test is against null, not TapLayoutColumn.None, so a slot whose
        // TapLayoutColumn is None is kept.
        if (poLayout.LayoutColumn1?.TapLayoutColumn == null)
        {
            // Slot 1 falls back to Ausgabe, the same value the factory gives it for a null layout.
            poLayout.LayoutColumn1 = new LayoutColumn(Model.TapLayoutColumn.Ausgabe);
        }

        if (poLayout.LayoutColumn2?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn2 = new LayoutColumn(Model.TapLayoutColumn.Art);
        }

        if (poLayout.LayoutColumn3?.TapLayoutColumn == null)
        {
            // Slot 3 falls back to Bierfluss; in the 22-entry list, Mischz follows it, and this is
            // where list positions and slot numbers start to differ by one.
            poLayout.LayoutColumn3 = new LayoutColumn(Model.TapLayoutColumn.Bierfluss);
        }

        if (poLayout.LayoutColumn4?.TapLayoutColumn == null)
        {
            // Slot 4 falls back to IstKohlensaeure, not Mischz. None of the 21 fallbacks is
            // Mischz, so this method never places Mischz in any slot.
            poLayout.LayoutColumn4 = new LayoutColumn(Model.TapLayoutColumn.IstKohlensaeure);
        }

        if (poLayout.LayoutColumn5?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn5 = new LayoutColumn(Model.TapLayoutColumn.Druck);
        }

        if (poLayout.LayoutColumn6?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn6 = new LayoutColumn(Model.TapLayoutColumn.BrixText);
        }

        if (poLayout.LayoutColumn7?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn7 = new LayoutColumn(Model.TapLayoutColumn.Alk);
        }

        if (poLayout.LayoutColumn8?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn8 = new LayoutColumn(Model.TapLayoutColumn.Volkonz);
        }

        if (poLayout.LayoutColumn9?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn9 = new LayoutColumn(Model.TapLayoutColumn.IstTemp);
        }

        if (poLayout.LayoutColumn10?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn10 = new LayoutColumn(Model.TapLayoutColumn.IstHuelle);
        }

        if (poLayout.LayoutColumn11?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn11 = new LayoutColumn(Model.TapLayoutColumn.SollHuelle);
        }

        if (poLayout.LayoutColumn12?.TapLayoutColumn == null)
        {
            // Slot 12 falls back to Mengezaehler, which is entry 13 of MoreNitrogene, following
            // the n+1 mapping from slot 4 on.
            poLayout.LayoutColumn12 = new LayoutColumn(Model.TapLayoutColumn.Mengezaehler);
        }

        if (poLayout.LayoutColumn13?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn13 = new LayoutColumn(Model.TapLayoutColumn.Mengedisplay);
        }

        if (poLayout.LayoutColumn14?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn14 = new LayoutColumn(Model.TapLayoutColumn.Mengeablauf);
        }

        if (poLayout.LayoutColumn15?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn15 = new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz);
        }

        if (poLayout.LayoutColumn16?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn16 = new LayoutColumn(Model.TapLayoutColumn.HausMenge);
        }

        if (poLayout.LayoutColumn17?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn17 = new LayoutColumn(Model.TapLayoutColumn.Spritzer);
        }

        if (poLayout.LayoutColumn18?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn18 = new LayoutColumn(Model.TapLayoutColumn.RestMenge);
        }

        if (poLayout.LayoutColumn19?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn19 = new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen);
        }

        if (poLayout.LayoutColumn20?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn20 = new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen);
        }

        if (poLayout.LayoutColumn21?.TapLayoutColumn == null)
        {
            // The last of the 21 slots. KegsFullFlag is the list's 22nd entry and lands in slot 21
            // because Mischz is skipped.
            poLayout.LayoutColumn21 = new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag);
        }
    }

    /// <summary>
    /// The same 22 entries in the same order as MoreNitrogene, built fresh on each read; in this
    /// class the two presets differ only by name.
    /// </summary>
    public static List<LayoutColumn> MoreCleaning => [
        new LayoutColumn(Model.TapLayoutColumn.Ausgabe),
        new LayoutColumn(Model.TapLayoutColumn.Art),
        new LayoutColumn(Model.TapLayoutColumn.Bierfluss),
        new LayoutColumn(Model.TapLayoutColumn.Mischz),
        new LayoutColumn(Model.TapLayoutColumn.IstKohlensaeure),
        new LayoutColumn(Model.TapLayoutColumn.Druck),
        new LayoutColumn(Model.TapLayoutColumn.BrixText),
        new LayoutColumn(Model.TapLayoutColumn.Alk),
        new LayoutColumn(Model.TapLayoutColumn.Volkonz),
        new LayoutColumn(Model.TapLayoutColumn.IstTemp),
        new LayoutColumn(Model.TapLayoutColumn.IstHuelle),
        new LayoutColumn(Model.TapLayoutColumn.SollHuelle),
        new LayoutColumn(Model.TapLayoutColumn.Mengezaehler),
        new LayoutColumn(Model.TapLayoutColumn.Mengedisplay),
        new LayoutColumn(Model.TapLayoutColumn.Mengeablauf),
        new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz),
        new LayoutColumn(Model.TapLayoutColumn.HausMenge),
        new LayoutColumn(Model.TapLayoutColumn.Spritzer),
        new LayoutColumn(Model.TapLayoutColumn.RestMenge),
        new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen),
        new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen),
        new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag)
    ];

    /// <summary>
    /// Behaves like MoreNitrogeneFactory. Null yields the 21 defaults, which are the MoreCleaning
    /// list without Mischz; otherwise a new TapLayout takes poLayout's slots unchanged.
    /// </summary>
    public static TapLayout MoreCleaningFactory(TapLayout? poLayout)
    {
        // No layout to copy, so every slot gets its preset default.
        if (poLayout is null)
        {
            // Slot 4 is IstKohlensaeure here as well; the list's fourth entry, Mischz, has no
            // slot.
            return new TapLayout()
            {
                LayoutColumn1 = new LayoutColumn(Model.TapLayoutColumn.Ausgabe),
                LayoutColumn2 = new LayoutColumn(Model.TapLayoutColumn.Art),
                LayoutColumn3 = new LayoutColumn(Model.TapLayoutColumn.Bierfluss),
                LayoutColumn4 = new LayoutColumn(Model.TapLayoutColumn.IstKohlensaeure),
                LayoutColumn5 = new LayoutColumn(Model.TapLayoutColumn.Druck),
                LayoutColumn6 = new LayoutColumn(Model.TapLayoutColumn.BrixText),
                LayoutColumn7 = new LayoutColumn(Model.TapLayoutColumn.Alk),
                LayoutColumn8 = new LayoutColumn(Model.TapLayoutColumn.Volkonz),
                LayoutColumn9 = new LayoutColumn(Model.TapLayoutColumn.IstTemp),
                LayoutColumn10 = new LayoutColumn(Model.TapLayoutColumn.IstHuelle),
                LayoutColumn11 = new LayoutColumn(Model.TapLayoutColumn.SollHuelle),
                LayoutColumn12 = new LayoutColumn(Model.TapLayoutColumn.Mengezaehler),
                LayoutColumn13 = new LayoutColumn(Model.TapLayoutColumn.Mengedisplay),
                LayoutColumn14 = new LayoutColumn(Model.TapLayoutColumn.Mengeablauf),
                LayoutColumn15 = new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz),
                LayoutColumn16 = new LayoutColumn(Model.TapLayoutColumn.HausMenge),
                LayoutColumn17 = new LayoutColumn(Model.TapLayoutColumn.Spritzer),
                LayoutColumn18 = new LayoutColumn(Model.TapLayoutColumn.RestMenge),
                LayoutColumn19 = new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen),
                LayoutColumn20 = new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen),
                LayoutColumn21 = new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag),
            };
        }
        else
        {
            // Copies all 21 slots as they are, null or repeated values included; run
            // MoreCleaningValidate to tidy the result.
            return new TapLayout()
            {
                LayoutColumn1 = poLayout.LayoutColumn1,
                LayoutColumn2 = poLayout.LayoutColumn2,
                LayoutColumn3 = poLayout.LayoutColumn3,
                LayoutColumn4 = poLayout.LayoutColumn4,
                LayoutColumn5 = poLayout.LayoutColumn5,
                LayoutColumn6 = poLayout.LayoutColumn6,
                LayoutColumn7 = poLayout.LayoutColumn7,
                LayoutColumn8 = poLayout.LayoutColumn8,
                LayoutColumn9 = poLayout.LayoutColumn9,
                LayoutColumn10 = poLayout.LayoutColumn10,
                LayoutColumn11 = poLayout.LayoutColumn11,
                LayoutColumn12 = poLayout.LayoutColumn12,
                LayoutColumn13 = poLayout.LayoutColumn13,
                LayoutColumn14 = poLayout.LayoutColumn14,
                LayoutColumn15 = poLayout.LayoutColumn15,
                LayoutColumn16 = poLayout.LayoutColumn16,
                LayoutColumn17 = poLayout.LayoutColumn17,
                LayoutColumn18 = poLayout.LayoutColumn18,
                LayoutColumn19 = poLayout.LayoutColumn19,
                LayoutColumn20 = poLayout.LayoutColumn20,
                LayoutColumn21 = poLayout.LayoutColumn21,
            };
        }
    }

    /// <summary>
    /// The same steps and the same fallbacks as MoreNitrogeneValidate: EntferneDopplung first, then
    /// every slot whose column or TapLayoutColumn is null gets its positional default.
    /// </summary>
    public static void MoreCleaningValidate(TapLayout poLayout)
    {
        // Runs before the fills, so the null checks below test the slots EntferneDopplung has
        // already written back.
        EntferneDopplung(poLayout);

        // As in the Nitrogene validator, only null is replaced; a slot holding None is left as it
        // is.
        if (poLayout.LayoutColumn1?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn1 = new LayoutColumn(Model.TapLayoutColumn.Ausgabe);
        }

        if (poLayout.LayoutColumn2?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn2 = new LayoutColumn(Model.TapLayoutColumn.Art);
        }

        if (poLayout.LayoutColumn3?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn3 = new LayoutColumn(Model.TapLayoutColumn.Bierfluss);
        }

        if (poLayout.LayoutColumn4?.TapLayoutColumn == null)
        {
            // Slot 4 again falls back to IstKohlensaeure, so Mischz is never a default here
            // either.
            poLayout.LayoutColumn4 = new LayoutColumn(Model.TapLayoutColumn.IstKohlensaeure);
        }

        if (poLayout.LayoutColumn5?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn5 = new LayoutColumn(Model.TapLayoutColumn.Druck);
        }

        if (poLayout.LayoutColumn6?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn6 = new LayoutColumn(Model.TapLayoutColumn.BrixText);
        }

        if (poLayout.LayoutColumn7?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn7 = new LayoutColumn(Model.TapLayoutColumn.Alk);
        }

        if (poLayout.LayoutColumn8?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn8 = new LayoutColumn(Model.TapLayoutColumn.Volkonz);
        }

        if (poLayout.LayoutColumn9?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn9 = new LayoutColumn(Model.TapLayoutColumn.IstTemp);
        }

        if (poLayout.LayoutColumn10?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn10 = new LayoutColumn(Model.TapLayoutColumn.IstHuelle);
        }

        if (poLayout.LayoutColumn11?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn11 = new LayoutColumn(Model.TapLayoutColumn.SollHuelle);
        }

        if (poLayout.LayoutColumn12?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn12 = new LayoutColumn(Model.TapLayoutColumn.Mengezaehler);
        }

        if (poLayout.LayoutColumn13?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn13 = new LayoutColumn(Model.TapLayoutColumn.Mengedisplay);
        }

        if (poLayout.LayoutColumn14?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn14 = new LayoutColumn(Model.TapLayoutColumn.Mengeablauf);
        }

        if (poLayout.LayoutColumn15?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn15 = new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz);
        }

        if (poLayout.LayoutColumn16?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn16 = new LayoutColumn(Model.TapLayoutColumn.HausMenge);
        }

        if (poLayout.LayoutColumn17?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn17 = new LayoutColumn(Model.TapLayoutColumn.Spritzer);
        }

        if (poLayout.LayoutColumn18?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn18 = new LayoutColumn(Model.TapLayoutColumn.RestMenge);
        }

        if (poLayout.LayoutColumn19?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn19 = new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen);
        }

        if (poLayout.LayoutColumn20?.TapLayoutColumn == null)
        {
            poLayout.LayoutColumn20 = new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen);
        }

        if (poLayout.LayoutColumn21?.TapLayoutColumn == null)
        {
            // After this check, no slot of poLayout is null and none has a null TapLayoutColumn.
            poLayout.LayoutColumn21 = new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag);
        }
    }

    /// <summary>
    /// Unlike the other two lists, this one has exactly 21 entries and maps one-to-one onto
    /// LayoutColumn1 to LayoutColumn21. None marks slots left empty: positions 6, 9, 10, 11, 15,
    /// 16, 17 and 21, eight in all.
    /// </summary>
    public static List<LayoutColumn> MoreSpare => [
        new LayoutColumn(Model.TapLayoutColumn.Ausgabe),
        new LayoutColumn(Model.TapLayoutColumn.Art),
        new LayoutColumn(Model.TapLayoutColumn.IstTemp),
        new LayoutColumn(Model.TapLayoutColumn.Mengedisplay),
        new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.Mengezaehler),
        new LayoutColumn(Model.TapLayoutColumn.Mengeablauf),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.HausMenge),
        new LayoutColumn(Model.TapLayoutColumn.Spritzer),
        new LayoutColumn(Model.TapLayoutColumn.RestMenge),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.None),
        new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen),
        new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen),
        new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag),
        new LayoutColumn(Model.TapLayoutColumn.None)
    ];

    /// <summary>
    /// Null input gives MoreSpare's 21 entries slot for slot, None included; otherwise poLayout's
    /// slots are taken as they stand.
    /// </summary>
    public static TapLayout MoreSpareFactory(TapLayout? poLayout)
    {
        // No layout to copy, so the spare defaults are built.
        if (poLayout is null)
        {
            // The eight empty positions get a LayoutColumn holding None rather than null, so none
            // of the returned slots is null.
            return new TapLayout()
            {
                LayoutColumn1 = new LayoutColumn(Model.TapLayoutColumn.Ausgabe),
                LayoutColumn2 = new LayoutColumn(Model.TapLayoutColumn.Art),
                LayoutColumn3 = new LayoutColumn(Model.TapLayoutColumn.IstTemp),
                LayoutColumn4 = new LayoutColumn(Model.TapLayoutColumn.Mengedisplay),
                LayoutColumn5 = new LayoutColumn(Model.TapLayoutColumn.Mengedifferenz),
                LayoutColumn6 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn7 = new LayoutColumn(Model.TapLayoutColumn.Mengezaehler),
                LayoutColumn8 = new LayoutColumn(Model.TapLayoutColumn.Mengeablauf),
                LayoutColumn9 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn10 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn11 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn12 = new LayoutColumn(Model.TapLayoutColumn.HausMenge),
                LayoutColumn13 = new LayoutColumn(Model.TapLayoutColumn.Spritzer),
                LayoutColumn14 = new LayoutColumn(Model.TapLayoutColumn.RestMenge),
                LayoutColumn15 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn16 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn17 = new LayoutColumn(Model.TapLayoutColumn.None),
                LayoutColumn18 = new LayoutColumn(Model.TapLayoutColumn.KegsGesamtvolumen),
                LayoutColumn19 = new LayoutColumn(Model.TapLayoutColumn.KegsLeervolumen),
                LayoutColumn20 = new LayoutColumn(Model.TapLayoutColumn.KegsFullFlag),
                LayoutColumn21 = new LayoutColumn(Model.TapLayoutColumn.None),
            };
        }
        else
        {
            // Slots are taken unchanged, including null ones, which MoreSpareValidate later turns
            // into None.
            return new TapLayout()
            {
                LayoutColumn1 = poLayout.LayoutColumn1,
                LayoutColumn2 = poLayout.LayoutColumn2,
                LayoutColumn3 = poLayout.LayoutColumn3,
                LayoutColumn4 = poLayout.LayoutColumn4,
                LayoutColumn5 = poLayout.LayoutColumn5,
                LayoutColumn6 = poLayout.LayoutColumn6,
                LayoutColumn7 = poLayout.LayoutColumn7,
                LayoutColumn8 = poLayout.LayoutColumn8,
                LayoutColumn9 = poLayout.LayoutColumn9,
                LayoutColumn10 = poLayout.LayoutColumn10,
                LayoutColumn11 = poLayout.LayoutColumn11,
                LayoutColumn12 = poLayout.LayoutColumn12,
                LayoutColumn13 = poLayout.LayoutColumn13,
                LayoutColumn14 = poLayout.LayoutColumn14,
                LayoutColumn15 = poLayout.LayoutColumn15,
                LayoutColumn16 = poLayout.LayoutColumn16,
                LayoutColumn17 = poLayout.LayoutColumn17,
                LayoutColumn18 = poLayout.LayoutColumn18,
                LayoutColumn19 = poLayout.LayoutColumn19,
                LayoutColumn20 = poLayout.LayoutColumn20,
                LayoutColumn21 = poLayout.LayoutColumn21,
            };
        }
    }

    /// <summary>
    /// Unlike the other two validators, the gap filler here ignores position: every null slot
    /// becomes None. A slot whose column exists but whose TapLayoutColumn is null is not touched,
    /// because only the column object itself is tested.
    /// </summary>
    public static void MoreSpareValidate(TapLayout poLayout)
    {
        // Duplicates are cleared first; any slot still null afterwards is set to None by the
        // checks below.
        EntferneDopplung(poLayout);

        // Example: a layout whose slot 3 is null ends with slot 3 set to None, not IstTemp, even
        // though MoreSpare and its factory put IstTemp in that position.
        if (poLayout.LayoutColumn1 == null)
        {
            // Slot 1 becomes None rather than Ausgabe, the value the list and the factory use for
            // this position.
            poLayout.LayoutColumn1 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn2 == null)
        {
            poLayout.LayoutColumn2 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn3 == null)
        {
            poLayout.LayoutColumn3 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn4 == null)
        {
            poLayout.LayoutColumn4 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn5 == null)
        {
            poLayout.LayoutColumn5 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn6 == null)
        {
            poLayout.LayoutColumn6 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn7 == null)
        {
            // Slot 7 likewise becomes None rather than Mengezaehler.
            poLayout.LayoutColumn7 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn8 == null)
        {
            poLayout.LayoutColumn8 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn9 == null)
        {
            poLayout.LayoutColumn9 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn10 == null)
        {
            poLayout.LayoutColumn10 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn11 == null)
        {
            poLayout.LayoutColumn11 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn12 == null)
        {
            poLayout.LayoutColumn12 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn13 == null)
        {
            poLayout.LayoutColumn13 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn14 == null)
        {
            poLayout.LayoutColumn14 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn15 == null)
        {
            poLayout.LayoutColumn15 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn16 == null)
        {
            poLayout.LayoutColumn16 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn17 == null)
        {
            poLayout.LayoutColumn17 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn18 == null)
        {
            poLayout.LayoutColumn18 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn19 == null)
        {
            poLayout.LayoutColumn19 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        if (poLayout.LayoutColumn20 == null)
        {
            poLayout.LayoutColumn20 = new LayoutColumn(Model.TapLayoutColumn.None);
        }

        // After this last check, no slot of poLayout is null.
        if (poLayout.LayoutColumn21 == null)
        {
            poLayout.LayoutColumn21 = new LayoutColumn(Model.TapLayoutColumn.None);
        }
    }

    /// <summary>
    /// Walks the 21 slots in order and keeps the first occurrence of each column. A later slot
    /// equal to an earlier one, as decided by LayoutColumn's == operator, is replaced with a new
    /// LayoutColumn(None). The work happens on a list, and all 21 slots are written back at the
    /// end, so every slot property is reassigned even when nothing changed.
    /// </summary>
    private static void EntferneDopplung(TapLayout poLayout)
    {
        // Index i holds slot i+1; the write-back at the end relies on this order.
        var laSpalten = new List<LayoutColumn?>()
        {
            poLayout.LayoutColumn1,
            poLayout.LayoutColumn2,
            poLayout.LayoutColumn3,
            poLayout.LayoutColumn4,
            poLayout.LayoutColumn5,
            poLayout.LayoutColumn6,
            poLayout.LayoutColumn7,
            poLayout.LayoutColumn8,
            poLayout.LayoutColumn9,
            poLayout.LayoutColumn10,
            poLayout.LayoutColumn11,
            poLayout.LayoutColumn12,
            poLayout.LayoutColumn13,
            poLayout.LayoutColumn14,
            poLayout.LayoutColumn15,
            poLayout.LayoutColumn16,
            poLayout.LayoutColumn17,
            poLayout.LayoutColumn18,
            poLayout.LayoutColumn19,
            poLayout.LayoutColumn20,
            poLayout.LayoutColumn21,
        };

        // Each slot is compared only with the slots after it, so the earlier slot of an equal pair
        // is the one kept. Example: if slots 5 and 9 hold equal columns, slot 5 stays and slot 9
        // becomes None.
        for (var i = 0; i < laSpalten.Count; i++)
        {
            // Starting at i + 1 skips comparing a slot with itself and skips pairs already
            // compared by an earlier i.
            for (var k = i + 1; k < laSpalten.Count; k++)
            {
                // A slot that is null, or whose TapLayoutColumn is null, is never treated as the
                // kept copy, so it never causes a later slot to be replaced.
                if (laSpalten[i]?.TapLayoutColumn != null && laSpalten[i] == laSpalten[k])
                {
                    // The replacement is a new object, not null, so MoreSpareValidate's null
                    // checks leave the cleared slot as it is.
                    laSpalten[k] = new LayoutColumn(TapLayoutColumn.None);
                    // Stops the inner scan at the first later match, so each outer pass replaces
                    // at most one slot.
                    break;
                }
            }
        }

        // Replacing a list element does not change the property it was read from, so every slot is
        // written back: laSpalten[0] goes to LayoutColumn1, and so on up to laSpalten[20] for
        // LayoutColumn21.
        poLayout.LayoutColumn1 = laSpalten[0];
        poLayout.LayoutColumn2 = laSpalten[1];
        poLayout.LayoutColumn3 = laSpalten[2];
        poLayout.LayoutColumn4 = laSpalten[3];
        poLayout.LayoutColumn5 = laSpalten[4];
        poLayout.LayoutColumn6 = laSpalten[5];
        poLayout.LayoutColumn7 = laSpalten[6];
        poLayout.LayoutColumn8 = laSpalten[7];
        poLayout.LayoutColumn9 = laSpalten[8];
        poLayout.LayoutColumn10 = laSpalten[9];
        poLayout.LayoutColumn11 = laSpalten[10];
        poLayout.LayoutColumn12 = laSpalten[11];
        poLayout.LayoutColumn13 = laSpalten[12];
        poLayout.LayoutColumn14 = laSpalten[13];
        poLayout.LayoutColumn15 = laSpalten[14];
        poLayout.LayoutColumn16 = laSpalten[15];
        poLayout.LayoutColumn17 = laSpalten[16];
        poLayout.LayoutColumn18 = laSpalten[17];
        poLayout.LayoutColumn19 = laSpalten[18];
        poLayout.LayoutColumn20 = laSpalten[19];
        poLayout.LayoutColumn21 = laSpalten[20];
    }
}
