/*
 * Builds two fixed catalogues of key colours once, in the constructor: 16 entries for the 2800
 * layout with ids 0 to 15, and 20 ultralight entries with ids 0 to 19. Each entry is made by
 * looking up raw colours for its id in a switch and wrapping them in a KeyColor with a label.
 * GetColor picks a catalogue by flag, searches it by id, and falls back to the first entry, so
 * every call returns a colour, even for an unknown id.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ObsaTra.Model.Tools;

public class KeyColorCtl
{
    /// <summary>
    /// Both lists are created once and handed out by reference, so any change a caller makes to a
    /// returned list is seen by every later GetColor call.
    /// </summary>
    private readonly List<KeyColor> colors2800;
    private readonly List<KeyColor> colorsUltralight;

    /// <summary>
    /// Both catalogues exist from construction on, so GetColor needs no other set-up call.
    /// </summary>
    public KeyColorCtl()
    {
        colors2800 = CreateColors2800();
        colorsUltralight = CreateColorsUltralight();
    }

    internal List<KeyColor> GetColorsUltralight()
    {
        return colorsUltralight;
    }

    internal List<KeyColor> GetColors2800()
    {
        return colors2800;
    }

    /// <summary>
    /// Searches the chosen list by ColorId. With no match it returns index 0, which is id 0 in both
    /// lists; for example, GetColor(42, true) gives "(0) Standard".
    /// </summary>
    internal KeyColor GetColor(int colorScheme, bool useUltraLight)
    {
        if (useUltraLight)
        {
            foreach (KeyColor color in GetColorsUltralight())
            {
                if (color.ColorId.Equals(colorScheme))
                {
                    return color;
                }
            }

            return GetColorsUltralight()[0];
        }
        foreach (KeyColor color in GetColors2800())
        {
            if (color.ColorId.Equals(colorScheme))
            {
                return color;
            }
        }

        return GetColors2800()[0];
    }

    /// <summary>
    /// Returns {background, text} for the 2800 layout. Ids 9, 13 and 15 get white text, id 0 gets
    /// text colour (253,164,0), and the rest get black.
    /// </summary>
    private Color[] GetColor2800ById(int colorScheme)
    {
        switch (colorScheme)
        {
            case 0:
                return new Color[] { Color.FromArgb(0, 0, 0), Color.FromArgb(253, 164, 0) };
            case 1:
                return new Color[] { Color.FromArgb(184, 134, 11), Color.Black };
            case 2:
                return new Color[] { Color.FromArgb(218, 165, 32), Color.Black };
            case 3:
                return new Color[] { Color.FromArgb(222, 184, 135), Color.Black };
            case 4:
                return new Color[] { Color.FromArgb(238, 201, 00), Color.Black };
            case 5:
                return new Color[] { Color.FromArgb(255, 255, 000), Color.Black };
            case 6:
                return new Color[] { Color.FromArgb(0, 205, 00), Color.Black };
            case 7:
                return new Color[] { Color.FromArgb(173, 255, 047), Color.Black };
            case 8:
                return new Color[] { Color.FromArgb(50, 205, 50), Color.Black };
            case 9:
                return new Color[] { Color.FromArgb(0, 0, 205), Color.White };
            case 10:
                return new Color[] { Color.FromArgb(100, 149, 237), Color.Black };
            case 11:
                return new Color[] { Color.FromArgb(0, 238, 238), Color.Black };
            case 12:
                return new Color[] { Color.FromArgb(127, 255, 212), Color.Black };
            case 13:
                return new Color[] { Color.FromArgb(148, 0, 211), Color.White };
            case 14:
                return new Color[] { Color.FromArgb(219, 112, 147), Color.Black };
            case 15:
                return new Color[] { Color.FromArgb(255, 99, 71), Color.White };
            // Ids outside 0 to 15 get the same pair as id 0.
            default:
                return new Color[] { Color.Black, Color.FromArgb(253, 164, 0) };
        }
    }

    /// <summary>
    /// Returns {start, end, text} for the ultralight layout, with two background colours per id
    /// that differ from each other.
    /// </summary>
    private Color[] GetColorUltralightById(int colorScheme)
    {
        switch (colorScheme)
        {
            // Text is black for ids 1 to 5 and 14 and white for all other ids, including 6 and 15.
            case 0:
                return new Color[] { Color.FromArgb(0, 0, 0), Color.FromArgb(20, 20, 20), Color.White };
            case 1:
                return new Color[] { Color.FromArgb(237, 28, 36), Color.FromArgb(176, 28, 36), Color.Black };
            case 2:
                return new Color[] { Color.FromArgb(241, 28, 36), Color.FromArgb(241, 241, 36), Color.Black };
            case 3:
                return new Color[] { Color.FromArgb(252, 238, 33), Color.FromArgb(252, 238, 75), Color.Black };
            case 4:
                return new Color[] { Color.FromArgb(217, 224, 33), Color.FromArgb(206, 224, 52), Color.Black };
            case 5:
                return new Color[] { Color.FromArgb(57, 181, 74), Color.FromArgb(22, 181, 99), Color.Black };
            case 6:
                return new Color[] { Color.FromArgb(0, 255, 255), Color.FromArgb(0, 200, 255), Color.White };
            case 7:
                return new Color[] { Color.FromArgb(0, 113, 188), Color.FromArgb(41, 171, 226), Color.White };
            case 8:
                return new Color[] { Color.FromArgb(0, 0, 255), Color.FromArgb(0, 0, 203), Color.White };
            case 9:
                return new Color[] { Color.FromArgb(27, 20, 100), Color.FromArgb(27, 20, 68), Color.White };
            case 10:
                return new Color[] { Color.FromArgb(77, 77, 77), Color.FromArgb(102, 102, 102), Color.White };
            case 11:
                return new Color[] { Color.FromArgb(96, 56, 19), Color.FromArgb(140, 98, 57), Color.White };
            case 12:
                return new Color[] { Color.FromArgb(238, 188, 98), Color.FromArgb(218, 165, 32), Color.White };
            case 13:
                return new Color[] { Color.FromArgb(66, 33, 11), Color.FromArgb(48, 26, 26), Color.White };
            case 14:
                return new Color[] { Color.FromArgb(240, 240, 240), Color.FromArgb(230, 230, 230), Color.Black };
            case 15:
                return new Color[] { Color.FromArgb(204, 204, 204), Color.FromArgb(210, 210, 210), Color.White };
            case 16:
                return new Color[] { Color.FromArgb(102, 45, 145), Color.FromArgb(134, 45, 145), Color.White };
            case 17:
                return new Color[] { Color.FromArgb(255, 119, 183), Color.FromArgb(247, 45, 162), Color.White };
            case 18:
                return new Color[] { Color.FromArgb(255, 041, 055), Color.FromArgb(247, 002, 102), Color.White };
            case 19:
                return new Color[] { Color.FromArgb(0, 0, 0), Color.FromArgb(55, 55, 55), Color.White };
            default:
                // Unknown ids get the system ControlLight colour for both backgrounds, with black
                // text.
                return new Color[] { KeyColor.FallbackButtonBackground, KeyColor.FallbackButtonBackground, Color.Black };
        }
    }

    /// <summary>
    /// Ultralight entries use all three array values, while the 2800 layout passes its single
    /// background as both start and end. For example, 2800 id 9 gives (0,0,205) twice with white
    /// text.
    /// </summary>
    private KeyColor CreateColorById(int colorId, string description, bool useUltralight)
    {
        if (useUltralight)
        {
            Color[] colors01 = GetColorUltralightById(colorId);
            return new KeyColor(colorId, description, colors01[0], colors01[1], colors01[2]);
        }

        Color[] colors02 = GetColor2800ById(colorId);
        return new KeyColor(colorId, description, colors02[0], colors02[0], colors02[1]);
    }

    /// <summary>
    /// Ids run from 0 to 15 in ascending order, so index 0 is the fallback that GetColor uses; each
    /// label carries its id in brackets, which KeyColor.ToString then shows.
    /// </summary>
    private List<KeyColor> CreateColors2800()
    {
        return new List<KeyColor>
            {
                CreateColorById(00,  "(0) Black", false),
                CreateColorById(01,  "(1) Brown", false),
                CreateColorById(02,  "(2) Light brown 1", false),
                CreateColorById(03,  "(3) Light brown 2", false),
                CreateColorById(04,  "(4) Dark Yellow", false),
                CreateColorById(05,  "(5) Yellow", false),
                CreateColorById(06,  "(6) Green 1", false),
                CreateColorById(07,  "(7) Light Green", false),
                CreateColorById(08,  "(8) Green 2", false),
                CreateColorById(09,  "(9) Blue", false),
                CreateColorById(10, "(10) Light Blue", false),
                CreateColorById(11, "(11) Cyan", false),
                CreateColorById(12, "(12) Cyan Light", false),
                CreateColorById(13, "(13) Purple", false),
                CreateColorById(14, "(14) Pink 1", false),
                CreateColorById(15, "(15) Pink 2", false)
            };
    }

    /// <summary>
    /// Twenty ids, 0 to 19, in ascending order. Ids 0 and 19 both start with black and differ only
    /// in the end colour, (20,20,20) against (55,55,55).
    /// </summary>
    private List<KeyColor> CreateColorsUltralight()
    {
        return new List<KeyColor>
            {
                CreateColorById(00,  "(0) Standard", true),
                CreateColorById(01,  "(1) Red", true),
                CreateColorById(02,  "(2) Orange", true),
                CreateColorById(03,  "(3) Yellow", true),
                CreateColorById(04,  "(4) Light green", true),
                CreateColorById(05,  "(5) Green", true),
                CreateColorById(06,  "(6) Cyan", true),
                CreateColorById(07,  "(7) Blue", true),
                CreateColorById(08,  "(8) Deeb Blue", true),
                CreateColorById(09,  "(9) Dark Blue", true),
                CreateColorById(10, "(10) Dark Grey", true),
                CreateColorById(11, "(11) Brown", true),
                CreateColorById(12, "(12) Light brown", true),
                CreateColorById(13, "(13) Dark brown", true),
                CreateColorById(14, "(14) Light grey", true),
                CreateColorById(15, "(15) Grey", true),
                CreateColorById(16, "(16) Purple", true),
                CreateColorById(17, "(17) Pink", true),
                CreateColorById(18, "(18) Magenta", true),
                CreateColorById(19, "(19) Black", true)
            };
    }

}
