namespace ObsaTra.Model.UltraLight
{
    /// <summary>
    /// The picture of an ultralight button (PNG bytes) and the room a renderer gives it in the
    /// button (origin bottom-left). A renderer hides the picture by clearing Visible.
    /// </summary>
    public class ImageSpace
    {
        public byte[] PngBytes { get; set; }
        public float PosX { get; set; }
        public float PosY { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool Visible { get; set; }

        public ImageSpace(byte[] pngBytes)
        {
            this.PngBytes = pngBytes;
            this.Visible = true;
        }
    }
}
