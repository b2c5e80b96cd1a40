/*
 * An immutable font description made of family, size and bold flag, with two factories that fill
 * in the family; it holds no PDFsharp font itself.
 */
using PdfSharp.Drawing;

namespace ObsaTra.Model.Export
{
    /**
     * Sans→"Liberation Sans", Serif→"Liberation Serif".
     */
    public sealed class ExportFont
    {
        public string Family { get; }
        public double Size { get; }
        public bool Bold { get; }

        public ExportFont(string family, double size, bool bold)
        {
            Family = family;
            Size = size;
            Bold = bold;
        }

        public static ExportFont Sans(double size, bool bold = false)
        {
            return new ExportFont("Liberation Sans", size, bold);
        }

        public static ExportFont Serif(double size, bool bold = false)
        {
            return new ExportFont("Liberation Serif", size, bold);
        }
    }
}
