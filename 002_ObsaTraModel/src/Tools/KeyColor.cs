/*
 * Describes one key colour scheme with start, end and text colours, plus a static lookup from a
 * scheme number to a single colour.
 */
using System.Drawing;

namespace ObsaTra.Model.Tools;

public class KeyColor
{
    /// <summary>
    /// SystemColors is read on each access, so the value follows the current system colour
    /// settings; KeyColorCtl uses it for ultralight ids it has no entry for.
    /// </summary>
    public static Color FallbackButtonBackground => SystemColors.ControlLight;

    public int ColorId { get; private set; }
    public string ColorScheme { get; private set; }
    public string Description { get; set; }
    public Color ColorStart { get; private set; }
    public Color ColorEnd { get; private set; }

    public Color ColorText { get; private set; }
    public KeyColor(int colorId, string description, Color colorStart, Color colorEnd, Color colorText)
    {
        ColorId = colorId;
        Description = description;
        ColorStart = colorStart;
        ColorEnd = colorEnd;
        ColorText = colorText;
    }
    /// <summary>
    /// Ids 0 to 15 give the same colours as the backgrounds of the matching 2800 entries in
    /// KeyColorCtl; any other id gives black, the same as id 0.
    /// </summary>
    public static Color GetColorById(int colorScheme)
    {
        switch (colorScheme)
        {
            case 0:
                return Color.FromArgb(0, 0, 0);
            case 1:
                return Color.FromArgb(184, 134, 11);
            case 2:
                return Color.FromArgb(218, 165, 32);
            case 3:
                return Color.FromArgb(222, 184, 135);
            case 4:
                return Color.FromArgb(238, 201, 00);
            case 5:
                return Color.FromArgb(255, 255, 000);
            case 6:
                return Color.FromArgb(0, 205, 00);
            case 7:
                return Color.FromArgb(173, 255, 047);
            case 8:
                return Color.FromArgb(50, 205, 50);
            case 9:
                return Color.FromArgb(0, 0, 205);
            case 10:
                return Color.FromArgb(100, 149, 237);
            case 11:
                return Color.FromArgb(0, 238, 238);
            case 12:
                return Color.FromArgb(127, 255, 212);
            case 13:
                return Color.FromArgb(148, 0, 211);
            case 14:
                return Color.FromArgb(219, 112, 147);
            case 15:
                return Color.FromArgb(255, 99, 71);
            default:
                return Color.Black;
        }
    }

    /// <summary>
    /// For id 1 this yields " (1) Brown 1", including the leading space.
    /// </summary>
    public override string ToString()
    {
        return " " + Description + " " + ColorId.ToString();
    }
}
