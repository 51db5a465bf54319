using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using Ionic.Zip;
using Qualadex.ExplorerExtension;
using Qualadex.Model;
using Xunit;
using Color = System.Drawing.Color;

namespace Tests.Qualadex
{
    /// <summary>
    /// Saving and opening .sketch documents through the code the window uses (SketchFile): the window takes the
    /// document from the session model, renders the thumbnail with WPF and writes both; opening reads the model
    /// back. WPF cannot render here, so the tests write a PNG made with System.Drawing as the thumbnail.
    /// </summary>
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format is 32 hex digits without hyphens, so folders of separate runs and
        /// instances do not collide.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DocumentTests-" + Guid.NewGuid().ToString("N"));

        public DocumentTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete removes the saved packages and the pasted image together with
            // the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedDocumentOpensWithTheSamePagesStrokesAndElements()
        {
            // Page size, page counts and background URL are all set away from their defaults, so
            // each one has to survive the round trip.
            var model = new SessionModel { PageWidth = 1600, PageHeight = 900, HorizontalPages = 5, VerticalPages = 3, PageBackgroundUrl = "file:///backgrounds/grid.png" };
            model.Pages.Add(new PageModel(0, 0));
            // Row -1 checks that a negative page position is written and read back as it is.
            model.Pages.Add(new PageModel(-1, 2));
            // Matrix is a struct, so Rotate and Translate change this local copy, which then goes
            // to both a stroke and an image, and both must restore a non-trivial transform.
            var rotated = Matrix.Identity;
            rotated.Rotate(30);
            rotated.Translate(100.25, -7.5);
            model.WhiteboardModel.Strokes.Add(new SimpleStrokeModel
            {
                Points = new ObservableCollection<SerializableStylusPoint> { new SerializableStylusPoint(1.5, 2, 0.25f), new SerializableStylusPoint(10, 20.125, 0.75f) },
                Transformation = rotated,
                Color = "#FF2080C0",
                StrokeWidth = 4.5
            });
            model.WhiteboardModel.Content.Add(new ImageModel { Url = "file:///images/photo.jpg", Width = 640, Height = 480, Transformation = rotated });
            model.WhiteboardModel.Content.Add(new TextModel { Text = "Idea", FontSize = 32, Width = 120, Height = 40 });
            model.WhiteboardModel.BackgroundContent.Add(new ImageModel { Url = "file:///images/cells.svg", Width = 1600, Height = 900 });
            string path = Path.Combine(folder, "board.sketch");

            SketchFile.Save(path, SketchFile.ToDocument(model), Png(Color.White));
            SessionModel opened = SketchFile.Load(path);

            // Boxed values are compared, so 1600.0 and 900.0 must come back as doubles and 5 and 3
            // as ints, because a boxed int 1600 does not equal a boxed double.
            Assert.Equal(new object[] { 1600.0, 900.0, 5, 3, "file:///backgrounds/grid.png" },
                new object[] { opened.PageWidth, opened.PageHeight, opened.HorizontalPages, opened.VerticalPages, opened.PageBackgroundUrl });
            Assert.Equal(new[] { "0,0", "-1,2" }, opened.Pages.Select(p => p.Row + "," + p.Column));
            SimpleStrokeModel stroke = Assert.Single(opened.WhiteboardModel.Strokes);
            SimpleStrokeModel saved = model.WhiteboardModel.Strokes[0];
            // The stroke keeps its Id across save and load, and its transformation must equal the
            // rotated matrix.
            Assert.Equal(new object[] { saved.Id, rotated, "#FF2080C0", 4.5 }, new object[] { stroke.Id, stroke.Transformation, stroke.Color, stroke.StrokeWidth });
            // The coordinates and pressures are exact binary fractions (1.5, 20.125, 0.25, 0.75),
            // so their text form comes back unchanged with no float rounding.
            Assert.Equal(new[] { "1.5 2 0.25", "10 20.125 0.75" }, stroke.Points.Select(p => p.X + " " + p.Y + " " + p.PressureFactor));
            // Describe compares content in order by id, kind, URL or text and font size, size and
            // transformation, once for the foreground layer and once for the background layer.
            Assert.Equal(model.WhiteboardModel.Content.Select(Describe), opened.WhiteboardModel.Content.Select(Describe));
            Assert.Equal(model.WhiteboardModel.BackgroundContent.Select(Describe), opened.WhiteboardModel.BackgroundContent.Select(Describe));
        }

        [Fact]
        public void PastedImageOpensFromThePackageWhenItsFileIsGone()
        {
            // A pasted bitmap is written to the temp folder and placed by its path.
            string pasted = Path.Combine(folder, "pasted.png");
            File.WriteAllBytes(pasted, Png(Color.Blue));
            var model = new SessionModel();
            model.WhiteboardModel.Content.Add(new ImageModel { Url = pasted, Width = 8, Height = 6 });
            string path = Path.Combine(folder, "board.sketch");

            SketchFile.Save(path, SketchFile.ToDocument(model), Png(Color.White));
            // Once the original file is deleted, the package is the only place the pixels can come
            // from.
            File.Delete(pasted);
            var image = (ImageModel)SketchFile.Load(path).WhiteboardModel.Content.Single();

            // The loaded Url must name a readable file holding exactly the pasted bytes, so the
            // package carried the image itself and loading put it into a file again.
            Assert.Equal(Png(Color.Blue), File.ReadAllBytes(image.Url));
        }

        [Fact]
        public void ExplorerExtensionShowsTheThumbnailOfASavedDocument()
        {
            string path = Path.Combine(folder, "board.sketch");
            SketchFile.Save(path, SketchFile.ToDocument(new SessionModel()), Png(Color.Green));

            using (var stream = File.OpenRead(path))
            {
                var handler = new ThumbnailHandler();
                // Initialize takes the open stream, not the path, so the file stays open until the
                // thumbnail has been read.
                handler.Initialize(stream);
                using (Bitmap thumbnail = handler.GetThumbnail(256))
                {
                    // The thumbnail is a single colour, so pixel (3, 2) is green at whatever size
                    // the handler returns. ARGB ints are compared because Color equality also
                    // compares how the colour was named.
                    Assert.Equal(Color.Green.ToArgb(), thumbnail.GetPixel(3, 2).ToArgb());
                }
            }
        }

        /// <summary>
        /// Plain text fails as a zip with Ionic's ZipException. A valid zip holding only the
        /// thumbnail entry, with no document, fails with InvalidDataException.
        /// </summary>
        [Theory]
        [InlineData(false, typeof(ZipException))]
        [InlineData(true, typeof(InvalidDataException))]
        public void FileThatIsNoSketchDocumentIsRefused(bool zip, Type refusal)
        {
            string path = Path.Combine(folder, "other.sketch");
            if (zip)
            {
                using (var package = new ZipFile())
                {
                    package.AddEntry(SketchFile.ThumbnailEntryName, Png(Color.Red));
                    package.Save(path);
                }
            }
            else
            {
                File.WriteAllText(path, "not a zip package");
            }

            // Record.Exception catches whatever Load throws, and IsType then requires that exact
            // type, not a subclass.
            Assert.IsType(refusal, Record.Exception(() => SketchFile.Load(path)));
        }

        private static string Describe(ContentModel content)
        {
            // Anything that is not an ImageModel is read as a TextModel, which holds for the only
            // two kinds of content these tests add.
            string kind = content is ImageModel image ? "image " + image.Url : "text " + ((TextModel)content).Text + " " + ((TextModel)content).FontSize;
            return string.Join(" ", content.Id, kind, content.Width, content.Height, content.Transformation);
        }

        /// <summary>
        /// The pasted-image test relies on two calls with the same colour giving equal bytes.
        /// </summary>
        private static byte[] Png(Color color)
        {
            using (var bitmap = new Bitmap(8, 6))
            using (var stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Png);
                // ToArray copies the encoded bytes out before the stream is disposed.
                return stream.ToArray();
            }
        }
    }
}
