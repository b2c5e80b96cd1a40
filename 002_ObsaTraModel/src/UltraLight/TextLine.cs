namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// One text line of an ultralight button as a renderer lays it out: its text, its font and its
    /// place in the button (origin bottom-left). A renderer hides a line by clearing Visible.
    /// </summary>
    public class TextLine
    {
        public string Text { get; set; }
        public UlFont Font { get; set; }
        public float PosX { get; set; }
        public float PosY { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool Visible { get; set; }

        public TextLine(string text, UlFont font)
        {
            this.Text = text;
            this.Font = font;
            this.Visible = true;
        }
    }
}
