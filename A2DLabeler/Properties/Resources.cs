using System;
using System.IO;

namespace SegmenterZoom.Properties
{
    /// <summary>
    /// The program's resources: the anchor cursors, as .cur files.
    /// Each anchor cursor is a ring of the anchor's size whose hot spot lies on the ring's side that its name gives
    /// (in the middle for Center), where the anchor point is placed.
    /// </summary>
    internal static class Resources
    {
        private const int Size = 32;
        private const int Radius = 7;
        private const int Middle = Size / 2;

        /// <summary>
        /// Each access builds a new cursor file.
        /// </summary>
        internal static byte[] Anchor_North => CreateAnchorCursor(0, -Radius);

        internal static byte[] Anchor_South => CreateAnchorCursor(0, Radius);

        internal static byte[] Anchor_West => CreateAnchorCursor(-Radius, 0);

        internal static byte[] Anchor_East => CreateAnchorCursor(Radius, 0);

        internal static byte[] Anchor_Center => CreateAnchorCursor(0, 0);

        private static byte[] CreateAnchorCursor(int hotSpotX, int hotSpotY)
        {
            // The offsets count from the middle: North's (0, -7) becomes (16, 9), the ring's top.
            hotSpotX += Middle;
            hotSpotY += Middle;
            // 40 header bytes, 4096 pixel bytes and 128 mask bytes: 4264 in all.
            const int imageSize = 40 + Size * Size * 4 + Size * Size / 8;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // ICONDIR and its one ICONDIRENTRY (type 2: cursor, with the hot spot)
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                // Width and height are single bytes, so Size must stay below 256.
                writer.Write((byte)Size);
                writer.Write((byte)Size);
                // Colour count and reserved byte, both zero.
                writer.Write((short)0);
                writer.Write((short)hotSpotX);
                writer.Write((short)hotSpotY);
                writer.Write(imageSize);
                // The image follows the 6-byte ICONDIR and the 16-byte entry, at offset 22.
                writer.Write(22);

                // BITMAPINFOHEADER of a 32 bit image, the height counting the XOR and the AND mask
                writer.Write(40);
                writer.Write(Size);
                writer.Write(Size * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                // Compression, image size, resolutions and colour counts, all zero: uncompressed.
                writer.Write(new byte[24]);

                // BGRA pixels, bottom row first: an orange ring and a black dot on the hot spot
                for (int y = Size - 1; y >= 0; y--)
                {
                    for (int x = 0; x < Size; x++)
                    {
                        // y is the row from the top, like the hot spot, though the loop stores the
                        // bottom row first.
                        double distance = Math.Sqrt(((x - Middle) * (x - Middle)) + ((y - Middle) * (y - Middle)));
                        // A 3 by 3 dot centred on the hot spot, drawn over the ring.
                        bool hotSpot = Math.Abs(x - hotSpotX) <= 1 && Math.Abs(y - hotSpotY) <= 1;
                        if (hotSpot)
                        {
                            writer.Write(new byte[] { 0, 0, 0, 255 });
                        }
                        else if (Math.Abs(distance - Radius) < 1.0)
                        {
                            // Pixels whose distance from the middle lies between 6 and 8 form the
                            // ring.
                            writer.Write(new byte[] { 0, 165, 255, 255 });
                        }
                        else
                        {
                            writer.Write(new byte[4]);
                        }
                    }
                }

                // AND mask: all transparent bits cleared, the alpha channel decides
                writer.Write(new byte[Size * Size / 8]);
                return stream.ToArray();
            }
        }
    }
}
