/*
 * Tests the sorter's PNG, TIFF and PCX signature loaders. Each FindNext scans a stream for its own
 * picture and returns the picture's bytes and start offset. Pictures are built in memory and
 * concatenated by Join with junk bytes that begin like PNG and TIFF signatures, so each loader
 * must pass over the junk and the other formats to land on its own picture. TaskManager is a
 * minimal ISorterTaskManager; a skipped one makes FindNext return null, as the second test checks.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Utils.Sorter;
using Xunit;

namespace BackEnd.Tests.Sorter
{
    public class SignatureLoaderTests
    {
        /// <summary>
        /// Abort and Skip both set the same flag that CheckSkip reports.
        /// </summary>
        class TaskManager : ISorterTaskManager
        {
            public bool skip;
            public void Abort() { skip = true; }
            public void Skip() { skip = true; }
            public bool CheckSkip() { return skip; }
        }

        /// <summary>
        /// A 4 by 4 PNG; the found bytes are decoded again to check a Width of 4.
        /// </summary>
        static byte[] Png()
        {
            using (var bitmap = new Bitmap(4, 4))
            using (var ms = new MemoryStream())
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        // A 16x16 grey TIFF: pixels, then the IFD whose last entry (StripByteCounts = 256) and zero
        // next-IFD offset hold the loader's end signature as the file's last bytes.
        static byte[] Tiff(int ifdOffset = 264)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[] { (byte)'I', (byte)'I', 0x2A, 0 });
            w.Write(ifdOffset);
            for (int i = 0; i < 256; i++) w.Write((byte)0x80);
            ushort[,] tags = { { 256, 3, 16 }, { 257, 3, 16 }, { 258, 3, 8 }, { 259, 3, 1 }, { 262, 3, 1 }, { 273, 4, 8 }, { 278, 3, 16 }, { 279, 4, 256 } };
            w.Write((ushort)8);
            for (int i = 0; i < 8; i++) { w.Write(tags[i, 0]); w.Write(tags[i, 1]); w.Write(1); w.Write((int)tags[i, 2]); }
            w.Write(0);
            return ms.ToArray();
        }

        static readonly byte[] Pcx = { 0x0A, 0x05, 0x01, 0x08, 0, 0, 0, 0, 3, 0, 3, 0 };

        /// <summary>
        /// The stream is rewound so that the loader reads from the start.
        /// </summary>
        static MemoryStream Join(params byte[][] parts)
        {
            var ms = new MemoryStream();
            foreach (var part in parts) ms.Write(part, 0, part.Length);
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void EachLoaderFindsItsPictureInOneStream()
        {
            // PNG starts after one junk block (7 bytes), TIFF after two junk blocks plus the PNG,
            // and PCX is the stream's last bytes.
            byte[] png = Png(), tiff = Tiff(), junk = { 1, 2, 0x89, (byte)'P', 3, 0x49, 0x49 };
            var stream = Join(junk, png, junk, tiff, junk, Pcx);
            long offset;

            byte[] found = new PNGLoader(new TaskManager()).FindNext(stream, out offset);
            Assert.Equal(junk.Length, offset);
            Assert.Equal(png, found);
            using (var image = Image.FromStream(new MemoryStream(found))) Assert.Equal(4, image.Width);

            // The previous FindNext moved the position, so each loader is rewound to the start
            // first.
            stream.Position = 0;
            found = new TIFLoader(new TaskManager()).FindNext(stream, out offset);
            Assert.Equal(2 * junk.Length + png.Length, offset);
            Assert.Equal(tiff, found);
            using (var image = Image.FromStream(new MemoryStream(found))) Assert.Equal(16, image.Height);

            stream.Position = 0;
            found = new PCXLoader(new TaskManager()).FindNext(stream, out offset);
            Assert.Equal(stream.Length - Pcx.Length, offset);
            Assert.Equal(Pcx, found);
        }

        [Fact]
        public void NothingIsFoundWithoutPictureOrWhenSkipped()
        {
            long offset;
            // A partial signature is not a match: the result is null and offset is set to -1.
            Assert.Null(new PNGLoader(new TaskManager()).FindNext(Join(new byte[] { 0x89, (byte)'P', (byte)'N', 1, 2, 3 }), out offset));
            Assert.Equal(-1, offset);
            byte[] png = Png();
            // A PNG missing its last 4 bytes is not found, so the loader needs the complete
            // picture up to its end.
            Assert.Null(new PNGLoader(new TaskManager()).FindNext(new MemoryStream(png, 0, png.Length - 4), out offset));
            var skipping = new TaskManager();
            skipping.Skip();
            Assert.Null(new PCXLoader(skipping).FindNext(Join(Pcx), out offset));
        }

        [Fact]
        public void TiffWithZeroIfdOffsetIsRejected()
        {
            long offset;
            // A TIFF whose header gives a zero IFD offset yields null.
            Assert.Null(new TIFLoader(new TaskManager()).FindNext(Join(Tiff(0)), out offset));
        }
    }
}
