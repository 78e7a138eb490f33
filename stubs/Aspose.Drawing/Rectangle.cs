// Stand-in for Aspose.Drawing (not served here): only the Rectangle members the program reads.

namespace Aspose.Drawing
{
    /// <summary>
    /// An area of an image in pixels, as the barcode reader reports where a barcode was found.
    /// </summary>
    public struct Rectangle
    {
        public Rectangle(int x, int y, int width, int height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
    }
}
