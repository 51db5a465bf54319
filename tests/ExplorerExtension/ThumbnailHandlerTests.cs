using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Ionic.Zip;
using Qualadex.ExplorerExtension;
using Xunit;

namespace Tests.ExplorerExtension
{
    /// <summary>
    /// The thumbnail handler as the shell calls it: the .sketch file's stream is handed in, then the image is asked for.
    /// </summary>
    public class ThumbnailHandlerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ExplorerExtensionTests-" + Guid.NewGuid().ToString("N"));

        public ThumbnailHandlerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SketchWithThumbnailGivesTheStoredImage()
        {
            var png = new MemoryStream();
            using (var stored = new Bitmap(5, 3))
            {
                stored.SetPixel(0, 0, Color.Red);
                stored.SetPixel(4, 2, Color.Blue);
                stored.Save(png, ImageFormat.Png);
            }

            using (var image = AskForThumbnail(Sketch("thumbnail.png", png.ToArray()), out var log))
            {
                Assert.Equal(new Size(5, 3), image.Size);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(4, 2).ToArgb());
                Assert.Equal(0, image.GetPixel(2, 1).A);
                Assert.Equal("", log);
            }
        }

        [Theory]
        [InlineData(true, "ThumbnailHandler: No thumbnail was found.")]
        [InlineData(false, "ThumbnailHandler: ERROR Failed to load thumbnail: Ionic.Zip.ZipException")]
        public void SketchWithoutThumbnailOrNotAZipGivesNullAndALogLine(bool zip, string logLine)
        {
            var path = zip ? Sketch("content.xml", new byte[] { 60, 97, 47, 62 }) : Path.Combine(folder, "plain.sketch");
            if (!zip)
                File.WriteAllText(path, "not a zip package");

            Assert.Null(AskForThumbnail(path, out var log));
            Assert.StartsWith(logLine, log);
        }

        private string Sketch(string entryName, byte[] content)
        {
            var path = Path.Combine(folder, "package.sketch");
            using (var zip = new ZipFile())
            {
                zip.AddEntry(entryName, content);
                zip.Save(path);
            }
            return path;
        }

        private static Bitmap AskForThumbnail(string path, out string log)
        {
            var error = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var handler = new ThumbnailHandler();
                    handler.Initialize(stream);
                    return handler.GetThumbnail(256);
                }
            }
            finally
            {
                Console.SetError(error);
                log = writer.ToString();
            }
        }
    }
}
