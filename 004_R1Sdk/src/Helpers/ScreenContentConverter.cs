using System.Drawing;
using System.IO;

namespace R1Sdk.Helpers
{
    /// <summary>
    /// Turns the meter's display dump (display/content.bin) into an image. The dump is a 16-bit
    /// width and a 16-bit height, little-endian, then the rows from the top, one bit per pixel with
    /// the leftmost pixel in the highest bit, each row padded to whole bytes; a set bit is a dark
    /// pixel.
    /// </summary>
    internal class ScreenContentConverter
    {
        public Image ToBitmap(byte[] content)
        {
            using (var reader = new BinaryReader(new MemoryStream(content)))
            {
                int width = reader.ReadUInt16();
                int height = reader.ReadUInt16();
                int bytesPerRow = (width + 7) / 8;
                var bitmap = new Bitmap(width, height);
                for (int y = 0; y < height; y++)
                {
                    byte[] row = reader.ReadBytes(bytesPerRow);
                    for (int x = 0; x < width; x++)
                    {
                        bool dark = (row[x / 8] & (0x80 >> (x % 8))) != 0;
                        bitmap.SetPixel(x, y, dark ? Color.Black : Color.White);
                    }
                }

                return bitmap;
            }
        }
    }
}
