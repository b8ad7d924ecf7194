/*
 * Builds a PDF 1.4 file with one A4 page for each input image. Create first collects every object
 * body in memory, numbering the objects in the order they are added. It then writes them out,
 * recording each object's byte offset for the cross-reference table and trailer. Object 1 is the
 * catalog and object 2 is the page tree, which is filled in only after all pages exist. Each image
 * then adds an image object, a content stream and a page, in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PDFKitProWpf
{
    public static class ImagePdfWriter
    {
        /// <summary>
        /// Holds one indirect object's number and the bytes written between its obj and endobj
        /// markers.
        /// </summary>
        private class PdfObject
        {
            public int Number { get; set; }
            public byte[] Data { get; set; }
        }

        public static void Create(List<string> imagePaths, string outputPath)
        {
            var objects = new List<PdfObject>();
            Func<string, int> addText = text =>
            {
                // Numbers are list position plus one, so an object's list index is Number minus 1,
                // which the page tree update relies on.
                objects.Add(new PdfObject { Number = objects.Count + 1, Data = Encoding.ASCII.GetBytes(text) });
                return objects.Count;
            };
            Func<byte[], int> addBinary = bytes =>
            {
                objects.Add(new PdfObject { Number = objects.Count + 1, Data = bytes });
                return objects.Count;
            };

            int catalog = addText("<< /Type /Catalog /Pages 2 0 R >>\n");
            var pageObjects = new List<int>();
            // The page tree slot is reserved empty because its Kids are unknown until every page
            // exists, and it must land as number 2, which the catalog and each page hardcode.
            int pagesObject = objects.Count + 1;
            objects.Add(new PdfObject { Number = pagesObject, Data = new byte[0] });

            foreach (string imagePath in imagePaths)
            {
                // An image that fails to load throws before the output file is opened, so nothing
                // is written.
                using (Image image = Image.FromFile(imagePath))
                using (Bitmap bitmap = new Bitmap(image))
                using (MemoryStream jpegStream = new MemoryStream())
                {
                    // Re-encode as baseline JPEG for DCTDecode. Original files remain untouched.
                    bitmap.Save(jpegStream, ImageFormat.Jpeg);
                    int width = bitmap.Width;
                    int height = bitmap.Height;
                    double pageWidth = 595;
                    double pageHeight = 842;
                    double margin = 36;
                    // Fits the image inside the 523 by 770 point area left by the margins, keeping
                    // its aspect ratio. For example, a 1000 by 500 pixel image gets scale 0.523
                    // and is drawn 523 by 261.5 at x 36, y 290.25.
                    double scale = Math.Min(
                        (pageWidth - margin * 2) / width,
                        (pageHeight - margin * 2) / height);
                    double drawWidth = width * scale;
                    double drawHeight = height * scale;
                    double x = (pageWidth - drawWidth) / 2;
                    double y = (pageHeight - drawHeight) / 2;

                    byte[] jpeg = jpegStream.ToArray();
                    int imageObj = addBinary(Encoding.ASCII.GetBytes(
                        "<< /Type /XObject /Subtype /Image /Width " + width +
                        " /Height " + height +
                        " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + " >>\nstream\n")
                        .Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\nendstream\n")).ToArray());

                    // The cm matrix maps the image's unit square to the scaled size and offset, so
                    // Im0 is drawn centred. Invariant culture keeps the decimal separator a
                    // period.
                    string content = "q\n" +
                        drawWidth.ToString("0.###", CultureInfo.InvariantCulture) + " 0 0 " +
                        drawHeight.ToString("0.###", CultureInfo.InvariantCulture) + " " +
                        x.ToString("0.###", CultureInfo.InvariantCulture) + " " +
                        y.ToString("0.###", CultureInfo.InvariantCulture) + " cm\n/Im0 Do\nQ\n";
                    byte[] contentBytes = Encoding.ASCII.GetBytes(content);
                    int contentObj = addBinary(Encoding.ASCII.GetBytes("<< /Length " + contentBytes.Length + " >>\nstream\n")
                        .Concat(contentBytes).Concat(Encoding.ASCII.GetBytes("endstream\n")).ToArray());
                    int pageObj = addText("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + pageWidth + " " + pageHeight +
                        "] /Resources << /XObject << /Im0 " + imageObj +
                        " 0 R >> >> /Contents " + contentObj + " 0 R >>\n");
                    pageObjects.Add(pageObj);
                }
            }

            // With no images the page tree gets an empty Kids array and Count 0.
            objects[pagesObject - 1].Data = Encoding.ASCII.GetBytes(
                "<< /Type /Pages /Kids [" + string.Join(" ", pageObjects.Select(p => p + " 0 R").ToArray()) +
                "] /Count " + pageObjects.Count + " >>\n");

            using (FileStream stream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            {
                // The second line holds bytes above 127 so tools treat the file as binary.
                byte[] header = Encoding.GetEncoding("ISO-8859-1").GetBytes("%PDF-1.4\n%âãÏÓ\n");
                stream.Write(header, 0, header.Length);
                // The leading 0 stands for free object 0, so offsets[i] is the position of object
                // i.
                var offsets = new List<long> { 0 };
                foreach (var obj in objects)
                {
                    offsets.Add(stream.Position);
                    byte[] start = Encoding.ASCII.GetBytes(obj.Number + " 0 obj\n");
                    stream.Write(start, 0, start.Length);
                    stream.Write(obj.Data, 0, obj.Data.Length);
                    byte[] end = Encoding.ASCII.GetBytes("endobj\n");
                    stream.Write(end, 0, end.Length);
                }
                long xref = stream.Position;
                // Each entry is exactly 20 bytes: a ten-digit offset, a five-digit generation and
                // a type flag. The count and /Size include the free entry.
                WriteAscii(stream, "xref\n0 " + (objects.Count + 1) + "\n");
                WriteAscii(stream, "0000000000 65535 f \n");
                for (int i = 1; i < offsets.Count; i++)
                    WriteAscii(stream, offsets[i].ToString("0000000000", CultureInfo.InvariantCulture) + " 00000 n \n");
                WriteAscii(stream, "trailer\n<< /Size " + (objects.Count + 1) + " /Root " + catalog + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }

        private static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
