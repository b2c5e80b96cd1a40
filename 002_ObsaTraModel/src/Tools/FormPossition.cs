/*
 * Holds one saved window placement: an id plus height, width, top, left and a window state, with
 * the state meant to be one of the three constants below.
 */
namespace ObsaTra.Model.Tools;

public class FormPossition
{
    public const int WINDOW_STATE_NORMAL = 0;
    public const int WINDOW_STATE_MINIMIZED = 1;
    public const int WINDOW_STATE_MAXIMIZED = 2;

    /// <summary>
    /// The weight argument is stored as Width, and nothing is checked, so negative sizes or a state
    /// outside 0 to 2 are kept as given.
    /// </summary>
    public FormPossition(int id, int height, int weight, int top, int left, int windowState)
    {
        Id = id;
        Height = height;
        Width = weight;
        Top = top;
        Left = left;
        WindowState = windowState;
    }
    public int Id { get; set; }
    public int Height { get; set; }
    public int Width { get; set; }
    public int Top { get; set; }
    public int Left { get; set; }
    public int WindowState { get; set; }

    public override string ToString()
    {
        return "(" + Id + ", " + Height.ToString() + ", " + Width.ToString() + ", " + Top.ToString() + ", " + Left.ToString() + ", " + WindowState.ToString() + ")";
    }
}
