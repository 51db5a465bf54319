using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Docnet.Core.Exceptions;
using InterchangeFormat.Common;
using InterchangeFormat.Common.Utilities;
using InterchangeFormat.Paper;
using InterchangeFormat.Pinboard;
using InterchangeFormat.Sketch;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// Pinboard's paste and import of a PDF, through the converter its paste handler calls. The paste
    /// handlers, the dropped item and the clipboard exporter take WPF's IDataObject or board views
    /// (PresentationCore) and cannot load under Mono. Nor can the transfer objects go through the
    /// serializer WPF's clipboard uses between processes (BinaryFormatter): under Mono it reflects every
    /// method of a type, and the exchanged elements have WPF members (an element's Color, the strokes as a
    /// StrokeCollection), so the copy and paste round trip is not tested here.
    /// </summary>
    public class PasteTests
    {
        [Fact]
        public async Task AnImportedPdfBecomesOnePngAPageInPageOrderOnWhite()
        {
            string pdf = Path.Combine(Path.GetTempPath(), "galrotix-paste-tests-" + Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                using (var document = new PdfDocument())
                {
                    PdfPage first = document.AddPage();
                    first.Width = XUnit.FromPoint(100);
                    first.Height = XUnit.FromPoint(50);
                    using (XGraphics gfx = XGraphics.FromPdfPage(first))
                    {
                        gfx.DrawRectangle(XBrushes.Black, 0, 0, 25, 50);
                    }
                    PdfPage second = document.AddPage();
                    second.Width = XUnit.FromPoint(40);
                    second.Height = XUnit.FromPoint(60);
                    document.Save(pdf);
                }

                var pages = (await new global::PdfConverter.PdfConverter().PdfToPng(pdf)).ToList();

                Assert.Equal(2, pages.Count);
                // Rendered at twice the PDF's 72 dpi; the page's own background is transparent and
                // comes out white.
                using (var firstPage = new Bitmap(pages[0]))
                using (var secondPage = new Bitmap(pages[1]))
                {
                    Assert.Equal(new System.Drawing.Size(200, 100), firstPage.Size);
                    Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 0).ToArgb(), firstPage.GetPixel(10, 50).ToArgb());
                    Assert.Equal(System.Drawing.Color.White.ToArgb(), firstPage.GetPixel(150, 50).ToArgb());
                    Assert.Equal(new System.Drawing.Size(80, 120), secondPage.Size);
                }
                pages.ForEach(File.Delete);
            }
            finally
            {
                File.Delete(pdf);
            }
        }

        [Fact]
        public async Task AFileThatIsNoPdfFailsTheConversion()
        {
            // The PDF paste handler passes the failure on, so the paste ends with an error message.
            string file = Path.Combine(Path.GetTempPath(), "galrotix-paste-tests-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(file, "not a PDF");
            try
            {
                await Assert.ThrowsAsync<DocnetLoadDocumentException>(() => new global::PdfConverter.PdfConverter().PdfToPng(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(typeof(PinboardTransferObject))]
        [InlineData(typeof(SketchTransferObject))]
        [InlineData(typeof(PaperTransferObject))]
        public void EveryFieldOfATransferObjectCanCrossTheClipboardBetweenApps(Type transferObject)
        {
            // WPF's clipboard serializes a custom format (BinaryFormatter) when it leaves the process,
            // which fails on any field whose type is not serializable, such as WPF's Color. Mono's
            // BinaryFormatter cannot be run on these types (it reflects their methods, which name WPF
            // types), so the rule it applies is checked field by field.
            var types = new[] { transferObject, typeof(PinboardContentObject), typeof(SketchContentObject), typeof(PaperContentObject), typeof(PaperTransferPage),
                typeof(AbstractElement), typeof(TextElement), typeof(ImageElement), typeof(InkElement), typeof(GroupElement), typeof(Connection),
                typeof(SerializableStrokeCollection), typeof(SerializableStroke), typeof(SerializableStrokePoint) };
            foreach (Type type in types)
            {
                Assert.True(type.IsSerializable, type.Name);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType.IsGenericType ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
                    Assert.True(field.FieldType.IsSerializable && fieldType.IsSerializable, type.Name + "." + field.Name);
                }
            }
        }
    }
}
