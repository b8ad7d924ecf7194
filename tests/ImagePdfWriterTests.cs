/*
 * Draws real blank images into a temporary folder, runs ImagePdfWriter.Create, and reads the
 * output as text. The first test checks the header, the page tree, the image sizes, the placement
 * matrix and every cross-reference offset. The second test checks that an unreadable image throws
 * and leaves no file behind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace PDFKitProWpf.Tests
{
    public class ImagePdfWriterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose deletes that folder recursively.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string DrawImage(string name, int width, int height, ImageFormat format)
        {
            var path = Path.Combine(folder, name);
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, format);
            }
            return path;
        }

        [Fact]
        public void CreateWritesOnePagePerImageInListOrder()
        {
            var wide = DrawImage("wide.png", 1000, 500, ImageFormat.Png);
            var tall = DrawImage("tall.bmp", 300, 900, ImageFormat.Bmp);
            var output = Path.Combine(folder, "out.pdf");

            ImagePdfWriter.Create(new List<string> { wide, tall }, output);

            var bytes = File.ReadAllBytes(output);
            // Latin1 maps each byte to one char, so string indices equal byte offsets, and the
            // xref check below relies on this.
            var text = Encoding.Latin1.GetString(bytes);
            Assert.StartsWith("%PDF-1.4\n%", text);
            // The four bytes after the 10-char "%PDF-1.4\n%" must all be above 127.
            Assert.All(new ArraySegment<byte>(bytes, 10, 4), b => Assert.True(b > 127));
            Assert.Contains("/Kids [5 0 R 8 0 R] /Count 2", text);
            Assert.Contains("3 0 obj\n<< /Type /XObject /Subtype /Image /Width 1000 /Height 500", text);
            Assert.Contains("6 0 obj\n<< /Type /XObject /Subtype /Image /Width 300 /Height 900", text);
            // 523 by 261.5 keeps the 2:1 ratio of the 1000 by 500 image, and 36+523+36 = 595 and
            // 290.25+261.5+290.25 = 842.
            Assert.Contains("523 0 0 261.5 36 290.25 cm", text);

            var xref = text.LastIndexOf("xref\n0 9\n", StringComparison.Ordinal);
            var lines = text.Substring(xref).Split('\n');
            for (int number = 1; number <= 8; number++)
            {
                // Index 0 holds "xref", index 1 holds "0 9", and index 2 holds object 0, so object
                // n sits at 2+n, and its first ten chars are the byte offset.
                var offset = int.Parse(lines[2 + number].Substring(0, 10));
                var objectLine = number + " 0 obj\n";
                Assert.Equal(objectLine, text.Substring(offset, objectLine.Length));
            }
        }

        [Fact]
        public void CreateThrowsOnAFileThatIsNotAnImageAndLeavesNoOutput()
        {
            var fake = Path.Combine(folder, "fake.png");
            File.WriteAllText(fake, "not an image");
            var output = Path.Combine(folder, "out.pdf");

            Assert.ThrowsAny<Exception>(() => ImagePdfWriter.Create(new List<string> { fake }, output));
            Assert.False(File.Exists(output));
        }
    }
}
